/*
 * Converts numbers between objects and text for form fields, with checks. Format takes a JNumber,
 * or any object whose trimmed text parses as a long, or as a double when it contains a dot. It
 * checks the value against the optional bounds, lets the subclass narrow it, then renders it with
 * the JDecimalFormat pattern. Parse checks the raw text against the optional regex, parses it,
 * runs the same bound checks and narrows it. Failures are gathered as message-key-to-detail pairs
 * in an IJMap and thrown together as AwpxValidationException.
 */
using BrileRix.Awpx.Page;
using BrileRix.Awpx.Utils;
using BrileRix.Framework.Lang;
using BrileRix.Framework.Text;
using BrileRix.Framework.Util;
using System;
using System.Text.RegularExpressions;
using Regex = System.Text.RegularExpressions.Regex;

namespace BrileRix.Awpx.Format
{
    public abstract class AwpxBaseNumberFormatter : AwpxBaseFormatter
    {
        /// <summary>
        /// Rebuilt by every SetFormatPattern call, so the pattern string and the formatter always
        /// match.
        /// </summary>
        private JDecimalFormat Formatter = null;
        private String FormatPattern = null;
        private String RegexPattern = null;
        private Regex Regex = null;
        /// <summary>
        /// Shown in place of the raw regex when text fails the format check, and passed into the
        /// client-side validator.
        /// </summary>
        private String RegexPatternDesc = null;
        /// <summary>
        /// Each bound is optional and a null bound is skipped; each set bound adds its own error
        /// key, so one value can violate several at once.
        /// </summary>
        private JNumber MinValueInc = null;
        private JNumber MinValueExc = null;
        private JNumber MaxValueInc = null;
        private JNumber MaxValueExc = null;

        /// <summary>
        /// Runs only after ValidateValue has passed, so bounds set to the type's own range stop
        /// out-of-range values before they are narrowed.
        /// </summary>
        protected internal abstract JNumber CoerceValueIntoType(JNumber origNumber);

        protected internal abstract String GetJavaScriptType();

        /// <summary>
        /// The display pattern is set before the regex; a null regexPattern leaves Regex null, and
        /// the format check stays off.
        /// </summary>
        protected internal AwpxBaseNumberFormatter(String formatPattern, String regexPattern)
        {
            SetFormatPattern(formatPattern);
            SetRegexPattern(regexPattern);
        }
        
        public virtual void SetFormatPattern(String formatPattern){
            FormatPattern = formatPattern;
            Formatter = new JDecimalFormat(FormatPattern);
        }

        public virtual String GetFormatPattern(){
            return FormatPattern;
        }

        public virtual void SetRegexPattern(String regexPattern){
            RegexPattern = regexPattern;
            if (regexPattern != null)
            {
                try
                {
                    // Compiled once here so ValidateFormat can reuse it; a malformed pattern
                    // becomes an ArgumentException that names it.
                    Regex = new Regex(RegexPattern);
                }
                catch(Exception ex)
                {
                    throw new ArgumentException("Invalid regular expression: "+regexPattern+": "+ex.Message);
                }
            }
        }

        public virtual String GetRegexPattern(){
            return RegexPattern;
        }

        public virtual void SetRegexPatternDescription(String desc){
            RegexPatternDesc = desc;
        }

        public virtual String GetRegexPatternDescription(){
            return RegexPatternDesc;
        }

        public virtual void SetMinValueInclusive(JNumber minValueInc){
            MinValueInc = minValueInc;
        }

        public virtual JNumber GetMinValueInclusive(){
            return MinValueInc;
        }

        public virtual void SetMaxValueInclusive(JNumber maxValueInc){
            MaxValueInc = maxValueInc;
        }

        public virtual JNumber GetMaxValueInclusive(){
            return MaxValueInc;
        }

        public virtual void SetMinValueExclusive(JNumber minValueExc){
            MinValueExc = minValueExc;
        }

        public virtual JNumber GetMinValueExclusive(){
            return MinValueExc;
        }

        public virtual void SetMaxValueExclusive(JNumber maxValueExc){
            MaxValueExc = maxValueExc;
        }

