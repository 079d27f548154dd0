using System;

namespace BrileRix.Ecmascript{

	/// <summary>
	/// Raised when a script asks for XML made from text that is not well-formed.
	/// </summary>
	[Serializable]
	public class XMLParseException:ScriptException
	{
		public XMLParseException(String msg):base(msg)
		{
		}
		public override String ToString()
		{
			return "XMLParseException: " + Message;
		}
	}
}
