// Stand-in for Microsoft.Web.Services.Security.Reference of WSE 1.0 (Web Services Enhancements),
// which no package registry serves. The work is done by System.Security.Cryptography.Xml.Reference.
namespace Microsoft.Web.Services.Security
{
    /// <summary>
    /// A ds:Reference to a signed element ("#id").
    /// </summary>
    public class Reference : System.Security.Cryptography.Xml.Reference
    {
        public Reference(string uri) : base(uri)
        {
        }
    }
}
