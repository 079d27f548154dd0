/*
 * XMLFormatter builds one XML log document across many records. GetHead returns the XML
 * declaration, the doctype and an opening log tag. A stream handler writes that before its first
 * record and writes GetTail's closing tag when the stream is closed. Format turns each record into
 * an indented record element. A value that is null gets no element at all.
 */
using System;
using System.Security;
using System.Text;

namespace BrileRix.Logging
{
	/// <summary>
	/// Writes each record as a &lt;record&gt; element inside one &lt;log&gt; document (the
	/// logger.dtd form): date, millis, sequence, logger, level, class, method, thread, message
	/// and exception.
	/// </summary>
	public class XMLFormatter : Formatter
	{
		public override string Format(LogRecord record)
		{
			StringBuilder sb = new StringBuilder();
			string nl = Environment.NewLine;
			// Millis counts from the Unix epoch in UTC; it is turned into local time, and the date
			// is written without a zone offset.
			DateTime time = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddMilliseconds(record.GetMillis()).ToLocalTime();
			sb.Append("<record>").Append(nl);
			Element(sb, "date", time.ToString("yyyy-MM-dd'T'HH:mm:ss"));
			Element(sb, "millis", record.GetMillis().ToString());
			Element(sb, "sequence", record.GetSequenceNumber().ToString());
			Element(sb, "logger", record.GetLoggerName());
			Element(sb, "level", record.GetLevel().GetName());
			// This may make the record walk the stack to find its caller.
			Element(sb, "class", record.GetSourceClassName());
			Element(sb, "method", record.GetSourceMethodName());
			Element(sb, "thread", record.GetThreadID().ToString());
			// The message with its parameters put in.
			Element(sb, "message", FormatMessage(record));
			if (record.GetThrown() != null)
			{
				sb.Append("  <exception>").Append(nl);
				Element(sb, "message", record.GetThrown().GetType().FullName + ": " + record.GetThrown().Message);
				// StackTrace is null for an exception that was never thrown, and then the trace
				// element is left out.
				Element(sb, "trace", record.GetThrown().StackTrace);
				sb.Append("  </exception>").Append(nl);
			}
			sb.Append("</record>").Append(nl);
			return sb.ToString();
		}

		private static void Element(StringBuilder sb, string name, string value)
		{
			if (value == null)
				return;
			// Escape turns &, <, >, quotes and apostrophes into entities, so the text cannot break
			// the markup.
			sb.Append("  <").Append(name).Append('>').Append(SecurityElement.Escape(value))
				.Append("</").Append(name).Append('>').Append(Environment.NewLine);
		}

		public override string GetHead(Handler handler)
		{
			string nl = Environment.NewLine;
			return "<?xml version=\"1.0\" encoding=\"UTF-8\" standalone=\"no\"?>" + nl
				+ "<!DOCTYPE log SYSTEM \"logger.dtd\">" + nl + "<log>" + nl;
		}

		public override string GetTail(Handler handler)
		{
			return "</log>" + Environment.NewLine;
		}
	}
}
