using System.Xml;
using BrileRix.Xmlaccess.Utils;

namespace BrileRix.Wsutility.Wsdl {

    /// <summary> Represents a parsed object of a WSDL SOAP address element which is generally
    /// found as a reference contained within a WSDL service element.  An address
    /// gives the network access point to the service, in this case an Http URL
    /// or an MQ Series datagram address.
    /// </summary>
    public class SOAPAddress : AddressExtension {

        /// <summary> String representation of address (non-null)</summary>
        private System.String Location;

        /// <summary> Creates a new WSDL SOAP address object.</summary>
        internal SOAPAddress(WSDLReader reader, Port owningPort, XmlElement addrElement) : base(owningPort) {
            // A missing location is reported but leaves Location null.
            if ((Location = XMLUtil.GetTextAttr(addrElement, "location")) == null) {
                reader.ReportErrorWithID(ErrorList.ERROR, addrElement, null, "req-attr-missing", "location", addrElement.Name);
            }
        }

        /// <summary> Returns the object reference URL string.  The string will never
        /// be null.
        /// </summary>
        public virtual System.String GetLocation() {
            return Location;
        }

        /// <summary> Returns the namespace of the extension to which this address
        /// informations pertains.  Will never return null.
        /// </summary>
        public override System.String GetNS() {
            return "http://schemas.xmlsoap.org/wsdl/soap/";
        }

        internal class Factory : AddressExtensionFactory, ExtensionFactory {
            internal Factory() {
            }

            /// <summary> Returns the namespace for SOAP addresses.</summary>
            public virtual System.String GetExtensionNamespaceURI() {
                return "http://schemas.xmlsoap.org/wsdl/soap/";
            }

            /// <summary> Returns the local name tag name for SOAP addresses.</summary>
            public virtual System.String GetExtensionLocalName() {
                return "address";
            }

            public virtual AddressExtension Create(WSDLReader reader, Port owningPort, XmlElement addressElement) {
                // The binding and its extension are fetched but not used; the address is built the
                // same way whatever the binding.
                Binding binding = (owningPort).GetBinding();
                BindingExtension extension = binding.GetExtension();
                return new SOAPAddress(reader, owningPort, addressElement);
            }
        }
    }
}
