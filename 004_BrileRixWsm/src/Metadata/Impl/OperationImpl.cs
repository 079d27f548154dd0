/*
 * Represents one operation of a web service, linked to its owning WebServiceImpl and holding its
 * WSDL extension and the names of its request and response messages. The message names are set
 * through the setters after construction, and the extension can be swapped for a SOAP operation.
 * PopulateDocument writes the operation as a child element under its service's operations element.
 */
using System;
using System.Xml;
using BrileRix.Xmlaccess;
using BrileRix.Wsutility.Wsdl;
using XmlMappings = BrileRix.System_Mappings.Xml_Mappings;

namespace BrileRix.Metadata.Impl
{
    /// <summary>
    /// An operation of a web service: its name, its WSDL extension (the SOAP operation) and the
    /// names of its request and response messages.
    /// </summary>
    [Serializable]
    public class OperationImpl : OmObjectImpl, OmOperation
    {
        private WebServiceImpl MWebService;

        /// <summary>
        /// Not serialized, so a deserialized operation has no extension and GetSOAPOperation
        /// returns null.
        /// </summary>
        [NonSerialized]
        private OperationExtension MExtension;

        private string MRequestMsgName;

        private string MResponseMsgName;

        public OperationImpl(WebServiceImpl ws, string name, OperationExtension opExt) : base(name)
        {
            MWebService = ws;
            MExtension = opExt;
        }

        public virtual OmWebService GetWebService()
        {
            return MWebService;
        }

        public virtual WebServiceImpl GetWs()
        {
            return MWebService;
        }

        public virtual OperationExtension GetOperationExtension()
        {
            return MExtension;
        }

        /// <summary>
        /// Null when the extension is absent or of another kind.
        /// </summary>
        public virtual SOAPOperation GetSOAPOperation()
        {
            return MExtension as SOAPOperation;
        }

        public virtual void SetSOAPOperation(SOAPOperation op)
        {
            MExtension = op;
        }

        public virtual string GetRequestMsgName()
        {
            return MRequestMsgName;
        }

        public virtual void SetRequestMsgName(string name)
        {
            MRequestMsgName = name;
        }

        public virtual string GetResponseMsgName()
        {
            return MResponseMsgName;
        }

        public virtual void SetResponseMsgName(string name)
        {
            MResponseMsgName = name;
        }

        public virtual XmlElement PopulateDocument(XmlDocument doc, XmlNode parent, string prefix, string @namespace, bool skipVNodeCache)
        {
            // Only the name attribute is written; the message names and the extension are not part
            // of the element.
            XmlElement elem = XmlMappings.XmlDocument.createElementNS(doc, @namespace, prefix + ":operation");
            XmlMappings.XmlElement.setAttribute(elem, "name", GetFullName());
            XmlMappings.XmlNode.appendChild(parent, elem);
            return elem;
        }

        public virtual OmMessage CreateRequest(DocumentInstance di, long size)
        {
            // The message is flagged as a request and keeps the caller's size as given.
            return new OmMessageImpl(di, true, size);
        }
    }
}
