using System;

using BrileRix;
using BrileRix.Framework;
using BrileRix.Framework.IO;
using BrileRix.Framework.Lang;
using BrileRix.Framework.Text;
using BrileRix.Framework.Util;
using BrileRix.Util;
using BrileRix.Util.Text;

namespace BrileRix.Util
{
    /// <summary>
    /// The Radix 64 coder as specified in RFC2045 for use in MIME messages.
    /// <BR>
    /// Package format is as follows: all data is converted and encoded in blocks
    /// of four bytes. Data can be terminated by an unevenly divisable set of bytes.
    /// Each four byte block is encoded using a 64 entry alphabet. The most
    /// significant bytes is the first byte in the block - this is the shifted out
    /// during encoding. If the package is terminated by an unevenly divisale
    /// block, then the rest will be zero (and will be encoded as if the were part
    /// of the actual encoding).
    /// </summary>
    public class Radix64
    {
        /// <summary>
        /// Index 64 is the '=' pad character, used in place of a sextet that has no input bytes.
        /// </summary>
        private static char[] Alphabet = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789+/=".ToCharArray();
        /// <summary>
        /// Maps each byte value to its 6-bit value; 0xff marks characters that are not part of the
        /// alphabet.
        /// </summary>
        private static byte[] Codes = new byte[256];

        static Radix64()
        {
            for (int i = 0; i < 256; i++)
                Codes[i] = 0xff;
            for (byte i = (byte)'A'; i <= (byte)'Z'; i++)
                Codes[i] = (byte)(i - 'A');
            for (byte i = (byte)'a'; i <= (byte)'z'; i++)
                Codes[i] = (byte)(26 + i - 'a');
            for (byte i = (byte)'0'; i <= (byte)'9'; i++)
                Codes[i] = (byte)(52 + i - '0');
            Codes[(byte)'+'] = (byte)62;
            Codes[(byte)'/'] = (byte)63;
        }

        /// <summary>
        /// Encode an entire string.<P>
        /// The string is treated as a set of bytes ignoring the most signifcant byte
        /// of each char in the string.
        /// </summary>
        /// <param name="s">The string to encode</param>
        /// <returns>The radix-64 encoded data string</returns>
        public static String StringToRadix64(String s)
        {
            return BytesToRadix64(StringSupport.GetBytes(s));
        }

        /// <summary>
        /// Encode entire data buffer
        /// </summary>
        /// <param name="data">The byte array to convert</param>
        /// <returns>Radix-64 encoded byte array</returns>
        public static String BytesToRadix64(byte[] data)
        {
            // Every 3 input bytes become 4 characters, rounded up; 4 bytes gives 8 characters.
            char[] chars = new char[((data.Length + 2) / 3) * 4];

            int inpos = 0;
            int outpos = 0;
            while (inpos < data.Length)
            {
                bool hasBytes2 = false;
                bool hasBytes1 = false;

                // The three bytes are packed into one 24-bit value, first byte most significant,
                // and missing bytes stay zero.
                int thisOne = 0xff & (sbyte)data[inpos];
                thisOne <<= 8;

                if (inpos + 1 < data.Length)
                {
                    thisOne |= 0xff & (sbyte)data[inpos + 1];
                    hasBytes1 = true;
                }
                thisOne <<= 8;
                if (inpos + 2 < data.Length)
                {
                    thisOne |= 0xff & (sbyte)data[inpos + 2];
                    hasBytes2 = true;
                }

                // Characters are filled from the last to the first, shifting 6 bits off the right
                // each time.
                chars[outpos + 3] = Alphabet[(hasBytes2) ? thisOne & 0x3f : 64];
                thisOne >>= 6;
                chars[outpos + 2] = Alphabet[(hasBytes1) ? thisOne & 0x3f : 64];
                thisOne >>= 6;
                chars[outpos + 1] = Alphabet[thisOne & 0x3f];
                thisOne >>= 6;
                chars[outpos] = Alphabet[thisOne & 0x3f];

                inpos += 3;
                outpos += 4;

            }

            return new String(chars);
        }

        /// <summary>
        /// Decode an entire buffer
        /// </summary>
        public static byte[] Radix64ToBytes(String radix64)
        {
            char[] data = radix64.ToCharArray();

            // Output length assumes 3 bytes per 4 characters, less one for each trailing '=';
            // "QUI=" gives 2 bytes.
            int outlen = ((data.Length + 3) / 4) * 3;
            if (data.Length > 0 && data[data.Length - 1] == '=')
                outlen--;
            if (data.Length > 1 && data[data.Length - 2] == '=')
                outlen--;

            byte[] rawData = new byte[outlen];

            int bits = 0;
            int val = 0;
            int outpos = 0;
            for (int i = 0; i < data.Length; i++)
            {
                // The sbyte cast turns the 0xff marker into -1, so '=', whitespace and other
                // characters are skipped.
                int v = (sbyte)Codes[data[i] & 255];

                if (v >= 0)
                {
                    val <<= 6;
                    bits += 6;
                    val |= v;
                    if (bits >= 8)
                    {
                        bits -= 8;
                        // A byte is emitted each time 8 bits have built up; leftover padding bits
                        // are dropped.
                        rawData[outpos++] = (byte)((val >> bits) & 0xff);
                    }
                }
            }

            // Throws when skipped characters or missing padding make the decoded count differ from
            // the computed length.
            if (outpos != rawData.Length)
                throw new ArgumentException("radix64ToBytes: Miscalculated data length");

            return rawData;
        }
    }

}
