// Stand-in for Microsoft.Web.Services.Security.Security of WSE 1.0 (Web Services Enhancements),
// which no package registry serves. Only the members the project calls.
namespace Microsoft.Web.Services.Security
{
    using System.Collections;

    /// <summary>
    /// The WS-Security header to be written into an outgoing message: the elements (such as
    /// EncryptedData) that SecurityOutputFilter applies.
    /// </summary>
    public class Security
    {
        private ArrayList elements = new ArrayList();

        public ArrayList Elements
        {
            get { return elements; }
        }
    }
}
