using System;
using System.Xml;
using BrileRix.Framework.Util;
using BrileRix.DOM;
using BrileRix.Xmlaccess.Xml;

namespace BrileRix.Wsutility.Wsdl {

    /// <summary> Represents parsed object of a WSDL port type (&lt;portType&gt;) XML element.
    /// Given that the element declaration was found in a WSDL binary file,
    /// preps it by parsing out the operation and other sub-nodes under
    /// the element.
    /// </summary>
    public class PortType : QNamedWSDLElement {
        /// <summary> An association on each operation in the WSDL port type.  Each
        /// object stored in this JArrayList must be non-null and
        /// must be one of the interface Operation sub-classes.
        /// </summary>
        private JArrayList Operations;
        /// <summary> Set to true if portType was created as an empty portType for
        /// error-handling.
        /// </summary>
        private bool InError;

        /// <summary> Constructs a WSDL port type which represents a
        /// port type declaration from either the imports or a binary
        /// file, parsing its operations.
        /// </summary>
        internal PortType(WSDLReader reader, XmlElement portTypeElement) : base(reader, portTypeElement) {
            _AP_Init();
            // Maps base names to lists of operations that share them, to find overloads.
            JTreeMap operationNames = new JTreeMap();
            // These maps are shared by every operation in this port type, so message names must be
            // unique across the whole port type, not just per operation.
            JTreeMap inputNames = new JTreeMap();
            JTreeMap outputNames = new JTreeMap();
            for (XmlNode p = portTypeElement.FirstChild; p != null; p = p.NextSibling) {
                System.String ns = NodeSupport.GetNamespaceURI(p);
                if (ns == null) continue;
                else if (!ns.Equals("http://schemas.xmlsoap.org/wsdl/")) continue;
                else if (p.LocalName.Equals("operation")) {
                    Operation op = new Operation(reader, this, (XmlElement) p);
                    JLinkedList opVec = (JLinkedList) operationNames.Get(op.GetBaseName());
                    if (opVec != null) {
                        // The first sibling keeps its plain name until a second operation with the
                        // same base name appears, and only then gets a signature.
                        if (opVec.Size() == 1) {
                            Operation sibling = (Operation) opVec.GetFirst();
                            sibling.SetOverload();
                        }
                        // Signatures must be set before CheckOverload, which compares names and
                        // skips exact matches.
                        op.SetOverload();
                        for (IJIterator iter = opVec.Iterator(); iter.HasNext(); ) {
                            Operation sibling = (Operation) iter.Next();
                            op.CheckOverload(reader, p, sibling);
                        }
                        opVec.Add(op);
                    }
                    else {
                        JLinkedList newOpVec = new JLinkedList();
                        newOpVec.Add(op);
                        // The new operation has no overload name yet, so GetName here is still its
                        // base name, matching the later lookup by GetBaseName.
                        operationNames.Put(op.GetName(), newOpVec);
                    }
                    // Runs after SetOverload, because the overload does not change the input and
                    // output names used as keys.
                    op.CheckInOutNames(reader, p, inputNames, outputNames);
                    Operations.Add(op);
                }
            }
        }

        /// <summary> Creates an empty WSDL port type which is give a name referred
        /// to in other WSDL files but which could not be found in the
        /// given WSDL reader.
        /// </summary>
        internal PortType(QName name) : base(name) {
            _AP_Init();
            // Marks this placeholder so callers can tell a missing port type from a defined one
            // that has no operations.
            InError = true;
        }

        /// <summary> Reports whether port type has errors, typically in that a reference
        /// to the port type resulted in failure to find it.
        /// </summary>
        public virtual bool HasErrors() {
            return InError;
        }

        /// <summary> Returns a Collection of Operation objects defined by this
        /// port type.
        /// </summary>
        public virtual IJCollection GetOperations() {
            return Operations;
        }

        /// <summary> Does initialization required after construction.</summary>
        private void  _AP_Init() {
            Operations = new JArrayList();
            InError = false;
        }
    }
}
