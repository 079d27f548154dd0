using System;
using BrileRix.Framework.Text;
using BrileRix.Framework.Util;
using BrileRix.Framework.Lang;

using BrileRix.System_Mappings;
namespace BrileRix.Timerutil
{
	/**
    * Parameterizes a request for a timed alert.
    * <p>
    * Note that all times are in milliseconds and jdate converted.
    * <p>
    * Was called scheduled time request before schedules were added to lib
    */
    public class ScheduledTimeRequest
    {

	    //	--------	-----	-----	-----	-----	-----	-----	-----	-----
	    //	--------	-----	-----	-----	-----	-----	-----	-----	-----
	    //
	    //  construction/destruction/initialization
	    //
	    //	--------	-----	-----	-----	-----	-----	-----	-----	-----
	    //	--------	-----	-----	-----	-----	-----	-----	-----	-----

	    /**
	    * For creating a one-time-only alert request.
	    */
	    
	    public ScheduledTimeRequest ( JDate start, long vOffs )
	    {
		    _AP_Init();
		    if ( null == start ) {
			    throw new ArgumentException("null arg");
		    }
		    MStart = start;
		    MTimeOffs = vOffs;
	    }

	    /**
	    * For creating a repeating alert request.
	    */
	    
	    public ScheduledTimeRequest ( JDate start, JDate stop, int intrvl, int multiple, long vOffs )
	    {
		    _AP_Init();

		    // The interval is checked before any field is set, so a bad unit throws and leaves no
		    // half-built request.
		    if ( !TimerConsts.IsValidClockUnit(intrvl) ) {
			    throw new ArgumentException(JInteger.ToString(intrvl));
		    }
		    if ( null == start ) {
			    throw new ArgumentException("null arg");
		    }
		    MInterval = intrvl;
		    MMultiple = multiple;
		    MStart = start;
		    MTimeOffs = vOffs;

		    // A stop time of exactly 253402243200000 ms is treated as no stop, so MStop stays null
		    // and the schedule is open-ended.
		    MStop = ( null!=stop && stop.GetTime()==TimerConsts.NEVER_MILLIS )
			    ? null : stop;
	    }

	    //	--------	-----	-----	-----	-----	-----	-----	-----	-----
	    //	--------	-----	-----	-----	-----	-----	-----	-----	-----
    	
	    //
	    //  basic properties
	    // 
    	
	    /**
	    * Return the start time of this request.
	    */
	    
	    public virtual JDate StartTime()
	    {
		    return MStart;
	    }

	    /**
	    * Return the stop time of this alert request. The semantics are
	    * inclusive such that any event that falls exactly at the stop time
	    * will still generate a timed alert. If no stop time has been set,
	    * it will return null.
	    */
	    
	    public virtual JDate StopTime()
	    {
		    return MStop;
	    }

	    /**
	    * If an interval has been set, return the time interval units between
	    * timed alerts for this scheduled time request. If this request
	    * corresponds to a one time only request, return -1.
	    *
	    * @see #isOneAlertRequest()
	    * @see #intervalMsec()
	    */
	    
	    public virtual int Interval()
	    {
		    return MInterval;
	    }

	    /**
	    * Return the millisecond value of the interval setting, or -1 if
	    * it is a one-time-only request.
	    *
	    * @see #interval()
	    */
	    
	    public virtual long IntervalMsec()
	    {
		    return TimerConsts.ClockUnitToMsec(MInterval);
	    }

	    /**
	    * If it is a repeating alert request, return the multiple of time
	    * interval units that will alert timed events. A multiple of 1
	    * means alert every time interval unit, a multiple of 2 means
	    * alert every other time interval unit, etc. If it is a one-time-only
	    * request then return -1.
	    */
	    
	    public virtual int Multiple()
	    {
		    return MMultiple;
	    }

	    /**
	    * Return true if it is a timer request corresponding to a one-time alert.
	    */
	    
	    public virtual bool IsOneAlertRequest()
	    {
		    return MInterval == -1;
	    }

	    //	--------	-----	-----	-----	-----	-----	-----	-----	-----
	    //	--------	-----	-----	-----	-----	-----	-----	-----	-----

