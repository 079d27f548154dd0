using System;
using BrileRix.Logging;
using BrileRix.Xmlaccess.Utils;
using BrileRix.Common.MsgSec.XmlDSig;
using BrileRix.Util.Text;
using BrileRix.Framework.Lang;
using BrileRix.Util;
using BrileRix.Framework.Security.Cert;

namespace BrileRix.AgentSec.MsgSec.XMLDSig.DotNet {
	/// <summary>
	/// This SignatureVerifier is responsible for verifying signatures.
	/// Please note, an instance per signature is expected to be created.
	/// </summary>
	public class SignatureVerifier:SigHolder {

		private const string REF_TAG  = "Reference";
		private const string URI_ATTR = "URI";
		private static readonly string NL = JSystem.GetProperty("line.separator");
		private static readonly string CLASS_NAME =  "com.brilerix.agent.msgsec.xmldsig.dotnet" + ".SignatureVerifier";
		private static Logger Logger = Logger.GetLogger(SignatureVerifier.CLASS_NAME);
		private static TextManager Errors = Package.Errors;

		// state codes definitions
		private const int UNPREPARED	= 0;
		/// <summary>
		/// The states must stay in ascending order, because the getters and Verify compare them
		/// with "&lt;".
		/// </summary>
		private const int PREPARED		= 1;
		private const int KEYFOUND		= 2;
		private const int VERIFIED		= 3;

		/***************************************************************************
		************************Instance fields definition/init*********************
		***************************************************************************/      
		private int State = SignatureVerifier.UNPREPARED;

		/// <summary>
		/// This is the owner document of the signature element. Verify resolves "#id" references
		/// against it.
		/// </summary>
		private System.Xml.XmlDocument          Doc;
		private System.Xml.XmlElement          	SigElem;

		/// <summary>
		/// ElemRefs holds the resolved elements, while AttachmentRefs holds the raw "cid:" URI
		/// strings.
		/// </summary>
		private BrileRix.Framework.Util.IJSet	ElemRefs;
		private BrileRix.Framework.Util.IJSet	AttachmentRefs;

		/// <summary>
		/// Element 0 is the signer's certificate. The field stays null when KeyInfo carried no
		/// certificate.
		/// </summary>
		private BrileRix.Framework.Security.Cert.JX509Certificate[] SigningCertChain;		
		private BrileRix.Framework.Security.JPublicKey       		  SigningKey;

		private bool                      SigOK;

		/// <summary>
		/// This is the key handed to CheckSignature. It is first filled from an RSAKeyValue clause
		/// and then replaced by the certificate's key when a certificate was found.
		/// </summary>
		private System.Security.Cryptography.AsymmetricAlgorithm asymmetricKey = null;

		/// <summary>
		/// Every Reference URI is classified here. An XPointer URI, or one starting with neither
		/// "#" nor "cid:", aborts construction. A missing URI attribute reads as an empty string
		/// and so also aborts.
		/// </summary>
		public SignatureVerifier(System.Xml.XmlElement sigElem) {
			string methodName = null;

			// save the signature first
			this.SigElem = sigElem;
			this.Doc = sigElem.OwnerDocument;

			// prepare the lists of element and attachment references
			this.ElemRefs = new BrileRix.Framework.Util.JHashSet();
			this.AttachmentRefs = new BrileRix.Framework.Util.JHashSet();

			// This searches all descendants, so References anywhere under the signature element
			// are collected.
			System.Xml.XmlNodeList refs = sigElem.GetElementsByTagName(SignatureVerifier.REF_TAG, "http://www.w3.org/2000/09/xmldsig#");
			int refsQty = -1;
			if(refs != null) {
				refsQty = refs.Count;
			}
			// Having no references is only logged. The sets stay empty and Covers then always
			// returns false.
			if(refsQty <= 0) {
				methodName = Errors.GetText("no-refs");
				Logger.Fine(methodName);
			}

			// go through each ref element of this signature element
			for(int i = 0; i < refsQty; i++) {
				System.Xml.XmlElement refElem = (System.Xml.XmlElement) refs.Item(i);

				// get the reference attribute of this element
				// the most important thing here is that this reference can be potentially both - element and attachment type
				// so we have to be very flexible with it
				// we support the following types
				//		#element-reference
				//		cid:attachment_id1

				string refURI = refElem.GetAttribute(URI_ATTR);
				
				// we do not support XPointer references currently
				if(SignatureVerifier.IsXPointerRef(refURI)) {
					methodName = Errors.GetText("unsupported-ref-type", refURI);
					throw new BrileRix.Common.MsgSec.XmlDSig.XmlDsigRuntimeException(methodName);
				}

				// The XPointer test must stay before this one, because a "#xpointer(...)" URI also
				// starts with "#" and would otherwise be taken as an element id.
				if(SignatureVerifier.IsElemRef(refURI)) {
					//first check if the element can be referenced by the id
					Microsoft.Web.Services.Security.SignedXml refSignedXml = new Microsoft.Web.Services.Security.SignedXml();
					// The leading "#" is dropped, so "#body" is looked up as "body".
					String id = refURI.Substring(1);
					System.Xml.XmlElement referencedElement = refSignedXml.GetIdElement(this.Doc, id);
					// An unresolved id is only logged, so nodes under it are not reported as
					// covered.
					if(referencedElement != null){
						this.ElemRefs.Add(referencedElement);
					} else {
						if(Logger.IsLoggable(Level.FINE)){
							methodName = Errors.GetText("unfound-ref-uri", refURI);
							Logger.Fine(methodName);
						}
					}
				} else if(SignatureVerifier.IsAttachmentRef(refURI)) {
					// save this attachment ref into the set of non-elem refs
					this.AttachmentRefs.Add(refURI);
				} else {
					methodName = Errors.GetText("unsupported-ref-type", refURI);
					throw new BrileRix.Common.MsgSec.XmlDSig.XmlDsigRuntimeException(methodName);
				}
			}
		}

