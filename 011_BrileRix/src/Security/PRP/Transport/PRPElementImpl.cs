using System;
using BrileRix.Framework;
using BrileRix.DataStore;
using BrileRix.Logging;
using BrileRix.Xmlaccess;

namespace BrileRix.Security.PRP.Transport
{
    /// <summary> The module that implements the PRPElement interface.  This module converts
    /// to/from an PRP XML document.
    /// 
    /// This is necessary because the PRP model converting module takes metadata of only
    /// the same PRP model definition.  The default IObject given by the Directory contains
    /// data of more than just the PRP XML document.  This interface and its proxy
    /// reconcile this problem.  Before the policy store controller passes back data given
    /// from the Directory to the PRP clients, the given data is fit into a PRPElement,
    /// which is then sent through the policy store controller dataModel converting module.
    /// Opposite applies.
    /// 
    /// The policy store controller is modular, so this interface can be replaced with
    /// the user's own module.
    /// 
    /// </summary>
    /// <seealso cref="PRPElement">
    /// </seealso>
    /// <seealso cref="PRPElementWrapper">
    /// </seealso>
    public class PRPElementImpl : PRPElement
    {
        /// <summary>
        /// Plain in-memory PRPElement; all fields start null.
        /// </summary>
        public PRPElementImpl() { }

        /// <summary>
        /// This constructor does not set Version, so it stays null.
        /// </summary>
        public PRPElementImpl(System.String id, System.String key, System.String groupName, System.String type, System.String version, System.String data)
        {
            this.Id = id;
            this.Key = key;
            this.GroupName = groupName;
            this.Dtype = type;
            this.DtypeVersion = version;
            this.Data = data;
        }

        /// <summary>
        /// Copies every field except Version, so a copy always has a null Version.
        /// </summary>
        public PRPElementImpl(PRPElement elt)
        {
            SetKey(elt.GetKey());
            SetUniqueId(elt.GetUniqueId());
            SetGroupName(elt.GetGroupName());
            SetConvertType(elt.GetConvertType());
            SetConvertVersion(elt.GetConvertVersion());
            SetConvert(elt.GetConvert());
        }
        
        /// <summary> Gets the dataModel key.
        /// 
        /// </summary>
        /// <returns> the dataModel key
        /// </returns>
        public virtual System.String GetKey()
        {
            return Key;
        }
        
        /// <summary> Sets the key.
        /// 
        /// </summary>
        /// <param name="key">the key
        /// </param>
        public virtual void SetKey(System.String key)
        {
            this.Key = key;
        }
        
        /// <summary> Gets the group this element belongs to.
        /// 
        /// </summary>
        /// <returns> the group name
        /// </returns>
        public virtual System.String GetGroupName()
        {
            return GroupName;
        }
        
        /// <summary> Sets the group name.
        /// 
        /// </summary>
        /// <param name="groupName">the name of the group this dataModel is in
        /// </param>
        public virtual void SetGroupName(System.String groupName)
        {
            this.GroupName = groupName;
        }

        /// <summary> Gets the unique id.
        /// 
        /// </summary>
        /// <returns> the unique id
        /// </returns>
        public virtual System.String GetUniqueId()
        {
            return Id;
        }
        
        /// <summary> Sets the id.
        /// 
        /// </summary>
        /// <param name="id">the id
        /// </param>
        public virtual void SetUniqueId(System.String id)
        {
            this.Id = id;
        }
        
        /// <summary> Gets the version of policy to converter
        /// 
        /// </summary>
        /// <returns> the convert version
        /// </returns>
        public virtual System.String GetConvertVersion()
        {
            return DtypeVersion;
        }
        
        /// <summary> Sets the convert version.
        /// 
        /// </summary>
        /// <param name="version">the convert version
        /// </param>
        public virtual void SetConvertVersion(System.String version)
        {
            this.DtypeVersion = version;
        }
        
        /// <summary> Gets the policy type.
        /// 
        /// </summary>
        /// <returns> the policy type
        /// </returns>
        public virtual System.String GetConvertType()
        {
            return Dtype;
        }

        /// <summary> Sets the policy type.
        /// 
        /// </summary>
        /// <param name="type">the policy type
        /// </param>
        public virtual void SetConvertType(System.String type)
        {
            this.Dtype = type;
        }
        
        /// <summary> Gets the version of the PRP element dataModel.
        /// 
        /// </summary>
        /// <returns> the version
        /// </returns>
        public virtual System.String GetVersion()
        {
            return Version;
        }
        
        /// <summary> Sets the version.
        /// 
        /// </summary>
        /// <param name="version">the version
        /// </param>
        public virtual void SetVersion(System.String version)
        {
            this.Version = version;
        }
        
        /// <summary> Gets the converted dataModel.
        /// 
        /// </summary>
        /// <returns> the dataModel
        /// </returns>
        public virtual System.String GetConvert()
        {
            return Data;
        }
        
        /// <summary> Sets the converted policy dataModel.
        /// 
        /// </summary>
        /// <param name="convert">the convert
        /// </param>
        public virtual void SetConvert(System.String convert)
        {
            this.Data = convert;
        }
        /// <summary>
        /// Data holds the converted policy text given to SetConvert.
        /// </summary>
        private System.String Data;
        private System.String Id;
        private System.String Key;
        private System.String GroupName;
        private System.String Dtype;
        /// <summary>
        /// DtypeVersion is the converter format version. It is separate from Version, the element
        /// model version.
        /// </summary>
        private System.String DtypeVersion;
        private System.String Version;
    }
}
