/*
 * Maps between abstract document instances and concrete messages for a port's binding, choosing
 * the converter through factories registered per binding extension type. Create looks up the
 * factory from the port's binding extension, and subclasses implement ToConcrete and ToAbstract
 * using shared helpers for the wrapper root, element children and part elements.
 */
#region namespaces

using System;
using System.Xml;
using BrileRix.Framework;
using BrileRix.Framework.Util;
using BrileRix.Xmlaccess;
using BrileRix.Xmlaccess.Xml;
#endregion


namespace BrileRix.Wsutility.Wsdl.Converters {
    /// <summary>
    /// An converter converts a document the the SOAP/HTTP POST format defined by
    /// a phase into a message object and converts the message object to that format.
    /// </summary>
    public abstract class Converter {
        /// <summary>
        /// Keyed by the value each factory returns from GetBindingExtensionClass; registering again
        /// with the same key replaces the factory.
        /// </summary>
        private static readonly IJMap _converterFactories = new JHashMap();

        private WSDLReader _reader;
        private Port _port;

        public abstract void ToConcrete(Phase phase, DocumentInstance document, BrileRix.Wsutility.Messaging.Messages.Message message);

        public abstract DocumentInstance ToAbstract(Phase phase, BrileRix.Wsutility.Messaging.Messages.Message message);

        public static void Register(ConverterFactory factory) {
            _converterFactories.Put(factory.GetBindingExtensionClass(), factory);
        }

        public static Converter Create(WSDLReader reader, Port port) {
            BindingExtension extension = port.GetBinding().GetExtension();
            // The lookup uses the extension's runtime type, so a factory is found only if it
            // registered under exactly that type.
            ConverterFactory factory = (ConverterFactory)_converterFactories.Get(extension.GetType());
            Converter converter = null;

            if (factory != null) {
                converter = factory.Create(reader, port);
            }
            // Throws instead of returning null, both when no factory is registered and when the
            // factory returns null.
            if (converter == null) {
                throw new ArgumentException("Cannot create converter for binding extension: " + Support.ToString(extension));
            }
            return converter;
        }

        protected internal Converter(WSDLReader reader, Port port) {
            // _AP_Init clears the fields, and the constructor arguments are then stored over them.
            this._AP_Init();
            _reader = reader;
            _port = port;
        }

        private void _AP_Init() {
            _reader = null;
            _port = null;
        }

        public virtual WSDLReader GetWSDLReader() {
            return _reader;
        }

        public virtual Port GetPort() {
            return _port;
        }

        /// <summary>
        /// Creates a fresh document whose only child is a root element named by the phase message's
        /// local name, in the reader's target namespace.
        /// </summary>
        protected internal virtual DocumentInstance BuildMessageWrapper(Phase phase) {
            System.Xml.XmlDocument doc = DocumentInstanceFactory.NewDocument();
            BrileRix.System_Mappings.Xml_Mappings.XmlNode.appendChild((XmlNode)doc, (XmlNode) BrileRix.System_Mappings.Xml_Mappings.XmlDocument.createElementNS(doc, _reader.GetTargetNamespace(), phase.GetMessage().GetLocalname()));
            return DocumentInstanceFactory.Create(doc, false);
        }

        /// <summary>
        /// Collects only element children, in document order; text, comments and other nodes are
        /// skipped, so an element with no child elements gives an empty list.
        /// </summary>
        protected internal virtual IJList GetChildElements(XmlElement el) {
            IJList list = new JLinkedList();
            XmlNode node = el.FirstChild;
            while (node != null) {
                if (node.NodeType == XmlNodeType.Element) {
                    list.Add(node);
                }
                node = node.NextSibling;
            }
            return list;
        }

        protected internal virtual String GetMessagePartName(Part part) {
            QName element = part.GetElement();
            // A part declared with an element is named by that element's local name; otherwise it
            // is named by the part's own name.
            return element != null ? element.GetLocalname() : part.GetName();
        }

        protected internal virtual void AddMessagePart(XmlElement partRoot, String partName, String partValue) {
            XmlDocument doc = partRoot.OwnerDocument;
            // Created from partRoot's own document so it can be appended there; CreateElement with
            // only a name gives an element in no namespace, holding partValue as its single text
            // child.
            XmlElement partElement = doc.CreateElement(partName);
            BrileRix.System_Mappings.Xml_Mappings.XmlNode.appendChild((XmlNode)partElement, (XmlNode)doc.CreateTextNode(partValue));
            BrileRix.System_Mappings.Xml_Mappings.XmlNode.appendChild((XmlNode)partRoot, (XmlNode)partElement);
        }
    }
}
