/*
 * Exposes XML encryption and decryption through the provider interfaces by wrapping the static
 * Encryptor and Decryptor classes in small instance adapters. The constructor creates one adapter
 * of each kind, and the getters hand back those same instances on every call.
 */
using System;
using BrileRix.AgentNS;
using BrileRix.Common.MsgSec.XmlEnc;
using BrileRix.Security.Util;

namespace BrileRix.AgentSec.MsgSec.XMLEnc.DotNet {
	using Keystore = BrileRix.Security.Util.Keystore;
	/// <summary>
	/// Provides XML encryption and decryption.
	/// </summary>
	public class EncryptProviderImpl:EncryptProvider, MsgSecProvider {

		private EncImpl Encryptor = null;
		private DecImpl Decryptor = null;

		/// <returns>reference to decryptor</returns>
		public virtual XmlDecryptor GetDecryptor() {
			return this.Decryptor;
		}

		/// <returns>reference to encryptor</returns>
		public virtual XmlEncryptor GetEncryptor() {
			return this.Encryptor;
		}

		/// <summary>
		/// Forwards every argument unchanged to Encryptor.DoEncryptions and holds no state.
		/// </summary>
		internal class EncImpl : XmlEncryptor {
			public virtual BrileRix.AgentNS.Action.Result DoEncryptions(Context ctx, string docName,
				BrileRix.Framework.Util.IJSet elems2encrypt, EncryptionParameters encParams, bool doContentsOnly,
				string encRefId) {
				return BrileRix.AgentSec.MsgSec.XMLEnc.DotNet.Encryptor.DoEncryptions(ctx, docName, elems2encrypt, encParams, doContentsOnly, encRefId);
			}
		}

		/// <summary>
		/// Forwards decryption and the EncryptedData check to the static Decryptor; like EncImpl it
		/// holds no state.
		/// </summary>
		internal class DecImpl : XmlDecryptor {
			public virtual BrileRix.AgentNS.Action.Result DoDecryptions(Context ctx, string docName, BrileRix.Framework.Util.IJSet elems2decrypt, Keystore decryptKeystore) {
				return BrileRix.AgentSec.MsgSec.XMLEnc.DotNet.Decryptor.DoDecryptions(ctx, docName, elems2decrypt, decryptKeystore);
			}

			public virtual bool IsEncryptedData(System.Xml.XmlElement el) {
				return BrileRix.AgentSec.MsgSec.XMLEnc.DotNet.Decryptor.IsEncryptedData(el);
			}
		}

		public EncryptProviderImpl() {
			this.Encryptor = new EncImpl();
			this.Decryptor = new DecImpl();
		}
	}
}
