using BrileRix.Framework.Security.Cert;

namespace BrileRix.Common.Trust
{
	/// <summary>
	/// This most-trusting most-common type of trust model.
	/// <p>
	/// When an AM message is received and authenticated, the trust
	/// model is used against the X509 cert as well as every CA cert in
	/// the cert list to verify that trust has been established and the
	/// message can be accepted.<p>
	/// 
	/// </summary>
	public class TrustModelCAs : TrustModelIDs
	{
		/// <summary>
		/// Keystore setup, dereferencing and validation are all inherited; only the handling of the
		/// chain differs.
		/// </summary>
		internal TrustModelCAs(System.Xml.XmlElement root):base(root)
		{
		}

		/// <summary>
		/// Looks to see if any certificate up the certificate chain of certs
		/// provided can be trusted. This function goes thru each certificate
		/// it is passed, and stops once an approved certificate is found.
		/// It uses the trusted keystore finding a matching public key.
		/// </summary>
		/// <param name="certChain">
		/// The complete cert chain of all certificates that are part of this
		/// message.
		/// </param>
		/// <returns>
		/// TRUE if any cert in the chain is trusted.  FALSE if not.
		/// </returns>
		public override bool IsTrusted(JCertificate[] certChain)
		{
			// Go through all the certificates looking for one that is trusted
			for (int i = 0; i < certChain.Length; i++)
			{
				// The chain is walked from the identity cert at index 0 onward, and the first cert
				// whose public key is in the keystore ends the search. Null entries count as
				// untrusted, and an empty chain returns false.
				JCertificate cert = certChain[i];
				if (IsTrusted(cert))
				{
					// An entry in the cert chain is trusted, thus the entire thing
					// is trusted.
					return true;
				}
			}

			// No cert in the cert chain is trusted.
			return false;
		}
	}
}
