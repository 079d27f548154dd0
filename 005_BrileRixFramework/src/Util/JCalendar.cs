/*
 * A mutable calendar over a DateTime held as local time in a chosen TimeZone, read and changed
 * through integer field codes. MONTH is 0-based and DAY_OF_WEEK runs from SUNDAY=1 to SATURDAY=7;
 * the methods convert to and from DateTime's 1-based months and Sunday=0 days. Changing the zone
 * keeps the same instant and re-expresses date in the new zone, and GetTime and SetTime convert
 * between that zone and the system zone used by JDate. Set, Add and Clear change a field through
 * DateTime arithmetic, so an overflow carries into larger fields; unsupported field codes throw
 * IndexOutOfRangeException.
 */
using System;
using BrileRix.Framework.Lang;

namespace BrileRix.Framework.Util {
	public class JCalendar {
		// Field values
		public const int YEAR = 1;
		public const int MONTH = 2;
		public const int WEEK_OF_MONTH = 3;
		public const int DATE = 4;
		public const int DAY_OF_MONTH = 5;
		public const int DAY_OF_WEEK = 6;
		public const int HOUR_OF_DAY = 7;
		public const int HOUR = 8;
		public const int MINUTE = 9;
		public const int SECOND = 10;
		public const int MILLISECOND = 11;
		public const int DST_OFFSET = 12;
		public const int ZONE_OFFSET = 13;
		public const int AM_PM = 14;
		/// <summary>
		/// Day numbers used by DAY_OF_WEEK; SUNDAY is 1 because Get adds 1 to DayOfWeek.
		/// </summary>
		public const int SUNDAY = 1;
		public const int MONDAY = 2;
		public const int TUESDAY = 3;
		public const int WEDNESDAY = 4;
		public const int THURSDAY = 5;
		public const int FRIDAY = 6;
		public const int SATURDAY = 7;
		public const int AM = 0;
		public const int PM = 1;



		/// <summary>
		/// The calendar's moment, expressed as local time in tz.
		/// </summary>
		private DateTime date;
		private TimeZone tz;

		/// <summary>
		/// A cached wrapper for tz, built on demand by GetTimeZone and reset whenever the zone
		/// changes.
		/// </summary>
		private JTimeZone jtz=null;
		/// <summary>
		/// Created on first use by GetActualMaximum.
		/// </summary>
		private System.Globalization.Calendar ntCal=null;

		/// <summary>
		/// Starts at the current time in the system zone.
		/// </summary>
		private JCalendar() {
			date = DateTime.Now;

			tz = TimeZone.CurrentTimeZone;
		}

		/// <summary>
		/// Reads dt as local time in previous, converts it to UTC and then into tz. With no
		/// previous zone, dt goes straight to tz.ToLocalTime.
		/// </summary>
		private void adjustAndSetTime(DateTime dt, TimeZone previous) {
			if (previous!=null)
				dt = previous.ToUniversalTime(dt);
			date = tz.ToLocalTime(dt);
		}

		public static JCalendar GetInstance() {
			return new JCalendar();
		}

		public static JCalendar GetInstance(JTimeZone jtz) {
			JCalendar cal = new JCalendar();

			cal.SetTimeZone(jtz);

			return cal;
		}

		public void Clear() {
			date = JSystem.UtcDateSinceEpoch(0);
		}

		/// <summary>
		/// Resets one field to its lowest value and keeps the others: Clear(MONTH) steps back
		/// date.Month-1 months to the first month, and Clear(YEAR) moves the year to 1970.
		/// </summary>
		public void Clear(int what) {

			switch (what) {
				case YEAR:
					date = date.AddYears(-(date.Year-1970));
					break;
				case MONTH:
					date = date.AddMonths(-(date.Month-1));
					break;

				case HOUR_OF_DAY:
				case HOUR:
					date = date.AddHours(-date.Hour);
					break;
				case MILLISECOND:
					date = date.AddMilliseconds(-date.Millisecond);
					break;
				case MINUTE:
					date = date.AddMinutes(-date.Minute);
					break;
				case SECOND:
					date = date.AddSeconds(-date.Second);
					break;

				case DATE:
				case DAY_OF_MONTH:
					date = date.AddDays(-(date.Day-1));
					break;

				case WEEK_OF_MONTH:
				case DAY_OF_WEEK:
				case DST_OFFSET:
				case ZONE_OFFSET:
				case AM_PM:
				default:
					throw new IndexOutOfRangeException("Clear for value "+what+" is not implemented in JCalender.Clear.");
			}
		}

		/// <summary>
		/// month is 0-based, so month 1 builds a DateTime in month 2. The time of day is kept, and
		/// an impossible day makes the DateTime constructor throw.
		/// </summary>
		public void Set(int year, int month, int dt) {
			date = new DateTime(year, month+1, dt, 
					date.Hour, date.Minute, date.Second, date.Millisecond, DateTimeKind.Local);
		}

		/// <summary>
		/// Reaches the given value by adding the difference: in month 5 (1-based), Set(MONTH, 2)
		/// adds 2-5+1 = -2 months, landing in month 3, which Get reports as 2.
		/// </summary>
		public void Set(int what, int value) {
			switch(what) {
				case YEAR:
					date = date.AddYears(value-date.Year);
					break;
				case MONTH:
					date = date.AddMonths(value-date.Month+1);
					break;

				case DATE:
				case DAY_OF_MONTH:
					date = date.AddDays(value-date.Day);
					break;
				case HOUR_OF_DAY:
					date = date.AddHours(value-date.Hour);
					break;
				case MILLISECOND:
					date = date.AddMilliseconds(value-date.Millisecond);
					break;
				case MINUTE:
					date = date.AddMinutes(value-date.Minute);
					break;
				case SECOND:
					date = date.AddSeconds(value-date.Second);
					break;

				case WEEK_OF_MONTH:
				case DAY_OF_WEEK:
				case HOUR:
				case DST_OFFSET:
				case ZONE_OFFSET:
				case AM_PM:
				default:
					throw new IndexOutOfRangeException("Set for value "+what+" is not implemented in JCalender.Set.");

			}
		}

