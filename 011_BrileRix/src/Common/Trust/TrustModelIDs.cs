using BrileRix.Security.Util;
using BrileRix.Framework;
using BrileRix.Xmlaccess.Xml;
using BrileRix.Framework.Security;
using BrileRix.Framework.Misc;
using BrileRix.Framework.Security.Cert;
using System.Xml;
using Dereferencer = BrileRix.Security.Util.Dereferencer;
using Keystore = BrileRix.Security.Util.Keystore;
using KeystoreRef = BrileRix.Security.Util.KeystoreRef;
using Validatable = BrileRix.Security.Util.Validatable;

namespace BrileRix.Common.Trust
{
	/// <summary>
	/// This type of trust model is based on the identity key of the
	/// sender.
	/// 
	/// When an AM message is received and authenticated, the trust
	/// model checks the public key of the identity cert, which is the
	/// first cert of the chain.
	/// 
	/// If that key is found in the trusted keystore, the AM message
	/// is considered to be trusted.
	/// 
	/// Otherwise, the AM message is not trusted.
	/// </summary>
	public class TrustModelIDs : TrustModel, Validatable
	{

		//
		// Fields.  (Note: accessible from the sub-classes.)
		//

		protected internal KeystoreRef TrustedKeystoreRef = null;
		protected internal Keystore TrustedKeystore = null;
		protected internal XmlElement TrustModelElem;

		//
		// Implementation.
		//

		internal TrustModelIDs(XmlElement root)
		{
			// Kept so Validate can attach its configuration error to this trustModel element.
			TrustModelElem = root;

			// Set up the KeystoreRef, if a keystore is referenced.
			XmlElement useKeystoreElem = BrileRix.Xmlaccess.Xml.DOM.GetChildElement(TrustModelElem, "http://namespace.brilerix.com/amf", "useKeystore");
			// Without a useKeystore child no ref is made, so DereferenceObjects leaves
			// TrustedKeystore null and Validate later throws.
			if (useKeystoreElem != null)
			{
				TrustedKeystoreRef = new KeystoreRef(useKeystoreElem);
			}
		}
	
		public virtual Keystore GetTrustedKeystore()
		{
			return TrustedKeystore;
		}
	
		public virtual void DereferenceObjects(Dereferencer deref)
		{

			// Reference the keystore, if this trust model needs one.
			if (TrustedKeystoreRef != null)
			{
				QName keystoreQName = TrustedKeystoreRef.GetKeystoreQName();
				if (keystoreQName != null)
				{
					// The found object is cast to Keystore, so an object of another type under
					// that name fails the cast instead of reaching the check below.
					TrustedKeystore = (Keystore) (deref.FindObject(keystoreQName));
					if (TrustedKeystore == null)
					{
						throw new TrustModelConfigException("There is no Keystore named \"" + BrileRix.Framework.Support.ToString(keystoreQName.GetFullname()) + "\" in your configuration.", TrustedKeystoreRef.GetUseKeystoreElem());
					}
				}
			}
		}
	
		/// <summary>
		/// Validate this trust model.
		/// </summary>
		public virtual void Validate()
		{
			// Validate the keystore.
			if (TrustedKeystore != null)
			{
				TrustedKeystore.Validate();
			}
			else
			{
				// Trusting by identity key needs a keystore, so a missing one is a configuration
				// error rather than a silent "trust nothing".
				throw new TrustModelConfigException("No Trusted Certificate Keystore specified.", TrustModelElem);
			}
		}
	
		public virtual bool IsTrusted(JCertificate[] certChain)
		{
	
			// A null or empty chain has no identity cert, so nothing is trusted.
			if ((certChain == null) || (certChain.Length == 0))
			{
				return false;
			}

			// We're only interested in the identity cert.
			return IsTrusted(certChain[0]);
		}
	
		public virtual bool IsTrusted(JCertificate cert)
		{
	
			if (cert == null)
			{
				return false;
			}

			// We're only interested in the identity cert.
			return IsTrusted(cert.GetPublicKey());
		}
	
		public virtual bool IsTrusted(JPublicKey pubKey)
		{
	
			// Expects DereferenceObjects and Validate to have run first, so that TrustedKeystore
			// is set for the lookup below.
			if (pubKey == null)
			{
				return false;
			}

			// Does this pubkey exist in the trusted keystore?
			return TrustedKeystore.ContainsCert(pubKey);
		}
	}
}
