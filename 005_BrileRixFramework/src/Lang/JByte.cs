using System;
using System.Globalization;

namespace BrileRix.Framework.Lang
{
    /// <summary>
    /// A byte as an object. ByteValue gives the eight bits; the other values read them as a
    /// signed number from -128 to 127, as a Java byte.
    /// </summary>
    public class JByte : JNumber, IComparable
    {
        private readonly byte value;

        public JByte(byte value)
        {
            this.value = value;
        }

        public JByte(sbyte value) : this((byte) value)
        {
        }

        public JByte(String s) : this(ValueOf(s).value)
        {
        }

        /// <summary>
        /// Parses s as a decimal number from -128 to 127; FormatException if it is not one.
        /// </summary>
        public static JByte ValueOf(String s)
        {
            return new JByte((byte) (sbyte) NumberSupport.Convert(s, 10, sbyte.MinValue, sbyte.MaxValue));
        }

        public override byte ByteValue()
        {
            return value;
        }

        public override int IntValue()
        {
            return (sbyte) value;
        }

        public override long LongValue()
        {
            return (sbyte) value;
        }

        public override float FloatValue()
        {
            return (sbyte) value;
        }

        public override double DoubleValue()
        {
            return (sbyte) value;
        }

        public override bool Equals(object obj)
        {
            return obj is JByte && ((JByte) obj).value == value;
        }

        public override int GetHashCode()
        {
            return IntValue();
        }

        public virtual int CompareTo(object obj)
        {
            return IntValue().CompareTo(((JByte) obj).IntValue());
        }

        public override String ToString()
        {
            return IntValue().ToString(CultureInfo.InvariantCulture);
        }
    }
}
