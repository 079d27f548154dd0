using System;
using System.Xml;
using BrileRix.Framework.Util;
using BrileRix.DOM;

namespace BrileRix.Wsutility.Wsdl {

    /// <summary> Represents the parsed object of a WSDL service element.  A
    /// service is a gateway to the family of ports which are served as a
    /// group of related ports.
    /// </summary>
    public class Service : QNamedWSDLElement {
        /// <summary> Vector of ports (each an object of type Port, non-null)</summary>
        internal JArrayList Ports;

        internal Service(WSDLReader reader, XmlElement serviceElement) : base(reader, serviceElement) {
            _AP_Init();
            for (XmlNode p = serviceElement.FirstChild; p != null; p = p.NextSibling) {
                System.String ns = NodeSupport.GetNamespaceURI(p);
                if (ns == null)
                    continue;
                else if (!ns.Equals("http://schemas.xmlsoap.org/wsdl/")) continue;
                else if (p.LocalName.Equals("port")) {
                    // Each port resolves its binding and address on construction and reports its
                    // own errors, so a service with faulty ports still loads.
                    Port port = new Port(reader, this, (XmlElement) p);
                    Ports.Add(port);
                }
            }
        }

        /// <summary> Returns the ports collection.</summary>
        public virtual IJCollection GetPorts() {
            return Ports;
        }

        /// <summary> Applies the supplied filter, selecting the subset of all ports in this
        /// service which match the filter criteria.  If no ports match, returns
        /// an empty collection.
        /// </summary>
        public virtual IJCollection GetPorts(BindingFilter filter) {
            // A new list is returned each time, so changing it leaves Ports untouched.
            JArrayList subset = new JArrayList();
            for (int i = 0; i < Ports.Size(); i++) {
                Port port = (Port) Ports.Get(i);
                if (filter.Matches(port.GetBinding())) {
                    subset.Add(port);
                }
            }
            return subset;
        }

        /// <summary> Return the Port with the specified name
        /// </summary>
        public virtual Port GetPort(System.String name) {
            for (int i = 0; i < Ports.Size(); i++) {
                Port port = (Port) Ports.Get(i);
                // Port names are not checked for uniqueness, so the first matching port is
                // returned.
                if (port.GetName().Equals(name)) {
                    return port;
                }
            }
            return null;
        }

        /// <summary> Checks whether any of this service's ports have bindings
        /// which match the given filter.
        /// </summary>
        public virtual bool HasPortWithBinding(BindingFilter filter) {
            for (int i = 0; i < Ports.Size(); i++) {
                Port port = (Port) Ports.Get(i);
                if (filter.Matches(port.GetBinding())) {
                    return true;
                }
            }
            return false;
        }

        /// <summary> Does initialization required after construction.</summary>
        private void  _AP_Init() {
            Ports = new JArrayList();
        }
    }
}
