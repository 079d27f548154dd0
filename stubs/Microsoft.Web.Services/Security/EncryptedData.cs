// Stand-in for Microsoft.Web.Services.Security.EncryptedData of WSE 1.0 (Web Services
// Enhancements), which no package registry serves. Only the members the project calls; the
// encryption work is done by System.Security.Cryptography.Xml.EncryptedXml.
namespace Microsoft.Web.Services.Security
{
    using System;
    using System.Security.Cryptography;
    using System.Security.Cryptography.Xml;
    using System.Xml;

    /// <summary>
    /// An xenc:EncryptedData element: to be made from the element a reference ("#id") names (by
    /// SecurityOutputFilter), or read from a received message and decrypted with its EncryptedKey.
    /// </summary>
    public class EncryptedData
    {
        public const string ElementType = "http://www.w3.org/2001/04/xmlenc#Element";
        public const string ContentType = "http://www.w3.org/2001/04/xmlenc#Content";

        private X509SecurityToken token;
        private string reference;
        private string type = ContentType;
        private string id = "EncryptedContent-" + Guid.NewGuid().ToString();
        private XmlElement element;
        private EncryptedKey encryptedKey;

        /// <summary>
        /// Encrypts, when the message is sent, the element that reference names, with a session
        /// key that the token's certificate encrypts.
        /// </summary>
        public EncryptedData(X509SecurityToken token, string reference)
        {
            this.token = token;
            this.reference = reference;
        }

        /// <summary>
        /// A received xenc:EncryptedData element, whose session key encryptedKey holds.
        /// </summary>
        public EncryptedData(XmlElement element, EncryptedKey encryptedKey)
        {
            this.element = element;
            this.encryptedKey = encryptedKey;
            this.type = element.GetAttribute("Type");
        }

        /// <summary>
        /// Whether the element itself (Element) or only its content (Content, the default) is
        /// encrypted.
        /// </summary>
        public string Type
        {
            get { return type; }
            set { type = value; }
        }

        /// <summary>
        /// The Id of the xenc:EncryptedData element made when the message is sent, which its
        /// DataReference names; a generated one unless set.
        /// </summary>
        public string Id
        {
            get { return id; }
            set { id = value; }
        }

        internal X509SecurityToken Token
        {
            get { return token; }
        }

        internal string Reference
        {
            get { return reference; }
        }

        /// <summary>
        /// Puts the clear data in place of the EncryptedData element. Returns the decrypted element,
        /// or for encrypted content the element that holds it.
        /// </summary>
        public XmlElement Decrypt()
        {
            System.Security.Cryptography.Xml.EncryptedData ed = new System.Security.Cryptography.Xml.EncryptedData();
            ed.LoadXml(element);
            XmlNode parent = element.ParentNode;
            XmlNode previous = element.PreviousSibling;
            using (SymmetricAlgorithm alg = SecurityOutputFilter.NewSymmetricAlgorithm(ed.EncryptionMethod.KeyAlgorithm))
            {
                alg.Key = encryptedKey.DecryptKey();
                EncryptedXml exml = new EncryptedXml(element.OwnerDocument);
                byte[] clear = exml.DecryptData(ed, alg);
                exml.ReplaceData(element, clear);
            }
            if (ElementType.Equals(type))
            {
                XmlNode node = (previous == null) ? parent.FirstChild : previous.NextSibling;
                while (node != null && !(node is XmlElement))
                {
                    node = node.NextSibling;
                }
                return (XmlElement) node;
            }
            return (XmlElement) parent;
        }
    }
}
