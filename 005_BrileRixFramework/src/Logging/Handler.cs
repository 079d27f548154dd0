using System;

namespace BrileRix.Logging
{
	/// <summary>
	/// Takes log records from loggers and puts them out. A handler has its own level (ALL at
	/// first) and a formatter; a failure while it writes is passed to ReportError, never logged.
	/// </summary>
	public abstract class Handler
	{
		internal const int GENERIC_FAILURE = 0;
		internal const int WRITE_FAILURE = 1;
		internal const int FLUSH_FAILURE = 2;
		internal const int CLOSE_FAILURE = 3;
		internal const int OPEN_FAILURE = 4;
		internal const int FORMAT_FAILURE = 5;

		private volatile Formatter TheFormatter;
		private volatile Level TheLevel = Level.ALL;
		private bool ErrorReported;

		public abstract void Publish(LogRecord record);

		public abstract void Flush();

		public abstract void Close();

		public virtual void SetFormatter(Formatter formatter)
		{
			if (formatter == null)
				throw new ArgumentNullException("formatter");
			TheFormatter = formatter;
		}

		public virtual Formatter GetFormatter()
		{
			return TheFormatter;
		}

		public virtual void SetLevel(Level level)
		{
			if (level == null)
				throw new ArgumentNullException("level");
			TheLevel = level;
		}

		public virtual Level GetLevel()
		{
			return TheLevel;
		}

		/// <summary>True when the record's level is at least this handler's and that is not OFF.</summary>
		public virtual bool IsLoggable(LogRecord record)
		{
			int levelValue = TheLevel.IntValue();
			return record.GetLevel().IntValue() >= levelValue && levelValue != Level.OFF.IntValue();
		}

		/// <summary>
		/// Writes the first failure of this handler to standard error; later ones are dropped so
		/// that a broken output does not flood it.
		/// </summary>
		protected virtual void ReportError(string msg, Exception ex, int code)
		{
			lock (this)
			{
				if (ErrorReported)
					return;
				ErrorReported = true;
			}
			Console.Error.WriteLine("BrileRix.Logging: handler " + GetType().FullName + " failed (" + code + ")"
				+ (msg == null ? "" : ": " + msg) + (ex == null ? "" : Environment.NewLine + ex));
		}
	}
}
