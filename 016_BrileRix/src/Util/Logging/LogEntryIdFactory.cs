/*
 * Creates log entry ids by wrapping a string in a StandardLogEntryId; the class is never
 * instantiated.
 */
using System;
using BrileRix.Util.Logging;

namespace BrileRix.Util.Logging
{
	
public class LogEntryIdFactory
{
	private LogEntryIdFactory()
	{}
	public static LogEntryId CreateId(String s)
	{
		return new StandardLogEntryId(s);
	}
}
}
