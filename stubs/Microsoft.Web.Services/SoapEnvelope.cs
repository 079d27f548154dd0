// Stand-in for Microsoft.Web.Services.SoapEnvelope of WSE 1.0 (Web Services Enhancements), which no
// package registry serves. Only the members the project calls.
namespace Microsoft.Web.Services
{
    using System.Xml;

    /// <summary>
    /// A SOAP message as an XML document, with its processing settings.
    /// </summary>
    public class SoapEnvelope : XmlDocument
    {
        private SoapContext context = new SoapContext();

        public SoapEnvelope()
        {
            PreserveWhitespace = true;
        }

        public SoapContext Context
        {
            get { return context; }
        }
    }
}
