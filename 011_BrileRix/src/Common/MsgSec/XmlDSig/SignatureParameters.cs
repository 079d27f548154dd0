using System;
using System.Xml;

using BrileRix.Security.Util;
using BrileRix.Xmlaccess.Xml;

namespace BrileRix.Common.MsgSec.XmlDSig
{
	using DOM = BrileRix.Xmlaccess.Xml.DOM;
    /// <summary>
    /// The "signatureParameters" configuration: the key that signs. The expected order is
    /// construct, SetNeededDefaults, DereferenceObjects, then Validate.
    ///
    ///    <!ELEMENT signatureParameters (signingKey?)>
    /// </summary>
    public class SignatureParameters
    {
        public const String SIGNATURE_PARAMS_TAG = "signatureParameters";

        private SigningKeyHolder SigningKey = null;
        private XmlElement SigParamsElem = null;

        /// <summary>
        /// Without a signingKey element, the key comes from the defaults (SetNeededDefaults); with
        /// none there either, Validate refuses the parameters.
        /// </summary>
        public SignatureParameters(XmlElement root, KeystoreRef ksRef)
        {
            if (root != null)
            {
                if (!Namespace.IsNodeNamed(root, "http://namespace.brilerix.com/amf", SIGNATURE_PARAMS_TAG))
                {
                    throw new XmlDsigConfigException("Expecting an <ap:" + SIGNATURE_PARAMS_TAG + "> element, got <"
                            + root.Name + ">.", root);
                }
                SigParamsElem = root;
                XmlElement keyElem = DOM.GetChildElement(root, "http://namespace.brilerix.com/amf",
                        SigningKeyHolder.SIGNING_KEY_TAG);
                if (keyElem != null)
                {
                    SigningKey = new SigningKeyHolder(keyElem, ksRef);
                }
            }
        }

        private SignatureParameters(SigningKeyHolder signingKey)
        {
            SigningKey = signingKey;
        }

        /// <summary>
        /// Built-in defaults: no key.
        /// </summary>
        public static SignatureParameters GetDefaultDefaults()
        {
            return new SignatureParameters((SigningKeyHolder) null);
        }

        /// <summary>
        /// Only fills fields that are still null.
        /// </summary>
        public virtual void SetNeededDefaults(SignatureParameters defaults)
        {
            if (SigningKey == null)
            {
                SigningKey = defaults.GetSigningKeyHolder();
            }
        }

        public virtual void DereferenceObjects(Dereferencer deref)
        {
            if (SigningKey != null)
            {
                SigningKey.DereferenceObjects(deref);
            }
        }

        public virtual void Validate()
        {
            if (SigningKey == null)
            {
                throw new XmlDsigConfigException("No <ap:" + SigningKeyHolder.SIGNING_KEY_TAG + "> given for signing.",
                        SigParamsElem);
            }
            SigningKey.Validate();
        }

        public virtual SigningKeyHolder GetSigningKeyHolder()
        {
            return SigningKey;
        }
    }
}