        public virtual JNumber GetMaxValueExclusive(){
            return MaxValueExc;
        }

        private void AddError(IJMap errors, String key, String value) {
            errors.Put(key,value);
        }

        /// <summary>
        /// Returns an empty map when no regex is set or the text matches; otherwise it returns one
        /// incorrect-regex entry whose detail is the description if set, else the raw pattern.
        /// </summary>
        protected internal virtual IJMap ValidateFormat(String strValue){
            IJMap errors = new JHashMap();
            if (Regex != null) {
                if (!Regex.IsMatch(strValue)) {
                    if (RegexPatternDesc != null) {
                        AddError(errors,"formatter-incorrect-regex",RegexPatternDesc);
                    } else {
                        AddError(errors,"formatter-incorrect-regex",RegexPattern);
                    }
                } 
            }
            return errors;
        }

        /// <summary>
        /// Only these four types count as integral; any other JNumber takes the double path in
        /// ValidateValue.
        /// </summary>
        private Boolean IsIntegralValue(JNumber value){
            return ((value is JByte) || (value is JShort) || (value is JInteger) ||
                    (value is JLong));
        }

        private JLong GetLongValue(JNumber value){
            return new JLong(value.LongValue());
        }

        private JDouble GetDoubleValue(JNumber value){
            return new JDouble(value.DoubleValue());
        }

        /// <summary>
        /// Each check asks whether the bound lies on the wrong side of the value: for MaxValueInc
        /// 127 and a JLong 200, 127 compared to 200 is negative, so
        /// formatter-max-value-inclusive-violated is recorded with detail 127.
        /// </summary>
        protected internal virtual IJMap ValidateValue(JNumber value){
            IJMap errors = new JHashMap();
            if (MinValueInc != null) {
                // Integral values and bounds compare as long, any other pair as double.
                if (IsIntegralValue(value) && IsIntegralValue(MinValueInc)) {
                    if (GetLongValue(MinValueInc).CompareTo(GetLongValue(value)) > 0) {
                        AddError(errors,"formatter-min-value-inclusive-violated",MinValueInc.ToString());
                    }
                } else {
                    if (GetDoubleValue(MinValueInc).CompareTo(GetDoubleValue(value)) > 0) {
                        AddError(errors,"formatter-min-value-inclusive-violated",MinValueInc.ToString());
                    }
                }
            }

            // Exclusive bounds also reject equality: MinValueExc 0 against a value of 0 compares
            // to zero and is reported.
            if (MinValueExc != null) {
                if (IsIntegralValue(value) && IsIntegralValue(MinValueExc)) {
                    if (GetLongValue(MinValueExc).CompareTo(GetLongValue(value)) >= 0) {
                        AddError(errors,"formatter-min-value-exclusive-violated",MinValueExc.ToString());
                    }
                } else {
                    if (GetDoubleValue(MinValueExc).CompareTo(GetDoubleValue(value)) >= 0) {
                        AddError(errors,"formatter-min-value-exclusive-violated",MinValueExc.ToString());
                    }
                }
            }

            if (MaxValueInc != null) {
                if (IsIntegralValue(value) && IsIntegralValue(MaxValueInc)) {
                    if (GetLongValue(MaxValueInc).CompareTo(GetLongValue(value)) < 0) {
                        AddError(errors,"formatter-max-value-inclusive-violated",MaxValueInc.ToString());
                    }
                } else {
                    if (GetDoubleValue(MaxValueInc).CompareTo(GetDoubleValue(value)) < 0) {
                        AddError(errors,"formatter-max-value-inclusive-violated",MaxValueInc.ToString());
                    }
                }
            }

            if (MaxValueExc != null) {
                if (IsIntegralValue(value) && IsIntegralValue(MaxValueExc)) {
                    if (GetLongValue(MaxValueExc).CompareTo(GetLongValue(value)) <= 0) {
                        AddError(errors,"formatter-max-value-exclusive-violated",MaxValueExc.ToString());
                    }
                } else {
                    if (GetDoubleValue(MaxValueExc).CompareTo(GetDoubleValue(value)) <= 0) {
                        AddError(errors,"formatter-max-value-exclusive-violated",MaxValueExc.ToString());
                    }
                }
            }
            return errors;
        }

