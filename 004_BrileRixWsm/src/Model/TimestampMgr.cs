/*
 * Converts between system times in milliseconds and timestamp strings. All three methods share one
 * static date, buffer and formatter set, so every use of them runs under SFormatLock. The long
 * form is the XML dateTime text with its 'T' separator turned into a space and a ".000" fragment
 * removed. ConvertToSystemTime turns the first space back into 'T' before parsing.
 */
using System.Text;using BrileRix.Framework.Lang;using BrileRix.Framework.Text;using BrileRix.Framework.Util;using BrileRix.Logging;using BrileRix.System_Mappings;
using BrileRix.Timerutil;

namespace BrileRix.Wsm.Model
{

	using JDate = BrileRix.Framework.Util.JDate;
	using JDateFormat = BrileRix.Framework.Text.JDateFormat;
	using JSimpleDateFormat = BrileRix.Framework.Text.JSimpleDateFormat;
	using Logger = BrileRix.Logging.Logger;
	using StringBufferSupport = BrileRix.Framework.Lang.StringBufferSupport;
	using Support = BrileRix.Framework.Support;
	using StringBuilder = System.Text.StringBuilder;
	using Xml_Mappings = BrileRix.System_Mappings.Xml_Mappings;
	using XMLDateTimeFormat = BrileRix.Timerutil.XMLDateTimeFormat;

	public class TimestampMgr
	{
		private static Logger SLogger = Logger.GetLogger("com.brilerix.wsm.model.TimestampMgr");
		private static object SFormatLock = new object();
		private static JDate SDate = new JDate();
		private static StringBuilder SBuffer = new StringBuilder();
		private static XMLDateTimeFormat SFormatter = new XMLDateTimeFormat();
		private static JSimpleDateFormat SSimpleFormatter = new JSimpleDateFormat("MMM dd hh:mm:ss");

		/// Returns a string representation of the given system time.
		public static string GetFormattedCreateTime(long systemTime)
		{
			// The shared date, buffer and formatter are mutated on every call, so concurrent
			// callers without this lock would mix results.
			lock (SFormatLock)
			{
				SDate.SetTime(systemTime);
				StringBufferSupport.Delete(SBuffer, 0, SBuffer.Length);
				SFormatter.Format(SDate, SBuffer);
				string str = SBuffer.ToString();
				// str is a snapshot taken before edits; swapping 'T' for a space keeps the length,
				// so the ".000" index found in str still lines up with the buffer.
				int idx = str.IndexOf("T");
				if (idx != -1)
				{
					SBuffer[idx] = ' ';
				}
				int midx = str.IndexOf(".000");
				if (midx != -1)
				{
					StringBufferSupport.Delete(SBuffer, midx, midx + 4);
				}
				return SBuffer.ToString();
			}
		}

		public static string GetShortFormattedCreateTime(long systemTime)
		{
			lock (SFormatLock)
			{
				SDate.SetTime(systemTime);
				// This form gives month, day and time but no year.
				return SSimpleFormatter.Format(SDate);
			}
		}

		/// Attempts to return the system time from a formatted timestamp string.
		/// returns -1 if unable to give a valid time.
		public static long ConvertToSystemTime(string stringTime)
		{
			// Null or empty input returns -1 without logging.
			if (stringTime == null || stringTime.Length == 0)
			{
				return -1;
			}
			JDate d = null;
			// The space position comes from the input and is applied after the buffer is replaced
			// with that same text, so positions match; only the first space is converted.
			int idx = stringTime.IndexOf(' ');
			lock(SFormatLock)
			{
				StringBufferSupport.Replace(SBuffer, 0, SBuffer.Length, stringTime);
				if (idx != -1)
				{
					SBuffer[idx] = 'T';
				}
				d = SFormatter.Parse(SBuffer.ToString());
			}
			// A null from the parser counts as failure: it is logged as severe and reported as -1.
			if (d == null)
			{
				SLogger.Severe("failed to parse timestamp: " + Support.ToString(stringTime));
			}
			return (d == null ? -1 : d.GetTime());
		}
	}
}
