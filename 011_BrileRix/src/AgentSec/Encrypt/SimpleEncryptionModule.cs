/*
 * Encrypts a byte array with a password under one of two named schemes and turns the result into
 * text, and can also decrypt or check such text. Encrypt takes the password and scheme from the
 * base class when they are null, draws a fresh random salt and encrypts through CryptoProvider. It
 * then writes the scheme name, a colon, and the radix 64 form of the salt followed by the
 * ciphertext. Decrypt and Validate both pass the text to InternalDecrypt, which splits the scheme
 * off at the first colon, takes the leading salt bytes and decrypts the rest. Validate runs the
 * same path with error logging turned off and returns the failure instead of throwing it.
 */
namespace BrileRix.AgentSec.Encrypt {
using System;
using InvalidEncryptionException = BrileRix.Util.Security.InvalidEncryptionException;
using StringBuilder = BrileRix.System_Mappings.StringBuilder;
using CryptoProvider = BrileRix.Security.Util.CryptoProvider;
using ByteBuffer = BrileRix.Security.Util.ByteBuffer;
using Level = BrileRix.Logging.Level;
using Logger = BrileRix.Logging.Logger;
using StringSupport = BrileRix.Framework.Lang.StringSupport;
using Radix64 = BrileRix.Util.Radix64;
using TextManager = BrileRix.Util.Text.TextManager;
using Support = BrileRix.Framework.Support;
		
	
	/// <summary> A simple salted, password-based encryption module.
	/// 
	/// </summary>
	public class SimpleEncryptionModule : EncryptionModuleBase {
		/// <summary> The module name identifier; used to ensure that the platform recognizes
		/// this module as the default platform encryption module.
		/// </summary>
		public const System.String MODULE_NAME = "com.brilerix.Encryption";

		private static readonly System.String CLASS_NAME = Package.NAME + "." + CLASS_LOCAL;
		private const System.String CLASS_LOCAL = "SimpleEncryptionModule";
		private static Logger Logger = Logger.GetLogger(CLASS_NAME);
		private static TextManager Errors = Package.Errors;
		private const System.String MODULE_DESC = "BrileRix's Simple Encryption Module";
		private const System.String MODULE_VER = "1.0";
		
		/// <summary>
		/// Each scheme name is written as the cipher text's header and matched exactly on
		/// decryption, so changing a value makes text that carries the earlier name fail as an
		/// unrecognized scheme.
		/// </summary>
		private const System.String RADIX64_ENCRYPTION_SCHEME = "RX64";
		private const System.String PBEMD5DES_ENCRYPTION_SCHEME = "PBEWithMD5AndDES";
		
		/// <summary>
		/// Salt size in bytes. Encrypt puts this many bytes in front of the ciphertext and
		/// InternalDecrypt splits at the same offset, so the two must agree.
		/// </summary>
		private const int /* int */ SALT_LENGTH = 8;
		
		public SimpleEncryptionModule():base(MODULE_NAME, MODULE_DESC, MODULE_VER) {
		} // simpleEncryptionModule
		
		/// <summary> Returns the module's default encryption password, used when no
		/// password property is set.
		/// 
		/// </summary>
		protected internal override System.String GetDefaultAgentEncryptionPassword() {
			return "<default-agent-encryption-password>";
		} // getDefaultAgentEncryptionPassword
		
		/// <summary> Returns the module's default encryption scheme, used when no
		/// scheme property is set.
		/// </summary>
		protected internal override System.String GetDefaultAgentEncryptionScheme() {
			return PBEMD5DES_ENCRYPTION_SCHEME;
		} // getDefaultAgentEncryptionScheme
		
