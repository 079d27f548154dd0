/*
 * Builds the extension object for a WSDL binding from factories registered under the binding
 * element's namespace and local name, falling back to UnknownBinding when none applies. After
 * creation, Initialize stores the owning binding and ReadOperations pairs the wsdl:operation
 * elements it finds with the port type's operations, marking overloads and reporting elements left
 * unpaired. The same file holds the shared "supported" OR filter that BindingProtocol exposes. It
 * also holds a URI finder that records each distinct include it opens into a set supplied by its
 * creator.
 */
#region namespaces
using System;
using System.Xml;
using BrileRix.DOM;
using BrileRix.Framework;
using BrileRix.Framework.Util;
using BrileRix.Xmlaccess.Utils;
using BrileRix.XmlSchema;
#endregion

namespace BrileRix.Wsutility.Wsdl {

    /// <summary>
    /// Base class for representing binding extension for WSDL documents
    /// </summary>
    public abstract class BindingExtension {
        /// <summary>
        /// Registry shared by every binding extension type, keyed by "namespaceURI:localName" of a
        /// binding's extension element; registering again with the same key replaces the earlier
        /// factory.
        /// </summary>
        private static readonly JHashMap Extensions = new JHashMap();
        /// <summary>
        /// Operation extensions in the order of the port type's operations, filled by
        /// ReadOperations; it stays empty when the port type has errors and for UnknownBinding.
        /// </summary>
        protected internal JArrayList Operations;
        private Binding OwningBinding;

        /// <summary>
        /// Builds an operation extension from a wsdl:operation element found by ReadOperations; its
        /// base name and overload name drive the pairing with port type operations.
        /// </summary>
        protected internal abstract OperationExtension NewOpExt(WSDLReader reader, XmlElement elm);

        /// <summary>
        /// Builds an operation extension for a port type operation that had no matching
        /// wsdl:operation element.
        /// </summary>
        protected internal abstract OperationExtension NewOpExt(WSDLReader reader, Operation op);

        public abstract String GetBindingName();
        public abstract String GetBindingNS();
        public abstract String GetTransportProtocolName();

        /// <summary>
        /// Register a factory for custom binding extensions.  If a custom factory is registered
        /// for part of all of the default bindings, that factory will override the built in ones.
        /// </summary>
        /// <param name="factory"></param>
        public static void Register(BindingExtensionFactory factory) {
            // Key example: namespace "urn:x" with local name "binding" gives "urn:x:binding", the
            // same form Create builds from an element, so both parts must match for a lookup to
            // succeed.
            String key = Support.ToString(factory.GetExtensionNamespaceURI()) + ":" + Support.ToString(factory.GetExtensionLocalName());
            Extensions.Put(key, factory);
        }

        /// <summary>
        /// Create a new binding extension instance
        /// </summary>
        /// <param name="reader"></param>
        /// <param name="owningBinding"></param>
        /// <param name="bindingElement"></param>
        /// <returns></returns>
        internal static BindingExtension Create(WSDLReader reader, Binding owningBinding, XmlElement bindingElement) {
            String key = Support.ToString(NodeSupport.GetNamespaceURI(bindingElement)) + ":" + Support.ToString(bindingElement.LocalName);
            BindingExtensionFactory ext = (BindingExtensionFactory) Extensions.Get(key);
            BindingExtension bindingExtension = null;
            if (ext != null) {
                bindingExtension = ext.Create(reader, owningBinding, bindingElement);
            }
            // Falls back to UnknownBinding both when no factory is registered and when the factory
            // returns null, so callers never get null back.
            if (bindingExtension == null) {
                bindingExtension = new UnknownBinding(reader, owningBinding, bindingElement);
            }
            return bindingExtension;
        }

        /// <summary>
        /// Each implementation class must have a parameter-less constructor
        /// </summary>
        public BindingExtension() {
            this._AP_Init();
        }

        private void _AP_Init() {
            Operations = new JArrayList();
        }

        /// <summary>
        /// Initialize the binding extension.  Called immediately after instantiation.
        /// </summary>
        /// <param name="reader"></param>
        /// <param name="owningBinding"></param>
        /// <param name="bindingElement"></param>
        protected internal virtual void Initialize(WSDLReader reader, Binding owningBinding, XmlElement bindingElement) {
            // Must be set before ReadOperations runs, because that method reads the port type from
            // the owning binding.
            OwningBinding = owningBinding;
            // A null element, as passed by UnknownBinding(Binding), skips reading and leaves
            // Operations empty.
            if (null != bindingElement) {
                this.ReadOperations(reader, bindingElement);
            }
        }

