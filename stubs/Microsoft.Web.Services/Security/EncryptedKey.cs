// Stand-in for Microsoft.Web.Services.Security.EncryptedKey of WSE 1.0 (Web Services Enhancements),
// which no package registry serves. Only the members the project calls. As WSE did, the private
// key that decrypts is found by the key identifier of the encrypting certificate in the
// certificate stores ("My" of the current user, then of the machine).
namespace Microsoft.Web.Services.Security
{
    using System;
    using System.Security.Cryptography;
    using System.Security.Cryptography.Xml;
    using System.Xml;
    using Microsoft.Web.Services.Security.X509;

    /// <summary>
    /// A received xenc:EncryptedKey element: a session key encrypted with the public key of an
    /// X.509 certificate, and the list of the data it encrypts.
    /// </summary>
    public class EncryptedKey
    {
        private XmlElement element;
        private ReferenceList referenceList;
        private byte[] key;

        public EncryptedKey(XmlElement element)
        {
            this.element = element;
            XmlNodeList lists = element.GetElementsByTagName("ReferenceList", SecurityOutputFilter.XencNamespace);
            referenceList = new ReferenceList(lists.Count > 0 ? (XmlElement) lists[0] : null);
        }

        public ReferenceList ReferenceList
        {
            get { return referenceList; }
        }

        /// <summary>
        /// The session key, decrypted with the private key of the certificate that the key
        /// identifier names.
        /// </summary>
        internal byte[] DecryptKey()
        {
            if (key != null)
            {
                return key;
            }
            XmlNodeList ids = element.GetElementsByTagName("KeyIdentifier", SecurityOutputFilter.WsseNamespace);
            if (ids.Count == 0)
            {
                throw new CryptographicException("The EncryptedKey names no key identifier");
            }
            byte[] keyIdentifier = Convert.FromBase64String(ids[0].InnerText.Trim());
            RSA rsa = FindPrivateKey(keyIdentifier, X509CertificateStore.StoreLocation.CurrentUser);
            if (rsa == null)
            {
                rsa = FindPrivateKey(keyIdentifier, X509CertificateStore.StoreLocation.LocalMachine);
            }
            if (rsa == null)
            {
                throw new CryptographicException("No private key found for the certificate with key identifier "
                    + ids[0].InnerText.Trim());
            }
            System.Security.Cryptography.Xml.EncryptedKey ek = new System.Security.Cryptography.Xml.EncryptedKey();
            ek.LoadXml(element);
            bool useOaep = ek.EncryptionMethod != null && EncryptedXml.XmlEncRSAOAEPUrl.Equals(ek.EncryptionMethod.KeyAlgorithm);
            key = EncryptedXml.DecryptKey(ek.CipherData.CipherValue, rsa, useOaep);
            return key;
        }

        private static RSA FindPrivateKey(byte[] keyIdentifier, X509CertificateStore.StoreLocation location)
        {
            X509CertificateStore store = new X509CertificateStore(X509CertificateStore.StoreProvider.System, location, "My");
            try
            {
                if (!store.OpenRead())
                {
                    return null;
                }
            }
            catch (Exception)
            {
                return null;
            }
            foreach (X509Certificate cert in store.FindCertificateByKeyIdentifier(keyIdentifier))
            {
                if (cert.Key != null)
                {
                    return cert.Key;
                }
            }
            return null;
        }
    }
}