		/// <summary>
		/// Adds value units of the field; DAY_OF_WEEK adds days just as DATE does, and HOUR adds
		/// hours just as HOUR_OF_DAY does.
		/// </summary>
		public void Add(int what, int value) {
			switch (what) {
				case MONTH:
					date = date.AddMonths(value);
					break;
				case YEAR:
					date = date.AddYears(value);
					break;

				case DATE:
				case DAY_OF_MONTH:
				case DAY_OF_WEEK:
					date = date.AddDays(value);
					break;
				case HOUR_OF_DAY:
				case HOUR:
					date = date.AddHours(value);
					break;
				case MILLISECOND:
					date = date.AddMilliseconds(value);
					break;
				case MINUTE:
					date = date.AddMinutes(value);
					break;
				case SECOND:
					date = date.AddSeconds(value);
					break;

				case WEEK_OF_MONTH:
				case DST_OFFSET:
				case ZONE_OFFSET:
				case AM_PM:
				default:
					throw new IndexOutOfRangeException("Set for value "+what+" is not implemented in JCalender.Set.");
			}
		}

		/// <summary>
		/// The local time of dt is taken as system-zone time and converted into this calendar's
		/// zone.
		/// </summary>
		public void SetTime(JDate dt) {
			adjustAndSetTime(dt.GetLocalDateTime(), TimeZone.CurrentTimeZone);
		}

		/// <summary>
		/// Converts date from tz back to the system zone before building the JDate, so the result
		/// names the same instant in JDate's terms.
		/// </summary>
		public JDate GetTime() {
			DateTime d = date;
			
			if (!tz.Equals(TimeZone.CurrentTimeZone)) {	
				d = TimeZone.CurrentTimeZone.ToLocalTime(tz.ToUniversalTime(date));
			}
			
			return JDate.CreateDateFromLocal(d);
		}

		internal DateTime GetDateTime() {
			return date;
		}

		public void SetTimeZone(TimeZone tz) {
			TimeZone previous = this.tz;

			this.tz = tz;
			this.jtz = null;

			adjustAndSetTime(date, previous);
		}

		public void SetTimeZone(JTimeZone inJtz) {
			// jtz has to be stored after the .NET zone is applied, because GetTimeZone returns it
			// as it stands.
			SetTimeZone(inJtz.GetNETTimeZone());			
			this.jtz = inJtz;
		}

		/// <summary>
		/// Builds the wrapper on first request, under a lock on this calendar; after
		/// SetTimeZone(JTimeZone), it returns the object that was passed in.
		/// </summary>
		public JTimeZone GetTimeZone() {
			lock(this) {
				if (jtz==null) jtz = new JTimeZone(tz);
			}
			
			return jtz;
		}




		public int Get(int what) {
			switch(what) {
			case YEAR:
				return date.Year;
			case MONTH:
				return date.Month-1;
			// Example: in a month whose 1st is a Wednesday (DayOfWeek 3), day 4 gives (3+3)/7+1 =
			// 1 and day 5 gives (4+3)/7+1 = 2.
			case WEEK_OF_MONTH:
				// Weeks start on Sunday; the week holding the 1st is week 1.
				return (date.Day - 1 + (int) new DateTime(date.Year, date.Month, 1).DayOfWeek) / 7 + 1;
			case DATE:
			case DAY_OF_MONTH:
				return date.Day;
			case DAY_OF_WEEK:
				// DayOfWeek counts Sunday as 0, so adding 1 matches SUNDAY=1 through SATURDAY=7.
				return (int)date.DayOfWeek+1;
			case HOUR_OF_DAY:
				return date.Hour;
			case HOUR:
				// Hour % 12: at 15:00 it gives 3, and at noon it gives 0.
				return date.Hour%12;
			case MILLISECOND:
				return date.Millisecond;
			case MINUTE:
				return date.Minute;
			case SECOND:
				return date.Second;
			// Both offsets come from the JTimeZone wrapper of tz, evaluated at date.
			case DST_OFFSET:
				return (GetTimeZone()).GetDSTOffset(date);
			case ZONE_OFFSET:
				return (GetTimeZone()).GetRawOffset(date);
			case AM_PM:
				// Hours 0-11 give AM and hours 12-23 give PM.
				return (((date.Hour)/12)==0) ? AM : PM;
			default:
				throw new IndexOutOfRangeException();
			}
		}

		/// <summary>
		/// Supports only DAY_OF_MONTH: the number of days in date's month and year under the
		/// Gregorian calendar, for example 30 for month 4, or 29 for month 2 in a leap year.
		/// </summary>
		public int GetActualMaximum(int what) {
			switch(what) {
				case DAY_OF_MONTH:
					if (ntCal==null) ntCal = new System.Globalization.GregorianCalendar();
					return ntCal.GetDaysInMonth(date.Year, date.Month);

				default:
					throw new IndexOutOfRangeException("Only DAY_OF_MONTH is currently supported.");
			}
		}

	}
}
