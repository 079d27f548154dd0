using System;
using System.Collections;

namespace BrileRix.Framework.Util
{
	/// <summary>
	/// Timezone implementation that handles quick 
	/// computations. Only deals with GMT and timezone offsets from GMT.
	/// </summary>
	public class VerySimpleTimeZone : System.TimeZone
	{
		/// <summary>
		/// Entries used to preload the zone table in the static constructor.
		/// </summary>
		private struct ZoneInfo 
		{
			public string Name;
			public int Hours;
			public int Minutes;

			internal ZoneInfo(string name, int hours, int min)
			{
				Name=name;
				Hours=hours;
				Minutes=min;
			}
		}
		// One hour in milliseconds
		internal const int MILLIS_IN_HOUR = 60 * 60 * 1000;
		private const int MILLIS_IN_MINUTE	 = 60 * 1000;
		private static Hashtable zonesHash = null;
		private string name; // Only used for tostring
		/// <summary>
		/// Milliseconds east of GMT. For example, -5 hours is stored as -18,000,000.
		/// </summary>
		private int rawOffset; // Post adjustment offset in millis
		private TimeSpan utcOffset;
		private static ZoneInfo[] predefinedZones= {new ZoneInfo("GMT",0,0),
												  new ZoneInfo("PST",-8,0),
												  new ZoneInfo("MST",-7,0),
												  new ZoneInfo("CST",-6,0),
												  new ZoneInfo("EST",-5,0),
												  new ZoneInfo("AST",-4,0)};


		
		/// <summary>
		/// Constructs a SimpleTimeZone instance for a raw GMT offset in the 
		/// specified timezone.
		/// </summary>
		/// <param name="rawOffset">Offset from GMT in milliseconds.</param>
		/// <param name="name">Timezone name.</param>
		internal VerySimpleTimeZone(int rawOffset, 
							   string name)
		{
			this.name = name;
			this.rawOffset = rawOffset;
			// One millisecond is 10,000 ticks. The long cast is needed because -18,000,000 *
			// 10,000 is outside the int range.
			this.utcOffset= new TimeSpan(((long)rawOffset)*10000);
		}
				
		/// <summary>
		/// Constructs a SimpleTimeZone instance for the specified hr:min 
		/// offset.
		/// </summary>
		/// <param name="hours">Offset hours</param>
		/// <param name="minutes">Offset minutes</param>
		/// <param name="name">Timezone name.</param>
		internal VerySimpleTimeZone(int hours, int minutes, string name) : 
			this(hours*MILLIS_IN_HOUR + minutes*MILLIS_IN_MINUTE, name)
		{
		}

		/// <summary>
		/// Returns the offset from GMT in milliseconds.
		/// </summary>
		/// <returns>Offset from GMT in milliseconds</returns>
		internal int GetRawOffset()
		{
			// This value is compared against requested offsets in GetInstance(int, string).
			return rawOffset;
		}

		/*
		// <summary>
		// Answers how much daylight savings is observed for this timezone at
		// the time given. Always zero, since daylight savings is not supported.
		// </summary>
		*/
		internal int GetDSTOffset(DateTime date)
		{
			return 0;
		}
		
		/*
		// <summary>
		// Answer the offset from UTC.
		// </summary>
		// <param name="time">The time to compute the offset.</param>
		// <returns>The offset in TimeSpan</returns>
		*/
		public override TimeSpan	GetUtcOffset(DateTime time)
		{
			// The same offset applies to every date, because this zone never has daylight saving.
			return utcOffset;
		}

		/// <summary>
		/// Constructs a local time from the specified GMT date.
		/// </summary>
		/// <param name="utcDate">The GMT dateTime</param>
		/// <returns>GMT date adjusted by this time zone time</returns>
		public override DateTime ToLocalTime(DateTime utcDate)
		{
			// The offset is added without regard to DateTime.Kind. In EST, 12:00 becomes 07:00.
			return utcDate.AddMilliseconds(rawOffset);
		}


		/// <summary>
		/// Constructs a UTC time from the specified local date.
		/// </summary>
		/// <param name="localDate">The time zone adjusted local DateTime</param>
		/// <returns>GMT date adjusted for this time zone</returns>
		public override DateTime ToUniversalTime(DateTime localDate)
		{
			return localDate.AddMilliseconds(-rawOffset);
		}

		/// <summary>
		/// Return the Short version of the Display name.  This time 
		/// zone has the advantage of excluding daylight savings. 
		/// specifically we want this time zone.
		/// </summary>
		public override String StandardName 
		{
			get
			{
				// StandardName is also the key used in the zone table.
				return name;
			}
		}

		/// <summary>
		/// Returns the Short version of the Display name.  This time 
		/// zone has the advantage of incoporating daylight savings. 
		/// specifically we do <b>NOT</b> want this time zone.
		/// </summary>
		public override String DaylightName 
		{
			get
			{
				// This returns the same name as StandardName, since this zone has no daylight
				// variant.
				return name;
			}
		}


		/// <summary>
		/// Find out if we are in day light saving time
		/// </summary>
		/// <param name="date">The calendar containing the target date and time.</param>
		/// <returns>whether or not we are in daylights savings time.</returns>
		public override bool IsDaylightSavingTime(DateTime date)
		{
			// this is a simple time zone so it's never in DST
			return false;
		}

		/// <summary>
		/// Return transitions between standard time and daylight time
		/// for the given year.
		/// </summary>
		/// <param name="year">The year of the target date.</param>
		/// <returns>The Daylight time information for the given year.</returns>
		public override System.Globalization.DaylightTime GetDaylightChanges(int year)
		{
			throw new NotSupportedException("VerySimpleTimeZone.GetDaylightChanges has not been implemented yet.");
		}

