/*
 * Number formatter contract, filled by JDecimalFormat: long or double to text, and text back to a
 * JNumber.
 */
namespace BrileRix.Framework.Text {
  using BrileRix.Framework.Lang;

  /// <summary>
  /// Description of JNumberFormat.
  /// </summary>
  public abstract class JNumberFormat
  {
    public abstract string Format(long val);
    public abstract string Format(double val);
    public abstract JNumber Parse(string value);
  }
}
