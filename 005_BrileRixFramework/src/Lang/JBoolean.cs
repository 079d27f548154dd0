using System;

namespace BrileRix.Framework.Lang
{
    /// <summary>
    /// A bool as an object. TRUE and FALSE are the shared instances.
    /// </summary>
    [Serializable]
    public class JBoolean
    {
        public static readonly JBoolean TRUE = new JBoolean(true);
        public static readonly JBoolean FALSE = new JBoolean(false);

        private readonly bool value;

        public JBoolean(bool value)
        {
            this.value = value;
        }

        /// <summary>
        /// True only for "true" in any letter case; any other text, null too, gives false.
        /// </summary>
        public JBoolean(String s) : this(ToBoolean(s))
        {
        }

        private static bool ToBoolean(String s)
        {
            return s != null && String.Equals(s, "true", StringComparison.OrdinalIgnoreCase);
        }

        public static JBoolean ValueOf(bool b)
        {
            return b ? TRUE : FALSE;
        }

        public static JBoolean ValueOf(String s)
        {
            return ToBoolean(s) ? TRUE : FALSE;
        }

        /// <summary>
        /// True when the system property of that name is "true" in any letter case.
        /// </summary>
        public static bool GetBoolean(String name)
        {
            return name != null && ToBoolean(JSystem.GetProperty(name));
        }

        public virtual bool BooleanValue()
        {
            return value;
        }

        public override bool Equals(object obj)
        {
            return obj is JBoolean && ((JBoolean) obj).value == value;
        }

        public override int GetHashCode()
        {
            return value ? 1231 : 1237;
        }

        public override String ToString()
        {
            return value ? "true" : "false";
        }
    }
}
