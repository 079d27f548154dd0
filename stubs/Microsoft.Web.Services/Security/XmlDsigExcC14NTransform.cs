// Stand-in for Microsoft.Web.Services.Security.XmlDsigExcC14NTransform of WSE 1.0 (Web Services
// Enhancements), which no package registry serves. The work is done by
// System.Security.Cryptography.Xml.XmlDsigExcC14NTransform.
namespace Microsoft.Web.Services.Security
{
    /// <summary>
    /// Exclusive XML canonicalization, without comments.
    /// </summary>
    public class XmlDsigExcC14NTransform : System.Security.Cryptography.Xml.XmlDsigExcC14NTransform
    {
        public XmlDsigExcC14NTransform() : base()
        {
        }
    }
}
