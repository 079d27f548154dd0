/*
 * Wraps an X509Certificate and builds its JPublicKey once in the constructor, so GetPublicKey
 * returns the same wrapper on every call.
 */
using System.Security.Cryptography;
using Microsoft.Web.Services.Security.X509;

namespace BrileRix.Framework.Security.Cert
{
	public class JX509Certificate : JCertificate
	{
		private JPublicKey pk;
		private X509Certificate cert;

		public JX509Certificate(X509Certificate cert) 
		{
			this.cert = cert;
			this.pk = new JPublicKey(cert.PublicKey);
		}

		public X509Certificate Certificate 
		{ get { return cert; }}

		public override JPublicKey GetPublicKey() 
		{
			return pk;
		}

	}
}
