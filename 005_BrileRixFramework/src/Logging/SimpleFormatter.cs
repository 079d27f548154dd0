using System;
using System.Globalization;
using System.Text;

namespace BrileRix.Logging
{
	/// <summary>
	/// Two lines a record: the local date and time and the source (class and method, or the
	/// logger's name), then the level and the formatted message, then the exception if any.
	/// </summary>
	public class SimpleFormatter : Formatter
	{
		public override string Format(LogRecord record)
		{
			StringBuilder sb = new StringBuilder();
			DateTime time = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddMilliseconds(record.GetMillis()).ToLocalTime();
			sb.Append(time.ToString("MMM dd, yyyy h:mm:ss tt", CultureInfo.InvariantCulture)).Append(' ');
			string source = record.GetSourceClassName();
			if (source != null)
			{
				if (record.GetSourceMethodName() != null)
					source = source + " " + record.GetSourceMethodName();
			}
			else
			{
				source = record.GetLoggerName();
			}
			sb.Append(source).Append(Environment.NewLine);
			sb.Append(record.GetLevel().GetName()).Append(": ").Append(FormatMessage(record)).Append(Environment.NewLine);
			if (record.GetThrown() != null)
				sb.Append(record.GetThrown()).Append(Environment.NewLine);
			return sb.ToString();
		}
	}
}
