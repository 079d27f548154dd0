using System;
using BrileRix.DataStore.Data;

namespace BrileRix.DataStore.Support
{
    /// <summary> This is a convenience object used by the <code> DomainClient </code> to keep an ordered list of
    /// passed around <code> DObject </code>'s.
    /// <P>
    /// 
    /// This can be used in the same context as a iJList of DObjects except the objects within are
    /// restricted to DObjects and not simply DataObjects or other objects.
    /// 
    /// </summary>
    /// <seealso cref="IJList">
    /// </seealso>
    /// <seealso cref="DataObject">
    /// </seealso>
    /// <seealso cref="DObject">
    /// </seealso>
    /// <seealso cref="DomainClient">
    /// </seealso>
    
    [Serializable]
    public class DObjects : DataHoldersImpl
    {
        /// <summary> Returns the <CODE>DObject</CODE> at a specified index.</summary>
        
        public virtual DObject GetDobject(int i)
        {
            // The cast throws InvalidCastException if the list holds anything other than a DObject
            // at that index.
            return (DObject) this.Get(i);
        }
    }
}