		/// <summary>
		/// Returns the certificate associated with this signature
		/// </summary>
		/// <returns>certificate associated with this signature</returns>
		public virtual JX509Certificate GetCertificate() {
			// This throws until FindSigningKey has run. It returns null when the key came from a
			// bare RSAKeyValue.
			if(this.State < SignatureVerifier.KEYFOUND){
				throw new System.InvalidOperationException("getCertificate() seems to be called before findSigningKey()");
			}
			if((this.SigningCertChain == null || this.SigningCertChain.Length == 0)){
				return null;
			}

			return this.SigningCertChain[0];
		}

		/// <summary>
		/// Returns the certificate chain associated with this signature
		/// </summary>
		/// <returns>certificate associated with this signature</returns>        
		public virtual JX509Certificate[] GetCertificateChain() {
			// This returns null when no certificate was present in KeyInfo.
			if(this.State < SignatureVerifier.KEYFOUND) {
				throw new System.InvalidOperationException("getCertificate() seems to be called before findSigningKey()");
			}
			return this.SigningCertChain;
		}

		/// <summary>
		/// Reports the public key as it is reported in the XML element.
		/// Should be called only after the findSigningKey() has been called.
		/// </summary>
		/// <returns>public key as present in the signature element</returns>
		public virtual BrileRix.Framework.Security.JPublicKey GetPublicKey() {
			if(this.State < SignatureVerifier.KEYFOUND) {
				throw new System.InvalidOperationException("getPublicKey() seems to be called before findSigningKey()");
			}
			return this.SigningKey;
		}

		/// <summary>
		/// Returns the overall signature element for this signature.
		/// </summary>
		/// <returns>the signature library specific signature element</returns>
		public virtual System.Xml.XmlElement GetSignatureElement() {
			return this.SigElem;
		}

		/// <summary>
		/// Returns the signature algorithm type coming from the SignaturMethod
		/// element of this signature.
		/// Returns null if there is no SignatureMethod/@Algorithm.
		/// </summary>
		/// <returns>URI for the signature algorithm type</returns>
		public virtual string GetSignatureMethod() {
			// This returns null only when the element is absent. A missing Algorithm attribute
			// yields an empty string.
			System.Xml.XmlElement sigMethodElem =
				SignatureVerifier.GetSingleElementByNameNS(this.SigElem, "http://www.w3.org/2000/09/xmldsig#", "SignatureMethod");
			if(sigMethodElem == null) return null;
			return sigMethodElem.GetAttribute("Algorithm");
		}

		/// <summary>
		/// Returns the signature algorithm type coming from the element canonicalizationk
		/// element of this signature.
		/// Returns null if there is no CanonicalizationMethod/@Algorithm.
		/// </summary>
		/// <returns>URI for the signature algorithm type</returns>
		public virtual string GetCanonicalizationMethod() {
			System.Xml.XmlElement elmCanonicalizationMethod = SignatureVerifier.GetSingleElementByNameNS(this.SigElem, "http://www.w3.org/2000/09/xmldsig#", "CanonicalizationMethod");
			if(elmCanonicalizationMethod == null) return null;
			return elmCanonicalizationMethod.GetAttribute("Algorithm");
		}

