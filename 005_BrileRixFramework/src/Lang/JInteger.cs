using System;
using System.Globalization;

namespace BrileRix.Framework.Lang
{
    /// <summary>
    /// An int as an object, with parsing and formatting of ints.
    /// </summary>
    public class JInteger : JNumber, IComparable
    {
        private readonly int value;

        public JInteger(int value)
        {
            this.value = value;
        }

        /// <summary>
        /// Parses s as a decimal int; FormatException if it is not one.
        /// </summary>
        public JInteger(String s) : this(ParseInt(s))
        {
        }

        public static int ParseInt(String s)
        {
            return ParseInt(s, 10);
        }

        /// <summary>
        /// Parses s, an optional '-' and digits of the radix; FormatException if s is not such a
        /// number or is outside the int range.
        /// </summary>
        public static int ParseInt(String s, int radix)
        {
            return (int) NumberSupport.Convert(s, radix, int.MinValue, int.MaxValue);
        }

        public static JInteger ValueOf(String s)
        {
            return new JInteger(ParseInt(s));
        }

        public static String ToString(int i)
        {
            return i.ToString(CultureInfo.InvariantCulture);
        }

        public static String ToString(int i, int radix)
        {
            return NumberSupport.Encode((long) i, radix);
        }

        /// <summary>
        /// The bits of i as an unsigned hexadecimal number in lower case, e.g. -1 gives
        /// "ffffffff".
        /// </summary>
        public static String ToHexString(int i)
        {
            return ((uint) i).ToString("x", CultureInfo.InvariantCulture);
        }

        public static String ToOctalString(int i)
        {
            return NumberSupport.Encode((UInt64) (uint) i, 8);
        }

        public override int IntValue()
        {
            return value;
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
            return obj is JInteger && ((JInteger) obj).value == value;
        }

        public override int GetHashCode()
        {
            return value;
        }

        public virtual int CompareTo(object obj)
        {
            return value.CompareTo(((JInteger) obj).value);
        }

        public override String ToString()
        {
            return ToString(value);
        }
    }
}
