using System;
using System.Globalization;
using System.Text;

namespace BrileRix.Framework.Lang
{
    /// <summary>
    /// A double as an object, with parsing and the Java text form of doubles.
    /// </summary>
    public class JDouble : JNumber, IComparable
    {
        private readonly double value;

        public JDouble(double value)
        {
            this.value = value;
        }

        public JDouble(String s) : this(ParseDouble(s))
        {
        }

        /// <summary>
        /// Parses a decimal number with optional exponent, "NaN" or "Infinity"; surrounding
        /// white space is allowed. A number too large for a double, e.g. "8E310", gives Infinity
        /// with its sign. FormatException if s is not such a number.
        /// </summary>
        public static double ParseDouble(String s)
        {
            try
            {
                return double.Parse(s, NumberStyles.Float, CultureInfo.InvariantCulture);
            }
            catch (OverflowException)
            {
                return s.Trim().StartsWith("-") ? double.NegativeInfinity : double.PositiveInfinity;
            }
        }

        public static JDouble ValueOf(String s)
        {
            return new JDouble(ParseDouble(s));
        }

        public static bool IsNaN(double v)
        {
            return double.IsNaN(v);
        }

        public bool IsNaN()
        {
            return double.IsNaN(value);
        }

        /// <summary>
        /// The shortest text that parses back to d: plain decimals with at least one digit after
        /// the point from 0.001 up to 10^7, else one digit before the point and an exponent,
        /// e.g. "1.0", "0.5", "1.0E7", "1.5E-4", "NaN", "-Infinity".
        /// </summary>
        public static String ToString(double d)
        {
            return Format(d.ToString("R", CultureInfo.InvariantCulture), d);
        }

        /// <summary>
        /// Lays out the round-trip digits of d in the Java form described at ToString.
        /// </summary>
        internal static String Format(String roundTrip, double d)
        {
            if (double.IsNaN(d))
                return "NaN";
            if (double.IsPositiveInfinity(d))
                return "Infinity";
            if (double.IsNegativeInfinity(d))
                return "-Infinity";
            if (d == 0)
                return (1 / d < 0) ? "-0.0" : "0.0";

            // Split the round-trip text into its significant digits and a decimal exponent, so
            // that the value is 0.d1d2d3... times 10^exponent.
            String s = roundTrip;
            bool negative = s[0] == '-';
            if (negative)
                s = s.Substring(1);
            int exponent = 0;
            int e = s.IndexOfAny(new char[] { 'E', 'e' });
            if (e >= 0)
            {
                exponent = int.Parse(s.Substring(e + 1), CultureInfo.InvariantCulture);
                s = s.Substring(0, e);
            }
            int point = s.IndexOf('.');
            String digits = point >= 0 ? s.Remove(point, 1) : s;
            exponent += point >= 0 ? point : s.Length;
            int leadingZeros = 0;
            while (leadingZeros < digits.Length - 1 && digits[leadingZeros] == '0')
                leadingZeros++;
            digits = digits.Substring(leadingZeros).TrimEnd('0');
            exponent -= leadingZeros;
            if (digits.Length == 0)
                digits = "0";

            StringBuilder sb = new StringBuilder();
            if (negative)
                sb.Append('-');
            double magnitude = Math.Abs(d);
            if (magnitude >= 1e-3 && magnitude < 1e7)
            {
                if (exponent <= 0)
                {
                    sb.Append("0.").Append('0', -exponent).Append(digits);
                }
                else if (exponent >= digits.Length)
                {
                    sb.Append(digits).Append('0', exponent - digits.Length).Append(".0");
                }
                else
                {
                    sb.Append(digits, 0, exponent).Append('.').Append(digits, exponent, digits.Length - exponent);
                }
            }
            else
            {
                sb.Append(digits[0]).Append('.');
                sb.Append(digits.Length > 1 ? digits.Substring(1) : "0");
                sb.Append('E').Append(exponent - 1);
            }
            return sb.ToString();
        }

        public override int IntValue()
        {
            return (int) value;
        }

        public override long LongValue()
        {
            return (long) value;
        }

        public override float FloatValue()
        {
            return (float) value;
        }

        public override double DoubleValue()
        {
            return value;
        }

        public override bool Equals(object obj)
        {
            return obj is JDouble && ((JDouble) obj).value.Equals(value);
        }

        public override int GetHashCode()
        {
            return value.GetHashCode();
        }

        public virtual int CompareTo(object obj)
        {
            return value.CompareTo(((JDouble) obj).value);
        }

        public override String ToString()
        {
            return ToString(value);
        }
    }
}