		public override System.String Encrypt(byte[] clearBytes, System.String pwd, System.String encrScheme) {
			System.String /* String */ trace = null;

			// A null password or scheme falls back to the base class values. An empty string is
			// not null and is used as given.
			if (Object.ReferenceEquals(pwd, null)) {
				pwd = GetAgentEncryptionPassword();
			}
			if (Object.ReferenceEquals(encrScheme, null)) {
				encrScheme = GetAgentEncryptionScheme();
			}

			// Null input is treated as empty, so the output still carries a salt and an encrypted
			// empty payload.
			if (Object.ReferenceEquals(clearBytes, null)) {
				clearBytes = EncryptionModuleBase.EMPTY_BYTE_ARRAY;
			}

			ByteBuffer clearBytesBuffer = new ByteBuffer(clearBytes);

			// The password and clear bytes go through MaskSecret before they reach the log.
			if (Logger.IsLoggable(Level.FINER)) {
				trace = Errors.GetText("encrypting-clearBytes", encrScheme, MaskSecret(pwd),
					MaskSecret(clearBytesBuffer));
				Logger.Log(Level.FINER, trace);
			}
			
			// generate a random salt - and DON'T REUSE IT
			byte[] saltBytes = new byte[SALT_LENGTH];
			// A new salt on every call means encrypting the same bytes twice gives different
			// cipher texts. Decryption reads the salt back from the text itself, so nothing else
			// has to store it.
			CryptoProvider.NextRandomBytes(saltBytes);
			
			byte[] encryptedBytes = null;
			try {
				// The scheme must match one of the two names exactly, using case-sensitive
				// String.Equals.
				if (RADIX64_ENCRYPTION_SCHEME.Equals(encrScheme)) {
					encryptedBytes = CryptoProvider.EncryptRX64(clearBytesBuffer, saltBytes
						, pwd);
				} else {
					if (PBEMD5DES_ENCRYPTION_SCHEME.Equals(
						encrScheme)) {
						encryptedBytes = CryptoProvider.EncryptPBEMD5DES(clearBytesBuffer
							, saltBytes, pwd);
					} else {
						// This throw is inside the try, so the catch below wraps it again as an
						// encryption-error, with this exception as the cause.
						trace = Errors.GetText("unrecognized-encryption-scheme", encrScheme);
						Logger.Log(Level.WARNING, trace);
						throw new InvalidEncryptionException(trace);
					}
				}
			} catch (System.Exception e) {
                trace = Errors.GetText("encryption-error", "encrypt",
                                       MaskSecret(StringSupport.CreateString(clearBytes)),
                                       encrScheme, e);
				Logger.Log(Level.WARNING, trace);
				throw new InvalidEncryptionException(trace, e);
			}
			System.Text.StringBuilder sb = new System.Text.StringBuilder();
			StringBuilder.append(StringBuilder.append(sb, encrScheme), ':');

			// Bytes to encode are the salt followed by the ciphertext. For example, 16 bytes of
			// ciphertext give 24 bytes, and the result reads "PBEWithMD5AndDES:" followed by their
			// radix 64 form.
			ByteBuffer toBeEncoded = new ByteBuffer(saltBytes.Length + encryptedBytes.Length);
			toBeEncoded.Append(saltBytes).Append(encryptedBytes);

			StringBuilder.append(sb, Radix64.BytesToRadix64(toBeEncoded.GetBytes()));
			System.String /* String */ result = sb.ToString();

			if (Logger.IsLoggable(Level.FINER)) {
				trace = Errors.GetText("encryption-result", "" + result);
				Logger.Log(Level.FINER, trace);
			}
			return result;
		} // encrypt

		public override byte[] Decrypt(System.String cipherText, System.String pwd) {
			System.String /* String */ trace = null;

			if (Object.ReferenceEquals(pwd, null)) {
				pwd = GetAgentEncryptionPassword();
			}

			if (Logger.IsLoggable(Level.FINER)) {
				trace = Errors.GetText("decrypting-cipherText", MaskSecret(pwd), cipherText);
				Logger.Log(Level.FINER, trace);
			}

			// logErrors is true here, so any failure is logged as a warning before the
			// InvalidEncryptionException reaches the caller.
			byte[] cleanBytes = InternalDecrypt(cipherText, pwd, true);
			if (Logger.IsLoggable(Level.FINER)) {
				trace = Errors.GetText("decryption-result", MaskSecret(StringSupport.CreateString(cleanBytes)),
					MaskSecret(cleanBytes));
				Logger.Log(Level.FINER, trace);
			}
			return cleanBytes;
		}


