using System;

namespace BrileRix.Framework.Lang
{
    /// <summary>
    /// Base of the number wrappers: the value converted to each primitive type, narrowing as a
    /// cast does.
    /// </summary>
    public abstract class JNumber
    {
        public abstract int IntValue();

        public abstract long LongValue();

        public abstract float FloatValue();

        public abstract double DoubleValue();

        public virtual short ShortValue()
        {
            return (short) IntValue();
        }

        public virtual byte ByteValue()
        {
            return (byte) IntValue();
        }
    }
}