        /// <summary>
        /// Works in two passes: first it groups wsdl:operation elements by base name, then it pairs
        /// each port type operation with one of them, building a fresh extension when none matches,
        /// and reports every element left unpaired.
        /// </summary>
        protected internal virtual void ReadOperations(WSDLReader reader, XmlElement bindingElement) {
            JTreeMap ops = new JTreeMap();

            // Scans the nodes that share the binding element's parent, starting at the parent's
            // first child; without a parent the scan starts at the binding element itself.
            XmlNode currentNode = bindingElement;
            XmlNode wsdlDocElement = bindingElement.ParentNode;
            if (wsdlDocElement != null) {
                currentNode = wsdlDocElement.FirstChild;
            }

            while (null != currentNode) {
                String nsUri = NodeSupport.GetNamespaceURI(currentNode);
                // The binding element itself is skipped; only nodes in the WSDL namespace named
                // operation are collected.
                if (currentNode != bindingElement && null != nsUri && nsUri.Equals("http://schemas.xmlsoap.org/wsdl/")) {
                    if (currentNode.LocalName.Equals("operation")) {
                        OperationExtension opExt = this.NewOpExt(reader, (XmlElement)currentNode);
                        JLinkedList operationExtensions = (JLinkedList) ops.Get(opExt.GetBaseName());
                        if (null != operationExtensions) {
                            // Overload example: for three operations with base name add, the first
                            // is stored alone; the second finds a list of size 1, so both are
                            // flagged; the third finds size 2 and only it is flagged. A lone
                            // operation is never flagged.
                            if (operationExtensions.Size() == 1) {
                                OperationExtension firstOpExt = (OperationExtension) operationExtensions.GetFirst();
                                firstOpExt.SetOverload();
                            }
                            opExt.SetOverload();
                            operationExtensions.Add(opExt);
                        }
                        else {
                            JLinkedList opList = new JLinkedList();
                            opList.Add(opExt);
                            ops.Put(opExt.GetBaseName(), opList);
                        }
                    }
                }
                currentNode = currentNode.NextSibling;
            }

            PortType portType = OwningBinding.GetPortType();
            // When the port type has errors, no pairing is attempted and no leftover elements are
            // reported.
            if (!portType.HasErrors()) {
                IJIterator operationIter = portType.GetOperations().Iterator();
                while (operationIter.HasNext()) {
                    Operation op = (Operation) operationIter.Next();
                    JLinkedList operationExtensions = (JLinkedList) ops.Get(op.GetBaseName());
                    OperationExtension opExt = null;

                    if (null != operationExtensions) {
                        IJListIterator operationExtensionIter = operationExtensions.ListIterator();
                        while (operationExtensionIter.HasNext()) {
                            opExt = (OperationExtension) operationExtensionIter.Next();
                            // Compares the operation's full name with the overload name; the
                            // matched extension is removed so it can't pair twice and isn't
                            // reported as a leftover below.
                            if (op.GetName().Equals(opExt.GetOverloadName())) {
                                operationExtensionIter.Remove();
                                opExt.SetOperation(reader, op);
                                break;
                            }
                            else {
                                // Reset so that a list with no match leaves opExt null, which
                                // makes the step below build a new extension from the operation.
                                opExt = null;
                            }
                        }
                    }

                    if (opExt == null) {
                        opExt = this.NewOpExt(reader, op);
                    }
                    Operations.Add(opExt);
                }

                // Whatever is still in the lists matched no port type operation and is reported as
                // an error naming its overload name, the binding and the port type.
                IJIterator remainingOpIter = ops.Values().Iterator();
                while (remainingOpIter.HasNext()) {
                    JLinkedList remainingOperations = (JLinkedList) remainingOpIter.Next();
                    IJIterator remainingIter = remainingOperations.Iterator();
                    while (remainingIter.HasNext()) {
                        OperationExtension opExt = (OperationExtension) remainingIter.Next();
                        reader.ReportErrorWithID(ErrorList.ERROR, null, null, "no-matching-operation", new object[] { opExt.GetOverloadName(),
                            OwningBinding.GetName (), OwningBinding.GetPortType().GetName () });
                    }
                }
            }
        }

        public virtual Binding GetBinding() {
            return OwningBinding;
        }

        public virtual IJCollection GetOperations() {
            return this.Operations;
        }