        public virtual void SetVirtOffs(long timeOffs)
        {
            MTimeOffs = timeOffs;
        }

        public virtual long GetVirtOffs()
        {
            return MTimeOffs;
        }

	    /**
	    * Return the previously scheduled time before scheduleTimeMsec, within this schedule.
	    */
	    
	    public virtual long CalcPrevSchedTime(long fromTimeMsec)
	    {
		    // The start time is not passed here; only the interval, multiple and stop bound the
		    // result.
		    return ScheduleUtil.CalcSchedTime(fromTimeMsec, false, MInterval, MMultiple, MStop);
	    }

	    /**
	    * Return this next scheduled time after scheduleTimeMsec, within this schedule.
	    */
	    
	    public virtual long CalcNextScheduleTime(long fromTimeMsec)
	    {
		    return ScheduleUtil.CalcSchedTime(fromTimeMsec, true, MInterval, MMultiple, MStop);
	    }

	    //	--------	-----	-----	-----	-----	-----	-----	-----	-----
	    //	--------	-----	-----	-----	-----	-----	-----	-----	-----

	    /*
	    * Return true if the given request has the same values as this one.
	    */
	    
	    protected internal virtual bool IsEquivalent ( ScheduledTimeRequest tReq )
	    {
		    // The start time is compared only for one-time requests (interval -1), so repeating
		    // requests with different starts still count as equivalent. The stop check treats two
		    // null stops as equal.
		    if (    (-1!=MInterval || MStart.CompareTo(tReq.StartTime())==0)
		    && ( (null==MStop ? null==tReq.StopTime() : MStop.CompareTo(tReq.StopTime())==0) )
		    && MInterval == tReq.Interval()
		    && MMultiple == tReq.Multiple() )
		    {
			    return true;
		    }
		    return false;
	    }

	    //	--------	-----	-----	-----	-----	-----	-----	-----	-----
	    //	--------	-----	-----	-----	-----	-----	-----	-----	-----

	    /**
	    * Present a reasonable string representation for debugging purposes.
	    */
	    
	    public override string ToString()
	    {
		    XMLDateTimeFormat format = new XMLDateTimeFormat();
		    // Only a ScheduleDate carries a time zone; any other start is formatted with the
		    // formatter's default zone.
		    if ( MStart is ScheduleDate ) {
			    ScheduleDate sStart = (ScheduleDate)MStart;
			    format.SetTimeZone(sStart.GetTimeZone());
		    }
			
		    System.Text.StringBuilder buf = new System.Text.StringBuilder();
		    StringBuilder.append(buf, "  start: ");
		    StringBuilder.append(buf, format.SimpleFormat(MStart));
		    StringBuilder.append(buf, "  stop: ");
		    if ( null == MStop ) {
			    StringBuilder.append(buf, "none");
		    } else {
			    StringBuilder.append(buf, format.SimpleFormat(MStop));
		    }
		    StringBuilder.append(buf, "  intrvl: ");
		    StringBuilder.append(buf, TimerConsts.ClockUnitToString(MInterval));
		    StringBuilder.append(buf, "  multiple: ");
		    StringBuilder.append(buf, MMultiple);
		    StringBuilder.append(buf, "  realStart: ");
            // The real start is the stored start minus the time shift. For example, a start of
            // 10000 ms with a shift of 3000 prints 7000 ms.
            StringBuilder.append(buf, new JDate(MStart.GetTime() - MTimeOffs).ToString());
		    return StringSupport.CreateString(buf);
	    }

	    //----------	-----	-----	-----	-----	-----	-----	-----	-----
	    //----------	-----	-----	-----	-----	-----	-----	-----	-----

	    private void _AP_Init()
	    {
		    MStop	    = null;
		    // An interval of -1 marks a one-time request; IsOneAlertRequest and IsEquivalent test
		    // for this value.
		    MInterval	= -1;
		    MMultiple	= 1;
	    }
	    protected internal JDate MStart;
        protected internal long MTimeOffs;
	    protected internal JDate MStop;
	    protected internal int MInterval;
	    protected internal int MMultiple;

    }
}
