/*
 * Computes SHA-1 digests and returns them as Base64 strings, for byte arrays, strings encoded in
 * UTF-8, or arrays of strings joined with a terminator. Null input is digested as empty input. Any
 * failure is rethrown as a SecurityException that carries only the original message.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace BrileRix.Security.Util
{
    public partial class DigestHelper
    {
        public static string Digest(byte[] bytes)
        {
            // Null is treated as an empty array, so it yields the digest of zero bytes instead of
            // an error.
            byte[] bs = (bytes == null) ? new byte[]{} : bytes;
            try
            {
                SHA1 sha = new SHA1CryptoServiceProvider();
                byte[] hash = sha.ComputeHash(bs);
                return Convert.ToBase64String(hash);
            } catch (Exception gsae) {
                // Only the message is kept; the original exception is not attached.
                throw new System.Security.SecurityException(gsae.Message);
            }
        }

        public static string Digest(string text)
        {
            string txt = (text == null) ? "" : text;
            try
            {
                SHA1 sha = new SHA1CryptoServiceProvider();
                // The string is encoded as UTF-8 first, so equal text always gives equal digests.
                byte[] hash = sha.ComputeHash((new UTF8Encoding().GetBytes(txt))); 
                return Convert.ToBase64String(hash);
            }
            catch (Exception gsae)
            {
                throw new System.Security.SecurityException(gsae.Message);
            }   
        }

        public static string Digest(string[] textRay)
        {
            // The default terminator is NUL after every element, so {"a","b"} is digested as
            // "a\0b\0".
            return Digest(textRay, "\0", true);
        }	

        /// <summary>
        /// Digests the strings joined with the terminator after each, and after the last one only
        /// when terminateLast is set. A null string counts as "".
        /// </summary>
        public static string Digest(string[] textRay, string terminator, bool terminateLast)
        {
            StringBuilder text = new StringBuilder();
            if (textRay != null)
            {
                for (int i = 0; i < textRay.Length; i++)
                {
                    text.Append(textRay[i]);
                    // With terminateLast false, {"a","b"} becomes "a\0b"; a null array yields the
                    // digest of "".
                    if (terminateLast || i < textRay.Length - 1)
                        text.Append(terminator);
                }
            }
            return Digest(text.ToString());
        }
    }
}
