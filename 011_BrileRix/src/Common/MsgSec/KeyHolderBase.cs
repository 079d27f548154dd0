using System;
using System.Xml;

using BrileRix.Framework.Security;
using BrileRix.Framework.Security.Cert;
using BrileRix.Security.Util;
using BrileRix.Util;
using BrileRix.Xmlaccess.Xml;

namespace BrileRix.Common.MsgSec
{
	using DOM = BrileRix.Xmlaccess.Xml.DOM;
    /// <summary>
    /// The common part of the key configuration elements (encryptionKey, decryptionKey,
    /// signingKey):
    ///
    ///    <!ELEMENT xxxKey (useKeystore? alias password? cert?)>
    ///
    /// The key is looked up by alias in the keystore that the element names with useKeystore, or
    /// else in the keystore of the enclosing settings. cert names the certificate's alias when it
    /// differs from the key's.
    /// </summary>
    public abstract class KeyHolderBase : KeyHolder
    {
        public const String ALIAS_TAG = "alias";
        public const String CERT_TAG = "cert";
        private const String AMF_NAMESPACE = "http://namespace.brilerix.com/amf";

        protected internal JKey Key = null;

        private XmlElement KeyElem = null;
        private KeystoreRef KsRef = null;
        private Keystore Keystore = null;
        private String Alias = null;
        private String Pwd = null;
        private String CertAlias = null;
        private JX509Certificate Cert = null;
        private JX509Certificate[] CertChain = null;

        protected internal KeyHolderBase(XmlElement root, KeystoreRef keystoreRef)
        {
            KeyElem = root;
            KsRef = keystoreRef;
            if (root != null)
            {
                XmlElement child = DOM.GetChildElement(root, AMF_NAMESPACE, KeystoreRef.USE_KEYSTORE_TAG);
                if (child != null)
                {
                    KsRef = new KeystoreRef(child);
                }
                Alias = ChildText(root, ALIAS_TAG);
                Pwd = ChildText(root, KeyHolder_Constants.PASSWORD_TAG);
                CertAlias = ChildText(root, CERT_TAG);
            }
        }

        private static String ChildText(XmlElement root, String tag)
        {
            XmlElement child = DOM.GetChildElement(root, AMF_NAMESPACE, tag);
            return child == null ? null : DOM.GetText(child).Trim();
        }

        /// <summary>
        /// Finds the keystore that the reference names.
        /// </summary>
        public virtual void DereferenceObjects(Dereferencer deref)
        {
            if (KsRef == null)
            {
                return;
            }
            QName qname = KsRef.GetKeystoreQName();
            Keystore = (Keystore) deref.FindObject(qname);
            if (Keystore == null)
            {
                throw new KeystoreConfigException("No Keystore named \"" + qname.GetFullname() + "\"",
                        KsRef.GetUseKeystoreElem() != null ? (XmlNode) KsRef.GetUseKeystoreElem() : KeyElem);
            }
        }

        /// <summary>
        /// Reads the key, the certificate and its chain from the keystore. Without a private or
        /// secret key under the alias, the certificate's public key is the key.
        /// </summary>
        public virtual void Validate()
        {
            if (Keystore == null)
            {
                throw new KeystoreConfigException(FmtKeyNeedsKeystoreMsg(), KeyElem);
            }
            if (Alias == null || Alias.Length == 0)
            {
                throw new KeystoreConfigException("No <ap:" + ALIAS_TAG + "> given for the key.", KeyElem);
            }
            Keystore.Validate();
            Key = (Pwd == null) ? Keystore.GetKey(Alias) : Keystore.GetKey(Alias, Pwd);
            String certAlias = (CertAlias == null) ? Alias : CertAlias;
            Cert = Keystore.GetCertificate(certAlias);
            CertChain = Keystore.GetCertificateChain(certAlias);
            if (CertChain == null && Cert != null)
            {
                CertChain = new JX509Certificate[] { Cert };
            }
            if (Key == null && Cert != null)
            {
                Key = Cert.GetPublicKey();
            }
            if (Key == null)
            {
                throw new KeystoreConfigException("Keystore \"" + Keystore.GetQName().GetFullname()
                        + "\" holds no key or certificate under the alias \"" + Alias + "\".", KeyElem);
            }
        }

        /// <summary>
        /// The message for a key that is configured without any keystore to read it from.
        /// </summary>
        protected internal abstract String FmtKeyNeedsKeystoreMsg();

        public virtual XmlElement GetKeyElement()
        {
            return KeyElem;
        }

        public virtual JKey GetKey()
        {
            return Key;
        }

        public virtual JX509Certificate GetCert()
        {
            return Cert;
        }

        public virtual JX509Certificate[] GetCertChain()
        {
            return CertChain;
        }

        public virtual Keystore GetKeystore()
        {
            return Keystore;
        }

        public virtual String GetAlias()
        {
            return Alias;
        }

        public virtual String GetPwd()
        {
            return Pwd;
        }

        public override String ToString()
        {
            return "alias=" + Alias + ", keystore=" + (KsRef == null ? null : KsRef.GetKeystorePName());
        }
    }
}
