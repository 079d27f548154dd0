/*
 * Number formatter for signed bytes: the regex admits an optional sign and at most three digits,
 * and the bounds -128 and 127 catch three-digit values the regex lets through, so "200" fails the
 * max check before it is narrowed.
 */
using BrileRix.Framework.Lang;
using System;

namespace BrileRix.Awpx.Format
{
    public class AwpxByteFormatter : AwpxBaseNumberFormatter
    {
        public const String FORMAT_PATTERN = "0";
        public const String REGEX_PATTERN = @"^\s*[+-]?\d{0,3}\s*$";
        
        public AwpxByteFormatter():
            base(FORMAT_PATTERN,REGEX_PATTERN){
            SetRegexPatternDescription("Value must be an integral value of no more than 3 digits");
            SetMinValueInclusive(new JByte((SByte)(-128)));
            SetMaxValueInclusive(new JByte((SByte)127));
        }

        protected internal override JNumber CoerceValueIntoType(JNumber origNumber) {
            return new JByte(origNumber.ByteValue());
        }

        protected internal override String GetJavaScriptType(){
            return "AWPX_TYPE_BYTE";
        }
    }
} // namespace BrileRix.Awpx.Format