		/// <summary>
		/// Returns a SimpleTimeZone instance. For Supported Time zones it simply 
		/// returns a member of the array above.
		/// <br>Supports zones in the form {GMT|Z}{+|-}\d\d:\d\d</br>
		/// </summary>
		/// <param name="name">The ID of the time zone to create.</param>
		/// <returns>A Pseudo TimeZone complient with the java timeZone spec
		/// For most purposes this is adequate.
		/// </returns>
		/// <exception cref="ArgumentException">If timezone us unsupported (i.e anything not GMT,Z,+,:,-</exception>
		public static TimeZone GetInstance(String name)
		{

			// Lookup is by exact, case-sensitive name. "Z" and the six preloaded names are found
			// here.
			TimeZone foundZone=(TimeZone) zonesHash[name];
			if(foundZone != null)
				return foundZone;

			// DecodeName throws for names that are not in "GMT±hh:mm" form. The GMT fallback below
			// is reached only when the digits fail to parse.
			foundZone=DecodeName(name);
			if(foundZone != null)
			{
				// Specific time zone, Add it to the map
				AddTimeZone(foundZone);
			}
			else
			{

				// Time zone we don't support and not found in the map
				// return gmt
				foundZone=(TimeZone) zonesHash["GMT"];
			}
				
			return foundZone;
		}		
			
		/// <summary>
		/// Returns a SimpleTimeZone instance for a given raw offset and
		/// timezone name. If timezone exists for that name, then offset should
		/// match.
		/// </summary>
		/// <param name="rawOffset">The raw offset time for SimpleTimeZone.</param>
		/// <param name="name">The time zone name for this time zone.</param>
		/// <returns></returns>
		public static TimeZone GetInstance(int rawOffset, String name)
		{
			// Every table entry is a VerySimpleTimeZone, so this cast holds.
			VerySimpleTimeZone foundZone=(VerySimpleTimeZone) zonesHash[name];
			if(foundZone == null)
			{
				foundZone = new VerySimpleTimeZone(rawOffset, name);
				AddTimeZone(foundZone );
			}
			else 
			{
				// Verify that this time zone matches what's requested
				if (foundZone.GetRawOffset() != rawOffset)
				{
					String exceptionString = "Offset "+
											rawOffset + 
											" does not match existing offset " +
											foundZone.GetRawOffset()+
											" for simple timezone "+
											name;
					// A name can never be re-registered with a different offset.
					throw new ArgumentException(exceptionString);
				}
			}

			return foundZone;
		}

		/// <summary>
		/// Method will try to identify a zone implementation based od offset.
		/// Will return null if the offset cannot be parsed.
		/// </summary>
		/// <param name="name">Name of the time zone</param>
		/// <returns>Time zone instance based on offset or null if not identified</returns>
		/// <exception cref="ArgumentException">If the name is not a GMT-offset name</exception>
		private static TimeZone DecodeName(String name)
		{
			// Accepts exactly nine characters, "GMT" plus a sign, hh, a separator and mm. Only '-'
			// makes the offset negative. Any other sign character counts as positive, and the
			// separator itself is not checked.
			TimeZone tz=null;
				// See if we identify this time zone
				if(!name.StartsWith("GMT") || name.Length!=9)
				{
					string exceptionString="Invalid timezone name " + name +
						". Only GMT and GMT-offset names are allowed (e.g. GMT-05:00 or GMT+03:00).";
					throw new ArgumentException(exceptionString);
				}
				// Try to creat a zone based on name
				try
				{
					string offsetDir=name.Substring(3);

					bool negative;
					if ("-".Equals(offsetDir.Substring(0,1)))
						negative=true;
					else
						negative=false;

					int offsetHrs=int.Parse(offsetDir.Substring(1,2));
					int offsetMin=int.Parse(offsetDir.Substring(4,2));

					// Hours and minutes take the same sign, so "GMT-05:30" gives -5 h -30 min, or
					// -19,800,000 ms.
					if (negative)
						tz=new VerySimpleTimeZone(-offsetHrs,-offsetMin,name);
					else
						tz=new VerySimpleTimeZone(offsetHrs,offsetMin,name);
						
				}
				catch(Exception)
				{
					// Not identified, the default time zone will be used
				}
			
				return tz;
		}

		/// <summary>
		/// Add the time zone to the roster.
		/// </summary>
		/// <param name="tz">The VerySimpleTimeZone/</param>
		private static void AddTimeZone(TimeZone tz)
		{
			// Zones are keyed by StandardName. A duplicate name throws instead of replacing the
			// existing entry.
			object foundZone=zonesHash[tz.StandardName];
			if (foundZone!=null)
			{
				throw new ArgumentException("Timezone "+ tz.StandardName + " already exists in ha sh table.");
			}
			zonesHash.Add(tz.StandardName,tz);
		}
		/// <summary>
		/// This runs before any static member is used, so the table is filled before the first
		/// GetInstance call. The capacity leaves room for "Z" and a few added zones.
		/// </summary>
		static VerySimpleTimeZone()
		{
			// preload the timezone hash with the predefined zones
			zonesHash = new Hashtable(predefinedZones.Length+3);

			for(int i = 0; i <  predefinedZones.Length; ++i) 
			{
				ZoneInfo zi=predefinedZones[i];
				// The preloaded zones have fixed offsets and never observe daylight saving.
				VerySimpleTimeZone tz=new VerySimpleTimeZone(zi.Hours, zi.Minutes, zi.Name);
				zonesHash.Add(zi.Name,tz);
			}
			VerySimpleTimeZone gmt=(VerySimpleTimeZone) zonesHash["GMT"];
			// Z is an alias for GMT
			zonesHash.Add("Z",gmt);
		}

	}
}
