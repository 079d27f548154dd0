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
        // A whole number that a long holds gives a JLong; any other number (a point, an
        // exponent, more digits than a long holds) a JDouble, as the Java parse does.
        try
        {
          return new JLong(value);
        }
        catch (FormatException)
        {
          return new JDouble(value);
        }
      }
      catch (FormatException e)
      {
        throw new JParseException(e.Message, e);
      }
    }
  }
}
