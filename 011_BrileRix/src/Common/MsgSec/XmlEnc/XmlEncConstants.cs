/*
 * Holds the XML Encryption algorithm URIs that EncryptionParameters recognises, and a
 * prefix-to-namespace table filled once by the static constructor.
 */
using BrileRix.Xmlaccess.Xml;

namespace BrileRix.Common.MsgSec.XmlEnc
{
public class XmlEncConstants
{
  public static Namespace STD_ENC_NAMESPACES = new Namespace();

  static XmlEncConstants()
  {
    STD_ENC_NAMESPACES.AddNamespace("wsse",  "http://schemas.xmlsoap.org/ws/2002/04/secext");
    STD_ENC_NAMESPACES.AddNamespace("ds",    "http://www.w3.org/2000/09/xmldsig#");
    STD_ENC_NAMESPACES.AddNamespace("xenc",  "http://www.w3.org/2001/04/xmlenc#");
  }

  /// <summary>
  /// TRIPLEDES also serves as DEFAULT_ENCRYPT_METHOD. Validate compares these values by exact
  /// equality, so any other URI is rejected as unsupported.
  /// </summary>
  public class EncryptionMethods
  {
    public const string TRIPLEDES     = "http://www.w3.org/2001/04/xmlenc#tripledes-cbc";
    public const string AES_128       = "http://www.w3.org/2001/04/xmlenc#aes128-cbc";
    public const string AES_192       = "http://www.w3.org/2001/04/xmlenc#aes192-cbc";
    public const string AES_256       = "http://www.w3.org/2001/04/xmlenc#aes256-cbc";
    public const string RSA_1_5       = "http://www.w3.org/2001/04/xmlenc#rsa-1_5";
  }
}
}
