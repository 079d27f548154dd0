using System;

namespace BrileRix.TeeFilter {
    /// <summary>
    /// Namespaces and element names of the "T" control messages.
    /// </summary>
    public abstract class XmlConstants {
        public const String WS_MESSAGE_NS = "http://namespace.brilerix.com/amf";
        public const String AP_NS_PREFIX = "ap";
        public const String SOAP_NS = "http://schemas.xmlsoap.org/soap/envelope/";
        public const String SOAP_ELEM_ENVELOPE = "Envelope";
        public const String SOAP_ELEM_BODY = "Body";
    }
}
