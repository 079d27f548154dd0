/*
 * Holds a fixed boolean and reads it the XPath way: as the string "true" or "false", as the number
 * 1 or 0, and as itself.
 */
namespace BrileRix.Xmlaccess.Intrinsics.Objects
{
	/// <summary>An XPath boolean.</summary>
	public class XBoolean : XObject
	{
		private bool Value;

		public XBoolean(bool value)
		{
			Value = value;
		}

		public override int GetTypeCode()
		{
			return BOOLEAN;
		}

		public override string AsString()
		{
			return Value ? "true" : "false";
		}

		public override double AsNumber()
		{
			return Value ? 1 : 0;
		}

		public override bool AsBoolean()
		{
			return Value;
		}
	}
}
