namespace BrileRix.AgentSec.Encrypt {
using System;
using Encryptor = BrileRix.Util.Security.Encryptor;
using EncryptorFactory = BrileRix.Util.Security.EncryptorFactory;
using JSystem = BrileRix.Framework.Lang.JSystem;
using InvalidEncryptionException = BrileRix.Util.Security.InvalidEncryptionException;
using ModmanBackplane = BrileRix.Modman.ModmanBackplane;
using ModmanModule = BrileRix.Modman.ModmanModule;
using Level = BrileRix.Logging.Level;
using Logger = BrileRix.Logging.Logger;
using StringSupport = BrileRix.Framework.Lang.StringSupport;
using TextManager = BrileRix.Util.Text.TextManager;
using Support = BrileRix.Framework.Support;
		
	/// <summary> Base encryptor module functionality. Provides for common encryption key
	/// and string decoding.
	/// 
	/// </summary>
	public abstract class EncryptionModuleBase:Encryptor, ModmanModule {
		/// <summary>
		/// Both system property names below start with this value.
		/// </summary>
		public const System.String ENCRYPTION_MODULE_NAME = "com.brilerix.Encryption";
		
		private const System.String CLASS_LOCAL = "EncryptionModuleBase";
		private static readonly System.String CLASS_NAME = Package.NAME + "." + CLASS_LOCAL;
		/// <summary>
		/// Resolves to com.brilerix.Encryption.AgentEncryptionPassword.
		/// </summary>
		private static readonly System.String ENCRYPTION_PWD_PROP = String.Concat(ENCRYPTION_MODULE_NAME, ".AgentEncryptionPassword");
		private static readonly System.String ENCRYPTION_SCHEME_PROP = String.Concat(ENCRYPTION_MODULE_NAME, ".AgentEncryptionScheme");
		static Logger Logger = Logger.GetLogger(CLASS_NAME);
		private static TextManager Errors = Package.Errors;
		protected internal static readonly byte[] EMPTY_BYTE_ARRAY = new byte[0];
		
		// state
		
		/// <summary>Module name </summary>
		protected internal System.String ModuleName;
		
		/// <summary>Module description</summary>
		protected internal System.String ModuleDesc;
		
		/// <summary>Module version</summary>
		protected internal System.String ModuleVer;
		
		// utility..
		protected internal abstract System.String GetDefaultAgentEncryptionPassword();
		
		protected internal abstract System.String GetDefaultAgentEncryptionScheme();
		
		// types..
		
		/// <summary> Returns an encrypted string.
		/// 
		/// </summary>
		/// <param name="clearBytes">
		/// </param>
		/// <param name="pwd">the password to use for encryption
		/// </param>
		/// <param name="scheme">any encryption scheme supported by the module
		/// </param>
		/// <returns> an encrypted string
		/// </returns>
		public abstract System.String Encrypt(byte[] clearBytes, System.String pwd, System.String scheme);
		
		public abstract byte[] Decrypt(System.String cipherText, System.String pwd);
		
		/// <summary> Returns the encryption-validation result on <code>cipherText</code>.
		/// 
		/// </summary>
		/// <param name="cipherText">the <code>String</code> to be validated
		/// </param>
		/// <param name="pwd">the encryption-key to be used during validation
		/// </param>
		/// <returns> <code>InvalidEncryptionException</code> if cipherText 
		/// is invalid, <code>null</code> otherwise.
		/// 
		/// </returns>
        public abstract InvalidEncryptionException Validate(System.String cipherText, System.String pwd);
		
		// Module API...
		
		protected internal EncryptionModuleBase(System.String moduleName, System.String moduleDesc, System.String moduleVer) {
			// Clears the fields first; the constructor's arguments then set them.
			_AP_Init();
			this.ModuleName = moduleName;
			this.ModuleDesc = moduleDesc;
			this.ModuleVer = moduleVer;
		} // Module
		
		/// <summary> Registers this module as the default platform encryptor.
		/// 
		/// </summary>
		/// <param name="bp">the backplane for this runtime
		/// </param>
		public virtual void  Initialize(ModmanBackplane bp) {
			// Registration happens during Initialize, so this module is not the default encryptor
			// until the backplane calls it.
			EncryptorFactory.RegisterDefaultEncryptor(this);
		} // initialize
		
