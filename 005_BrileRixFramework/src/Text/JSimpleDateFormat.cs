namespace BrileRix.Framework.Text {
  using BrileRix.Framework.Util;

  using System;
  using System.Globalization;
  using System.Text.RegularExpressions;


  /// <summary>
  /// Description of JSimpleDateFormat.
  /// </summary>
  /// Wraps a .NET DateTime object that can be used for formatting and parsing
  /// of date and time values.
  /// Will intercept format and parse calls that don't match the value of the
  /// .NET "pattern" property exactly.  This allows basic conversion of a Java
  /// format string to a .NET one.  The basic conversions are as follows:
  /// 
  /// a -> tt
  /// S -> f
  public class JSimpleDateFormat : JDateFormat
  {
    private const string DEFAULT_PATTERN = "M/d/yy h:mm tt";
    private string theFormat;
    private string[] formatArr;

    /// <summary>
    /// Constructs a date format based on the subject to a given pattern string.
    /// 
    /// Currently uses a default value.
    /// </summary>
    public JSimpleDateFormat() : this(DEFAULT_PATTERN)
    {
    }

    /// <summary>
    /// Constructs a date format based on the subject to a given pattern string.
    /// </summary>
    public JSimpleDateFormat(string inFormat)
    {
      // The patterns ParseExact tries in turn; ApplyPattern keeps them in step.
      formatArr = new string[2];
      ApplyPattern(inFormat);
    }

    /// <summary>
    /// Set the new format string on the date formatter.
    /// </summary>
    /// <param name="newFormat">The new format to use.  Must be valid
    /// for Microsoft .NET.
    /// </param>
    public void ApplyPattern(string newFormat)
    {
      theFormat = convertFormat(newFormat);
      formatArr[0] = theFormat;
      // ParseExact reads exactly two digits for MM; the second pattern also reads a one-digit
      // month, as the Java parse does ("%M" keeps a lone M from being a standard pattern).
      string oneDigitMonth = Regex.Replace(theFormat, "(?<!M)MM(?!M)", "M");
      formatArr[1] = oneDigitMonth == "M" ? "%M" : oneDigitMonth;
    }

    /// <summary>
    /// Returns the format in a String.
    /// </summary>
    /// <returns>Returns the formatted string.</returns>
    public string ToPattern()
    {
      return theFormat;
    }

    /// <summary>
    /// A helper method to convert the format string from a Java style
    /// format into a .NET one.
    /// 
    /// a -> tt
    /// S -> f
    /// </summary>
    private string convertFormat(string aFormat)
    {
      string retVal = aFormat;

      // Every 'a' and 'S' is replaced, even inside quoted literal text in the pattern.
      if (aFormat.IndexOf("a") != -1)
      {
        // Do an a->tt replacement
        retVal = retVal.Replace("a", "tt");
      }
      if (aFormat.IndexOf("S") != -1) 
      {
        // Each S becomes f, so "SSS" turns into "fff" (milliseconds), keeping the digit count.
        retVal = retVal.Replace("S", "f");
      }
      return retVal;
    }

    /// <summary>
    /// Format the given date subject to this simple date formatter.
    /// </summary>
    /// <param name="dt">The date to format.</param>
    /// <returns>A string with the date formatted appropriately.</returns>
    public override string Format(JDate dt)
    {
      // Format changes this formatter's calendar state before reading it back.
      cal.SetTime(dt);
      return cal.GetDateTime().ToString(theFormat);
    }

    /// <summary>
    /// Parse a given string into a date subject to this simple date formatter.
    /// </summary>
    /// <exception cref="JParseException">
    /// Thrown if the parsing fails.  
    /// </exception>
    /// <param name="dateStr">The string containing the date to parse.</param>
    /// <returns>A JDate object representing the given date string.</returns>
    public override JDate Parse(string dateStr)
    {
      return PatternParse(dateStr);
    }

    /// <summary>
    /// Parse a given string into a date subject to this simple date formatter.
    /// </summary>
    /// <param name="dateStr">The string containing the date to parse.</param>
    /// <param name="pp">The formatting position.  Not currently used.</param>
    /// <returns>A JDate object representing the given date string.</returns>
    public override JDate Parse(string dateStr, JParsePosition pp)
    {
      JDate retVal;
      try {
        retVal = PatternParse(dateStr);
      } catch (JParseException) {
        // This overload reports failure with null instead of an exception.
        retVal = null;
      }
      return retVal;
    }

    internal JDate PatternParse(string dateStr)
    {
      try {
        System.DateTime sysDate = System.DateTime.ParseExact(dateStr,
          formatArr, DateTimeFormatInfo.CurrentInfo,
          DateTimeStyles.AllowWhiteSpaces);

        // Need to convert our date to the right timezone
        System.DateTime convertedDate = AdjustToTimeZone(sysDate);
        return JDate.CreateDateFromLocal(convertedDate);
      } catch (System.FormatException) {
        return BasicParse(dateStr);
      } catch (IndexOutOfRangeException) {
        return BasicParse(dateStr);
      }
    }
  }
}
