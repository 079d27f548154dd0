/*
 * Describes when a timer fires: a start time, an optional stop, an interval given as a clock unit
 * with a multiple, and a virtual time offset. A one-alert request keeps ONE_ALERT_INTERVAL as its
 * interval, while a repeating one must pass TimerConsts.IsValidClockUnit. Working out the next or
 * previous firing time is handed to ScheduleUtil, together with the interval, multiple and stop.
 * The fields are protected internal, so derived classes can set them directly.
 */
using System;
using BrileRix.Framework.Util;

namespace BrileRix.Timerutil
{
    public class ScheduledTimeRequest
    {
        // Interval value of a request that raises a single alert.
        protected internal const int ONE_ALERT_INTERVAL = -1;

        // A stop time at this value means the request never stops.
        private const long NO_STOP_TIME = 253402243200000L;

        protected internal JDate MStart;

        /// <summary>
        /// ToString reports the real start as start minus this value. For example, a start of
        /// 10,000 ms with an offset of 3,000 ms gives a realStart of 7,000 ms.
        /// </summary>
        protected internal long MTimeOffs;

        protected internal JDate MStop;

        protected internal int MInterval;

        protected internal int MMultiple;

        /// <summary>
        /// Builds a one-alert request. Interval, multiple and stop keep the values set by _AP_Init
        /// (-1, 1, null).
        /// </summary>
        public ScheduledTimeRequest(JDate start, long vOffs)
        {
            _AP_Init();
            if (start == null)
            {
                throw new System.ArgumentException("null arg");
            }
            MStart = start;
            MTimeOffs = vOffs;
        }

        public ScheduledTimeRequest(JDate start, JDate stop, int intrvl, int multiple, long vOffs)
        {
            _AP_Init();
            // The interval is checked before start, so a bad interval with a null start throws
            // with the interval text.
            if (!TimerConsts.IsValidClockUnit(intrvl))
            {
                throw new System.ArgumentException(BrileRix.Framework.Lang.JInteger.ToString(intrvl));
            }
            if (start == null)
            {
                throw new System.ArgumentException("null arg");
            }
            MInterval = intrvl;
            // Multiple is stored without a range check.
            MMultiple = multiple;
            MStart = start;
            MTimeOffs = vOffs;
            // The no-stop sentinel becomes null, so "never stops" has a single form, which
            // IsEquivalent and ToString test for.
            MStop = (stop != null && stop.GetTime() == NO_STOP_TIME) ? null : stop;
        }

        public virtual JDate StartTime()
        {
            return MStart;
        }

        public virtual JDate StopTime()
        {
            return MStop;
        }

        public virtual int Interval()
        {
            return MInterval;
        }

        public virtual long IntervalMsec()
        {
            return TimerConsts.ClockUnitToMsec(MInterval);
        }

        public virtual int Multiple()
        {
            return MMultiple;
        }

        public virtual bool IsOneAlertRequest()
        {
            return MInterval == ONE_ALERT_INTERVAL;
        }

        public virtual void SetVirtOffs(long timeOffs)
        {
            MTimeOffs = timeOffs;
        }

        public virtual long GetVirtOffs()
        {
            return MTimeOffs;
        }

        /// <summary>
        /// False tells ScheduleUtil to search backwards from fromTimeMsec, and true in the next
        /// method to search forwards.
        /// </summary>
        public virtual long CalcPrevSchedTime(long fromTimeMsec)
        {
            return ScheduleUtil.CalcSchedTime(fromTimeMsec, false, MInterval, MMultiple, MStop);
        }

        public virtual long CalcNextScheduleTime(long fromTimeMsec)
        {
            return ScheduleUtil.CalcSchedTime(fromTimeMsec, true, MInterval, MMultiple, MStop);
        }

        /// <summary>
        /// Start times matter only for one-alert requests, so repeating requests with the same
        /// stop, interval and multiple count as equivalent even when they start at different times.
        /// The virtual offset is never compared.
        /// </summary>
        protected internal virtual bool IsEquivalent(ScheduledTimeRequest tReq)
        {
            if (MInterval == ONE_ALERT_INTERVAL && MStart.CompareTo(tReq.StartTime()) != 0)
            {
                return false;
            }
            bool sameStop = MStop == null ? tReq.StopTime() == null : MStop.CompareTo(tReq.StopTime()) == 0;
            if (!sameStop || MInterval != tReq.Interval())
            {
                return false;
            }
            return MMultiple == tReq.Multiple();
        }

        public override string ToString()
        {
            XMLDateTimeFormat formatter = new XMLDateTimeFormat();
            // A ScheduleDate start gives its own time zone to the formatter, so start and stop
            // print in that zone.
            if (MStart is ScheduleDate)
            {
                formatter.SetTimeZone(((ScheduleDate) MStart).GetTimeZone());
            }
            System.Text.StringBuilder buf = new System.Text.StringBuilder();
            buf.Append("  start: ");
            buf.Append(formatter.SimpleFormat(MStart));
            buf.Append("  stop: ");
            if (MStop == null)
            {
                buf.Append("none");
            }
            else
            {
                buf.Append(formatter.SimpleFormat(MStop));
            }
            buf.Append("  intrvl: ");
            buf.Append(TimerConsts.ClockUnitToString(MInterval));
            buf.Append("  multiple: ");
            buf.Append(MMultiple);
            buf.Append("  realStart: ");
            buf.Append(new JDate(MStart.GetTime() - MTimeOffs).ToString());
            return buf.ToString();
        }

        /// <summary>
        /// Runs before each constructor's assignments and sets the one-alert defaults that the
        /// two-argument constructor keeps.
        /// </summary>
        private void _AP_Init()
        {
            MStop = null;
            MInterval = ONE_ALERT_INTERVAL;
            MMultiple = 1;
        }
    }
}
