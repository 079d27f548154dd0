using System;
using System.Text;
using System.Security.Cryptography;

using BrileRix.Framework.Net;

namespace BrileRix.Util
{
	/// <summary>
	/// Utility for computing message digests.
	/// </summary>
	public partial class DigestHelper
	{
		/// <summary>
		/// Computes a digest for the input bytes.
		/// </summary>
		/// <param name="bytes">bytes to compute the digest from.</param>
		/// <returns>the digest.</returns>
		public static string Digest(byte [] bytes) {
			// A null array digests the same as an empty one.
			byte[] toDigest = (bytes == null) ? new byte[0] : bytes;

			try {
				// SHA-1 yields 20 bytes, which Base64 turns into 28 characters.
				SHA1 sha = new SHA1CryptoServiceProvider();
				byte [] hashish = sha.ComputeHash(toDigest);
				return Convert.ToBase64String(hashish);
			} catch (Exception e) {
				// Only the message is kept; the original exception type is replaced by
				// SecurityException.
				throw new System.Security.SecurityException(e.Message);
			}
		}

		/// <summary>
		/// Computes a digest for the input string.
		/// </summary>
		/// <param name="text">text to compute the digest from.</param>
		/// <returns>the digest.</returns>
		public static string Digest(string text) {
			if (text == null)
				text = "";

			try {
				SHA1 sha = new SHA1CryptoServiceProvider();
				// The text is hashed as UTF-8, so this equals Digest(byte[]) over the same UTF-8
				// bytes.
				byte[] hashish = sha.ComputeHash(new UTF8Encoding().GetBytes(text));
				return Convert.ToBase64String(hashish);
			} catch (Exception e) {
				throw new System.Security.SecurityException(e.Message);
			}
		}

		/// <summary>
		/// Computes a digest for the input string array, using the null character as the terminator.
		/// </summary>
		/// <param name="textRay">an array of strings to digest.</param>
		/// <returns>the digest.</returns>
		public static string Digest(string[] textRay) {
			// Every string is followed by "\0": {"a","b"} hashes "a\0b\0", so it differs from
			// {"ab"}.
			return Digest(textRay, "\0", true);
		}

		/// <summary>
		/// Computes a digest for the input string array: the strings are joined with the terminator
		/// between them, and after the last one too when terminateLast is set. A null string counts as "".
		/// </summary>
		/// <param name="textRay">an array of strings to digest.</param>
		/// <param name="terminator">the text put after each string.</param>
		/// <param name="terminateLast">whether the last string is followed by the terminator.</param>
		/// <returns>the digest.</returns>
		public static string Digest(string[] textRay, string terminator, bool terminateLast) {
			StringBuilder text = new StringBuilder();
			if (textRay != null) {
				for (int i = 0; i < textRay.Length; i++) {
					text.Append(textRay[i]);
					// With terminator "," and terminateLast false, {"a","b"} gives "a,b". A null
					// array hashes "", and a null element appends nothing.
					if (terminateLast || i < textRay.Length - 1)
						text.Append(terminator);
				}
			}
			return Digest(text.ToString());
		}
	}
}
