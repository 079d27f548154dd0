using BrileRix.AgentSec.Encrypt;
using BrileRix.Util.Security;
using Xunit;

namespace BrileRix.Tests.Security
{
	/// <summary>
	/// The encryption of passwords in configuration files (module com.brilerix.Encryption): the
	/// cipher text names its scheme, and only the right password gives the clear text back.
	/// </summary>
	public class EncryptionModuleTests
	{
		private readonly SimpleEncryptionModule Module = new SimpleEncryptionModule();

		[Theory]
		[InlineData("PBEWithMD5AndDES")]
		[InlineData("RX64")]
		public void PasswordIsDecryptedBack(string scheme)
		{
			string cipher = Module.Encrypt("s3cret pwd", "agent-password", scheme);
			Assert.StartsWith(scheme + ":", cipher);
			Assert.DoesNotContain("s3cret", cipher);
			Assert.Equal("s3cret pwd", Module.DecryptToString(cipher, "agent-password"));
			Assert.Null(Module.Validate(cipher, "agent-password"));
		}

		[Fact]
		public void DefaultSchemeIsPBEWithMD5AndDES()
		{
			string cipher = Module.Encrypt("s3cret pwd");
			Assert.StartsWith("PBEWithMD5AndDES:", cipher);
			Assert.Equal("s3cret pwd", Module.DecryptToString(cipher));
		}

		[Fact]
		public void ChangedTextOrUnknownSchemeIsRejected()
		{
			string cipher = Module.Encrypt("s3cret pwd", "agent-password", "RX64");
			string changed = Module.Encrypt("s3cret pwe", "agent-password", "RX64");
			// The RX64 text carries a digest of the clear text: another text under it does not pass.
			Assert.NotNull(Module.Validate(cipher.Substring(0, cipher.Length - 8) + changed.Substring(changed.Length - 8), "agent-password"));
			Assert.NotNull(Module.Validate("ROT13:" + cipher.Substring(cipher.IndexOf(':') + 1), "agent-password"));
			Assert.NotNull(Module.Validate("no scheme", "agent-password"));
			// A body shorter than the salt, or not radix 64, is an invalid encryption too.
			Assert.NotNull(Module.Validate("RX64:QUJD", "agent-password"));
			Assert.Throws<InvalidEncryptionException>(() => Module.Decrypt("PBEWithMD5AndDES:Q", "agent-password"));
			Assert.Throws<InvalidEncryptionException>(() => Module.Encrypt("x", "agent-password", "ROT13"));
		}
	}
}
