/*
 * Reads the XML encryption section of the configuration: an enabled flag, references to an
 * encryption keystore and a decryption keystore, and default encryption parameters. The calls must
 * run in order. The constructor records the references, DereferenceObjects turns them into
 * Keystore objects through the Dereferencer, and Validate then requires both keystores and checks
 * them along with the defaults. When the flag is false, the constructor stops at once and both
 * later steps return without doing anything.
 */
using System.Xml;
using BrileRix.Xmlaccess.Xml;
using BrileRix.Security.Util;
using BrileRix.Logging;

namespace BrileRix.Common.MsgSec.XmlEnc
{
public class XmlEncSettings : BrileRix.Security.Util.Validatable
{
  public const string ENCRYPTION_KEYS_TAG      = "encryptionKeys";
  public const string DECRYPTION_KEYS_TAG      = "decryptionKeys";
  public const string IS_ENABLED_ATTR          = "enabled";

  /// <summary>
  /// root must not be null, because its attribute is read first. When the section is disabled, no
  /// other field is set.
  /// </summary>
  public XmlEncSettings(XmlElement root) 
  {
    XmlElement e;

    IsEnabledFlag = XMLHelper.TrueOrFalse(root.GetAttributeNode(IS_ENABLED_ATTR), false);

    if(!IsEnabledFlag)
    {
      return;
    }

    XmlEncSettingsElem = root;

    // Each keystore reference comes from the useKeystore child of encryptionKeys or
    // decryptionKeys. If either level is missing, that reference stays null.
    e = BrileRix.Xmlaccess.Xml.DOM.GetChildElement(XmlEncSettingsElem, "http://namespace.brilerix.com/amf", ENCRYPTION_KEYS_TAG);
    if(e != null)
    {
      e = BrileRix.Xmlaccess.Xml.DOM.GetChildElement(e, "http://namespace.brilerix.com/amf", "useKeystore");
    }

    if(e != null)
    {
      EncryptionKeystoreRef = new KeystoreRef(e);
    }

    e = BrileRix.Xmlaccess.Xml.DOM.GetChildElement(XmlEncSettingsElem, "http://namespace.brilerix.com/amf", DECRYPTION_KEYS_TAG);
    if(e != null)
    { 
      e = BrileRix.Xmlaccess.Xml.DOM.GetChildElement(e, "http://namespace.brilerix.com/amf", "useKeystore");
    }

    if(e != null)
    {
      DecryptionKeystoreRef = new KeystoreRef(e);
    }

    e = BrileRix.Xmlaccess.Xml.DOM.GetChildElement(XmlEncSettingsElem, "http://namespace.brilerix.com/amf", EncryptionParameters.ENCRYPT_PARAMS_TAG);
    if(e != null)
    {
      // The encryption keystore reference is handed to the parameters' key holder. It can be null
      // here when encryptionKeys is absent.
      DefaultEncryptionParams = new EncryptionParameters(e, EncryptionKeystoreRef);
    }

    // From here on, DefaultEncryptionParams is never null while the section is enabled. It holds
    // either the built-in triple DES defaults or the parsed values with their gaps filled from
    // those defaults.
    EncryptionParameters defaults = EncryptionParameters.GetDefaultDefaults();

    if(DefaultEncryptionParams == null)
    {
      DefaultEncryptionParams = defaults;
    }
    else
    {
      DefaultEncryptionParams.SetNeededDefaults(defaults);
    }
  }
   
  /// <summary>
  /// Looks up each keystore by its qualified name. A name with no match throws
  /// KeystoreConfigException pointing at the useKeystore element. This must run before Validate.
  /// </summary>
  public virtual void DereferenceObjects(Dereferencer deref) 
  {
    if(!IsEnabled())
    {
      return;
    }

    BrileRix.Xmlaccess.Xml.QName qn = null;

    if(EncryptionKeystoreRef != null)
    {
      qn = EncryptionKeystoreRef.GetKeystoreQName();
      // If the lookup finds an object of another type, the cast throws InvalidCastException.
      EncryptionKeystore = (Keystore)deref.FindObject(qn);

      if(EncryptionKeystore == null)
      {
        throw new BrileRix.Util.KeystoreConfigException("No Keystore named \"" + BrileRix.Framework.Support.ToString(qn.GetFullname()) + "\"", EncryptionKeystoreRef.GetUseKeystoreElem());
      }
    }

    if(DecryptionKeystoreRef != null)
    {
      qn = DecryptionKeystoreRef.GetKeystoreQName();
      DecryptionKeystore = (Keystore)deref.FindObject(qn);

      if(DecryptionKeystore == null)
      {
        throw new BrileRix.Util.KeystoreConfigException("No Keystore named \"" + BrileRix.Framework.Support.ToString(qn.GetFullname()) + "\"", DecryptionKeystoreRef.GetUseKeystoreElem());
      }
    }

    // No null check is needed because the constructor always sets these parameters when the
    // section is enabled.
    DefaultEncryptionParams.DereferenceObjects(deref);
    return;
   }
     
  /// <summary>
  /// Both keystores are required. A reference that was never given, or never resolved because
  /// DereferenceObjects was skipped, fails here.
  /// </summary>
  public virtual void Validate() 
  {
    if(!IsEnabled())
    {
      return;
    }

    if(EncryptionKeystore != null)
    {
      EncryptionKeystore.Validate();
    }
    else
    {
      throw new BrileRix.Util.KeystoreConfigException("No Encryption Keystore specified.", XmlEncSettingsElem);
    }

    if(DecryptionKeystore != null)
    {
      DecryptionKeystore.Validate();
    }
    else
    {
      throw new BrileRix.Util.KeystoreConfigException("No Decryption Keystore specified.", XmlEncSettingsElem);
    }

    DefaultEncryptionParams.Validate();
  }
  
  public virtual bool IsEnabled() 
  {
    return IsEnabledFlag;
  }
  
  public virtual EncryptionParameters GetDefaultEncryptionParams()
  {
    return DefaultEncryptionParams;
  }
  
  public virtual KeystoreRef GetEncryptionKeystoreRef()
  {
    return EncryptionKeystoreRef;
  }
  
  public virtual Keystore GetEncryptionKeystore()
  {
    return EncryptionKeystore;
  }
  
  public virtual KeystoreRef GetDecryptionKeystoreRef()
  {
    return DecryptionKeystoreRef;
  }
  
  public virtual Keystore GetDecryptionKeystore()
  {
    return DecryptionKeystore;
  }
   
  /// <summary>
  /// These fields are filled in two stages: the flag, the Ref fields and the defaults by the
  /// constructor, and the Keystore fields by DereferenceObjects.
  /// </summary>
  private bool         IsEnabledFlag;
  private EncryptionParameters   DefaultEncryptionParams;
  private KeystoreRef      EncryptionKeystoreRef;
  private Keystore EncryptionKeystore;
  private KeystoreRef      DecryptionKeystoreRef;
  private Keystore DecryptionKeystore;
  private XmlElement       XmlEncSettingsElem;
}
}
