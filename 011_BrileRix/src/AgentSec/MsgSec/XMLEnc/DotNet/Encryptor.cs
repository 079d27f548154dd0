/*
 * Encrypts the given elements of a context document as XML Encryption EncryptedData under a key
 * bound to the recipient's X.509 certificate. Each element first gets a wsu:Id, then the document
 * is loaded into a SOAP envelope, and one EncryptedData per id is queued in the envelope's
 * security context. The security output filter performs the encryption, and the processed envelope
 * replaces the document stored under the same name in the context.
 */
using System;
using System.Collections;
using System.Xml;
using BrileRix.Logging;
using BrileRix.AgentNS;
using BrileRix.Common.MsgSec.XmlEnc;
using BrileRix.Framework.Lang;
using BrileRix.Util;
using BrileRix.Xmlaccess;
using BrileRix.Security.Util;
using BrileRix.Framework.Security.Cert;
using BrileRix.Util.Text;

namespace BrileRix.AgentSec.MsgSec.XMLEnc.DotNet {
	/// <summary>
	/// Encrypts message elements using XML Encryption.
	/// </summary>
	public class Encryptor {
		private const int TRIPLEDES_KEYSIZE = 168;
		/// <summary>
		/// Generated ids start with com-brilerix-generated, the prefix the Decryptor strips from
		/// decrypted elements.
		/// </summary>
		private const string UNIQUE_ID_ENCDATA_PREFIX = "com-brilerix-generated-EncryptedData-element_id-";
		private const string UNIQUE_ID_ENCKEY_PREFIX = "com-brilerix-generated-EncryptedKey-element_id-";
		private static readonly string CLASS_NAME =  "com.brilerix.agent.msgsec.xmlenc.dotnet" + ".Encryptor";
		private static Logger Logger = Logger.GetLogger(Encryptor.CLASS_NAME);
		private static TextManager Errors = Package.Errors;

		//prevent instantiation of this class
		private Encryptor() {}

		public static BrileRix.AgentNS.Action.Result DoEncryptions(BrileRix.AgentNS.Context ctx, string docName, BrileRix.Framework.Util.IJSet elems2encrypt, EncryptionParameters encParams, bool doContentsOnly, string encRefId) {
			bool fineLoggable = Logger.IsLoggable(Level.FINE);
			string methodName = null;

			XmlDocument doc = ctx.GetDocument(docName);

			ArrayList encryptedElemIds = new ArrayList();
			string messageForLog = doc.DocumentElement.OuterXml;
			for(BrileRix.Framework.Util.IJIterator iter = elems2encrypt.Iterator(); iter.HasNext();){
				XmlElement elem = (XmlElement) iter.Next();
				// Ids must be added before the envelope is loaded below, because the envelope
				// builds its own nodes from the document and references each element by this id.
				string id = EnsureElementID(elem);
				encryptedElemIds.Add(id);
			}

			//find encryption certificate..

			EncryptionKeyHolder ekh = encParams.GetEncryptionKeyHolder();
			JX509Certificate certificate = ekh.GetCert();

			// .NET impl
			Microsoft.Web.Services.Security.X509.X509Certificate x509Cert = certificate.Certificate;

			Microsoft.Web.Services.Security.X509SecurityToken x509Token = new Microsoft.Web.Services.Security.X509SecurityToken(x509Cert);
			Microsoft.Web.Services.SoapEnvelope soapEnvelope = new Microsoft.Web.Services.SoapEnvelope();
			soapEnvelope.Load(new System.Xml.XmlNodeReader(doc));

			// assuming one EncryptedData for each Element ID
			for(int i = 0; i < encryptedElemIds.Count; ++i) {
				string id = (string)encryptedElemIds[i];
				Microsoft.Web.Services.Security.EncryptedData encryptedData = new Microsoft.Web.Services.Security.EncryptedData(x509Token, "#" + id);
				soapEnvelope.Context.Security.Elements.Add(encryptedData);

				// Type Element makes the whole element the encrypted unit; when only contents are
				// asked for, the type is left unset here.
				if(!doContentsOnly) {
					encryptedData.Type = "http://www.w3.org/2001/04/xmlenc#Element";
				}
				// The same encRefId is given to every EncryptedData created in this loop.
				if(encRefId != null) {
					encryptedData.Id = encRefId;
				}
			}
			Microsoft.Web.Services.Security.SecurityOutputFilter filter = new Microsoft.Web.Services.Security.SecurityOutputFilter();
			string encryptedElementMessageForDebug = soapEnvelope.DocumentElement.OuterXml;
			filter.ProcessMessage(soapEnvelope);
			// The context entry for docName is replaced by the processed envelope, so later steps
			// read the encrypted document rather than the doc fetched above.
			ctx.Add(docName, DocumentInstanceFactory.Create(soapEnvelope, false));

			return BrileRix.AgentNS.Action.Result.CONTINUE_PHASE;
		}
		private static string EnsureElementID(XmlElement elem) {
			string prefixedID = elem.GetAttribute("Id", "http://schemas.xmlsoap.org/ws/2002/07/utility");
			// GetAttribute returns an empty string when the attribute is absent; for example, an
			// element with identity hash 4211 gets the id
			// com-brilerix-generated-EncryptedData-element_id-4211.
			if("".Equals(prefixedID)){
				prefixedID = UNIQUE_ID_ENCDATA_PREFIX + BrileRix.Framework.Lang.JSystem.IdentityHashCode(elem);
				XmlAttribute idAttr = elem.OwnerDocument.CreateAttribute("wsu", "Id", "http://schemas.xmlsoap.org/ws/2002/07/utility");
				idAttr.Value = prefixedID;
				elem.Attributes.Append(idAttr);
			}
			return prefixedID;
		}
	}
}
