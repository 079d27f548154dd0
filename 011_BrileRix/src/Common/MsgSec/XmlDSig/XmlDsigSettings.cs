/*
 * Reads an XML digital signature settings element into a trust model, a signing keystore reference
 * and signature parameters, but only when its enabled attribute is true. Setup runs in three steps
 * that must come in order. The constructor parses the element. DereferenceObjects then turns the
 * keystore reference into a Keystore and lets the trust model and parameters resolve their own
 * references. Validate checks each part last. When the element is disabled, every field except the
 * flag stays null, both later steps return at once and the getters return null.
 */
using System;
using System.Xml;

using BrileRix.Common.Trust;
using BrileRix.Security.Util;
using BrileRix.Xmlaccess.Xml;
using KeystoreConfigException = BrileRix.Util.KeystoreConfigException;

namespace BrileRix.Common.MsgSec.XmlDSig
{
    /// <summary>
    /// This is the root of the configuration object for XML Digital Signature.
    ///
    /// This object has no concept of how it knows who it belongs to.
    /// Consequently, in order for this object to be useful in actual
    /// message security, it must be used by some other object (such
    /// as a transport-level object or a stack object) that has some
    /// notion of what protocol or context it is used in.
    /// </summary>
    public class XmlDsigSettings : Validatable
    {
        public const String SIGNING_KEYS_TAG = "signingKeys";
        public const String IS_ENABLED_ATTR = "enabled";

        private bool IsEnabledFlag = false;

        private TrustModel TrustModel = null;
        private SignatureParameters DefaultSigParams = null;
        private KeystoreRef SigningKeystoreRef = null;

        private Keystore SigningKeystore = null;
        private XmlElement XmlDsigSettingsElem = null;


        /**
         * @param root        the root is the <xmlDsigSettings> element.
         */
        public XmlDsigSettings(XmlElement root)
        {
            XmlElement child = null;
            String ns = "http://namespace.brilerix.com/amf";

            IsEnabledFlag = XMLHelper.TrueOrFalse(root.GetAttributeNode(IS_ENABLED_ATTR),
                        false);
            if (IsEnabledFlag)
            {
                // The element is kept so that Validate can attach its missing-keystore error to
                // it.
                XmlDsigSettingsElem = root;

                // "trustModel" element.
                child = BrileRix.Xmlaccess.Xml.DOM.GetChildElement(XmlDsigSettingsElem, ns, "trustModel");
                TrustModel = TrustModelFactory.NewTrustModel(child);

                // "signingKeys" element.
                child = BrileRix.Xmlaccess.Xml.DOM.GetChildElement(XmlDsigSettingsElem, ns, XmlDsigSettings.SIGNING_KEYS_TAG);
                if (child != null)
                {
                    child = BrileRix.Xmlaccess.Xml.DOM.GetChildElement(child, ns, "useKeystore");
                }
                // This check covers two cases: no signingKeys element at all, and a signingKeys
                // element without useKeystore. In both, SigningKeystoreRef stays null, no keystore
                // is resolved later, and Validate rejects the settings.
                if (child != null)
                {
                    SigningKeystoreRef = new KeystoreRef(child);
                }

                // "signatureParameters" element.
                child = BrileRix.Xmlaccess.Xml.DOM.GetChildElement(XmlDsigSettingsElem, ns, "signatureParameters");
                if (child != null)
                {
                    // The keystore reference is passed in here, so signingKeys must be parsed
                    // before this point. Moving this block earlier would always hand it null.
                    DefaultSigParams = new SignatureParameters(child, SigningKeystoreRef);
                }

                // Without a signatureParameters element, the built-in defaults object is used as
                // it is. Otherwise the parsed parameters receive it through SetNeededDefaults.
                SignatureParameters defaultDefaults = SignatureParameters.GetDefaultDefaults();
                if (DefaultSigParams == null)
                {
                    DefaultSigParams = defaultDefaults;
                }
                else
                {
                    DefaultSigParams.SetNeededDefaults(defaultDefaults);
                }
            }
            return;
        }


        public virtual void DereferenceObjects(Dereferencer deref)
        {
            if (!IsEnabled())
            {
                return;
            }

            // "signingKeys" element.
            if (SigningKeystoreRef != null)
            {
                QName qname = SigningKeystoreRef.GetKeystoreQName();
                // If the name resolves to an object that is not a Keystore, this cast throws
                // InvalidCastException instead of the configuration error below.
                SigningKeystore = (Keystore)deref.FindObject(qname);
                if (SigningKeystore == null)
                {
                    throw new KeystoreConfigException("No Keystore named \""+qname.GetFullname()+"\"",
                            SigningKeystoreRef.GetUseKeystoreElem());
                }
            }

            TrustModel.DereferenceObjects(deref);

            DefaultSigParams.DereferenceObjects(deref);
            return;
        }


        public virtual void Validate()
        {
            if (!IsEnabled())
            {
                return;
            }

            TrustModel.Validate();

            // SigningKeystore is set only by DereferenceObjects, so calling Validate before it
            // throws here even for a complete configuration.
            if (SigningKeystore != null)
            {
                SigningKeystore.Validate();
            }
            else
            {
                throw new KeystoreConfigException("No Signing Keystore specified.",
                        XmlDsigSettingsElem);
            }

            DefaultSigParams.Validate();
            return;
        }


        public virtual bool IsEnabled()
        {
            return IsEnabledFlag;
        }


        public virtual TrustModel GetTrustModel()
        {
            return TrustModel;
        }


        public virtual SignatureParameters GetDefaultSigParams()
        {
            return DefaultSigParams;
        }


        public virtual KeystoreRef GetSigningKeystoreRef()
        {
            return SigningKeystoreRef;
        }


        public virtual Keystore GetSigningKeystore()
        {
            return SigningKeystore;
        }

    }
    // End of class XmlDsigSettings.

}
