/*
 * Holds a string, with null stored as "", and reads it as a number through StringToNumber ("12"
 * gives 12, "1e3" gives NaN) and as true when it is not empty.
 */
namespace BrileRix.Xmlaccess.Intrinsics.Objects
{
	/// <summary>An XPath string.</summary>
	public class XString : XObject
	{
		private string Value;

		public XString(string value)
		{
			Value = (value == null) ? "" : value;
		}

		public override int GetTypeCode()
		{
			return STRING;
		}

		public override string AsString()
		{
			return Value;
		}

		public override double AsNumber()
		{
			return StringToNumber(Value);
		}

		public override bool AsBoolean()
		{
			return Value.Length > 0;
		}
	}
}
