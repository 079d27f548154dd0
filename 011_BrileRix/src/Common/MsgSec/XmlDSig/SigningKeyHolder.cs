using System;
using System.Xml;

using BrileRix.Framework.Security;
using BrileRix.Security.Util;
using BrileRix.Xmlaccess.Xml;

namespace BrileRix.Common.MsgSec.XmlDSig
{
    /// <summary>
    /// This class represents the "signingKey" configuration information: the private key that
    /// signs, with the certificate (and its public key) that goes into the signature.
    /// </summary>
    public class SigningKeyHolder : KeyHolderBase
    {
        public const String SIGNING_KEY_TAG = "signingKey";

        public SigningKeyHolder(XmlElement root, KeystoreRef keystoreRef)
                : base(root, keystoreRef)
        {
            if (root != null && !Namespace.IsNodeNamed(root, "http://namespace.brilerix.com/amf", SIGNING_KEY_TAG))
            {
                throw new XmlDsigConfigException("Expecting an <ap:" + SIGNING_KEY_TAG + "> element, got <"
                        + root.Name + ">.", root);
            }
        }

        /// <summary>
        /// Signing needs the private half of a key pair.
        /// </summary>
        public override void Validate()
        {
            base.Validate();
            if (!(Key is JPrivateKey))
            {
                throw new XmlDsigConfigException("The signing key \"" + GetAlias() + "\" is not a private key.",
                        GetKeyElement());
            }
        }

        public virtual JPrivateKey GetPrivateKey()
        {
            return (JPrivateKey) Key;
        }

        public virtual JPublicKey GetPublicKey()
        {
            return GetCert() == null ? null : GetCert().GetPublicKey();
        }

        protected internal override String FmtKeyNeedsKeystoreMsg()
        {
            return "A signing key needs a keystore (<ap:signingKeys><ap:useKeystore>).";
        }
    }
}
