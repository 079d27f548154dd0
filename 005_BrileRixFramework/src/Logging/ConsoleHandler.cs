using System;

namespace BrileRix.Logging
{
	/// <summary>
	/// Writes records of level INFO and above to standard error with a SimpleFormatter, each
	/// one flushed at once. Closing it flushes and leaves standard error open.
	/// </summary>
	public class ConsoleHandler : StreamHandler
	{
		public ConsoleHandler()
		{
			SetLevel(Level.INFO);
			SetFormatter(new SimpleFormatter());
			SetOutputStream(Console.OpenStandardError());
		}

		public override void Publish(LogRecord record)
		{
			base.Publish(record);
			Flush();
		}

		public override void Close()
		{
			Flush();
		}
	}
}
