using System;
using System.Text;
using BrileRix.Framework.Util;
using BrileRix.Framework.Lang;

namespace BrileRix.Awpx.Handlers.Choosable
{
	/// <summary>A chooser that lets a user enter a text value.</summary>
	/// <remarks>
	/// A chooser that lets a user enter a text value.
	/// </remarks>
	[System.Serializable]
	public class AwpxTextEntryChooser : AwpxChoosableExpression
	{
        private int _size;
        private string _rawValue;
        private string _validator;
		/////////////////////////////////////////////////////////////////////////////
		// LIFECYCLE
		/////////////////////////////////////////////////////////////////////////////
		/// <summary>Instantiates a string chooser.</summary>
		/// <remarks>Instantiates a string chooser.</remarks>
		public AwpxTextEntryChooser() : base("Chooser", "TextEntry")
		{
			this._AP_Init();
			SetPredefined(true);
		}

		/// <summary>Returns the "raw" value of this chooser.</summary>
		/// <remarks>Returns the "raw" value of this chooser.</remarks>
		/// <returns>The string value.</returns>
		public virtual string GetRawValue()
		{
			return _rawValue;
		}

		/// <summary>Sets this string chooser's value.</summary>
		/// <remarks>Sets this string chooser's value.</remarks>
		/// <param name="value">The string value.</param>
		public virtual void SetRawValue(string value)
		{
            _rawValue = value;
        }

		/// <summary>Sets the validator for this chooser.</summary>
		/// <remarks>Sets the validator for this chooser.</remarks>
		/// <param name="validator">The validator function.</param>
		public virtual void SetValidator(string validator)
		{
		    _validator = validator;
		}

		/// <summary>Gets the validator.</summary>
		/// <remarks>Gets the validator.</remarks>
		/// <returns>The validator function.</returns>
		public virtual string GetValidator()
		{
		    return _validator;
		}

		/// <summary>Sets the number of columns in the text box.</summary>
		/// <remarks>Sets the number of columns in the text box.</remarks>
		/// <param name="size">Number of columns</param>
		public virtual void SetSize(int size)
		{
			_size = size;
		}

		/// <summary>Returns the number of columns in the text box.</summary>
		/// <remarks>Returns the number of columns in the text box.</remarks>
		/// <returns>The number of columns.</returns>
		public virtual int GetSize()
		{
			return _size;
		}

		/// <summary>Returns the arguments passed to the chooser in the JavaScript constructor.
		/// 	</summary>
		/// <remarks>Returns the arguments passed to the chooser in the JavaScript constructor.
		/// 	</remarks>
		/// <param name="displayId">The id of the display element using this chooser.</param>
		/// <returns>Arguments to the JavaScript constructor.</returns>
		public override IJList GetConstructorArgs(string displayId)
		{
			IJList args = new JLinkedList();
			args.Add(GetExpressionString());
			// The arguments are the quoted value, the column count, and the literal "true". They
			// are passed as script text, not as data.
			args.Add(JInteger.ToString(GetSize()));
			args.Add("true");
			return args;
		}

        /// <summary>Parses the string expression of this chooser, if possible.</summary>
        /// <remarks>Parses the string expression of this chooser, if possible.</remarks>
        /// <param name="expression"> The string expression.</param>
        /// <returns>Any leftover expression.</returns>
        /// <exception cref="">
        /// PropertySyntaxException
        /// If expression could not be parsed.
        /// 	</exception>
        public override string SetExpressionString(string expression)
        {
            int begin = 1;
            // skip quote
            int end = expression.IndexOf("'", begin);
            // The expression must start with a quote, and its value ends at the next quote, so an
            // encoded value never holds a bare quote. For "'a&apos;b' rest" this stores a'b and
            // returns " rest". If no closing quote is found, IndexOf gives -1 and the substring
            // call fails.
            this.SetRawValue(DecodeQuote(StringSupport.Substring(expression, begin, end)));
            return expression.Substring(end + 1);
        }

