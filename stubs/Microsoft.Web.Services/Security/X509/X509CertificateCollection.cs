// Stand-in for Microsoft.Web.Services.Security.X509.X509CertificateCollection of WSE 1.0 (Web
// Services Enhancements), which no package registry serves. Only the members the project calls.
namespace Microsoft.Web.Services.Security.X509
{
    using System.Collections;

    /// <summary>
    /// A list of certificates, as a certificate store returns them.
    /// </summary>
    public class X509CertificateCollection : CollectionBase
    {
        public X509Certificate this[int index]
        {
            get { return (X509Certificate) List[index]; }
        }

        public int Add(X509Certificate certificate)
        {
            return List.Add(certificate);
        }
    }
}
