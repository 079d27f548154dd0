namespace BrileRix.Xmlaccess.Intrinsics
{
	/// <summary>
	/// Codes an instrument's values are described with: the state an instrument starts in when
	/// none is given, the frozen state, the number value type and a plain value change.
	/// </summary>
	public class XPathInstrument
	{
		/// <summary>The state given to a new instrument whose state is not stated (normal).</summary>
		public const int UNKNOWN = 6;
		/// <summary>The frozen state.</summary>
		public const int FROZEN = 5;
		/// <summary>The type of a number value, as XPathObject.NUMBER.</summary>
		public const int NUMBER = XPathObject.NUMBER;
		/// <summary>A change of value.</summary>
		public const int BASIC = 1;

		private XPathInstrument()
		{
		}
	}
}
