using System;
using System.Xml;
using BrileRix.Framework.Util;
using BrileRix.DataStore;
using BrileRix.Logging;
using BrileRix.Xmlaccess;
using BrileRix.Security.PRP.Util;

namespace BrileRix.Security.PRP.Transport
{
	using Common = BrileRix.Security.PRP.Util.Common;
    /// <summary> The API to create and manipulate the PRPMessage element of an PRP
    /// Transport dataModel. A wrapper view of the DOM tree for PRPMessage message.
    /// 
    /// </summary>
    /// <seealso cref="PRPWrapper">
    /// </seealso>
    /// <seealso cref="PRPMessage">
    /// </seealso>
    public class PRPMessageWrapper:PRPWrapper, PRPMessage
    {
        /// <summary> Constructs an empty PRPMessage.</summary>
        public PRPMessageWrapper()
        {
        }

        /// <summary> Creates a wrapper object from an XML node corresponding
        /// to the element.
        /// 
        /// </summary>
        /// <param name="n">An XML node corresponding to a PRPMessage element.
        /// </param>
        /// <seealso cref="Common#GetChild">
        /// </seealso>
        public PRPMessageWrapper(XmlNode n) : base(n)
        {
        }

        /// <summary> Gets the operation.
        /// 
        /// </summary>
        /// <returns> the operation.
        /// </returns>
        public virtual System.String GetOperation()
        {
            return Common.GetPathValue(Node, OPERATION, "http://namespace.brilerix.com/amf");
        }

        /// <summary> Sets the operation.
        /// 
        /// </summary>
        /// <param name="operation">the operation.
        /// </param>
        public virtual void SetOperation(System.String operation)
        {
            Common.SetPathValue(Node, OPERATION, operation, "http://namespace.brilerix.com/amf");
        }

        /// <summary> Gets the an PRPElement.
        /// 
        /// </summary>
        /// <returns> the PRPElement of this wrapper.
        /// </returns>
        /// <seealso cref="PRPElement">
        /// </seealso>
        public virtual PRPElement GetElement()
        {
            // Each call returns a new wrapper over the ap:element node. GetElement and NewElement
            // return views of the same node.
            XmlNode node = Common.SetPathNode(Node, ELEMENT, "http://namespace.brilerix.com/amf");
            return new PRPElementWrapper(node);
        }
        
        /// <summary> Adds a new PRPElement.
        /// 
        /// </summary>
        /// <returns> the PRPElement of this wrapper.
        /// </returns>
        /// <seealso cref="PRPElementImpl">
        /// </seealso>
        public virtual PRPElement NewElement()
        {
            return GetElement();
        }
        
        /// <summary> Adds the PRPElement to this message.
        /// 
        /// </summary>
        /// <param name="element">the PRPElement
        /// </param>
        /// <seealso cref="PRPElement">
        /// </seealso>
        public virtual PRPElement SetElement(PRPElement element)
        {
            XmlNode node = Common.SetPathNode(Node, ELEMENT, "http://namespace.brilerix.com/amf");
            // The argument's values are copied into the node. The returned object is a new
            // wrapper, not the argument.
            return new PRPElementWrapper(node, element);
        }
        
        /// <summary> Gets the response in reply.
        /// 
        /// </summary>
        /// <returns> the response
        /// </returns>
        /// <seealso cref="PRPResponse">
        /// </seealso>
        public virtual PRPResponse GetResponse()
        {
            XmlNode node = Common.SetPathNode(Node, RESPONSE, "http://namespace.brilerix.com/amf");
            // Wraps the ap:response node, the same node on every call, so NewResponse does not
            // reset an existing response.
            return new PRPResponseWrapper(node);
        }
        
        /// <summary> Adds a new PRPResponse.
        /// 
        /// </summary>
        /// <returns> the PRPResponse of this wrapper.
        /// </returns>
        /// <seealso cref="PRPResponseImpl">
        /// </seealso>
        public virtual PRPResponse NewResponse()
        {
            return GetResponse();
        }
    }
}