        /// <summary>
        /// Replaces every non-overlapping occurrence of match, scanning from left to right. A null
        /// str returns null. An empty match would never advance start, so it must be non-empty.
        /// </summary>
        private static string Replace(string str, string match, string replacement)
        {
            if (str == null )
            {
                return null;
            }

            StringBuilder buffer = new StringBuilder();
            int matchLength = match.Length;
            int start = 0;
            int index = str.IndexOf(match);
            while (index >= 0)
            {
                buffer.Append(StringSupport.Substring(str, start, index));
                buffer.Append(replacement);
                // Searching resumes after the replaced text, so a replacement that contains match
                // is never matched again.
                start = index + matchLength;
                index = str.IndexOf(match, start);
            }
            buffer.Append(str.Substring(start));
            return buffer.ToString();
        }

        private static string EncodeQuote(string value)
        {
            // Apostrophes, double quotes, backslashes and line breaks are replaced in turn. No
            // replacement adds any of these characters, so the order does not change the result.
            return Replace(Replace(Replace(Replace(Replace(value, "'", "&apos;"), "\"", "&quot;"), "\\", "&#92;"), "\r", "&#13;"), "\n", "&#10;");
        }

        private static string DecodeQuote(string value)
        {
            // This undoes EncodeQuote. A literal "&apos;" typed by the user is not escaped on the
            // way out, so it comes back as an apostrophe.
            return Replace(Replace(Replace(Replace(Replace(value, "&apos;", "'"), "&quot;", "\""), "&#92;", "\\"), "&#13;", "\r"), "&#10;", "\n");
        }

        /// <summary>Returns a string expression for displaying the chooser in "edit" mode.
        /// 	</summary>
        /// <remarks>Returns a string expression for displaying the chooser in "edit" mode.
        /// 	</remarks>
        /// <returns>A string expression.</returns>
        public override string GetExpressionString()
        {
            // Quotes are encoded before wrapping, so that SetExpressionString can find the closing
            // quote. A raw value of it's becomes 'it&apos;s'.
            return  "'" + BrileRix.Framework.Support.ToString(EncodeQuote(GetRawValue())) + "'";
        }

		/// <summary>Returns a JavaScript method call to the chooser with any other initialization code.
		/// 	</summary>
		/// <remarks>Returns a JavaScript method call to the chooser with any other initialization code.
		/// 	</remarks>
		/// <param name="displayId">The id of the display element using the chooser.</param>
		/// <returns>JavaScript for the run-mode constructor.</returns>
		public override string GetExpressionInstance(string displayId)
		{
			StringBuilder buffer = new StringBuilder();
			buffer.Append(base.GetExpressionInstance(displayId));
			// The validator is script text inserted verbatim into the generated call. With no
			// validator set, no call is emitted.
			if (GetValidator() != null)
			{
			    buffer.Append("\n");
			    // This emits a line such as "d1.setValidator(function(value) {...});" after the
			    // base instance code.
			    buffer.Append( displayId).Append(".setValidator(").Append(GetValidator()).Append(");" );
			}

			return buffer.ToString();
		}

        /// <summary>Returns this chooser converted to a string.</summary>
        /// <remarks>Returns this chooser converted to a string. Used only for debugging.</remarks>
        /// <param name="indent">The indentation spaces.</param>
        /// <returns>String representation of this object.</returns>
        public override string ToString(string indent)
        {
            StringBuilder buffer = new StringBuilder();
            buffer.Append(indent);
            buffer.Append("<AwpxTextEntryChooser>");
            buffer.Append(GetRawValue());
            buffer.Append("</AwpxTextEntryChooser>");
            return buffer.ToString();
        }

        private void _AP_Init()
        {
            // AwpxTextEntryChooser
            _size = 10;
            // The value starts empty rather than null, so the expression string begins as ''.
            _rawValue = "";
            _validator = null;
        }
    }

    /// <summary>Choose a numeric value from the user.</summary>
	/// <remarks>Choose a numeric value from the user.</remarks>
	[System.Serializable]
	public class AwpxNumericEntryChooser : AwpxTextEntryChooser
	{
        private bool _isLong;
        /////////////////////////////////////////////////////////////////////////////
		// LIFECYCLE
		/////////////////////////////////////////////////////////////////////////////
		/// <summary>Instantiates a numeric chooser of integer type.</summary>
		/// <remarks>Instantiates a numeric chooser of integer type.</remarks>
		public AwpxNumericEntryChooser(): this(false)
        {
		}

