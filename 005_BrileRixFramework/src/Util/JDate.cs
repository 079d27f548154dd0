namespace BrileRix.Framework.Util
{
	using System;

	/// <summary>
	/// Provides an implementation of the Date class.  This is currently a weak 
	/// stand in until we have a better implementation of Time.  Currently the
	/// interface provided is all the methods as described by java.util.Date but 
	/// without some of the deprecated forms.  With c# we need to deal with the
	/// issue of socs changing in the year at some time.  That is we have to 
	/// take into account the time zone.  As a result we internally store two
	/// different times - the local time and the base time.  These can similated
	/// as the java Date class.
	/// </summary>
	public class JDate
	{
		/// <summary>
		/// Both fields always describe the same moment; every constructor and SetTime sets them
		/// together.
		/// </summary>
		private DateTime localDateTime;
		private DateTime utcDateTime;

		/// <summary>
		/// Initializes a new instance of the JDate class.
		/// </summary>
		public JDate()
		{
			localDateTime = System.DateTime.Now;
			// The UTC value is the one used for compare, equality and GetTime, so local time
			// affects only ToString.
			utcDateTime = localDateTime.ToUniversalTime();
		}

		/// <summary>
		/// Initializes a new instance of the JDate class using the supplied
		/// DateTime as either UTC or local time. Internally the time is
		/// represented as UTC so from this will normally involve a conversion so
		/// the specified kind will be true.
		/// </summary>
		private JDate(DateTime dt, Boolean isLocal)
		{ 
			// When isLocal is true, dt is treated as local time whatever its Kind says, and it is
			// converted to UTC from that.
			if(isLocal)
			{
				localDateTime = dt;
				utcDateTime = localDateTime.ToUniversalTime();
			}
			else
			{
				utcDateTime = dt;
				// The local copy is used only by ToString and GetLocalDateTime.
				localDateTime = utcDateTime.ToLocalTime();
			}
		}

		/// <summary>
		/// Initializes a new instance of the JDate class using the supplied number
		/// of milliseconds since the POSIX epoch.
		/// </summary>
		public JDate(long millis) : 
			this(UtcGetDateTime(millis), false){}


		/// <summary>
		/// Creates an BrileRix JDate instance that represents the same time as the
		/// supplied DateTime instance. The supplied DateTime instance is assumed to
		/// represent local time.
		/// </summary>
		public static JDate CreateDateFromLocal(DateTime date)
		{
			return new JDate(date, true);
		}

		/// <summary>
		/// Creates an BrileRix JDate instance that represents the same time as the
		/// supplied DateTime instance. The supplied DateTime instance is assumed to
		/// represent UTC time.
		/// </summary>
		public static JDate CreateDateFromUtc(DateTime date)
		{ return new JDate(date, false); }

		/// <summary>
		/// Gets the time in milliseconds since the POSIX epoch.
		/// </summary>
		public virtual long GetTime()
		{ return BrileRix.Framework.Lang.JSystem.UtcTimeSinceEpoch(utcDateTime); }

		/// <summary>
		/// Sets the time based on the specfied number of milliseconds since the
		/// POSIX epoch.
		/// </summary>
		public virtual void SetTime(long millis)
		{ 
			// The local field has to be refreshed as well, or ToString would keep showing the old
			// time.
			utcDateTime = UtcGetDateTime(millis);
			localDateTime = utcDateTime.ToLocalTime();
		}

		/// <summary>
		/// Compares this instance with the specified JDate.
		/// </summary>
		public virtual int CompareTo(JDate other)
		{ return utcDateTime.CompareTo(other.GetUtcDateTime()); }

		/// <summary>
		/// Compares this instance with the specified JDate.
		/// </summary>
		public override bool Equals(object other)
		{ 
			// Both the type test and the null test are covered here, since null is not a JDate.
			if(!(other is JDate)) 
				return false;
			else 
				return utcDateTime.Equals(((JDate)other).GetUtcDateTime());
		}

		/// <summary>
		/// Returns the time in milliseconds truncated to a 32 bit integer.
		/// </summary>
		/// <returns>The hash code</returns>
		public override int GetHashCode()
		{
			// Only the low 32 bits of the millisecond count are kept, so times exactly 2^32 ms
			// apart give the same hash.
			return (int)GetTime();
		}

		/// <summary>
		/// Provides a convenience method to get a DateTime instance that represents
		/// local time.
		/// </summary>
		internal DateTime GetLocalDateTime()
		{ return localDateTime; }

		/// <summary>
		/// Provides a convenience method to get a DateTime instance that represents
		/// UTC time.
		/// </summary>
		internal DateTime GetUtcDateTime()
		{ return utcDateTime; }

		internal static DateTime UtcGetDateTime(long millis)
		{
			return BrileRix.Framework.Lang.JSystem.UtcDateSinceEpoch(millis);
		}
		
		/// <summary>
		/// Convert this JDate instance to string.
		/// </summary>
		/// <returns>
		/// This will return a format close to the java Date without the
		/// deprecated elements.  That is:
		/// 
		///	abbr day of week	ie. Mon, Tue, etc.
		///	abbr month			ie. Jan, Feb, Mar
		///	day of month		ie. 01, 02, 03, ... 31
		///	hour				ie. 00, 01, 02, ... 23
		///	minute 				ie. 00, 01, 02, ... 59
		///	second				ie. 00, 01, 02, ... 59
		///	zone offset			ie. +00:00, -05:00, etc.
		///	four digit year		ie. 1899, 1900, 2000, etc.
		///	embedded spaces are singles
		///
		///	The date returned is in local time, not UTC time.
		/// </returns>
		public override String ToString()
		{
			// zzz is the local offset, for example -05:00, matching the local time printed in
			// front of it.
			return localDateTime.ToString ("ddd MMM dd HH:mm:ss zzz yyyy");
		}
	}
}
