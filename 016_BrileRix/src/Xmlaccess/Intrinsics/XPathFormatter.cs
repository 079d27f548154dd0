namespace BrileRix.Xmlaccess.Intrinsics
{
	/// <summary>
	/// Writes values as XPath gives them as strings.
	/// </summary>
	public class XPathFormatter
	{
		private XPathFormatter()
		{
		}

		/// <summary>The XPath string of a number: "3", "2.5", "NaN", "Infinity".</summary>
		public static string FormatAsText(double value)
		{
			return Objects.XObject.NumberToString(value);
		}

		/// <summary>The XPath string of a boolean: "true" or "false".</summary>
		public static string FormatAsText(bool value)
		{
			return value ? "true" : "false";
		}
	}
}
