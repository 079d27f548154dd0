/*
 * Declares an encryption provider, itself a MsgSecProvider, that hands out a separate decryptor
 * and encryptor; both act on a set of elements in a named document within a Context and return an
 * Action Result.
 */
using System;
using System.Xml;
using BrileRix.AgentNS;
using BrileRix.Framework.Util;
using BrileRix.Security.Util;

using BrileRix.Common.MsgSec;
using BrileRix.Common.MsgSec.XmlEnc;


namespace BrileRix.AgentSec.MsgSec.XMLEnc {
	using Keystore = BrileRix.Security.Util.Keystore;
    public interface EncryptProvider : MsgSecProvider {
        XmlDecryptor GetDecryptor();
        XmlEncryptor GetEncryptor();
    }
    public interface XmlDecryptor {
        /// <summary>
        /// Decryption takes its own Keystore, while encryption takes EncryptionParameters instead.
        /// </summary>
        BrileRix.AgentNS.Action.Result  DoDecryptions   (Context ctx, String docName, IJSet elems2decrypt, Keystore decryptKeystore);
        bool    IsEncryptedData (XmlElement el);
    }
    public interface XmlEncryptor {
        BrileRix.AgentNS.Action.Result      DoEncryptions   (Context ctx, String docName, IJSet elems2encrypt, EncryptionParameters encParams, bool doContentsOnly, String encRefId);
    }
}
