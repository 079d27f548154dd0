using System;
using BrileRix.Framework.Util;

namespace BrileRix.Products.Deved.Ui.Util
{
    /// <summary> A class that will calculate and output the amount of time has elapsed between two dates. </summary>
    public class ElapsedTimeCalculator
    {
        private const double MILLIS_PER_DAY = 86400000.00; // 60 * 60 * 24 * 1000
        private const double MILLIS_PER_HOUR = 3600000.00; // 60 * 60 * 1000
        private const double MILLIS_PER_MINUTE = 60000.00; //        60 * 1000

        private long ElapsedTimeMillis = 0;
        private long DaysElapsed = 0;
        private int HoursInDayElapsed = 0;

        /// <summary> Constructor for calculating elapsed time between current time and {@code startTime}. </summary>
        /// <param name="startTime"> the time to calculate elapsed time from; defaults to current time if null</param>
        public ElapsedTimeCalculator(JDate startTime) : this(startTime, new JDate())
        {
        }

        /// <summary> Constructor for calculating elapsed time between two dates. If the arguments are deemed invalid (null),
        /// they will default to the current time. </summary>
        /// <param name="startTime">The start time used to calculate elapsed time; defaults to current time if null</param>
        /// <param name="endTime">The end time used to calcualte elapsed time; defaults to current time if null </param>
        public ElapsedTimeCalculator(JDate startTime, JDate endTime)
        {
            if (startTime == null)
            {
                startTime = new JDate();
            }
            if (endTime == null)
            {
                endTime = new JDate();
            }
            // This is an absolute difference, so swapping start and end gives the same result.
            if (endTime.GetTime() >= startTime.GetTime())
            {
                ElapsedTimeMillis = endTime.GetTime() - startTime.GetTime();
            }
            else
            {
                ElapsedTimeMillis = startTime.GetTime() - endTime.GetTime();
            }
        }

        public virtual int GetElapsedDays()
        {
            // The result is truncated: 90,061,000 ms (1 d 1 h 1 min 1 s) gives 1. This call also
            // stores the whole days that the later getters subtract.
            DaysElapsed = (long) (ElapsedTimeMillis/MILLIS_PER_DAY);
            return (int) DaysElapsed;
        }

        public virtual int GetElapsedHoursInDay()
        {
            // This relies on DaysElapsed set by GetElapsedDays. Call days, hours and minutes
            // in that order, or whole days stay in the count. For 90,061,000 ms, 3,661,000 ms
            // remain, giving 1 hour.
            HoursInDayElapsed = (int) (
                (ElapsedTimeMillis - DaysElapsed*MILLIS_PER_DAY)/MILLIS_PER_HOUR
                );
            return HoursInDayElapsed;
        }

        public virtual int GetElapsedMinutesInHour()
        {
            double elapsedMinutes = (
            (ElapsedTimeMillis - 
                (DaysElapsed * MILLIS_PER_DAY) -
                (HoursInDayElapsed * MILLIS_PER_HOUR)) / MILLIS_PER_MINUTE
            );
            // Minutes are rounded rather than truncated, so a remainder of 59 min 30 s returns 60.
            int minutesInHour = (int) Math.Round(elapsedMinutes);
            return minutesInHour;
        }
    }
}
