using BrileRix.Xmlaccess.Xml;

namespace BrileRix.Common.MsgSec.XmlDSig
{
public class XmlDsigConstants
{
  /// <summary>
  /// Standard prefixes for WS-Security and XML Signature (besides the ap and soapenv prefixes
  /// that every Namespace knows).
  /// </summary>
  public static Namespace STD_SIG_NAMESPACES = new Namespace();

  static XmlDsigConstants()
  {
    STD_SIG_NAMESPACES.AddNamespace("wsse",  "http://schemas.xmlsoap.org/ws/2002/04/secext");
    STD_SIG_NAMESPACES.AddNamespace("wsu",   "http://schemas.xmlsoap.org/ws/2002/04/utility");
    STD_SIG_NAMESPACES.AddNamespace("ds",    "http://www.w3.org/2000/09/xmldsig#");
  }
}
}