        /// <summary>Instantiates a numeric value chooser.</summary>
        /// <remarks>Instantiates a numeric value chooser.</remarks>
        /// <param name="isLong">Use double or long for the value?</param>
		public AwpxNumericEntryChooser(bool isLong)
		{
		    this._AP_Init();
			SetIsLong(isLong);
			// The initial value is "0" so that GetLongValue and GetDoubleValue can parse it before
			// any user input arrives.
			SetRawValue("0");
			// The default validator is client-side script. It only rejects values that the
			// browser's isNaN treats as not a number.
			SetValidator("function(value) { return !isNaN(value); }");
		}

		/// <summary>Sets the data types of the value of this chooser.</summary>
		/// <remarks>Sets the data types of the value of this chooser.</remarks>
		/// <param name="isLong">Use double or long for the value?</param>
		public virtual void SetIsLong(bool isLong)
		{
			this._isLong = isLong;
		}

        /// <summary>Returns boolean indicating if this numeric chooser is of type long.
        /// 	</summary>
        /// <remarks>Returns boolean indicating if this numeric chooser is of type long.
        /// 	</remarks>
        /// <returns>
        /// <code>true</code>
        /// if type is long.
        /// </returns>
        public virtual bool IsLong()
		{
			return _isLong;
		}

		/// <summary>Sets the long value of this chooser.</summary>
		/// <remarks>Sets the long value of this chooser.</remarks>
		/// <param name="value">The long value.</param>
		/// <exception cref="">
		/// NumberFormatException
		/// If this chooser is an integer type.
		/// 	</exception>
		public virtual void SetLongValue( long value)
		{
			CheckType(true);
			SetRawValue(JLong.ToString(value));

		}

        /// <summary>Returns the value of this chooser, if it's a long type.</summary>
        /// <remarks>Returns the value of this chooser, if it's a long type.</remarks>
        /// <returns>The long value.</returns>
        /// <exception cref="NumberFormatException">
        /// The value cannot be interpereted as a long type.
        /// 	</exception>
        public virtual long GetLongValue()
        {
            CheckType(true);
            // The value is trimmed before parsing, so surrounding spaces typed by the user are
            // accepted.
            return JLong.ParseLong(GetRawValue().Trim());
        }

        /// <summary>Sets the double value of this chooser.</summary>
        /// <remarks>Sets the double value of this chooser.</remarks>
        /// <param name="value">The double value.</param>
        public virtual void SetDoubleValue(double value)
        {
            CheckType(false);
            SetRawValue(JDouble.ToString(value));
        }

        /// <summary>Returns the value of this chooser, if it's a double type.</summary>
        /// <remarks>Returns the value of this chooser, if it's a double type.</remarks>
        /// <returns>The double value.</returns>
        /// <exception cref="NumberFormatException">
        /// The value cannot be interpereted as a double type.
        /// </exception>
        public virtual double GetDoubleValue()
        {
            CheckType(false);
            return JDouble.ParseDouble(GetRawValue().Trim());
        }

        /// <summary>Checks that a long value is only used with a chooser of type long.</summary>
        protected internal virtual void CheckType( bool isLong)
		{
			// Only asking for a long on a double chooser is refused. Asking for a double on a long
			// chooser passes, because CheckType(false) never throws.
			if( isLong && !_isLong)
		    {
		        throw new InvalidOperationException( "Numeric type doesn't match type being set");
		    }
		}

