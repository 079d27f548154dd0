// Stand-in for Microsoft.Web.Services.SoapContext of WSE 1.0 (Web Services Enhancements), which no
// package registry serves. Only the members the project calls.
namespace Microsoft.Web.Services
{
    /// <summary>
    /// The processing settings of one SOAP message.
    /// </summary>
    public class SoapContext
    {
        private Microsoft.Web.Services.Security.Security security = new Microsoft.Web.Services.Security.Security();

        public Microsoft.Web.Services.Security.Security Security
        {
            get { return security; }
        }
    }
}
