/*
 * Holds one XML Encryption algorithm URI and one EncryptionKeyHolder, read from an
 * encryptionParameters element or passed in directly. The calls run in a set order: construct,
 * fill gaps with SetNeededDefaults (usually from GetDefaultDefaults), resolve references with
 * DereferenceObjects, then Validate. Validate maps the URI to an internal algorithm code. It then
 * checks that the key's algorithm agrees with that code and, for AES, that the key's length agrees
 * too. After construction, the stored XML elements serve only to tell exceptions where a problem
 * lies.
 */
using System.Xml;
using BrileRix.Framework;
using BrileRix.Framework.Lang;
using BrileRix.Logging;
using BrileRix.Security.Util;
using BrileRix.Util.Text;
using Appender = BrileRix.System_Mappings.StringBuilder;

namespace BrileRix.Common.MsgSec.XmlEnc
{
public class EncryptionParameters 
{
  private const string CLASS_LOCAL_NAME  = "EncryptionParameters";
  private static readonly string NL     = JSystem.GetProperty("line.separator");
  private static readonly string CLASS_NAME = "com.brilerix.common.msgsec.xmlenc" + "." + CLASS_LOCAL_NAME;
  private static Logger                               Logger      = Logger.GetLogger(CLASS_NAME);
  private static readonly TextManager                 Errors      = Package.Errors;

  /// <summary>
  /// Internal codes for the recognised algorithm families. Validate only compares them with each
  /// other, so they need only be distinct, and UNKNOWN must remain the starting value.
  /// </summary>
  private const int UNKNOWN   = 0;
  private const int DESede    = 1;
  private const int AES       = 2;
  private const int RSA       = 1001;

  public const  string ENCRYPT_PARAMS_TAG             = "encryptionParameters";
  public const  string ENCRYPT_METHOD_TAG             = "EncryptionMethod";
  public const  string ALG_ATTR                       = "Algorithm";

  public const  string DEFAULT_ENCRYPT_METHOD         = XmlEncConstants.EncryptionMethods.TRIPLEDES;
  private const int    BITS_PER_BYTE                  = 8;
  
  /// <summary>
  /// Both stay null when the matching child element is absent, which is exactly what
  /// SetNeededDefaults tests for.
  /// </summary>
  private string EncMethod       ;
  private EncryptionKeyHolder EncKey         ;

  private XmlElement           EncParamElem  ;
  private XmlElement           EncMethElem   ;
  private XmlElement           EncKeyElem    ;
  
  /// <summary>
  /// A null root is accepted and leaves every field null. A root with the wrong name or namespace
  /// throws before any field is set. ksRef goes straight to the key holder.
  /// </summary>
  public EncryptionParameters(XmlElement root, KeystoreRef ksRef) 
  {
    string msg = null;

    // The guard stops the message lookup from running when FINE output is off.
    if(Logger.IsLoggable(Level.FINE)) 
    {
      msg = Errors.GetText("starting-phase", "construction", CLASS_LOCAL_NAME);
      Logger.Fine(msg);
    }

    if(root != null)
    { 
      if(!BrileRix.Xmlaccess.Xml.Namespace.IsNodeNamed(root, "http://namespace.brilerix.com/amf", ENCRYPT_PARAMS_TAG))
      {
        msg = Errors.GetText("wrong-tag",
                             "ap:" + ENCRYPT_PARAMS_TAG,                   
                             Support.ToString(BrileRix.DOM.NodeSupport.GetPrefix(root)) + ":" + Support.ToString(root.LocalName));
        throw new XmlEncConfigException(msg, root);
      }

      EncParamElem  = root;
      // The method child is looked up in the W3C xenc namespace and the key child in the product
      // namespace. A null result is treated as an absent child.
      EncMethElem   = BrileRix.Xmlaccess.Xml.DOM.GetChildElement(EncParamElem, "http://www.w3.org/2001/04/xmlenc#", ENCRYPT_METHOD_TAG);
      EncKeyElem    = BrileRix.Xmlaccess.Xml.DOM.GetChildElement(EncParamElem, "http://namespace.brilerix.com/amf", "encryptionKey");
    }

    if(EncMethElem != null)
    {
      EncMethod   = EncMethElem.GetAttribute(ALG_ATTR);
    }

    if(EncKeyElem != null)
    {
      EncKey      = new EncryptionKeyHolder(EncKeyElem, ksRef);
    }

    if(Logger.IsLoggable(Level.FINE)) 
    {
      msg = Errors.GetText("format-enc-params", "construction", this);
      Logger.Fine(msg);
    }
  }

  /// <summary>
  /// No XML elements are kept, so any exception Validate throws for such an object carries a null
  /// node.
  /// </summary>
  public EncryptionParameters(string encMethod, EncryptionKeyHolder encKey) 
  {
    EncMethod   = encMethod;
    EncKey      = encKey;
  }

  public virtual void DereferenceObjects(Dereferencer deref)
  {
    string msg = null;
    
    if(Logger.IsLoggable(Level.FINE))
    {
      msg = Errors.GetText("starting-phase", "dereferencing", CLASS_LOCAL_NAME);
      Logger.Fine(msg);
    }

    if(EncKey != null)
    {
      EncKey.DereferenceObjects(deref);
    }

    if(Logger.IsLoggable(Level.FINE))
    {
      msg = Errors.GetText("format-enc-params", "dereferencing", this);
      Logger.Fine(msg);
    }
  }

