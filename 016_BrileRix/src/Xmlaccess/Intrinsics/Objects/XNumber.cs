/*
 * Holds a fixed double: its string form comes from NumberToString, and as a boolean it is false
 * for 0, -0 and NaN and true for anything else.
 */
using System;

namespace BrileRix.Xmlaccess.Intrinsics.Objects
{
	/// <summary>An XPath number.</summary>
	public class XNumber : XObject
	{
		private double Value;

		public XNumber(double value)
		{
			Value = value;
		}

		public override int GetTypeCode()
		{
			return NUMBER;
		}

		public override string AsString()
		{
			return NumberToString(Value);
		}

		public override double AsNumber()
		{
			return Value;
		}

		public override bool AsBoolean()
		{
			return Value != 0 && !Double.IsNaN(Value);
		}
	}
}
