/*
 * Wraps a System.TimeZone and derives Java-style raw and daylight offsets in milliseconds from it.
 * Equality and hash codes come from the wrapped zone. The default instance is created once and
 * cached under a lock on the type.
 */
using System;
using System.Globalization;

namespace BrileRix.Framework.Util
{
	public class JTimeZone
	{
		static JTimeZone DEFAULT;
		
		private TimeZone tz;
		
		internal JTimeZone(TimeZone tz)
		{
			if(tz==null)
				throw new System.ArgumentException("Timezone tz cannot be null.");
			this.tz = tz;
		}
		
		public override bool Equals(Object o) 
		{
			if (o == null)
				return false;
			else if (!(o is JTimeZone))
				return false;
			else 
				return tz.Equals(((JTimeZone) o).GetNETTimeZone());
		}

		public override int GetHashCode() 
		{
			return tz.GetHashCode();
		}

		internal TimeZone GetNETTimeZone()
		{
			return tz;
		}			
		
		public static JTimeZone GetDefault()
		{
			System.Type theType;
            // The lock makes the lazy creation of DEFAULT happen once even when several threads
            // race, and the finally block always releases it.
            System.Threading.Monitor.Enter(theType=typeof(JTimeZone));
			try
			{
				if (DEFAULT == null)
				{
					DEFAULT = new JTimeZone(TimeZone.CurrentTimeZone);
            }
			}
			finally
			{
            System.Threading.Monitor.Exit(theType);
			}
			return DEFAULT;
		}

		public static JTimeZone GetTimeZone(String zoneName)
		{
			TimeZone tz=VerySimpleTimeZone.GetInstance(zoneName);
			return new JTimeZone(tz);			
		}
		
		/// <summary>
		/// The raw offset is the UTC offset minus VerySimpleTimeZone.MILLIS_IN_HOUR when the date
		/// falls in daylight time. It subtracts that constant, not the year's Delta that
		/// GetDSTOffset reads.
		/// </summary>
		internal int GetRawOffset(System.DateTime date) 
		{	
			int rawOffset;
			double rawMilliseconds =tz.GetUtcOffset(date).TotalMilliseconds;
			rawOffset = System.Convert.ToInt32(rawMilliseconds);
			if (tz.IsDaylightSavingTime(date)) 
			{
				rawOffset -= VerySimpleTimeZone.MILLIS_IN_HOUR;
			}
			return rawOffset;
		}
		
		public virtual int GetRawOffset()
		{
			return GetRawOffset(System.DateTime.Now);
		}

		internal virtual int GetDSTOffset(System.DateTime date) {		  
			int dstOffset=0;
			if(tz.IsDaylightSavingTime(date)) 
			{
				// The year's DaylightTime.Delta gives the shift. A one-hour Delta yields
				// 3,600,000, and dates outside daylight time yield 0.
				DaylightTime dt=tz.GetDaylightChanges(date.Year);
				TimeSpan span=dt.Delta;
				Double msecDouble=span.TotalMilliseconds;
				dstOffset=System.Convert.ToInt32(msecDouble);
			}
			return dstOffset;
		}

		public bool InDaylightTime(JDate date) 
		{
			return tz.IsDaylightSavingTime(date.GetLocalDateTime());
		}
	}
}