		// a helper method to find an element with a specified namespace/name.
		// it searches the specified element subtree using the 'getElementsByTagName()' method of the DOM API.
		// if there are no matching elements null is returned
		private static System.Xml.XmlElement GetSingleElementByNameNS(System.Xml.XmlElement start, string ns, string elName) {
			// The whole subtree is searched and the first match in document order wins.
			System.Xml.XmlNodeList els = start.GetElementsByTagName(elName, ns);
			if(els == null || els.Count == 0) return null;
			return (System.Xml.XmlElement) els.Item(0);
		}

		/// <summary>
		/// Checks whether this signature covers the provided node.
		/// </summary>
		/// <param name="nh">node holder which holds an instance implementing a specific object model</param>
		/// <returns>true if the signature covers this node, false otherwise</returns>
		public virtual bool Covers(NodeHolder nh) {
			// extract the node instance - this is the actual node for e.g. XML DOM nh implementation
			System.Xml.XmlNode node = nh.GetNode();
			
			// A node counts as covered if it lies within any resolved referenced element, as
			// NodeHolder.Contains judges.
			for(BrileRix.Framework.Util.IJIterator iter = this.ElemRefs.Iterator(); iter.HasNext();) {
				System.Xml.XmlElement refEl = (System.Xml.XmlElement) iter.Next();
				if(NodeHolder.Contains(refEl, node)) {
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Checks whether this signature covers the provided attachment.
		/// </summary>
		/// <param name="ah">attachment holder</param>
		/// <returns>true if the signature covers this attachment, false otherwise</returns>
		public virtual bool Covers(AttachmentHolder ah) {
			return false;
		}

		//___________________________________________--definition helper methods__________________________________
		// returns true if this is an xpointer reference
		private static bool IsXPointerRef(string refURI){
			// Only this prefix test ignores case. The "#" and "cid:" tests are case-sensitive.
			if(refURI.ToLower().StartsWith("#xpointer")){
				return true;
			} else {
				return false;
			}
		}

		// returns true if this is an element reference
		private static bool IsElemRef(string refURI) {
			return refURI.StartsWith("#");
		}

		// returns true if this is an attachment (cid:) reference
		private static bool IsAttachmentRef(string refURI) {
			return refURI.StartsWith("cid:");
		}

		/// <summary>
		/// Verifies the signature value over its references with the key that the signature's
		/// KeyInfo carries. Returns false when the value does not match.
		/// </summary>
		public virtual bool CheckSigValue() {
			// The order is fixed, since Verify throws unless FindSigningKey has reached KEYFOUND.
			// A false result means the value did not match, while a missing key throws instead.
			this.Prepare();
			this.FindSigningKey();
			this.Verify();
			return this.SigOK;
		}

		/// <summary>
		/// Prepare internal structures for the verification
		/// </summary>
		private void Prepare(){
			string methodName = null;
			bool fineLoggable = Logger.IsLoggable(Level.FINE);

			// Preparing only advances the state.
			this.State = SignatureVerifier.PREPARED;
		}

		/// <summary>
		/// Finds the key to be used in signature verification.
		/// </summary>
		private void FindSigningKey() {
			System.Security.Cryptography.Xml.KeyInfo keyInfo = new System.Security.Cryptography.Xml.KeyInfo();
			System.Xml.XmlElement keyInfoElem = SignatureVerifier.GetSingleElementByNameNS(this.SigElem, "http://www.w3.org/2000/09/xmldsig#", "KeyInfo");
			if(keyInfoElem == null) {
				throw new BrileRix.Common.MsgSec.XmlDSig.XmlDsigRuntimeException(Errors.GetText("no-key-info"));
			}
			keyInfo.LoadXml(keyInfoElem);
			// The first certificate is the signer's; the others are only offered as its issuers.
			System.Security.Cryptography.X509Certificates.X509Certificate2 signer = null;
			System.Security.Cryptography.X509Certificates.X509Chain path = new System.Security.Cryptography.X509Certificates.X509Chain();
			// Revocation is not consulted while building the path.
			path.ChainPolicy.RevocationMode = System.Security.Cryptography.X509Certificates.X509RevocationMode.NoCheck;
			foreach(System.Security.Cryptography.Xml.KeyInfoClause clause in keyInfo) {
				if(clause is System.Security.Cryptography.Xml.KeyInfoX509Data) {
					foreach(System.Security.Cryptography.X509Certificates.X509Certificate c in ((System.Security.Cryptography.Xml.KeyInfoX509Data) clause).Certificates) {
						// The first certificate across all X509Data clauses becomes the signer,
						// whichever clause holds it.
						if(signer == null) {
							signer = new System.Security.Cryptography.X509Certificates.X509Certificate2(c);
						} else {
							path.ChainPolicy.ExtraStore.Add(new System.Security.Cryptography.X509Certificates.X509Certificate2(c));
						}
					}
				} else if(clause is System.Security.Cryptography.Xml.RSAKeyValue && this.asymmetricKey == null) {
					// Only the first RSAKeyValue is kept.
					this.asymmetricKey = ((System.Security.Cryptography.Xml.RSAKeyValue) clause).Key;
				}
			}
			// The chain is the signer's certificate and the issuers it really chains to: it ends at
			// the first certificate that its issuer's key does not verify, and before an issuer
			// that is no CA. Without a certificate it stays null, so the trust model judges the bare key.
			if(signer != null) {
				// Issuers are also looked up in the personal stores, as Windows' chain engine does.
				foreach(System.Security.Cryptography.X509Certificates.StoreLocation where in new System.Security.Cryptography.X509Certificates.StoreLocation[] { System.Security.Cryptography.X509Certificates.StoreLocation.CurrentUser, System.Security.Cryptography.X509Certificates.StoreLocation.LocalMachine }) {
					// With OpenExistingOnly, a store that does not exist raises
					// CryptographicException, and that location is skipped.
					System.Security.Cryptography.X509Certificates.X509Store personal = new System.Security.Cryptography.X509Certificates.X509Store(System.Security.Cryptography.X509Certificates.StoreName.My, where);
					try {
						personal.Open(System.Security.Cryptography.X509Certificates.OpenFlags.ReadOnly | System.Security.Cryptography.X509Certificates.OpenFlags.OpenExistingOnly);
						path.ChainPolicy.ExtraStore.AddRange(personal.Certificates);
						personal.Close();
					} catch(System.Security.Cryptography.CryptographicException) {
					}
				}
				// The overall result of Build is not used. Only the per-element statuses below
				// decide how much of the path is kept.
				path.Build(signer);
				System.Collections.ArrayList chain = new System.Collections.ArrayList();
				foreach(System.Security.Cryptography.X509Certificates.X509ChainElement link in path.ChainElements) {
					// An issuer flagged InvalidBasicConstraints is left out and ends the chain.
					// The signer at index 0 is never dropped for this, since the test needs a
					// certificate already in the list.
					if(chain.Count > 0 && System.Array.Exists(link.ChainElementStatus, s => (s.Status & System.Security.Cryptography.X509Certificates.X509ChainStatusFlags.InvalidBasicConstraints) != 0)) {
						break;
					}
					chain.Add(new JX509Certificate(new Microsoft.Web.Services.Security.X509.X509Certificate(link.Certificate)));
					// A certificate whose signature its issuer's key does not verify is kept, but
					// nothing after it is. For example, leaf, intermediate and root with the
					// intermediate flagged gives leaf and intermediate.
					if(System.Array.Exists(link.ChainElementStatus, s => (s.Status & System.Security.Cryptography.X509Certificates.X509ChainStatusFlags.NotSignatureValid) != 0)) {
						break;
					}
				}
				this.SigningCertChain = (JX509Certificate[]) chain.ToArray(typeof(JX509Certificate));
			}
			// The certificate's key wins over a bare key value, so the key checked is the one trusted.
			if(this.SigningCertChain != null) {
				// The chain always has an element 0 here, because the signer is added before
				// either break can happen.
				this.SigningKey = this.SigningCertChain[0].GetPublicKey();
				this.asymmetricKey = this.SigningKey.PublicKey;
			} else if(this.asymmetricKey != null) {
				this.SigningKey = new BrileRix.Framework.Security.JPublicKey((System.Security.Cryptography.RSA) this.asymmetricKey);
			} else {
				// This throws even when KeyInfo exists but holds neither a certificate nor an RSA
				// key value.
				throw new BrileRix.Common.MsgSec.XmlDSig.XmlDsigRuntimeException(Errors.GetText("no-key-info"));
			}
			this.State = SignatureVerifier.KEYFOUND;
		}

		/// <summary>
		/// Performs the actual signature verification
		/// </summary>
		private void Verify(){

			// check if find signing key has been called so that verification can proceed
			if(State < SignatureVerifier.KEYFOUND){
				throw new System.InvalidOperationException("verify() seems to be called before findSigningKey()");
			}
			// Passing the document lets "#id" references resolve anywhere in it.
			Microsoft.Web.Services.Security.SignedXml signedXml = new Microsoft.Web.Services.Security.SignedXml(this.Doc);
			signedXml.LoadXml(this.SigElem);
			// Only asymmetricKey is used here, so the key chosen in FindSigningKey decides the
			// result.
			this.SigOK = signedXml.CheckSignature(this.asymmetricKey);

			this.State = VERIFIED;
		}
	}
}
