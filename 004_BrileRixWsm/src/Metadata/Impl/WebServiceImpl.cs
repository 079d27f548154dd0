/*
 * Models one web service with its WSDL URL, port and operations, the operations kept in a map
 * keyed by name. The constructor sets the fields, and Init lets the attributes of a web-service
 * element replace the WSDL URL and port. AddOperation fills the map that GetOperations,
 * GetOperation, PopulateDocument and Dump all read. Writing nests an operations element under the
 * web-service element and asks each OperationImpl to append itself there.
 */
using System;
using System.Xml;
using BrileRix.Framework.Util;
using BrileRix.Xmlaccess;
using BrileRix.Xmlaccess.Xml;
using BrileRix.Wsutility.Wsdl;
using XmlMappings = BrileRix.System_Mappings.Xml_Mappings;

namespace BrileRix.Metadata.Impl
{
    using DOM = BrileRix.Xmlaccess.Xml.DOM;

    /// <summary>
    /// A web service of the model: its name, WSDL URL, port name and WSDL port, and its
    /// operations by name. It is written as a web-service element (attributes name, port, wsdl)
    /// whose first child holds the operation elements.
    /// </summary>
    [Serializable]
    public class WebServiceImpl : OmObjectImpl, OmWebService
    {
        private string MWsdlUrl;

        private string MPort;

        /// <summary>
        /// Not serialized, so GetWsdlPort returns null on a deserialized service.
        /// </summary>
        [NonSerialized]
        private Port MWsdlPort;

        private JTreeMap MOperations = new JTreeMap();

        public WebServiceImpl(string name, string wsdlUrl, string port, Port wsdlPort) : base(name)
        {
            MWsdlUrl = wsdlUrl;
            MPort = port;
            MWsdlPort = wsdlPort;
        }

        public virtual void Init(DocumentInstance di, XmlElement wsElem)
        {
            // An attribute for which GetAttr gives null keeps the constructor's value; any other
            // value replaces it.
            string wsdl = DOM.GetAttr(wsElem, null, "wsdl");
            if (wsdl != null)
            {
                MWsdlUrl = wsdl;
            }
            string port = DOM.GetAttr(wsElem, null, "port");
            if (port != null)
            {
                MPort = port;
            }
        }

        public virtual string GetWsdlUrl()
        {
            return MWsdlUrl;
        }

        public virtual string GetPort()
        {
            return MPort;
        }

        public virtual Port GetWsdlPort()
        {
            return MWsdlPort;
        }

        public virtual IJCollection GetOperations()
        {
            return MOperations.Values();
        }

        public virtual OmOperation GetOperation(string name)
        {
            return (OmOperation) MOperations.Get(name);
        }

        public virtual void AddOperation(OmOperation op)
        {
            AddOperation(op.GetFullName(), op);
        }

        /// <summary>
        /// Keyed by the name given, which need not equal the operation's full name; GetOperation
        /// looks up by this key.
        /// </summary>
        public virtual void AddOperation(string name, OmOperation op)
        {
            MOperations.Put(name, op);
        }

        public virtual XmlElement PopulateDocument(XmlDocument doc, XmlNode parent, string prefix, string @namespace, bool skipVNodeCache)
        {
            XmlElement elem = XmlMappings.XmlDocument.createElementNS(doc, @namespace, prefix + ":web-service");
            XmlMappings.XmlElement.setAttribute(elem, "name", GetFullName());
            if (MPort != null)
            {
                XmlMappings.XmlElement.setAttribute(elem, "port", MPort);
            }
            if (MWsdlUrl != null)
            {
                XmlMappings.XmlElement.setAttribute(elem, "wsdl", MWsdlUrl);
            }
            // The element is attached to the parent before its operations are added, and the
            // operations element is written even when there are none.
            XmlMappings.XmlNode.appendChild(parent, elem);
            XmlElement operations = XmlMappings.XmlDocument.createElementNS(doc, @namespace, prefix + ":operations");
            XmlMappings.XmlNode.appendChild(elem, operations);
            // Every stored operation must be an OperationImpl, or the cast in this loop throws.
            IJIterator it = GetOperations().Iterator();
            while (it.HasNext())
            {
                ((OperationImpl) it.Next()).PopulateDocument(doc, operations, prefix, @namespace, skipVNodeCache);
            }
            return elem;
        }

        public override void Dump(string indent)
        {
            base.Dump(indent);
            // Each level adds two spaces, so a service dumped with indent "" lists its operations
            // at "  ".
            IJIterator it = GetOperations().Iterator();
            while (it.HasNext())
            {
                ((OmObject) it.Next()).Dump(indent + "  ");
            }
        }
    }
}
