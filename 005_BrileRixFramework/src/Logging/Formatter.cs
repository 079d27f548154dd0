using System;
using BrileRix.Framework.Text;

namespace BrileRix.Logging
{
	/// <summary>
	/// Turns a log record into text. FormatMessage puts the record's parameters into "{0}"-style
	/// places of its message.
	/// </summary>
	public abstract class Formatter
	{
		public abstract string Format(LogRecord record);

		public virtual string GetHead(Handler handler)
		{
			return "";
		}

		public virtual string GetTail(Handler handler)
		{
			return "";
		}

		/// <summary>
		/// The message with its parameters formatted in, when it has parameters and a place
		/// like "{0}" for them; else the message as it is. A message that does not format is
		/// returned as it is.
		/// </summary>
		public virtual string FormatMessage(LogRecord record)
		{
			string format = record.GetMessage();
			object[] parameters = record.GetParameters();
			if (format == null || parameters == null || parameters.Length == 0 || !HasPlace(format))
				return format;
			try
			{
				// JMessageFormat changes the array it is given, so it gets a copy.
				return JMessageFormat.Format(format, (object[]) parameters.Clone());
			}
			catch (FormatException)
			{
				return format;
			}
		}

		private static bool HasPlace(string format)
		{
			for (int i = format.IndexOf('{'); i >= 0 && i + 1 < format.Length; i = format.IndexOf('{', i + 1))
			{
				if (Char.IsDigit(format[i + 1]))
					return true;
			}
			return false;
		}
	}
}
