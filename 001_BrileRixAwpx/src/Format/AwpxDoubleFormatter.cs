/*
 * Formats and parses decimal numbers. The base class gets the display pattern and the input regex,
 * and the constructor sets the four bounds. CoerceValueIntoType turns any parsed number into a
 * JDouble through DoubleValue.
 */
using BrileRix.Framework.Lang;
using System;

namespace BrileRix.Awpx.Format
{
    /// <summary>
    /// Decimal formatter; each bound is either inclusive or exclusive, and a null bound is not
    /// checked.
    /// </summary>
    public class AwpxDoubleFormatter : AwpxBaseNumberFormatter
    {
        public const String FORMAT_PATTERN = "0.##########";
        /// <summary>
        /// Accepts forms such as "1.", ".5" and "-3e10", with surrounding whitespace allowed. A
        /// lone "." or an empty string does not match.
        /// </summary>
        public const String REGEX_PATTERN = @"^\s*[+-]?(\d+\.?\d*|\.\d+)([eE][+-]?\d+)?\s*$";

        /// <summary>
        /// -Double.MaxValue, not Double.MinValue, is the lowest finite double, so the default range
        /// covers every finite value.
        /// </summary>
        public AwpxDoubleFormatter() : this(new JDouble(-Double.MaxValue), null, null, new JDouble(Double.MaxValue)) {
        }

        public AwpxDoubleFormatter(JDouble minValueInclusive, JDouble minValueExclusive,
                                   JDouble maxValueExclusive, JDouble maxValueInclusive) :
            base(FORMAT_PATTERN, REGEX_PATTERN) {
            SetRegexPatternDescription("Value must be a decimal number");
            SetMinValueInclusive(minValueInclusive);
            SetMinValueExclusive(minValueExclusive);
            SetMaxValueExclusive(maxValueExclusive);
            SetMaxValueInclusive(maxValueInclusive);
        }

        protected internal override JNumber CoerceValueIntoType(JNumber origNumber) {
            return new JDouble(origNumber.DoubleValue());
        }

        protected internal override String GetJavaScriptType() {
            return "AWPX_TYPE_DOUBLE";
        }
    }
} // namespace BrileRix.Awpx.Format
