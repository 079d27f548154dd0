using System;
using System.Xml;
using BrileRix.Framework;
using BrileRix.DataStore;
using BrileRix.Logging;
using BrileRix.Xmlaccess;
using BrileRix.Security.PRP.Util;

namespace BrileRix.Security.PRP.Transport
{
	using Common = BrileRix.Security.PRP.Util.Common;
    /// <summary> The API to create and manipulate the PRPElement element of an PRP
    /// Transport dataModel. A wrapper view of the DOM tree for PRPElement message.
    /// 
    /// </summary>
    /// <seealso cref="PRPWrapper">
    /// </seealso>
    /// <seealso cref="PRPElement">
    /// </seealso>
    public class PRPElementWrapper:PRPWrapper, PRPElement
    {
        /// <summary> Constructs an empty PRPElement.</summary>
        public PRPElementWrapper()
        {
        }

        /// <summary> Creates a wrapper object from an XML node corresponding
        /// to the element.
        /// 
        /// </summary>
        /// <param name="node">An XML node corresponding to a PRPElement element.
        /// </param>
        /// <seealso cref="Common#GetChild">
        /// </seealso>
        public PRPElementWrapper(XmlNode node) : base(node)
        {
        }

        /// <summary> Creates an XML node relative to the specified node with all the values
        /// of the specified PRPElement whose tag name specified by the appropriate
        /// constant tag of PRPObject or PRPPolicy class.
        /// 
        /// </summary>
        /// <param name="node">Reference node to which the name of the element is added.
        /// </param>
        /// <param name="elt">An element to be converted to a PRPElementWrapper.
        /// </param>
        public PRPElementWrapper(XmlNode node, PRPElement elt) : base(node)
        {
            // Each setter writes a child element into the wrapped node. The node passed in must
            // not be null.
            SetKey(elt.GetKey());
            SetUniqueId(elt.GetUniqueId());
            SetGroupName(elt.GetGroupName());
            SetConvertType(elt.GetConvertType());
            SetConvertVersion(elt.GetConvertVersion());
            SetConvert(elt.GetConvert());
            // Unlike the PRPElementImpl copy constructor, this one also copies Version.
            SetVersion(elt.GetVersion());
        }

        /// <summary> Gets the dataModel key.
        /// 
        /// </summary>
        /// <returns> the dataModel key
        /// </returns>
        public virtual System.String GetKey()
        {
            return Common.GetPathValue(Node, PRPWrapper.KEY, "http://namespace.brilerix.com/amf");
        }

        /// <summary> Sets the dataModel key.
        /// 
        /// </summary>
        /// <param name="key">the dataModel key to set
        /// </param>
        public virtual void SetKey(System.String key)
        {
            Common.SetPathValue(Node, PRPWrapper.KEY, key, "http://namespace.brilerix.com/amf");
        }

        /// <summary> Gets the group this element belongs to.
        /// 
        /// </summary>
        /// <returns> the group name
        /// </returns>
        public virtual System.String GetGroupName()
        {
            return Common.GetPathValue(Node, PRPWrapper.GROUP, "http://namespace.brilerix.com/amf");
        }
        
        /// <summary> Sets the group name.
        /// 
        /// </summary>
        /// <param name="groupName">the name of the group this dataModel is in
        /// </param>
        public virtual void SetGroupName(System.String groupName)
        {
            Common.SetPathValue(Node, PRPWrapper.GROUP, groupName, "http://namespace.brilerix.com/amf");
        }

        /// <summary> Gets the unique id.
        /// 
        /// </summary>
        /// <returns> the unique id
        /// </returns>
        public virtual System.String GetUniqueId()
        {
            return Common.GetPathValue(Node, PRPWrapper.ID, "http://namespace.brilerix.com/amf");
        }
        
        /// <summary> Sets the id.
        /// 
        /// </summary>
        /// <param name="id">the id
        /// </param>
        public virtual void SetUniqueId(System.String id)
        {
            Common.SetPathValue(Node, PRPWrapper.ID, id, "http://namespace.brilerix.com/amf");
        }

        /// <summary> Gets the version of policy to converter
        /// 
        /// </summary>
        /// <returns> the convert version
        /// </returns>
        public virtual System.String GetConvertVersion()
        {
            // The converter version lives under ap:typeVersion, while the element version lives
            // under ap:policyVersion.
            return Common.GetPathValue(Node, PolicyConverter.TYPE_VERSION, "http://namespace.brilerix.com/amf");
        }
        
        /// <summary> Sets the policy converter information.
        /// 
        /// </summary>
        /// <param name="version">version type dataModel to set
        /// </param>
        public virtual void SetConvertVersion(System.String version)
        {
            Common.SetPathValue(Node, PolicyConverter.TYPE_VERSION, version, "http://namespace.brilerix.com/amf");
        }
        
        /// <summary> Gets the policy type.
        /// 
        /// </summary>
        /// <returns> the policy type
        /// </returns>
        public virtual System.String GetConvertType()
        {
            return Common.GetPathValue(Node, PolicyConverter.POLICY_TYPE, "http://namespace.brilerix.com/amf");
        }
        
        /// <summary> Sets the policy type.
        /// 
        /// </summary>
        /// <param name="type">policy type dataModel to set
        /// </param>
        public virtual void SetConvertType(System.String type)
        {
            Common.SetPathValue(Node, PolicyConverter.POLICY_TYPE, type, "http://namespace.brilerix.com/amf");
        }
        
        /// <summary> Gets the version of the PRP element dataModel.
        /// 
        /// </summary>
        /// <returns> the version
        /// </returns>
        public virtual System.String GetVersion()
        {
            // Stored under ap:policyVersion, not ap:version, so it does not collide with the
            // request's ap:version.
            return Common.GetPathValue(Node, PolicyConverter.POLICY_VERSION, "http://namespace.brilerix.com/amf");
        }
        
        /// <summary> Sets the version.
        /// 
        /// </summary>
        /// <param name="version">version dataModel to set
        /// </param>
        public virtual void SetVersion(System.String version)
        {
            Common.SetPathValue(Node, PolicyConverter.POLICY_VERSION, version, "http://namespace.brilerix.com/amf");
        }
        
        /// <summary> Gets the converted dataModel.
        /// 
        /// </summary>
        /// <returns> base64Binary encoded dataModel to convert
        /// </returns>
        public virtual System.String GetConvert()
        {
            // Uses the raw accessor, so markup inside ap:policyData comes back as is, not as text
            // content only.
            return Common.GetPathRawValue(Node, PolicyConverter.POLICY_DATA, "http://namespace.brilerix.com/amf");
        }
        
        /// <summary> Sets the converted policy dataModel.
        /// 
        /// </summary>
        /// <param name="convert">the convert
        /// </param>
        public virtual void SetConvert(System.String convert)
        {
            // The raw setter pairs with GetConvert. Mixing it with the plain path setter would
            // change how the data round-trips.
            Common.SetPathRawValue(Node, PolicyConverter.POLICY_DATA, convert, "http://namespace.brilerix.com/amf");
        }
    }
}