  /// <summary>
  /// Returns triple DES with no key holder. On its own, such an object fails Validate with
  /// no-encryption-key.
  /// </summary>
  public static EncryptionParameters GetDefaultDefaults()
  {
    return new EncryptionParameters(DEFAULT_ENCRYPT_METHOD, null);
  }

  /// <summary>
  /// Fills only fields that are still null, so values read from XML take priority. defaults must
  /// not be null. A holder taken from defaults is the same object, not a copy.
  /// </summary>
  public virtual void SetNeededDefaults(EncryptionParameters defaults)
  {
    if(EncMethod == null)
    {
      EncMethod = defaults.GetEncryptionMethod();
    }
   
    if(EncKey == null)
    {
      EncKey = defaults.GetEncryptionKeyHolder();
    }
  }

  /// <summary>
  /// Throws XmlEncConfigException at the first problem found. The algorithm and size checks run
  /// only after EncKey.Validate has passed.
  /// </summary>
  public virtual void Validate()
  {
    string msg = null;
    int    method;
    int    keyBits;

    if(Logger.IsLoggable(Level.FINE))
    {
      msg = Errors.GetText("starting-phase", "validation", CLASS_LOCAL_NAME);
      Logger.Fine(msg);
    }

    if(EncKey == null)
    {
      msg = Errors.GetText("no-encryption-key");
      // Points at the key element if there is one, otherwise at the parameters element.
      throw new XmlEncConfigException(msg, EncKeyElem != null ? EncKeyElem : EncParamElem);
    }

    EncKey.Validate();

    method = UNKNOWN;
    // -1 means no size check. Only the three AES URIs set a size, so triple DES and RSA keys are
    // never length-checked.
    keyBits = -1;

    if(EncMethod != null)
    {
      // Matching uses exact string equality, so any URI not listed here stays UNKNOWN and is
      // rejected below.
      if(EncMethod.Equals(DEFAULT_ENCRYPT_METHOD))
      {
        method = DESede;
      }
      else if(EncMethod.Equals(XmlEncConstants.EncryptionMethods.AES_128))
      {
        method = AES;
        keyBits = 128;
      }
      else if(EncMethod.Equals(XmlEncConstants.EncryptionMethods.AES_192))
      {
        method = AES;
        keyBits = 192;
      }
      else if(EncMethod.Equals(XmlEncConstants.EncryptionMethods.AES_256))
      {
        method = AES;
        keyBits = 256;
      }
      else if(EncMethod.Equals(XmlEncConstants.EncryptionMethods.RSA_1_5))
      {
        method = RSA;
      }
    }

    if(method == UNKNOWN)
    {
      msg = Errors.GetText("unsupported-alg", "Encryption", EncMethod);
      throw new XmlEncConfigException(msg, EncMethElem);
    }

    BrileRix.Framework.Security.JKey key = EncKey.GetKey();
    // When no key object is available, the algorithm and size checks are skipped and validation
    // can still pass.
    if(key != null)
    {
      string keyAlg = key.GetAlgorithm();

      bool matching = false;
      // For example, an AES key paired with the tripledes-cbc URI matches none of these branches
      // and throws key-alg-mismatch.
      if("RSA".Equals(keyAlg) && (method == RSA))
      {
        matching = true;
      }
      else if("DESede".Equals(keyAlg) && (method == DESede))
      {
        matching = true;
      }
      else if("AES".Equals(keyAlg) && (method == AES))
      {
        matching = true;
      }

      if(!matching)
      {
        msg = Errors.GetText("key-alg-mismatch", keyAlg, EncMethod);
        throw new XmlEncConfigException(msg, EncParamElem);
      }

      if(keyBits != -1)
      {
        // The size comes from the encoded key bytes. A 24-byte AES key gives 24 * 8 = 192 bits,
        // which passes for aes192-cbc but fails aes128-cbc with key-size-mismatch.
        int sizeInBits = key.GetEncoded().Length * BITS_PER_BYTE;

        if(keyBits != sizeInBits)
        {
          msg = Errors.GetText("key-size-mismatch", "" + sizeInBits, "" + keyBits);
          throw new XmlEncConfigException(msg, EncParamElem);
        }  
      }
    }

    if(Logger.IsLoggable(Level.FINE))
    {
      msg = Errors.GetText("format-enc-params", "validation", this);
      Logger.Fine(msg);
    }
  }

  /// <summary>
  /// Builds a leading NL, then two lines each indented by pre and ending with NL. A null method or
  /// holder is handed to the append helpers unchanged.
  /// </summary>
  public override string ToString() 
  {
    global::System.Text.StringBuilder buf = new global::System.Text.StringBuilder(NL);
    string        pre = "  ";

    Appender.append(Appender.append(Appender.append(Appender.append(buf, pre), "......... Encryption Method: "), GetEncryptionMethod()), NL);
    Appender.append(StringBufferSupport.Append(Appender.append(Appender.append(buf, pre), "..... Encryption Key Holder: "), GetEncryptionKeyHolder()), NL);

    return buf.ToString();
  }
  
  public virtual string GetEncryptionMethod()
  {
    return EncMethod;
  }
  
  public virtual EncryptionKeyHolder GetEncryptionKeyHolder()
  {
    return EncKey;
  }
}
}
