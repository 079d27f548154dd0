/*
 * Formats dates to text and parses them back, using a date pattern and a regex looked up lazily
 * from the request's text manager. The lookup keys are built from the pattern name, which defaults
 * to dateTime: for the name date they are formatter.date.pattern and formatter.date.regex. Format,
 * Parse and GetJavaScriptValidator each load first, and loading happens once, so the pattern name
 * must be set before any of them runs. Parse checks the regex before parsing.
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
    public class AwpxDateTimeFormatter : AwpxBaseFormatter
    {
        public const String DATE_PATTERN_NAME = "date";
        public const String TIME_PATTERN_NAME = "time";
        public const String DATE_TIME_PATTERN_NAME = "dateTime";
        public const String GMONTH_PATTERN_NAME = "gMonth";
        public const String GMONTH_DAY_PATTERN_NAME = "gMonthDay";
        public const String GYEAR_MONTH_PATTERN_NAME = "gYearMonth";
        
        private String PatternName;
        private String Pattern;
        /// <summary>
        /// Non-null once LoadIfNecessary has run, which makes it the loaded flag.
        /// </summary>
        private JSimpleDateFormat Df;
        /// <summary>
        /// Read only by the client-side validator; when null, a fixed message is used.
        /// </summary>
        private String ErrorMessage;
        private Regex Regex;
        private String RegexPattern;
        
        public AwpxDateTimeFormatter(){
            PatternName = DATE_TIME_PATTERN_NAME;
            Pattern = null;
            Df = null;
            ErrorMessage = null;
            Regex = null;
            RegexPattern = null;
        }

        public virtual void SetPatternName(String patternName){
            PatternName = patternName;
        }

        public virtual String GetPatternName(){
            return PatternName;
        }
        private void LoadIfNecessary(AwpxRequestContext context){
            if (Df == null) {
                String patternKey = "formatter."+GetPatternName()+".pattern";
                String regexKey = "formatter."+GetPatternName()+".regex";
                Pattern = context.GetTextManager().GetString(patternKey);
                RegexPattern = context.GetTextManager().GetString(regexKey);
                // Both keys must resolve; if either is missing, loading stops before any formatter
                // is built.
                if ((Pattern == null) || (RegexPattern == null)) {
                    throw new AwpxException("Formatter '"+GetPatternName()+
                        "' pattern and/or regular expression not found");
                }
                Df = new JSimpleDateFormat(Pattern);
                try {
                    Regex = new Regex(RegexPattern);
                } catch(Exception) {
                    throw new AwpxException("Invalid regular expression: "+RegexPattern+" for pattern: "+Pattern);
                }
            }
        }
        
        public virtual void SetErrorMessage(String errorMessage){
            ErrorMessage = errorMessage;
        }

        public virtual String GetErrorMessage(){
            return ErrorMessage;
        }

        private void Validate(String strValue){
            // Regex is set by LoadIfNecessary, so this relies on loading having run first, as
            // Parse ensures.
            if (!Regex.IsMatch(strValue)) {
                // The detail is the date pattern rather than the regex text.
                throw new AwpxValidationException("formatter-incorrect-regex",Pattern);
            }
        }

        public override String Format(AwpxRequestContext context, Object value){
            LoadIfNecessary(context);
            // Loading comes first, so a missing pattern fails even for a null value.
            if (value == null) {
                return null;
            }
            JDate date = null;
            if (value is JDate) {
                date = (JDate) value;
            } else {
                if ((value is JNumber) &&
                    GMONTH_PATTERN_NAME.Equals(GetPatternName())) {

                    JCalendar calendar = JCalendar.GetInstance();
                    // A gMonth value may be a plain month number, lowered by one before it is set
                    // as JCalendar.MONTH: 3 sets MONTH to 2, and the other fields keep what
                    // GetInstance returned.
                    calendar.Set(JCalendar.MONTH,((JNumber) value).IntValue() - 1);
                    date = calendar.GetTime();
                } else {
                    throw new ArgumentException("Expected Date type.  Got: "+value);
                }
            }
            return Df.Format(date);
        }

        public override Object Parse(AwpxRequestContext context, String formattedValue){
            LoadIfNecessary(context);
            Validate(formattedValue);
            try {
                // Text that passes the regex can still fail here; it is reported as
                // formatter-incorrect-format with the input.
                return Df.Parse(formattedValue);
            } catch(JParseException) {
                throw new AwpxValidationException("formatter-incorrect-format",formattedValue);
            }
        }

        private String GetJSRegexPattern(){
            return "/"+RegexPattern+"/";
        }
        
        public override String GetJavaScriptValidator(AwpxRequestContext context, Boolean interactive, String elementName){
            LoadIfNecessary(context);
            String errorMessage = GetErrorMessage();
            if (errorMessage == null) {
                errorMessage = "Invalid Entry";
            }
            if (interactive) {
                // The type is always AWPX_TYPE_STRING, and the date pattern takes the place where
                // the number formatter puts its regex description.
                return "awpxValidateWithDialog("+elementName+",'"+errorMessage+"',AWPX_NO_ESCAPE,AWPX_TYPE_STRING,0,0,"+
                    GetJSRegexPattern()+",'"+Pattern+"')";
            } else {
                return "awpxValidate("+elementName+",AWPX_TYPE_STRING,0,0,"+GetJSRegexPattern()+",'"+
                        Pattern+"')";
            }
        }
    }
} // namespace BrileRix.Awpx.Format
