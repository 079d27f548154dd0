// Stand-in for Microsoft.Web.Services.Security.SignedXml of WSE 1.0 (Web Services Enhancements),
// which no package registry serves. Only the members the project calls; the signature work is done
// by System.Security.Cryptography.Xml.SignedXml.
namespace Microsoft.Web.Services.Security
{
    using System.Xml;

    /// <summary>
    /// An XML signature over elements of a SOAP message, which references them by their Id or
    /// wsu:Id attribute.
    /// </summary>
    public class SignedXml : System.Security.Cryptography.Xml.SignedXml
    {
        public SignedXml() : base()
        {
        }

        public SignedXml(XmlDocument document) : base(document)
        {
        }

        /// <summary>
        /// The element whose Id attribute (in no namespace or in any other, such as wsu:Id) has
        /// the given value; null when none has.
        /// </summary>
        public override XmlElement GetIdElement(XmlDocument document, string idValue)
        {
            if (document == null || idValue == null)
            {
                return null;
            }
            foreach (XmlNode node in document.SelectNodes("//*[@*[local-name()='Id' or local-name()='id' or local-name()='ID']]"))
            {
                foreach (XmlAttribute attr in node.Attributes)
                {
                    if ((attr.LocalName == "Id" || attr.LocalName == "id" || attr.LocalName == "ID") && attr.Value == idValue)
                    {
                        return (XmlElement) node;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// The computed ds:Signature element, owned by the given document.
        /// </summary>
        public XmlElement GetXml(XmlDocument document)
        {
            return (XmlElement) document.ImportNode(GetXml(), true);
        }
    }
}
