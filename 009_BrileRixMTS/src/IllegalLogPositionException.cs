/*
 * Serializable runtime exception, derived from the message-log runtime exception, that only passes
 * a text message to its base.
 */
using System;

namespace BrileRix.MTS
{
	[Serializable]
	public class IllegalLogPositionException:BrileRix.MsgLog.MessageLogRuntimeException
	{
		public IllegalLogPositionException(System.String s):base(s)
		{
		}
	}
}
