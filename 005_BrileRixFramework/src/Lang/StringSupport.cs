using System;
using System.Text;
using BrileRix.Framework;
using BrileRix.Framework.IO;

namespace BrileRix.Framework.Lang
{
    /// <summary>
    /// String helpers that mimic java.lang.String behaviour with exclusive end indexes and Java
    /// exception types.
    /// </summary>
    public sealed class StringSupport
    {
        private StringSupport() { }

        // Constructors for java.lang.String instances

        public static string CreateString()
        {
            return new String(new char[0]);
        }

        /// <summary>
        /// Without an encoding argument, bytes are decoded using Encoding.Default, the platform's
        /// ANSI code page, and not UTF-8.
        /// </summary>
        public static string CreateString(byte[] bytes)
        {
            return CreateString(bytes, 0, bytes.Length);
        }

        public static string CreateString(char[] chars)
        {
            return new String(chars);
        }

        public static string CreateString(char[] chars, int offset, int length)
        {
            try {
                return new String(chars, offset, length);
            }
            catch (ArgumentOutOfRangeException e) {
                throw new IndexOutOfRangeException(e.Message, e.InnerException);
            }
        }

        public static string CreateString(byte[] bytes, int offset, int length)
        {
            return new String(MakeCharArray(Encoding.Default, bytes, offset, length));
        }

        public static string CreateString(byte[] bytes, string enc)
        {
            return CreateString(bytes, 0, bytes.Length, enc);
        }

        /// <summary>
        /// enc must be a name that Encoding.GetEncoding recognises, or the call throws
        /// JUnsupportedEncodingException.
        /// </summary>
        public static string CreateString (byte[] bytes, int offset, int length, string enc)
        {
            return new String(MakeCharArray(GetEncoding(enc), bytes, offset, length));
        }

        /// <summary>
        /// The encoding of that name; JUnsupportedEncodingException for a name the system does
        /// not know, and ArgumentNullException for null.
        /// </summary>
        public static Encoding GetEncoding(string enc)
        {
            try {
                return Encoding.GetEncoding(enc);
            }
            catch (ArgumentNullException) {
                throw;
            }
            catch (ArgumentException e) {
                throw new JUnsupportedEncodingException(enc, e);
            }
        }

        /// <summary>
        /// Makes a new string instance with the same characters, like Java's new String(String).
        /// </summary>
        public static string CreateString(string str)
        {
            return new String(str.ToCharArray());
        }

        public static string CreateString(StringBuilder builder)
        {
            return builder.ToString();
        }


        // The java.lang.String methods used by AMP

        public static bool EqualsIgnoreCase(string s1, string s2)
        {
            // Ordinal culture is not used; the comparison is case-insensitive under the current
            // culture.
            return String.Compare(s1, s2, true) == 0;
        }

        public static byte[] GetBytes(string s)
        {
            char[] chars = s.ToCharArray();
            return MakeByteArray(Encoding.Default, chars, 0, chars.Length);
        }

        public static byte[] GetBytes(string s, string enc)
        {
            char[] chars = s.ToCharArray();
            return MakeByteArray(GetEncoding(enc), chars, 0, chars.Length);
        }

        /// <summary>
        /// srcEnd is exclusive. For example, srcBegin 1 and srcEnd 4 copy 3 characters.
        /// </summary>
        public static void GetChars (string s, int srcBegin, int srcEnd, char[] dst, int dstBegin)
        {
            try {
                char[] scratch = s.ToCharArray(srcBegin, srcEnd - srcBegin);
                Array.Copy(scratch, 0, dst, dstBegin, scratch.Length);
            } catch (ArgumentOutOfRangeException e) {
                throw new IndexOutOfRangeException(e.Message, e.InnerException);
            }
        }