		/// <summary>Returns this chooser converted to a string.</summary>
		/// <remarks>Returns this chooser converted to a string. Used only for debugging.</remarks>
		/// <param name="indent">The indentation spaces.</param>
		/// <returns>String representation of this object.</returns>
		public override string ToString(string indent)
		{
			StringBuilder buffer = new StringBuilder();
			buffer.Append(indent);
			buffer.Append("<AwpxNumericEntryChooser>");
            if (IsLong())
            {
                // This parses the raw value, so a value the parse rejects makes this debugging
                // output throw.
                buffer.Append(GetLongValue());
            }
            else
            {
                buffer.Append(GetDoubleValue());
            }
            buffer.Append("</AwpxNumericEntryChooser>");
			return buffer.ToString();
		}
        private void _AP_Init()
        {
            // AwpxNumericEntryChooser
            _isLong = false;
        }
    }

    /// <summary>A text chooser that displays a string but does not return it when HTTP POSTed.
    /// 	</summary>
    /// <remarks>A text chooser that displays a string but does not return it when HTTP POSTed.
    /// 	</remarks>
    [System.Serializable]
	public class AwpxStaticTextChooser : AwpxChoosableExpression
	{
		private string _value;
		private string _label;
		/// <summary>Instantiates a static text chooser.</summary>
		/// <remarks>Instantiates a static text chooser.</remarks>
		/// <param name="label">The display label and value.</param>
		public AwpxStaticTextChooser(string label): this(label, label)
		{
		}

		/// <summary>
		/// The label is what is displayed, and the value is what SetExpressionString must find at
		/// the start of the expression.
		/// </summary>
		public AwpxStaticTextChooser(string label, string value) : base("Chooser", "StaticText")
		{
			this._AP_Init();
			SetPredefined(true);
			this._label = label;
			this._value= value;
		}

		/// <summary>Sets the display label.</summary>
		/// <remarks>Sets the display label.</remarks>
		/// <param name="label">The display label.</param>
		public virtual void SetLabel(string label)
		{
			this._label = label;
		}

		/// <summary>Returns the display label.</summary>
		/// <remarks>Returns the display label.</remarks>
		/// <returns>The display label.</returns>
		public virtual string GetLabel()
		{
			return _label;
		}

		/// <summary>Sets the display value.</summary>
		/// <remarks>Sets the display value.</remarks>
		/// <param name="value">The display value.</param>
		public virtual void SetValue(string value)
		{
			this._value = value;
		}

		/// <summary>Returns the display value.</summary>
		/// <remarks>Returns the display value.</remarks>
		/// <returns>The display value.</returns>
		public virtual string GetValue()
		{
			return _value;
		}

		/// <summary>Returns the arguments passed to the chooser in the JavaScript constructor.
		/// 	</summary>
		/// <remarks>Returns the arguments passed to the chooser in the JavaScript constructor.
		/// 	</remarks>
		/// <param name="displayId">The id of the display element using this chooser.</param>
		/// <returns>Arguments to the JavaScript constructor.</returns>
		public override IJList GetConstructorArgs(string displayId)
		{
			IJList args = new JLinkedList();
			args.Add("'" + BrileRix.Framework.Support.ToString(GetLabel()) +  "'");
			// The value argument is left out when it is null. The label argument is always passed.
			if (GetValue() !=null)
			{
				args.Add("'" + BrileRix.Framework.Support.ToString(GetValue()) +  "'" );
			}
			return args;
		}

        /// <summary>Parses the string expression of this chooser, if possible.</summary>
        /// <remarks>Parses the string expression of this chooser, if possible.</remarks>
        /// <param name="expression"> The string expression.</param>
        /// <returns>Any leftover expression.</returns>
        /// <exception cref="">
        /// PropertySyntaxException
        /// If expression could not be parsed.
        /// 	</exception>
        public override string SetExpressionString(string expression)
        {
            // The leading text must equal the value exactly. The rest is returned trimmed. A null
            // value fails here.
            if (expression.StartsWith(GetValue() )) {
                return expression.Substring(GetValue().Length).Trim();
            }
            else
                throw InvalidValueException(expression, GetValue());
        }

		/// <summary>Returns a string expression for displaying the chooser in "edit" mode.
		/// 	</summary>
		/// <remarks>Returns a string expression for displaying the chooser in "edit" mode.
		/// 	</remarks>
		/// <returns>A string expression.</returns>
		public override string GetExpressionString()
		{
		    return GetValue();
		}

