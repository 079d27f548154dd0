// Stand-in for Microsoft.Web.Services.Security.SecurityOutputFilter of WSE 1.0 (Web Services
// Enhancements), which no package registry serves. Only the members the project calls; the
// encryption work is done by System.Security.Cryptography.Xml.EncryptedXml (Triple DES session
// keys, transported with RSA PKCS #1 v1.5, as in WSE 1.0).
namespace Microsoft.Web.Services.Security
{
    using System;
    using System.Collections;
    using System.Security.Cryptography;
    using System.Security.Cryptography.Xml;
    using System.Xml;

    /// <summary>
    /// Applies the security elements of an outgoing message: each EncryptedData's element is
    /// encrypted in place, and an xenc:EncryptedKey per certificate goes into the wsse:Security
    /// header, with the list of the data its session key encrypts.
    /// </summary>
    public class SecurityOutputFilter
    {
        internal const string SoapNamespace = "http://schemas.xmlsoap.org/soap/envelope/";
        internal const string WsseNamespace = "http://schemas.xmlsoap.org/ws/2002/07/secext";
        internal const string XencNamespace = "http://www.w3.org/2001/04/xmlenc#";

        public void ProcessMessage(SoapEnvelope envelope)
        {
            Hashtable keysByToken = new Hashtable();
            ArrayList tokens = new ArrayList();
            foreach (object o in envelope.Context.Security.Elements)
            {
                EncryptedData data = o as EncryptedData;
                // Any element that is not an EncryptedData, such as a Signature, is skipped here,
                // so this stub neither signs the message nor writes that element into the header,
                // unlike the WSE filter, which applies signatures from Security.Elements as well.
                if (data == null)
                {
                    continue;
                }
                XmlElement target = FindById(envelope, data.Reference.TrimStart('#'));
                if (target == null)
                {
                    throw new ArgumentException("No element with the id " + data.Reference + " to encrypt");
                }
                ArrayList refs = (ArrayList) keysByToken[data.Token];
                if (refs == null)
                {
                    refs = new ArrayList();
                    keysByToken[data.Token] = refs;
                    tokens.Add(data.Token);
                }
                refs.Add(data);
            }
            foreach (X509SecurityToken token in tokens)
            {
                using (TripleDES sessionKey = TripleDES.Create())
                {
                    XmlElement refList = envelope.CreateElement("xenc", "ReferenceList", XencNamespace);
                    foreach (EncryptedData data in (ArrayList) keysByToken[token])
                    {
                        string id = data.Id;
                        XmlElement target = FindById(envelope, data.Reference.TrimStart('#'));
                        bool content = !EncryptedData.ElementType.Equals(data.Type);
                        EncryptedXml exml = new EncryptedXml(envelope);
                        System.Security.Cryptography.Xml.EncryptedData ed = new System.Security.Cryptography.Xml.EncryptedData();
                        ed.Id = id;
                        ed.Type = content ? EncryptedXml.XmlEncElementContentUrl : EncryptedXml.XmlEncElementUrl;
                        ed.EncryptionMethod = new EncryptionMethod(EncryptedXml.XmlEncTripleDESUrl);
                        ed.CipherData.CipherValue = exml.EncryptData(target, sessionKey, content);
                        EncryptedXml.ReplaceElement(target, ed, content);
                        XmlElement dataRef = envelope.CreateElement("xenc", "DataReference", XencNamespace);
                        dataRef.SetAttribute("URI", "#" + id);
                        refList.AppendChild(dataRef);
                    }
                    XmlElement encKey = envelope.CreateElement("xenc", "EncryptedKey", XencNamespace);
                    XmlElement method = envelope.CreateElement("xenc", "EncryptionMethod", XencNamespace);
                    method.SetAttribute("Algorithm", EncryptedXml.XmlEncRSA15Url);
                    encKey.AppendChild(method);
                    XmlElement keyInfo = envelope.CreateElement("ds", "KeyInfo", SignedXml.XmlDsigNamespaceUrl);
                    XmlElement tokenRef = envelope.CreateElement("wsse", "SecurityTokenReference", WsseNamespace);
                    XmlElement keyId = envelope.CreateElement("wsse", "KeyIdentifier", WsseNamespace);
                    keyId.SetAttribute("ValueType", "wsse:X509v3");
                    keyId.InnerText = Convert.ToBase64String(token.Certificate.GetKeyIdentifier());
                    tokenRef.AppendChild(keyId);
                    keyInfo.AppendChild(tokenRef);
                    encKey.AppendChild(keyInfo);
                    XmlElement cipherData = envelope.CreateElement("xenc", "CipherData", XencNamespace);
                    XmlElement cipherValue = envelope.CreateElement("xenc", "CipherValue", XencNamespace);
                    cipherValue.InnerText = Convert.ToBase64String(EncryptedXml.EncryptKey(sessionKey.Key, token.Certificate.PublicKey, false));
                    cipherData.AppendChild(cipherValue);
                    encKey.AppendChild(cipherData);
                    encKey.AppendChild(refList);
                    EnsureSecurityHeader(envelope).AppendChild(encKey);
                }
            }
        }

        internal static SymmetricAlgorithm NewSymmetricAlgorithm(string uri)
        {
            switch (uri)
            {
                case EncryptedXml.XmlEncTripleDESUrl:
                    return TripleDES.Create();
                case EncryptedXml.XmlEncAES128Url:
                case EncryptedXml.XmlEncAES192Url:
                case EncryptedXml.XmlEncAES256Url:
                    return Rijndael.Create();
                default:
                    throw new CryptographicException("Unsupported encryption method " + uri);
            }
        }

        private static XmlElement FindById(XmlDocument doc, string id)
        {
            foreach (XmlNode node in doc.SelectNodes("//*[@*[local-name()='Id']]"))
            {
                foreach (XmlAttribute attr in node.Attributes)
                {
                    if (attr.LocalName == "Id" && attr.Value == id)
                    {
                        return (XmlElement) node;
                    }
                }
            }
            return null;
        }

        private static XmlElement EnsureSecurityHeader(XmlDocument doc)
        {
            XmlElement envelope = doc.DocumentElement;
            XmlElement header = null;
            foreach (XmlNode node in envelope.ChildNodes)
            {
                if (node is XmlElement && node.LocalName == "Header" && node.NamespaceURI == SoapNamespace)
                {
                    header = (XmlElement) node;
                }
            }
            if (header == null)
            {
                header = doc.CreateElement(envelope.Prefix, "Header", SoapNamespace);
                envelope.InsertBefore(header, envelope.FirstChild);
            }
            foreach (XmlNode node in header.ChildNodes)
            {
                if (node is XmlElement && node.LocalName == "Security" && node.NamespaceURI == WsseNamespace)
                {
                    return (XmlElement) node;
                }
            }
            XmlElement security = doc.CreateElement("wsse", "Security", WsseNamespace);
            header.AppendChild(security);
            return security;
        }
    }
}
