/*
 * Wraps a long as an immutable object that converts to the other number types, parses decimal text
 * and prints decimal, hexadecimal and octal forms. Equality, hashing and ordering depend only on
 * the held value.
 */
using System;
using System.Globalization;

namespace BrileRix.Framework.Lang
{
    /// <summary>
    /// A long as an object, with parsing and formatting of longs.
    /// </summary>
    public class JLong : JNumber, IComparable
    {
        public const long MIN_VALUE = long.MinValue;
        public const long MAX_VALUE = long.MaxValue;

        private readonly long value;

        public JLong(long value)
        {
            this.value = value;
        }

        public JLong(String s) : this(ParseLong(s))
        {
        }

        /// <summary>
        /// Parses s, an optional '-' and decimal digits; FormatException if s is not such a
        /// number.
        /// </summary>
        public static long ParseLong(String s)
        {
            return NumberSupport.Convert(s, 10);
        }

        public static JLong ValueOf(String s)
        {
            return new JLong(ParseLong(s));
        }

        public static String ToString(long l)
        {
            return l.ToString(CultureInfo.InvariantCulture);
        }

        public static String ToHexString(long l)
        {
            // The cast to ulong prints the two's-complement bits, so -1 gives "ffffffffffffffff"
            // rather than a minus sign.
            return ((ulong) l).ToString("x", CultureInfo.InvariantCulture);
        }

        public static String ToOctalString(long l)
        {
            // Negative values go through the same unsigned cast, so the octal text shows all 64
            // bits with no sign.
            return NumberSupport.Encode((UInt64) l, 8);
        }

        public override int IntValue()
        {
            // Keeps only the low 32 bits, so 2^32 + 5 gives 5.
            return (int) value;
        }

        public override long LongValue()
        {
            return value;
        }

        public override float FloatValue()
        {
            return value;
        }

        public override double DoubleValue()
        {
            return value;
        }

        public override bool Equals(object obj)
        {
            return obj is JLong && ((JLong) obj).value == value;
        }

        public override int GetHashCode()
        {
            // Folds the high half into the low half by XOR. For example, 1L << 32 gives 2^32 XOR 1
            // = 2^32 + 1, whose low 32 bits are 1.
            return (int) (value ^ (long) ((ulong) value >> 32));
        }

        public virtual int CompareTo(object obj)
        {
            return value.CompareTo(((JLong) obj).value);
        }

        public override String ToString()
        {
            return ToString(value);
        }
    }
}
