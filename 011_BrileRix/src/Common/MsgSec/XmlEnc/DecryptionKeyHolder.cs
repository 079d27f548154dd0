using System;
using System.Xml;

using BrileRix.DOM;
using BrileRix.Framework.Security;
using BrileRix.Logging;
using BrileRix.Security.Util;
using BrileRix.Util;
using BrileRix.Util.Text;
using BrileRix.Xmlaccess.Xml;

namespace BrileRix.Common.MsgSec.XmlEnc
{

    /// <summary>
    /// This class represents the "decryptionKey" configuration information:
    ///
    ///    <!ELEMENT decryptionKey (key?|(keystore cert? alias))>
    ///
    /// The constructor throws only when the element has the wrong name.
    /// Other exceptions are thrown in methods DereferenceObjects() and Validate().
    /// </summary>
    public class DecryptionKeyHolder : KeyHolderBase
    {
        private const String CLASS_LOCAL_NAME = "DecryptionKeyHolder";
        public const String DECRYPTION_KEY_TAG = "decryptionKey";

        private static readonly String CLASS_NAME
                = "com.brilerix.common.msgsec.xmlenc" + "." + CLASS_LOCAL_NAME;
        private static Logger Logger = Logger.GetLogger(CLASS_NAME);
        private static TextManager Errors = Package.Errors;


        public DecryptionKeyHolder(XmlElement root, KeystoreRef keystoreRef)
                : base(root, keystoreRef)
        {
            String msg = null;
            // A null element is allowed and passed on to the base class; only a present element
            // with the wrong name is rejected here.
            if (root != null)
            {
                if (!Namespace.IsNodeNamed(root,
                        "http://namespace.brilerix.com/amf",
                        DECRYPTION_KEY_TAG))
                {
                    msg = Errors.GetText("wrong-tag",
                            "ap:" + DECRYPTION_KEY_TAG.ToString(),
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
            // The base class resolves and checks the key first, so Key is set before its kind is
            // tested here.
            base.Validate();

            String msg = null;

            // Decryption needs the private half of a key pair or a shared secret; a public key
            // alone cannot decrypt.
            if (!(Key is JPrivateKey || Key is JSecretKey))
            {
                msg = Errors.GetText("decryption-key-not-private-or-secret",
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
         * concatenated with the words "decryption key".
         */
        private String Fmt(String phase)
        {
            // The error text is looked up under "format-key" with this phase, the holder and the
            // word "Decryption".
            return Errors.GetText("format-key", phase,
                                        this, "Decryption");
        }


        protected internal override String FmtKeyNeedsKeystoreMsg()
        {
            return Errors.GetText("decryption-key-needs-keystore");
        }
    }
    // End of class DecryptionKeyHolder.

}