        /// <summary>Returns InvalidEncryptionException if <code>cipherText</code> 
        /// is invalid, <code>null</code> otherwise. 
        /// </summary>
        ///
		public override InvalidEncryptionException Validate(System.String cipherText, System.String pwd) {
			System.String /* String */ trace = null;
            InvalidEncryptionException exc = null;
			
			if (Object.ReferenceEquals(pwd, null)) {
				pwd = GetAgentEncryptionPassword();
			}

			if (Logger.IsLoggable(Level.FINER)) {
				trace = Errors.GetText("validating-cipherText", MaskSecret(pwd), cipherText);
				Logger.Log(Level.FINER, trace);
			}
            
			// no real decryption...we need to validate that the header is 
			// recognized and the date is consistent with the encryption scheme
			// no feedback for a valid encryption
			try {
				// The decrypted bytes are thrown away; only whether InternalDecrypt throws
				// matters. Passing false keeps validation failures out of the warning log.
				InternalDecrypt(cipherText, pwd, false);
			}catch(InvalidEncryptionException ex){
			    trace = Errors.GetText("validation-result","*** INVALID ***");   
                Logger.Log(Level.FINER, trace);
			    exc = ex;
			}

			// The VALID trace is written only when no exception was caught and FINER is loggable.
			if (exc == null && Logger.IsLoggable(Level.FINER)) {
				trace = Errors.GetText("validation-result",
					"VALID");
				Logger.Log(Level.FINER, trace);
			}
			return exc;
		} // validate
		
		private static byte[] InternalDecrypt(System.String cipherText, System.String pwd, 
                                              System.Boolean logErrors
		                                     ) {
			System.String /* String */ trace = null;

			// The first colon ends the header, so a scheme name cannot contain one. Everything
			// after it is the encoded body.
			int /* int */ headerEnd = (cipherText.IndexOf(':'));
			if (headerEnd == -1) {
				trace = Errors.GetText("bad-encryption-fmt", cipherText);
                if (logErrors) {
				    Logger.Log(Level.WARNING, trace);
                }
                throw new InvalidEncryptionException(trace);
			}
			// For example, "RX64:abcd" gives scheme "RX64" and body "abcd".
			System.String /* String */ encrScheme = StringSupport.Substring(cipherText, 0, headerEnd);
			System.String /* String */ toBeDecoded = BrileRix.System_Mappings.String.substring(
				cipherText, (headerEnd + 1));
			byte[] clearBytes = null;
			try {
				// Decoded inside the try, so a body that is not radix 64 or is shorter than the
				// salt is reported as an InvalidEncryptionException too.
				ByteBuffer decodedBuffer = new ByteBuffer(Radix64.Radix64ToBytes(toBeDecoded));
				// The first SALT_LENGTH decoded bytes are the salt, and RemoveFront keeps only the
				// ciphertext. For example, 24 decoded bytes leave 16 for decryption.
				byte[] saltBytes = decodedBuffer.GetBytes(0, SALT_LENGTH);
				decodedBuffer = decodedBuffer.RemoveFront(SALT_LENGTH);
				if (RADIX64_ENCRYPTION_SCHEME.Equals(encrScheme)) {
					clearBytes = CryptoProvider.DecryptRX64(decodedBuffer, saltBytes, pwd);
				} else {
					if (PBEMD5DES_ENCRYPTION_SCHEME.Equals(
						encrScheme)) {
						clearBytes = CryptoProvider.DecryptPBEMD5DES(decodedBuffer, saltBytes,
							pwd);
					} else {
						trace = Errors.GetText("unrecognized-encryption-scheme", encrScheme);
						if (logErrors) {
						    Logger.Log(Level.WARNING, trace);
                        }
						throw new InvalidEncryptionException(trace);
					}
				}
			} catch (System.Exception e) {
                // Every failure inside the try, including the unrecognized-scheme exception thrown
                // above, is raised again as an encryption-error that wraps the first one and puts
                // the full cipher text in the message.
                trace = Errors.GetText("encryption-error", "decrypt",
                                       cipherText, encrScheme, e);
				if (logErrors) {
				    Logger.Log(Level.WARNING, trace);
                }
				throw new InvalidEncryptionException(trace, e);
			}
			return clearBytes;
		} // internalDecrypt
	} // SimpleEncryptionModule
}