        /// <summary>
        /// A place holder class for unknown or unsupported bindings
        /// </summary>
        public class UnknownBinding : BindingExtension {
            /// <summary>
            /// Both constructors go through Initialize, which here only stores the binding, because
            /// ReadOperations is overridden to do nothing.
            /// </summary>
            internal UnknownBinding(WSDLReader reader, Binding owningBinding, XmlElement bindingElement) {
                Initialize(reader, owningBinding, bindingElement);
            }

            internal UnknownBinding(Binding owningBinding) {
                Initialize(null, owningBinding, null);
            }

            /// <summary>
            /// Both factories return null; nothing calls them here, since no operations are read.
            /// </summary>
            protected internal override OperationExtension NewOpExt(WSDLReader reader, XmlElement elm) {
                return null;
            }

            protected internal override OperationExtension NewOpExt(WSDLReader reader, Operation op) {
                return null;
            }

            protected internal override void ReadOperations(WSDLReader reader, XmlElement bindingElement) {
                //Don't try to read any operations - I don't know what they could possibly look like
            }

            public override String GetBindingName() {
                return "UNKNOWN";
            }

            public override String GetTransportProtocolName() {
                return "UNKNOWN";
            }

            public override String GetBindingNS() {
                return null;
            }
        }
    }

    /// <summary>
    /// Common filters for bindings and operations
    /// </summary>
    public class BindingFilters {
        /// <summary>
        /// One OrFilter shared process-wide; AddSupportedFilter appends to it, so filters added
        /// later also affect every holder of this reference, such as BindingProtocol.ALL.
        /// </summary>
        public static readonly BindingFilter SUPPORTED;

        static BindingFilters() {
            SUPPORTED = new BindingFilters.OrFilter();
        }

        /// <summary>
        /// Casts SUPPORTED back to OrFilter to reach its list; a filter added twice is held twice.
        /// </summary>
        public static void AddSupportedFilter(BindingFilter binding) {
            ((OrFilter) SUPPORTED).Filters.Add(binding);
        }

        public class OrFilter : BindingFilter {
            internal JArrayList Filters;

            public OrFilter() {
                this._AP_Init();
            }

            private void _AP_Init() {
                Filters = new JArrayList();
            }

            /// <summary>
            /// Returns true as soon as one child matches, checking them in the order they were
            /// added; with no children it returns false.
            /// </summary>
            public virtual bool Matches(Binding b) {
                for (int i = 0, n = Filters.Size(); i < n; ++i)
                {
                    BindingFilter child = (BindingFilter) Filters.Get(i);
                    if (child.Matches(b)) {

                        return true;
                    }
                }
                return false;
            }
        }
    }

    /// <summary>
    /// Holds only static filters; the private constructor prevents instances.
    /// </summary>
    public class BindingProtocol {
        public static readonly BindingFilter ALL;
        public static readonly BindingFilter SOAP_HTTP_FILTER;
        public static readonly BindingFilter HTTP_GET_POST_FILTER;

        private BindingProtocol() {
        }

        static BindingProtocol() {
            // ALL is the same object as BindingFilters.SUPPORTED, not a copy, so it reflects
            // filters added after this runs.
            ALL = BindingFilters.SUPPORTED;
            SOAP_HTTP_FILTER = SOAPBinding.HTTP_FILTER;
            HTTP_GET_POST_FILTER = HTTPBinding.FILTER;
        }
    }

    /// <summary>
    /// Wraps the default schema URI finder and records each distinct URI it opens as a WSDLInclude.
    /// </summary>
    public class CollectorFinder : XSUriFinder {

        internal XSUriFinder M_finder;
        internal JTreeSet M_includes;

        /// <summary>
        /// c'tor
        /// </summary>
        internal CollectorFinder(JTreeSet includeMap) {
            // The set is kept by reference, so the caller sees every include added here.
            M_includes = includeMap;
            M_finder = XSSchemaFactory.GetDefaultUriFinder();
        }


        public virtual BrileRix.Framework.IO.JInputStream GetInputStream(String uri) {

            // The stream is always fetched from the default finder first, even for a URI already
            // recorded.
            BrileRix.Framework.IO.JInputStream inputStream = M_finder.GetInputStream(uri);

            WSDLInclude include = new WSDLInclude(uri);

            // Only the first request for a URI, as judged by the set's comparison of WSDLInclude
            // values, gets its stream replaced by what SetInputStream returns and is recorded;
            // repeat requests get the default finder's stream unchanged.
            if (!M_includes.Contains(include)) {

                inputStream = include.SetInputStream(inputStream);

                M_includes.Add(include);

            }

            return inputStream;
        }


    }

}