        /// <summary>
        /// Returns true when len characters match starting at each offset.
        /// </summary>
        public static bool RegionMatches(string s, bool ignoreCase, int toffset,
                                         string other, int ooffset, int len)
        {
            try {
                return String.Compare(s, toffset, other, ooffset, len, ignoreCase) == 0;
            } catch (ArgumentOutOfRangeException e) {
                throw new IndexOutOfRangeException(e.Message, e.InnerException);
            }
        }

        /// <summary>
        /// Matches literal text, not a regular expression, and replaces only the first occurrence.
        /// </summary>
        public static string ReplaceFirst(string s, string pattern, string replacement)
        {
            try {
                // Replace the first occurrence of pattern in s with replacement
                int pos;
                // IndexOf(string) is culture-sensitive.
                if ((pos = s.IndexOf(pattern)) < 0) {
                    // No pattern to replace - just return s
                    return s;
                }

                // Break s into head and tail, removing pattern
                string head = s.Substring(0, pos);
                string tail = s.Substring(pos + pattern.Length);

                // Return head, replacement, then tail
// !!!NOTE - there are a lot of replaceFirst calls to substitute
// strings (not patterns) in places like SubscriptionObject.ParseSbn.
// This code was NOT written with the caution associated with
// writing methods that support actual Java regular expression
// matching because historically, no one expected to use this method
// for actual regular expression matching.
// PATTERNS? NEVER HEARD OF 'EM!
// So, THIS CODE WILL ONLY REPLACE THE FIRST MATCH OF THE PATTERN!

                return head + replacement + tail;
            } catch (ArgumentOutOfRangeException e) {
                throw new IndexOutOfRangeException(e.Message, e.InnerException);
            }
        }

        /// <summary>
        /// Compares prefix.Length characters of s starting at toffset, case-sensitive.
        /// </summary>
        public static bool StartsWith (string s, string prefix, int toffset)
        {
            int prefixLength = prefix.Length;
            return String.Compare(s, toffset, prefix, 0, prefixLength, false) == 0;
        }

        public static string Substring(string s, int start, int end)
        {
            try {
                return s.Substring(start, end - start);
            } catch (ArgumentOutOfRangeException e) {
                throw new IndexOutOfRangeException(e.Message, e.InnerException);
            }
        }

        public static string ValueOf(bool b)
        {
            return b ? "true" : "false";
        }

        public static string ValueOf(char c)
        {
            return new String(c, 1);
        }

        /// <summary>
        /// Null gives "null" instead of throwing.
        /// </summary>
        public static string ValueOf(Object o)
        {
            return o == null ? "null" : o.ToString();
        }

        public static char[] MakeCharArray(Encoding enc, byte[] bytes)
        {
            return MakeCharArray(enc, bytes, 0, bytes.Length);
        }

        /// <summary>
        /// A new decoder is used per call, so no partial state carries over between calls.
        /// </summary>
        public static char[] MakeCharArray(Encoding enc, byte[] bytes, int offset, int length)
        {
            Decoder decoder = enc.GetDecoder();
            try {
                int len = decoder.GetCharCount(bytes,offset,length);
                char[] chars = new char[len];
                decoder.GetChars(bytes,offset,length,chars,0);
                return chars;
            } catch (ArgumentOutOfRangeException e) {
                throw new IndexOutOfRangeException(e.Message, e.InnerException);
            }
        }

        public static byte[] MakeByteArray(Encoding enc, char[] chars)
        {
            return MakeByteArray(enc, chars, 0, chars.Length);
        }

        public static byte[] MakeByteArray(Encoding enc, char[] chars, int offset, int length)
        {
            Encoder encoder = enc.GetEncoder();
            try {
                // flush=true ends the conversion, so no trailing state is kept.
                int len = encoder.GetByteCount(chars, offset, length, true);
                byte[] bytes = new byte[len];
                encoder.GetBytes(chars,offset,length,bytes,0,true);
                return bytes;
            } catch (ArgumentOutOfRangeException e) {
                throw new IndexOutOfRangeException(e.Message, e.InnerException);
            }
        }
    }
}
