/*
 * Decrypts the listed EncryptedData elements of a context document in place, then tidies the
 * security header. Each xmlenc EncryptedKey in the document is read for its reference list, and
 * each referenced id that matches one of the given elements is decrypted with that key. Keys that
 * decrypted something are removed once the scan ends, then Security headers left with no child
 * nodes are removed. Finally the context is told the document changed, so later steps see the new
 * tree.
 */
using System;
using System.Collections;
using System.Xml;
using BrileRix.Logging;
using BrileRix.AgentNS;
using BrileRix.Framework.Lang;
using BrileRix.Util.Text;
using BrileRix.Util;
using BrileRix.Security.Util;

namespace BrileRix.AgentSec.MsgSec.XMLEnc.DotNet {
	using Keystore = BrileRix.Security.Util.Keystore;
	/// <summary>
	/// Decrypts XML Encryption elements of a message document.
	/// </summary>
	public class Decryptor {
		private static readonly string CLASS_NAME =  "com.brilerix.agent.msgsec.xmlenc.dotnet" + ".Decryptor";
		private static Logger Logger = Logger.GetLogger(Decryptor.CLASS_NAME);
		private static TextManager Errors = Package.Errors;

		protected internal virtual BrileRix.Logging.Logger GetLogger() {
			return Decryptor.Logger;
		}

		protected internal virtual TextManager GetErrorTextMgr() {
			return Decryptor.Errors;
		}

		//prevent instantiation of this class
		private Decryptor(){}

		public static BrileRix.AgentNS.Action.Result DoDecryptions(Context ctx, string docName, BrileRix.Framework.Util.IJSet elems2decrypt, Keystore decryptKeystore) {
			bool fineLoggable = Logger.IsLoggable(Level.FINE);
			string methodName = null;

			XmlDocument doc = ctx.GetDocument(docName);

			// Maps each element's plain Id attribute to the element; Hashtable.Add throws on a
			// duplicate key, so two given elements with the same Id end the call with an
			// exception, including two with no Id, since both key to the empty string.
			Hashtable table = new Hashtable(); // id->XmlElement
			for(BrileRix.Framework.Util.IJIterator iter = elems2decrypt.Iterator(); iter.HasNext();){
				XmlElement elem = (XmlElement) iter.Next();
				string id = elem.GetAttribute("Id");
				table.Add(id, elem);
			}

			XmlNodeList nodeList = doc.DocumentElement.GetElementsByTagName("EncryptedKey", "http://www.w3.org/2001/04/xmlenc#");
			System.Collections.ArrayList sweepable = new System.Collections.ArrayList();
			for(int i = 0; i < nodeList.Count; i++) {
				XmlElement elemEncKey = nodeList[i] as XmlElement;
				Microsoft.Web.Services.Security.EncryptedKey encryptedKey = new Microsoft.Web.Services.Security.EncryptedKey(elemEncKey);
				Microsoft.Web.Services.Security.ReferenceList refList = encryptedKey.ReferenceList;
				bool everDecrypted = false;
				for(IEnumerator e = refList.GetEnumerator(); e.MoveNext();) {
					string id = (string) e.Current;
					// Ids in the reference list that match none of the given elements give null
					// here and are skipped, so only the caller's chosen elements are decrypted.
					XmlElement elemEd = (XmlElement) table[id]; // the corresponding EncryptedData
					if(elemEd != null) {
						Microsoft.Web.Services.Security.EncryptedData encryptedData = new Microsoft.Web.Services.Security.EncryptedData(elemEd, encryptedKey);
						// The data has been encrypted with a symmetric key which has
						// been sent encrypted with an asymmetric keypair.
						XmlElement decrypted = encryptedData.Decrypt();
						everDecrypted = true;
						// Clean up our namespace qualified attribute
						string decryptedId = decrypted.GetAttribute("Id", "http://schemas.xmlsoap.org/ws/2002/07/utility");
						// Ids carrying the generated prefix that the Encryptor adds are removed
						// together with their wsu namespace declaration, so the generated id does
						// not stay on the decrypted element; ids the sender chose are kept.
						if(decryptedId != null && decryptedId.StartsWith("com-brilerix-generated")) {
							decrypted.RemoveAttribute("Id", "http://schemas.xmlsoap.org/ws/2002/07/utility");
							decrypted.RemoveAttribute("xmlns:wsu");
						}
					} else { // ignore
					}
				}
				if(everDecrypted) {
					sweepable.Add(elemEncKey);
				}
			}
			// Keys are removed only after the scan because GetElementsByTagName returns a live
			// list, and removing nodes inside that loop would shift its indices.
			for(System.Collections.IEnumerator e = sweepable.GetEnumerator(); e.MoveNext();) {
				XmlElement elemEncKey = (XmlElement) e.Current;
				XmlElement parent = (XmlElement) elemEncKey.ParentNode;
				parent.RemoveChild(elemEncKey);
			}
			// Remove empty security headers.
			XmlNodeList secNodeList = doc.DocumentElement.GetElementsByTagName("Security", "http://schemas.xmlsoap.org/ws/2002/07/secext");
			for(int i = 0; i < secNodeList.Count; ++i) {
				XmlElement el = secNodeList[i] as XmlElement;
				if(!el.HasChildNodes) {
					XmlElement parent = (XmlElement) el.ParentNode;
					parent.RemoveChild(el);
				}
			}
			ctx.Invalidate(docName);
			return BrileRix.AgentNS.Action.Result.CONTINUE_PHASE;
		}

		public static bool IsEncryptedData(System.Xml.XmlElement el) {
			if("EncryptedData".Equals(el.LocalName) && "http://www.w3.org/2001/04/xmlenc#".Equals(el.NamespaceURI)) {
				return true;
			} else {
				return false;
			}
		}
	}
}
