/*
 * Reports script compile and run failures; ToString prefixes the message with the type name.
 */
using System;

namespace BrileRix.Ecmascript{
	
	[Serializable]
	public class ScriptException:System.Exception
	{
		public ScriptException(String msg):base(msg)
		{
		}
		public override String ToString()
		{
			return "ScriptException: " + Message;
		}
	}
}