		/// <summary>Returns this chooser converted to a string.</summary>
		/// <remarks>Returns this chooser converted to a string. Used only for debugging.</remarks>
		/// <param name="indent">The indentation spaces.</param>
		/// <returns>String representation of this object.</returns>
		public override string ToString(string indent)
		{
			StringBuilder buffer = new StringBuilder();
			buffer.Append(indent);
			buffer.Append("<AwpxStaticTextChooser>");
			buffer.Append(GetValue());
			buffer.Append("</AwpxStaticTextChooser>");
			return buffer.ToString();
		}

        private void _AP_Init()
        {
            // AwpxStaticTextChooser
            _value = null;
            _label = null;
        }
    }

    /// <summary>Lets users choose a time of day.</summary>
	/// <remarks>Lets users choose a time of day.</remarks>
	[System.Serializable]
	public class AwpxTimeChooser : AwpxChoosableExpression
	{
        /// <summary>
        /// These are calendar field numbers passed to JCalendar. Get and Set must use the same
        /// ones.
        /// </summary>
        private const int HourField = JCalendar.HOUR_OF_DAY;
        private const int MinuteField = JCalendar.MINUTE;
        private const int SecondField = JCalendar.SECOND;
        private const int AmPmField = JCalendar.AM_PM;
        private const int Am = JCalendar.AM;
        private const int Pm = JCalendar.PM;

	    private JDate _date;
        private bool _useSeconds;
        /// <summary>Instantiates a time chooser with the current time.</summary>
		/// <remarks>Instantiates a time chooser with the current time.</remarks>
		public AwpxTimeChooser(): this( new JDate())
        {
		}

        /// <summary>Instantiates a time chooser.</summary>
        /// <remarks>Instantiates a time chooser.</remarks>
        /// <param name="date">The initial time.</param>
        public AwpxTimeChooser(JDate date) : base("Chooser", "TimeChooser")
        {
            this._AP_Init();
            SetPredefined(true);
            _date = date;
        }

		/// <summary>Sets the time of this chooser.</summary>
		/// <remarks>Sets the time of this chooser.</remarks>
		/// <param name="date">The date (only the time is used).</param>
		public virtual void SetDate(JDate date)
		{
			_date = date;
		}

		/// <summary>Returns the time of this chooser.</summary>
		/// <remarks>Returns the time of this chooser.</remarks>
		/// <returns>The time as a date.</returns>
		public virtual JDate GetDate()
		{
			return _date;
		}

		/// <summary>Sets whether seconds are used for the time.</summary>
		/// <remarks>Sets whether seconds are used for the time.</remarks>
		/// <param name="useSeconds">
		/// <code>true</code>
		/// to include seconds.
		/// </param>
		public virtual void SetUseSeconds(bool useSeconds)
		{
			_useSeconds = useSeconds;
		}

		/// <summary>Returns whether seconds are used for the time.</summary>
		/// <remarks>Returns whether seconds are used for the time.</remarks>
		/// <returns>
		/// <code>true</code>
		/// to include seconds.
		/// </returns>
		public virtual bool IsUseSeconds()
		{
			return _useSeconds;
		}

