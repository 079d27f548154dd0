using System;
using BrileRix.Framework.Util;

namespace BrileRix.Timerutil
{
    /// <summary> This class provides a time zone to a JDate object.</summary>

    [Serializable]
    public class ScheduleDate : JDate
    {
        private static XMLDateTimeFormat SFormatter;

        private BrileRix.Framework.Util.JTimeZone MTimeZone;
        
        public ScheduleDate()
            : base(0L)
        {
            _AP_Init();
        }
        
        /// <summary>
        /// A null zone falls back to the default zone. The no-argument constructor leaves the zone
        /// null at time zero.
        /// </summary>
        public ScheduleDate(JDate date, JTimeZone tz)
        {
            _AP_Init();
            SetTime(date.GetTime());
            MTimeZone = tz == null ? JTimeZone.GetDefault() : tz;
        }
        
        public ScheduleDate(long mSecGMT, JTimeZone tz)
        {
            _AP_Init();
            SetTime(mSecGMT);
            MTimeZone = tz == null ? JTimeZone.GetDefault() : tz;
        }
        
        /// <summary>*
        /// * @return time zone
        /// 	 </summary>
        public virtual BrileRix.Framework.Util.JTimeZone GetTimeZone()
        {
            return MTimeZone;
        }
        
        /// <summary>*
        /// * Set time zone
        /// * @param tz
        /// 	 </summary>
        public virtual void SetTimeZone(JTimeZone tz)
        {
            MTimeZone = tz;
        }
        
        // The time zone offset for this date's time zone,
        // given the specified date.
        public virtual int GetTimeZoneOffset(BrileRix.Framework.Util.JDate forDate)
        {
            // With no zone the offset is 0, treating the date as GMT.
            if (MTimeZone == null)
            {
                return 0;
            }

            int result = MTimeZone.GetRawOffset();
            if (MTimeZone.InDaylightTime(forDate))
            {
                // Daylight time always adds exactly one hour, whatever the zone's actual saving.
                result += 3600000;
            }
            return result;
        }
        
        /// <summary>*
        /// * @return  a string representation of the object.
        /// Overrides: 
        /// toString in class JDate
        /// </summary>
        public override string ToString()
        {
            // All instances share one static formatter.
            return SFormatter.SimpleFormat(this);
        }

        static ScheduleDate()
        {
            SFormatter = new XMLDateTimeFormat();
        }

        private void _AP_Init()
        {
            MTimeZone = null;
        }
    }
}
