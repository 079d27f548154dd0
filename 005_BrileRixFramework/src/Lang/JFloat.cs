using System;
using System.Globalization;

namespace BrileRix.Framework.Lang
{
    /// <summary>
    /// A float as an object.
    /// </summary>
    public class JFloat : JNumber, IComparable
    {
        private readonly float value;

        public JFloat(float value)
        {
            this.value = value;
        }

        public JFloat(String s) : this(ValueOf(s).value)
        {
        }

        /// <summary>
        /// Parses s as JDouble.ParseDouble does, rounded to a float.
        /// </summary>
        public static JFloat ValueOf(String s)
        {
            return new JFloat(float.Parse(s, NumberStyles.Float, CultureInfo.InvariantCulture));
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
            return value;
        }

        public override double DoubleValue()
        {
            return value;
        }

        public override bool Equals(object obj)
        {
            return obj is JFloat && ((JFloat) obj).value.Equals(value);
        }

        public override int GetHashCode()
        {
            return value.GetHashCode();
        }

        public virtual int CompareTo(object obj)
        {
            return value.CompareTo(((JFloat) obj).value);
        }

        /// <summary>
        /// The shortest text that parses back to this float, laid out as JDouble.ToString does.
        /// </summary>
        public override String ToString()
        {
            return JDouble.Format(value.ToString("R", CultureInfo.InvariantCulture), value);
        }
    }
}
