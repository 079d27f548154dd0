using System;
using System.Xml;
using BrileRix.AgentNS;
using BrileRix.Framework.Lang;
using BrileRix.Logging;
using BrileRix.Xmlaccess.Utils;
using BrileRix.Common.MsgSec.XmlDSig;
using BrileRix.Security.Util;
using BrileRix.Framework.Security;
using BrileRix.Framework.Security.Cert;
using BrileRix.Util.Text;
using BrileRix.Util;


namespace BrileRix.AgentSec.MsgSec.XMLDSig.DotNet {
	/// <summary>
	/// A Signer class allows creating and adding XML DSig signatures.
	/// Unlike SignatureVerifier instances of which are created once per signature,
	/// Signer is not tied to a signature. Instead, multiple signatures can be created
	/// and signed merely by providing signature parameters to the sign method.
	/// </summary>
	public class Signer {

		/// <summary>
		/// Generated ids share the "com-brilerix-generated" prefix with the ids that Encryptor
		/// generates.
		/// </summary>
		private const string UNIQUE_ID_VALUE_PREFIX = "com-brilerix-generated-SignatureRef-element_id-";
		private static readonly string CLASS_NAME = "com.brilerix.agent.msgsec.xmldsig.dotnet" + ".Signer";
		private static Logger Logger = Logger.GetLogger(Signer.CLASS_NAME);
		private static TextManager Errors = Package.Errors;

		// this class is a final not intended to be instantiated
		private Signer(){}

		/// <summary>The method performs the actual signing operation.
		/// You may have noticed that sign method takes parameters specific to one implementation.
		/// One may wonder why they are not abracted
		/// into a class. And in fact, abstraction was considered. But it turned out
		/// that too many implementation specific classes would have to be referred.
		/// For example, in .NET version one would need to create a .NET signer instance,
		/// XmlDocument instance, key info etc.
		/// Therefore, rather than introducing implementation specific classes we decided to
		/// put these parameters into the sign method, so performing operation steps
		/// such as create .NET signer and set appropriate parameters can be encapsulated 
		/// in this one place.
		/// </summary> 
		public static BrileRix.AgentNS.Action.Result Sign(Context ctx, BrileRix.AgentNS.Action action, string docName, BrileRix.Framework.Util.IJSet elems2sign, BrileRix.Framework.Util.IJSet attachs2sign, SignatureParameters sigParams, string sigRefId) {
			bool fineLoggable = Logger.IsLoggable(BrileRix.Logging.Level.FINE);
			string methodName = null;

			XmlDocument doc = ctx.GetDocument(docName);
			Microsoft.Web.Services.Security.SignedXml signedXml = new Microsoft.Web.Services.Security.SignedXml(doc);

			//prepare ds:Reference elements
			EnsureElementIDs(elems2sign);
			// EnsureElementIDs must run first, so that every element has a non-empty id to
			// reference.
			for(BrileRix.Framework.Util.IJIterator iter = elems2sign.Iterator(); iter.HasNext();){
				XmlElement el = (XmlElement) iter.Next();
				String id = XMLUtils.GetElementID(el);
				Microsoft.Web.Services.Security.Reference reference = new Microsoft.Web.Services.Security.Reference("#" + id);
				// Every reference is canonicalised with exclusive C14N.
				reference.AddTransform(new Microsoft.Web.Services.Security.XmlDsigExcC14NTransform());
				signedXml.AddReference(reference);
			}

			// get the alias and key from the config
			SigningKeyHolder skh  = sigParams.GetSigningKeyHolder();
			string alias = skh.GetAlias();
			JPublicKey jpubkey = skh.GetPublicKey();
			JPrivateKey jkey = skh.GetPrivateKey();
			JX509Certificate jcert = skh.GetCert();
			Microsoft.Web.Services.Security.X509.X509Certificate cert = jcert.Certificate;
			JX509Certificate[] jcertChain = skh.GetCertChain();

			// take the RSA key from the certificate
			System.Security.Cryptography.RSA key = cert.Key;
			// The signing key is taken from the certificate object.
			signedXml.SigningKey = key;

			// create and initialize the key info element to be included in the signature
			System.Security.Cryptography.Xml.KeyInfo keyInfo = new System.Security.Cryptography.Xml.KeyInfo();
			// KeyInfo carries both the RSA key value and the X509 data. SignatureVerifier prefers
			// the certificate's key when both are present.
			keyInfo.AddClause(new System.Security.Cryptography.Xml.RSAKeyValue(key));

			// .NET 1.1
			System.Security.Cryptography.Xml.KeyInfoX509Data kix509D = new System.Security.Cryptography.Xml.KeyInfoX509Data(cert);
			kix509D.AddSubjectName(cert.GetName());
			kix509D.AddIssuerSerial(cert.GetIssuerName(), cert.GetSerialNumberString());
			keyInfo.AddClause(kix509D);
			signedXml.KeyInfo = keyInfo;

			// compute signature
			try {
				// On failure a processing fault is returned, but Id attributes already added to
				// the elements stay in the document.
				signedXml.ComputeSignature();
			} catch (Exception ex) {
				methodName = Errors.GetText("unexpected-sig-exception", docName);
				Logger.Log(Level.WARNING, methodName, ex);
				return ctx.SetProcessingFault(action, "Client.SignatureException", ex, methodName, null);
			}

			// obtain the XmlElement signature and append to the document.

			XmlElement xmlDS = signedXml.GetXml(doc);
			WSSecurity.PrependSignature(xmlDS);
			// The Id is set after the signature has been placed.
			if (sigRefId!=null) xmlDS.SetAttribute("Id", sigRefId);

			// The document was changed in place, so the context is told it is invalid.
			ctx.Invalidate(docName);

			if(fineLoggable) {
				methodName = Errors.GetText("document-signed", docName, alias);
				Logger.Fine(methodName);
			}
			return BrileRix.AgentNS.Action.Result.CONTINUE_PHASE;
		}

		// signing references elements by id, so ensure that each element has one
		private static void EnsureElementIDs(BrileRix.Framework.Util.IJSet elems) {
			for(BrileRix.Framework.Util.IJIterator iter = elems.Iterator(); iter.HasNext();){
				XmlElement el = (XmlElement) iter.Next();

				String id = XMLUtils.GetElementID(el);
				// An element without an id gets the prefix plus its identity hash, for example
				// "com-brilerix-generated-SignatureRef-element_id-12345".
				if("".Equals(id)){
					id = UNIQUE_ID_VALUE_PREFIX + BrileRix.Framework.Lang.JSystem.IdentityHashCode(el);
					BrileRix.System_Mappings.Xml_Mappings.XmlElement.setAttribute(el, "Id", id);
				}
			}
		}
	}
}
