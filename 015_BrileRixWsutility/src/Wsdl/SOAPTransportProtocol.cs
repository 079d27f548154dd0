/*
 * Keeps a static registry of SOAP transport protocols keyed by transport URI. The registry is used
 * to validate a binding's transport attribute and to turn a URI into a short name such as HTTP.
 */
using BrileRix.Framework.Util;

namespace BrileRix.Wsutility.Wsdl {
  public class SOAPTransportProtocol {
    public const string HTTP = "http://schemas.xmlsoap.org/soap/http";
    public const string SMTP = "http://schemas.xmlsoap.org/soap/smtp";
    private static readonly JHashMap UriMap = new JHashMap();

    public SOAPTransportProtocol(string commonName, string transportURI) {
      this.CommonName = commonName;
      this.TransportURI = transportURI;
    }
    
    public static void Register(SOAPTransportProtocol proto) {
      UriMap.Put(proto.GetTransportURI(), proto);
    }

    /// <summary>
    /// Returns false for every URI until SOAPModule or another caller has registered it.
    /// </summary>
    public static bool IsValid(string transport) {
      return UriMap.ContainsKey(transport);
    }

    /// <summary>
    /// A null transport gives null, a registered URI gives its common name, and any other URI gives
    /// the string unknown.
    /// </summary>
    public static string GetCommonName(string transport) {
      if (transport == null) return null;
      
      SOAPTransportProtocol proto = (SOAPTransportProtocol)UriMap.Get(transport);

      if (proto != null) {
        return proto.GetCommonName();
      }

      return "unknown";
    }

    private string CommonName;
    private string TransportURI;

    public virtual string GetCommonName() {
      return CommonName;
    }

    public virtual string GetTransportURI() {
      return TransportURI;
    }
  }
}