		/// <summary> NOOP.
		/// 
		/// </summary>
		/// <param name="bp">the backplane for the agent's environment
		/// </param>
		public virtual void  InitializationComplete(ModmanBackplane bp) {
		} // initializationComplete

		/// <summary> NOOP.</summary>
		/// <param name="bp">the agent backplane
		/// </param>
		public virtual void  Destroy(ModmanBackplane bp) {
		} // destroy
		
		//
		// Aux utilities..
		//
		
		/// <summary> Returns a loggable stand-in for a secret value.
		/// </summary>
		protected internal static System.String MaskSecret(System.Object secret) {
			// A null secret prints as null so logs can tell "unset" from "set", and a set value is
			// never printed.
			return Object.ReferenceEquals(secret, null) ? Support.ToString(secret) : "****";
		} // maskSecret
		
		/// <summary> Gets the password used for agent encryption.
		/// 
		/// </summary>
		/// <returns> the <code>JSystem</code> property value or, if that is
		/// unspecified, the module's default password
		/// 
		/// </returns>
		protected internal virtual System.String GetAgentEncryptionPassword() {
			// get it from a system property
			System.String /* String */ result = JSystem.GetProperty(ENCRYPTION_PWD_PROP);
			Logger.Log(Level.FINE, Support.ToString(ENCRYPTION_PWD_PROP) + "="
				+ MaskSecret(result));
			// Only null triggers the default; a property set to an empty string is returned as is.
			if (Object.ReferenceEquals(result, null)) {
				result = GetDefaultAgentEncryptionPassword();
                Logger.Log(Level.FINE, "Defaulting to pwd "
                           + MaskSecret(result));
			}
			return result;
		} // getAgentEncryptionPassword
		
		protected internal virtual System.String GetAgentEncryptionScheme() {
			// get it from a system property

			System.String /* String */ result = JSystem.GetProperty(ENCRYPTION_SCHEME_PROP);
			Logger.Log(Level.FINE, Support.ToString(ENCRYPTION_SCHEME_PROP) + "="
				+ Support.ToString(result));
			// Same rule as the password: only an unset property falls back to the module's default
			// scheme.
			if (Object.ReferenceEquals(result, null)) {
				result = GetDefaultAgentEncryptionScheme();
                Logger.Log(Level.FINE, "Defaulting to scheme "
                           + Support.ToString(result));
			}
			return result;
		} // getAgentEncryptionScheme
		
		public virtual System.String Encrypt(System.String clearText, System.String pwd, System.String scheme) {
			// A null string becomes zero bytes, so null and "" give the same clear input.
			byte[] clearBytes 
				= Object.ReferenceEquals(clearText, null)
				  ? EMPTY_BYTE_ARRAY : StringSupport.GetBytes(clearText);
			return this.Encrypt(clearBytes, pwd, scheme);
		} // encrypt
		
		public virtual System.String Encrypt(System.String clearText) {
			// Passing null for pwd and scheme makes the implementation use the property values or
			// the module defaults.
			return this.Encrypt(clearText, null, null);
		} // encrypt
		
		public virtual System.String Encrypt(byte[] clearBytes) {
			return this.Encrypt(clearBytes, null, null);
		} // encrypt
		
		public virtual System.String DecryptToString(System.String cipherText, System.String pwd) {
			byte[] result = Decrypt(cipherText, pwd);
			// A byte[] decrypt result is turned back into text through StringSupport, the same
			// helper Encrypt uses to get the bytes.
			return StringSupport.CreateString(result);
		} // decrypt
		
		public virtual System.String DecryptToString(System.String cipherText) {
			return DecryptToString(cipherText, null);
		} // decrypt
		
		public virtual byte[] Decrypt(System.String cipherText) {
			return Decrypt(cipherText, null);
		} // decrypt
		
        public virtual InvalidEncryptionException Validate(System.String cipherText) {
            return Validate(cipherText, null);
		} // validate

		private void _AP_Init() {
			ModuleName = null;
			ModuleDesc = null;
			ModuleVer = null;
		}
	} // EncryptionModuleBase
}
