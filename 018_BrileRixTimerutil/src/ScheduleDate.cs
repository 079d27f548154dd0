using System;
using BrileRix.Framework;
using BrileRix.Framework.Text;
using BrileRix.Framework.Util;
namespace BrileRix.Timerutil
{
	/// <summary>
	///* ScheduleDate enables the scheduling logic to operate at the 
	/// millisecond level while also enabling callers to perform 
	/// date manpulation.  ScheduleDate extends the JDate class
	/// and keeps the time zone the date is to be interpreted in.
	/// If the complete timezone, daylight savings and regional settings
	/// for a given date are required use a JCalendar.
	///
	/// @see JDate
	/// @see JCalendar
	/// @see JTimeZone
	/// </summary>
	[Serializable]
	public class ScheduleDate : JDate {
		private static XMLDateTimeFormat SFormatter = new XMLDateTimeFormat();
		private JTimeZone MTimeZone;

	

		public ScheduleDate() : base(0L) {
			_AP_Init();
		}

		/// <summary>
		/// A null time zone is replaced by the default zone at construction time, so only
		/// SetTimeZone can leave it null.
		/// </summary>
		public ScheduleDate(JDate date, JTimeZone tz) {
			_AP_Init();
			SetTime(date.GetTime());
			MTimeZone = (tz == null)?(JTimeZone.GetDefault()):(tz);
		}

		public ScheduleDate(long mSecGMT, JTimeZone tz) {
			_AP_Init();
			SetTime(mSecGMT);
			MTimeZone = (tz == null)?(JTimeZone.GetDefault()):(tz);
		}

		/// <summary>
		///* Return the time zone that is represented by this date.
		///
		/// @see JDate
		/// @see JTimeZone
		/// @see JCalendar
		/// @return returns time zone
		/// </summary>
		public virtual JTimeZone GetTimeZone()
		{
			return MTimeZone;
		}

		/// <summary>
		///* Set the time zone derived from this date's time.
		/// @param tz the time zone
		///
		/// @see JTimeZone
		/// @see JCalendar
		/// @see JDate
		///
		/// </summary>
		public virtual void SetTimeZone(JTimeZone tz) {
			MTimeZone = tz;
		}

		/// <summary>
		///*
		/// Given a date, return time zone offset in milliseconds,
		///  to be based on the timezone and the Daylight saving
		///  offset.  If no timezone is set returns the base
		///  offset for GMT.
		/// </summary>
		///*
		/// @param forDate Date to calculate the timezone offset for, must not be null.
		/// 
		/// @return  the amount of time in milliseconds to add to UTC to get local time.
		/// 
		/// @see JDate
		/// @see JCalendar
		/// @see JTimeZone

		public virtual int GetTimeZoneOffset(JDate forDate) {
			if (MTimeZone == null) {
				return(0);
			}
			int offsetInMillis = MTimeZone.GetRawOffset();
			if (MTimeZone.InDaylightTime(forDate)) {
				offsetInMillis += 60 * 60 * 1000;
			}
			return offsetInMillis;
		}

		public override string ToString() {
			return(SFormatter.SimpleFormat(this));
		}

		// -------------------------- OBJECT METHODS --------------------------

		private void _AP_Init()
		{
			MTimeZone = null;
		}
	}
}
