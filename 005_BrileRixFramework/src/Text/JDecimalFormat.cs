namespace BrileRix.Framework.Text {
	using System;
  using BrileRix.Framework.Lang;

  /// <summary>
  /// Description of JDecimalFormat.
  /// </summary>
  public class JDecimalFormat : JNumberFormat
  {
    private string theFormat;

    public JDecimalFormat(string format)
    {
      theFormat = format;
    }

    public override string Format(long val)
    {
      // Uses .NET number format strings, not Java DecimalFormat patterns.
      return val.ToString(theFormat);
    }

    public override string Format(double val)
    {
      return val.ToString(theFormat);
    }

    /// <summary>
    /// Text that is not a number gives a JParseException, as the Java parse does.
    /// </summary>
    public override JNumber Parse(string value)
    {
      try
      {
        // Only a '.' marks a double, so "1e5" or "1,5" go to the integer parse.
        if (value.IndexOf('.') != -1)
        {
          return new JDouble(value);
        }
        else
        {
          return new JLong(value);
        }
      }
      catch (FormatException e)
      {
        throw new JParseException(e.Message, e);
      }
    }
  }
}
