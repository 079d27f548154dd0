using System;
using System.Globalization;
using System.Text.RegularExpressions;

namespace BrileRix.Xmlaccess.Intrinsics
{
	/// <summary>
	/// xsd:dateTime text: made from a time, and taken apart into its fields as written (no time
	/// zone shift). A text that is not an xsd:dateTime or xsd:date throws FormatException.
	/// </summary>
	public class DateTime
	{
		private static readonly Regex Lexical = new Regex(
			@"^\s*(-?\d{4,})-(\d{2})-(\d{2})(T(\d{2}):(\d{2}):(\d{2}(\.\d+)?))?(Z|[+-]\d{2}:\d{2})?\s*$");

		private DateTime()
		{
		}

		/// <summary>The xsd:dateTime in UTC of a time in milliseconds since 1970-01-01T00:00:00Z.</summary>
		public static string GetDateTime(long millis)
		{
			System.DateTime time = new System.DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddMilliseconds(millis);
			return time.ToString("yyyy-MM-dd'T'HH:mm:ss.fff'Z'", CultureInfo.InvariantCulture);
		}

		private static Match Parse(string text)
		{
			Match m = Lexical.Match(text);
			if (!m.Success)
				throw new FormatException("not an xsd:dateTime: " + text);
			return m;
		}

		private static int Field(string text, int group)
		{
			Match m = Parse(text);
			return m.Groups[group].Success ? Int32.Parse(m.Groups[group].Value, CultureInfo.InvariantCulture) : 0;
		}

		public static int GetCentury(string text)
		{
			return GetYear(text) / 100;
		}

		public static int GetYear(string text)
		{
			return Field(text, 1);
		}

		public static int GetMonth(string text)
		{
			return Field(text, 2);
		}

		public static int GetDay(string text)
		{
			return Field(text, 3);
		}

		public static int GetHour(string text)
		{
			return Field(text, 5);
		}

		public static int GetMinutes(string text)
		{
			return Field(text, 6);
		}

		public static double GetSeconds(string text)
		{
			Match m = Parse(text);
			return m.Groups[7].Success ? Double.Parse(m.Groups[7].Value, CultureInfo.InvariantCulture) : 0;
		}

		/// <summary>1 for Sunday to 7 for Saturday.</summary>
		public static int GetDayOfWeek(string text)
		{
			System.DateTime date = new System.DateTime(GetYear(text), GetMonth(text), GetDay(text));
			return (int) date.DayOfWeek + 1;
		}
	}
}
