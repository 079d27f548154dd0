// Stand-in for Microsoft.Web.Services.Security.X509SecurityToken of WSE 1.0 (Web Services
// Enhancements), which no package registry serves. Only the members the project calls.
namespace Microsoft.Web.Services.Security
{
    using Microsoft.Web.Services.Security.X509;

    /// <summary>
    /// A security token made of an X.509 certificate; its public key encrypts the session keys.
    /// </summary>
    public class X509SecurityToken
    {
        private X509Certificate certificate;

        public X509SecurityToken(X509Certificate certificate)
        {
            this.certificate = certificate;
        }

        public X509Certificate Certificate
        {
            get { return certificate; }
        }
    }
}