        /// <summary>
        /// Integral types go through the long overload, which keeps exact digits that a double
        /// cannot hold for large longs.
        /// </summary>
        private String FormatNumber(JNumber value){
            IJMap errors = ValidateValue(value);
            if (errors.Size() > 0) {
                throw new AwpxValidationException(errors);
            }
            if ((value is JInteger) || (value is JLong) || (value is JShort) || (value is JByte)) {
                return Formatter.Format(value.LongValue());
            } else {
                return Formatter.Format(value.DoubleValue());
            }
        }

        /// <summary>
        /// A null value formats as null without any checks; any other value goes through
        /// CoerceValue and then FormatNumber.
        /// </summary>
        public override String Format(AwpxRequestContext context, Object value){
            if (value == null) {
                return null;
            }
            return FormatNumber(CoerceValue(value));
        }

        private JNumber CoerceValue(Object value){
            JNumber origNumber = null;
            if (value is JNumber) {
                origNumber = (JNumber) value;
            } else {
                try{
                    // Text with a dot, such as " 12.5 ", becomes a JDouble, and "42" becomes a
                    // JLong; a FormatException from either parse is rethrown wrapped in
                    // AwpxException.
                    String strVal = value.ToString().Trim();
                    if (strVal.IndexOf('.') != -1) {
                        origNumber = JDouble.ValueOf(strVal);
                    } else {
                        origNumber = JLong.ValueOf(strVal);
                    }
                }catch(FormatException ex){
                    throw new AwpxException(ex);
                }
            }
            // Range checks run on the original value before the subclass narrows the result.
            IJMap errors = ValidateValue(origNumber);
            if (errors.Size() > 0) {
                throw new AwpxValidationException(errors);
            }
            return CoerceValueIntoType(origNumber);
        }

        /// <summary>
        /// Regex errors are gathered first but not thrown on their own: they go out with the bound
        /// errors after a successful parse, or with the incorrect-format entry if parsing fails.
        /// </summary>
        public override Object Parse(AwpxRequestContext context, String formattedValue){
            IJMap errors = ValidateFormat(formattedValue);
            try {
                // The blanks the regex allows around the number are not part of it.
                JNumber parsed = Formatter.Parse(formattedValue.Trim());
                errors.PutAll(ValidateValue(parsed));
                if (errors.Size() > 0) {
                    throw new AwpxValidationException(errors);
                }
                // An integral field takes only what parses as a long: digits past a long's range
                // parse as a double, which would wrap when narrowed.
                if (!IsIntegralValue(parsed) && IsIntegralValue(CoerceValueIntoType(parsed))) {
                    // Thrown inside the try, so this case is reported the same way as unparsable
                    // text.
                    throw new JParseException(formattedValue, -1);
                }
                return CoerceValueIntoType(parsed);
            } catch(JParseException ex){
                // The map may already hold the regex error, so both complaints arrive in one
                // exception.
                AddError(errors,"formatter-incorrect-format",formattedValue);
                throw new AwpxValidationException(errors,ex);
            }
        }

        /// <summary>
        /// Wraps the pattern in slashes to form a JavaScript regex literal; the pattern text is
        /// inserted unchanged.
        /// </summary>
        private String GetJSRegexPattern(){
            return "/"+RegexPattern+"/";
        }


        /// <summary>
        /// The client check reuses the regex and its description from ValidateFormat, together with
        /// the subclass's type constant.
        /// </summary>
        public override String GetJavaScriptValidator(AwpxRequestContext context, Boolean interactive, String elementName){
            if (interactive) {
                return "awpxValidateWithDialog("+elementName+",'',AWPX_NO_ESCAPE,"+GetJavaScriptType()+",0,0,"+GetJSRegexPattern()+",'"+
                    RegexPatternDesc+"')";
            } else {
                return "awpxValidate("+elementName+","+GetJavaScriptType()+",0,0,"+GetJSRegexPattern()+",'"+RegexPatternDesc+"')";
            }
        }
    }
} // namespace BrileRix.Awpx.Format
