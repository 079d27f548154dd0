/*
 * Abstract base for certificate wrappers, requiring only access to the certificate's public key.
 */
namespace BrileRix.Framework.Security.Cert
{
	public abstract class JCertificate
	{
		public abstract JPublicKey GetPublicKey();
	}
}