        /// <summary>Parses the string expression of this chooser, if possible.</summary>
        /// <remarks>Parses the string expression of this chooser, if possible.</remarks>
        /// <param name="expression">The string expression.</param>
        /// <returns>Any leftover expression.</returns>
        /// <exception cref="">
        /// PropertySyntaxException
        /// If expression could not be parsed.
        /// 	</exception>
        public override string SetExpressionString(string expression)
        {
            int begin = 1; //skip quote
            // The fixed layout is 'hh:mm[:ss] AM' with two-digit fields, each followed by one
            // separator. For "'09:05:30 PM'" with seconds on, this yields hour 9, minute 5, second
            // 30, and "pm".
            int hour = JInteger.ParseInt(StringSupport.Substring(expression, begin, begin + 2));
            begin += 3;
            int minute = JInteger.ParseInt(StringSupport.Substring(expression, begin, begin + 2));
            int second = 0;
            if (IsUseSeconds())
            {
                // When seconds are off, the seconds field is absent, so the offsets differ. This
                // must match IsUseSeconds at the time the string was produced.
                begin += 3;
                second = JInteger.ParseInt(StringSupport.Substring(expression, begin, begin + 2));
            }
            begin += 3;
            string ampm = StringSupport.Substring(expression, begin, begin + 2).ToLower();
            // This skips the AM/PM text and the closing quote, so the leftover starts after it.
            begin += 3;
            // This converts a 12-hour clock to 24-hour time: 12 AM becomes 0, 12 PM becomes 12,
            // and 3 PM becomes 15.
            if (hour == 12)
            {
                hour -= 12;
            }
            if (ampm[0] == 'p')
            {
                hour += 12;
            }
            JCalendar calendar = JCalendar.GetInstance();
            // The date part of _date is kept. Only the hour, minute and second are overwritten.
            calendar.SetTime(_date);
            calendar.Set(HourField, hour);
            calendar.Set(MinuteField, minute);
            calendar.Set(SecondField, second);
            _date = calendar.GetTime();
            return expression.Substring(begin);
        }

        /// <summary>Returns a string expression for displaying the chooser in "edit" mode.
        /// 	</summary>
        /// <remarks>Returns a string expression for displaying the chooser in "edit" mode.
        /// 	</remarks>
        /// <returns>A string expression.</returns>
        public override string GetExpressionString()
        {
            JCalendar calendar = JCalendar.GetInstance();
            calendar.SetTime(_date);
            int hour = calendar.Get(HourField);
            int minute = calendar.Get(MinuteField);
            int second = calendar.Get(SecondField);
            int ampm = calendar.Get(AmPmField);
            // This converts back to a 12-hour clock: 15 becomes 3 PM, and 0 or 12 become 12.
            if (ampm == Pm)
            {
                hour -= 12;
            }
            if (hour == 0)
            {
                hour += 12;
            }
            StringBuilder str = new StringBuilder();
            str.Append('\'');
            if (hour < 10)
            {
                str.Append('0');
            }
            str.Append(hour).Append(':');
            if (minute < 10)
            {
                str.Append('0');
            }
            str.Append(minute);
            if (IsUseSeconds())
            {
                str.Append(':');
                if (second < 10)
                {
                    str.Append('0');
                }
                str.Append(second);
            }
            str.Append(' ');
            if (ampm == Am)
            {
                str.Append("AM");
            }
            else
            {
                str.Append("PM");
            }
            str.Append('\'');
            return str.ToString();
        }

		/// <summary>Returns a JavaScript method call to the chooser with any other initialization code.
		/// 	</summary>
		/// <remarks>Returns a JavaScript method call to the chooser with any other initialization code.
		/// 	</remarks>
		/// <param name="displayId">The id of the display element using the chooser.</param>
		/// <returns>JavaScript for the run-mode constructor.</returns>
		public override string GetExpressionInstance(string displayId)
		{
			StringBuilder buffer = new StringBuilder();
			buffer.Append(base.GetExpressionInstance(displayId));
			buffer.Append('\n');
			// This emits, for example, "t1.useSeconds = true;" so that the browser uses the same
			// format that SetExpressionString expects.
			buffer.Append(displayId).Append(".useSeconds = ").Append( StringSupport.ValueOf (IsUseSeconds())) .Append(';');
			return buffer.ToString();
		}

		/// <summary>Returns this chooser converted to a string.</summary>
		/// <remarks>Returns this chooser converted to a string. Used only for debugging.</remarks>
		/// <param name="indent">The indentation spaces.</param>
		/// <returns>String representation of this object.</returns>
		public override string ToString(string indent)
		{
			StringBuilder buffer = new StringBuilder();
			buffer.Append(indent);
			buffer.Append("<AwpxTimeChooser>");
			buffer.Append(GetExpressionString());
			buffer.Append("</AwpxTimeChooser>");
			return buffer.ToString();
		}

        private void _AP_Init()
        {
            // AwpxTimeChooser
            _date = new JDate();
            // Seconds are on by default, so the expression includes the ss field unless it is
            // turned off.
            _useSeconds = true;
        }
    }
}
