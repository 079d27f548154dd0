/*
 * Formats and parses whole numbers. The base class gets the pattern and regex, the constructor
 * sets inclusive bounds, and CoerceValueIntoType converts parsed numbers through LongValue.
 */
using BrileRix.Framework.Lang;
using System;

namespace BrileRix.Awpx.Format
{
    /// <summary>
    /// Integral formatter; the bounds are inclusive and default to the whole long range.
    /// </summary>
    public class AwpxLongFormatter : AwpxBaseNumberFormatter
    {
        public const String FORMAT_PATTERN = "0";
        /// <summary>
        /// Allows up to 19 digits, the length of long's largest value 9223372036854775807. Zero
        /// digits also match, so a blank or a lone sign passes this check.
        /// </summary>
        public const String REGEX_PATTERN = @"^\s*[+-]?\d{0,19}\s*$";

        public AwpxLongFormatter() : this(new JLong(JLong.MIN_VALUE), new JLong(JLong.MAX_VALUE)) {
        }

        public AwpxLongFormatter(JLong minValueInclusive, JLong maxValueInclusive) :
            base(FORMAT_PATTERN, REGEX_PATTERN) {
            SetRegexPatternDescription("Value must be an integral value of no more than 19 digits");
            SetMinValueInclusive(minValueInclusive);
            SetMaxValueInclusive(maxValueInclusive);
        }

        protected internal override JNumber CoerceValueIntoType(JNumber origNumber) {
            return new JLong(origNumber.LongValue());
        }

        protected internal override String GetJavaScriptType() {
            return "AWPX_TYPE_LONG";
        }
    }
} // namespace BrileRix.Awpx.Format
