/*
 * Parses and formats long integers in radixes 2 to 36. Convert reads an optional minus sign and
 * digit characters, taking letters in either case for digit values 10 to 35, and throws
 * FormatException for a bad radix, null or empty input, a bad digit or overflow. Decode reads a
 * literal's prefix ('#' or '0x' for hex, a leading '0' for octal, otherwise decimal), strips it
 * and passes the rest with its sign to Convert. Encode goes the other way through makeDigit,
 * writing lowercase letters, and the bounded overloads range-check the parsed result.
 */
using System;
using System.Text;

namespace BrileRix.Framework.Lang
{
    public sealed class NumberSupport
    {
        private NumberSupport() { }

        // Conversion methods for converting numeric strings

        public static long Convert(string s, int radix)
        {
            if (radix < 2 || radix > 36) {
                throw new FormatException("Illegal radix " + radix);
            }
            if (s == null) throw new FormatException("Illegal numeric string " + s);
            int len = s.Length;
            if (len == 0) throw new FormatException("Illegal numeric string " + s);

            int start = 0;
            bool negative = false;
            // Only a leading '-' counts as a sign; a '+' falls through to the digit check and is
            // refused.
            if (s[0] == '-') {
                negative = true;
                ++start;
            }
            long result = 0;

            for (int i = start; i < len; i++) {
                char c = s[i];
                int v;

                // Each character's value comes from its range: '7' gives 7, 'a' or 'A' gives 10
                // and 'z' gives 35; anything else, whitespace included, is refused.
                if (c >= '0' && c <= '9') v = c - '0';
                else if (c >= 'a' && c <= 'z') v = c - 'a' + 10;
                else if (c >= 'A' && c <= 'Z') v = c - 'A' + 10;
                else throw new FormatException("Illegal numeric string " + s);

                // A valid character can still be out of range for the radix, such as '9' in radix
                // 8 or 'g' (16) in radix 16.
                if (v >= radix) {
                    throw new FormatException("Illegal numeric string " + s
                                              + "for radix " + radix);
                }

                // A negative number is built up as a negative value, so long's whole range is read;
                // too many digits are refused.
                try {
                    // For "-12" in radix 10 the steps are 0*10-1 = -1, then -1*10-2 = -12. Because
                    // each step is checked, "-9223372036854775808" parses while
                    // "9223372036854775808" throws.
                    result = checked(result * radix + (negative ? -v : v));
                } catch (OverflowException) {
                    throw new FormatException("Numeric string " + s + " is outside the range of long");
                }
            }

            return result;
        }

        public static long Convert(string s, int radix, long min, long max)
        {
            // Parse errors from Convert pass through unchanged; only a well-formed value outside
            // [min, max] gets the bounds message.
            long maybe = NumberSupport.Convert(s, radix);
            if (maybe < min || maybe > max) {
                throw new FormatException("Numeric string " + s +
                                          "is outside the bounds of the specified type");
            }
            return maybe;

        }


        // Methods for decoding numeric literals

        public static long Decode(string s)
        {
            // Decimal unless a prefix below changes it. A null or empty string goes to Convert
            // only so that it throws its usual FormatException.
            int radix = 10;

            // do we have a null string?
            if (s == null) return Convert(s, radix);
            int length = s.Length;
            if (length == 0) return Convert(s, radix);

            int pos = 0;
            bool negative = false;

            if (s[pos] == '-') {
                ++pos;
                negative = true;
            }

            // The prefix is read after the sign, so "-0x1F" is read as hex and yields -31.
            char firstChar = s[pos];
            if (firstChar == '#') {
                radix = 16;
                ++pos;
            }
            else if (firstChar == '0') {
                ++pos;
                // A bare "0" or "-0" has nothing after the zero, so 0 is returned directly.
                if (pos == length) return 0L;
                char secondChar = s[pos];
                if (secondChar == 'x' || secondChar == 'X') {
                    radix = 16;
                    ++pos;
                } else {
                    // Any other leading zero means octal: "017" becomes "17" in radix 8, which is
                    // 15, and "08" fails on the '8'.
                    radix = 8;
                }
            }

            // The sign is put back in front so Convert builds a negative value; "-#ff" becomes
            // "-ff" in radix 16, giving -255.
            string num = negative ? "-" + s.Substring(pos, length-pos) :
                s.Substring(pos, length-pos);
            return Convert(num, radix);
        }

        /// <summary>
        /// The bounds are int even though the result is long, so the accepted range lies within
        /// int's.
        /// </summary>
        public static long Decode(string s, int min, int max)
        {
            long maybe = Decode(s);
            if (maybe < min || maybe > max) {
                throw new FormatException("Numeric string " + s +
                                         "is outside the bounds of the specified type");
            }
            return maybe;
        }


        // Methods for encoding numeric values. We don't yet support the
        // full gamut of java.lang.Integer and java.lang.Long encoding methods.

        public static string Encode(long l, int radix)
        {
            if (radix < 2 || radix > 36) {
                throw new FormatException("Illegal radix " + radix);
            }

            // 64 slots is enough for any radix from 2 up.
            char[] tmp = new char[64];
            // Zero needs its own case because the digit loop below emits nothing for it.
            if (l == 0L) return "0";

            bool negative = l < 0;
            if (negative) l = -l;
            int pos = 0;

            // Digits come out least significant first: 255 in radix 16 gives 15 ('f'), then 15
            // ('f'), stored in tmp[0] and tmp[1].
            while (l > 0) {
                tmp[pos++] = makeDigit((byte) (l % radix));
                l /= radix;
            }
            StringBuilder buf = new StringBuilder();
            if (negative) buf.Append('-');
            // Reading tmp backwards puts the most significant digit first, after any '-'.
            for (int i = pos - 1; i >= 0; i--) {
                buf.Append(tmp[i]);
            }
            return buf.ToString();
        }

        public static string Encode(UInt64 l, int i_radix)
        {
            // A negative int radix turns into a huge unsigned value after the cast, so the range
            // check still refuses it.
            UInt64 radix = (UInt64) i_radix;
            if (radix < 2 || radix > 36) {
                throw new FormatException("Illegal radix " + i_radix);
            }

            char[] tmp = new char[64];
            if (l == 0L) return "0";

            int pos = 0;

            // This is the same least-significant-first loop with no sign to handle;
            // UInt64.MaxValue in radix 2 fills all 64 slots.
            while (l != 0UL) {
                tmp[pos++] = makeDigit((byte) (l % radix));
                l /= radix;
            }
            StringBuilder buf = new StringBuilder();
            for (int i = pos - 1; i >= 0; i--) {
                buf.Append(tmp[i]);
            }
            return buf.ToString();
        }

        internal static char makeDigit(byte i)
        {
            // Values 0 to 9 map to '0' to '9', and 10 to 35 map to lowercase 'a' to 'z'; callers
            // pass remainders below the radix.
            if(i < 10) return (char)('0' + i);
            return (char)('a' + (i-10));
        }
    }
}
