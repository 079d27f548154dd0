using System;
using System.Xml;
using BrileRix.Framework.Util;
using BrileRix.Xmlaccess.Utils;
using BrileRix.Xmlaccess.Xml;
using BrileRix.DOM;

namespace BrileRix.Wsutility.Wsdl {

    /// <summary> Represents the parsed object for the WSDL service port element.  The terminal
    /// leafs of a WSDL service are (Service.getPorts()).  A port combines a
    /// binding with an address.
    /// </summary>
    public class Port : NamedWSDLElement {
        /// <summary> Points to binding for Port.  Effectively final (non-null).</summary>
        private Binding Binding;

        /// <summary> Separate from binding, points to service address for the port
        /// (non-null), if no err.
        /// </summary>
        private AddressExtension Address;

        /// <summary> Name of binding, relative to file in which port is defined.</summary>
        private System.String BindingNameString;

        /// <summary> Service containing the port (non-null)</summary>
        private Service OwningService;

        /// <summary> Reader which loaded the port.</summary>
        private WSDLReader OwningReader;


        /// <summary> Creates a new WSDL port object.</summary>
        internal Port(WSDLReader reader, Service owningService, XmlElement portElement) : base(reader, portElement) {
            OwningService = owningService;
            OwningReader = reader;
            BindingNameString = XMLUtil.GetTextAttr(portElement, "binding");
            // Assumes the binding attribute is present, since its value is passed unchecked to
            // CreateQName.
            QName bindingName = reader.CreateQName(BindingNameString, portElement);
            if ((Binding = reader.GetBinding(bindingName)) == null) {
                reader.ReportErrorWithID(ErrorList.ERROR, portElement, null, "binding-not-found", bindingName, GetName(), owningService.GetName());
                // A placeholder binding keeps the port usable after the error, so GetBinding never
                // returns null.
                Binding = new Binding(bindingName);
            }
            // Every child outside the WSDL namespace is treated as an address; an unknown one (such
            // as wsa10:EndpointReference) never replaces a known one, whatever their order.
            for (System.Xml.XmlNode pe = portElement.FirstChild; pe != null; pe = pe.NextSibling) {
                System.String ns = NodeSupport.GetNamespaceURI(pe);
                if (ns == null)
                    continue;
                else if (ns.Equals("http://schemas.xmlsoap.org/wsdl/")) continue;
                else {
                    AddressExtension address = AddressExtension.Create(reader, this, (XmlElement) pe);
                    if (Address == null || !(address is AddressExtension.UnknownAddress))
                        Address = address;
                }
            }
            if (Address != null) {
                System.String bindingNS = Binding.GetExtension().GetBindingNS();
                // The address must come from the same extension namespace as the binding, e.g. a
                // SOAP address under a SOAP binding.
                if (bindingNS != null && !bindingNS.Equals(Address.GetNS()))
                    reader.ReportErrorWithID(ErrorList.ERROR, portElement, null, "address-no-match", bindingName, GetName(), owningService.GetName(), bindingNS);
            }
        }

        /// <summary> Returns the WSDL binding object to which the port refers.
        /// This method will never return null, but may result in a dummy
        /// binding object which has non-existent (null) operations.
        /// </summary>
        public virtual Binding GetBinding() {
            return Binding;
        }

        /// <summary> Returns the name of the binding (usually as string with : separator).
        /// This method will never return null.
        /// </summary>
        public virtual System.String GetBindingNameString() {
            return BindingNameString;
        }

        /// <summary> Returns the parent service of the port.  This method will
        /// never return null.
        /// </summary>
        public virtual Service GetService() {
            return OwningService;
        }

        /// <summary> Return the service address element of the port,
        /// or null if no address element.
        /// </summary>
        public virtual AddressExtension GetAddress() {
            return Address;
        }

        /// <summary> Finds the OperationExtension in the Port which corresponds to a WSDL
        /// operation.
        /// </summary>
        /// <param name="opName">Operation name which can be unqualified (due to WSDL 2.0 overloading).
        /// This is the "base name" returned by Operation::getBaseName.
        /// </param>
        /// <returns>OperationExtension or null if not found.
        /// </returns>
        public virtual OperationExtension FindOperationBaseName(System.String opName) {
            IJCollection exts = Binding.GetOperations();
            for (IJIterator opIter = exts.Iterator(); opIter.HasNext(); ) {
                OperationExtension ext = (OperationExtension) opIter.Next();
                Operation operation = ext.GetOperation();
                // Matches on the base name, so with overloaded operations the first binding
                // operation in iteration order is returned.
                if (opName.Equals(operation.GetBaseName()))
                    return ext;
            }
            return null;
        }
    }
}
