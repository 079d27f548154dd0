using System;

using System.Xml;

using BrileRix.DOM;
using BrileRix.Framework.Security;
using BrileRix.Framework.Security.Cert;
using BrileRix.Logging;
using BrileRix.Security.Util;
using BrileRix.Util;
using BrileRix.Util.Text;

using BrileRix.Xmlaccess.Xml;

namespace BrileRix.Common.MsgSec.XmlEnc
{

    /// <summary>
    /// This class represents the "encryptionKey" configuration information:
    ///
    ///    <!ELEMENT encryptionKey (key?|(keystore cert? alias))>
    ///
    /// The constructor throws only when the element has the wrong name.
    /// Other exceptions are thrown in methods DereferenceObjects() and Validate().
    /// </summary>
    public class EncryptionKeyHolder : KeyHolderBase
    {
        private const String CLASS_LOCAL_NAME = "EncryptionKeyHolder";
        public const String ENCRYPTION_KEY_TAG = "encryptionKey";

        private static readonly String CLASS_NAME
                = "com.brilerix.common.msgsec.xmlenc" + "." + CLASS_LOCAL_NAME;
        private static Logger Logger = Logger.GetLogger(CLASS_NAME);
        private static TextManager Errors = Package.Errors;


        public EncryptionKeyHolder(XmlElement root, KeystoreRef keystoreRef)
                : base(root, keystoreRef)
        {
            String msg = null;
            // A null element is allowed and passed on to the base class; only a present element
            // with the wrong name is rejected here.
            if (root != null)
            {
                if (!Namespace.IsNodeNamed(root,
                        "http://namespace.brilerix.com/amf",
                        ENCRYPTION_KEY_TAG))
                {
                    msg = Errors.GetText("wrong-tag",
                            "ap:" + ENCRYPTION_KEY_TAG.ToString(),
                            NodeSupport.GetPrefix(root).ToString() + ":" + root.LocalName.ToString());
                    throw new XmlEncConfigException(msg, root);
                }
            }

            // The level check avoids building the formatted message when FINER logging is off.
            if (Logger.IsLoggable(Level.FINER))
            {
                Logger.Finer(Fmt("constructing"));
            }
        }


        public override void DereferenceObjects(Dereferencer deref)
        {
            base.DereferenceObjects(deref);

            if (Logger.IsLoggable(Level.FINER))
            {
                Logger.Finer(Fmt("dereferencing"));
            }
        }


        public override void Validate()
        {
            // The base class resolves the key and certificate before they are inspected here.
            base.Validate();

            String msg = null;

            // A private key with a certificate is swapped for the certificate's public key, so a
            // keystore entry holding a key pair still yields the key used to encrypt.
            if ((Key is JPrivateKey) && (GetCert() != null))
            {
                Key = ((JCertificate)GetCert()).GetPublicKey();
            }
            // After the swap, only a public or secret key is accepted; a private key without a
            // certificate is rejected.
            if (!(Key is JPublicKey || Key is JSecretKey))
            {
                msg = Errors.GetText("encryption-key-not-public-or-secret",
                        GetAlias());
                throw new XmlEncConfigException(msg, GetKeyElement());
            }

            if (Logger.IsLoggable(Level.FINER))
            {
                Logger.Finer(Fmt("validation"));
            }
        }


        //------------------------------------------
        // Instance Methods - private
        //------------------------------------------

        /**
         * Returns a formatted string that contains filtered information about this
         * object.  The information is limited to what's useful when "formatted"
         * concatenated with the words "encryption key".
         */
        private String Fmt(String phase)
        {
            return Errors.GetText("format-key", phase,
                                        this, "Encryption");
        }


        /// <summary>
        /// Supplies the encryption-specific text used when a key is given without a keystore.
        /// </summary>
        protected internal override String FmtKeyNeedsKeystoreMsg()
        {
            return Errors.GetText("encryption-key-needs-keystore");
        }
    }
    // End of class EncryptionKeyHolder.

}
