/*
 * Wraps a short as an immutable object that converts to the other number types and parses decimal
 * text. Equality, hashing and ordering depend only on the held value.
 */
using System;
using System.Globalization;

namespace BrileRix.Framework.Lang
{
    /// <summary>
    /// A short as an object.
    /// </summary>
    public class JShort : JNumber, IComparable
    {
        public const short MIN_VALUE = short.MinValue;
        public const short MAX_VALUE = short.MaxValue;

        private readonly short value;

        public JShort(short value)
        {
            this.value = value;
        }

        public JShort(String s) : this(ValueOf(s).value)
        {
        }

        /// <summary>
        /// Parses s as a decimal short; FormatException if it is not one or is out of range.
        /// </summary>
        public static JShort ValueOf(String s)
        {
            // Convert is given the short bounds, so the cast never wraps; text such as "40000"
            // fails instead of becoming a negative short.
            return new JShort((short) NumberSupport.Convert(s, 10, short.MinValue, short.MaxValue));
        }

        /// <summary>
        /// Returns the stored value directly instead of narrowing through IntValue as the base
        /// class does.
        /// </summary>
        public override short ShortValue()
        {
            return value;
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
            return obj is JShort && ((JShort) obj).value == value;
        }

        public override int GetHashCode()
        {
            // The value itself serves as the hash, so -1 hashes to -1.
            return value;
        }

        public virtual int CompareTo(object obj)
        {
            return value.CompareTo(((JShort) obj).value);
        }

        public override String ToString()
        {
            return value.ToString(CultureInfo.InvariantCulture);
        }
    }
}
