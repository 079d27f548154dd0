using System;

namespace BrileRix.DataStore.Support
{
    /// <summary> DomainStoreException is the exception class used by the
    /// Support subsystem. It extends <code>DataStoreException</code>.
    /// </summary>
    
    [Serializable]
    public class DomainStoreException:DataStoreException
    {
        /// <summary> Constructs a DomainStoreException object.
        /// </summary>
        public DomainStoreException()
            : base()
        {
        }
    }
}
