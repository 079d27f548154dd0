using System;
using System.Globalization;

namespace BrileRix.Framework.Lang
{
    /// <summary>
    /// A char as an object, and helpers for characters.
    /// </summary>
    public class JCharacter
    {
        private readonly char value;

        public JCharacter(char value)
        {
            this.value = value;
        }

        public virtual char CharValue()
        {
            return value;
        }

        /// <summary>
        /// The character for digit in the radix, lower case past 9: ForDigit(11, 16) is 'b'.
        /// '\0' when the digit or the radix (2 to 36) is out of range.
        /// </summary>
        public static char ForDigit(int digit, int radix)
        {
            if (radix < 2 || radix > 36 || digit < 0 || digit >= radix)
                return '\0';
            return NumberSupport.makeDigit((byte) digit);
        }

        /// <summary>
        /// The Unicode category of c, as the number of its UnicodeCategory value.
        /// </summary>
        public static int GetCharType(char c)
        {
            return (int) CharUnicodeInfo.GetUnicodeCategory(c);
        }

        public override bool Equals(object obj)
        {
            return obj is JCharacter && ((JCharacter) obj).value == value;
        }

        public override int GetHashCode()
        {
            return value;
        }

        public override String ToString()
        {
            return value.ToString();
        }
    }
}
