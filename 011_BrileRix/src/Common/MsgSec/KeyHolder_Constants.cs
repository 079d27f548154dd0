namespace BrileRix.Common.MsgSec
{
	using System;
	using System.Security.Cryptography.Xml;

	using BrileRix.Security.Util;
	using BrileRix.Util.Text;
	using BrileRix.Util;
	using BrileRix.Logging;
	using BrileRix.Common.MsgSec.XmlDSig;
	using BrileRix.Xmlaccess.Xml;

	/// <summary>
	/// This class encapsulates the information regarding credientials and keystores
	/// needed to create Key info. A valid key info contains one or more of the following
	/// a) KeystoreRef
	/// b) KeystorePasswordVerifier (used for password protcection)
	/// c) KeyName
	/// d) KeyValue
	/// e) KeyX509Data element
	/// f) Pub key
	/// 
	/// The KeyStoreRef and KeyStorePasswordVerifier are mutually exclusive.
	/// </summary>
	public abstract class KeyHolder_Constants
	{
		/// <summary>
		/// Constant xml element
		/// </summary>
		public const String PASSWORD_TAG = "password";
		/// <summary>
		/// Constant xml element
		/// </summary>
		public const String KEY_INFO_TAG = "KeyInfo";
		/// <summary>
		/// Constant xml element
		/// </summary>
		public const String KEY_NAME_TAG = "KeyName";
	}
}
