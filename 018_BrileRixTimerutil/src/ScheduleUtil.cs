using System;
using BrileRix.Framework;
using BrileRix.Framework.Lang;
using BrileRix.Framework.Util;
using BrileRix.Logging;
using qname = BrileRix.Xmlaccess.Xml.QName;

namespace BrileRix.Timerutil {	
public class ScheduleUtil {
  //very simple utility class to test scheduled related conditions

  //██████████████████████████████████████████████████████████████████████
  //██ Package Definition START                                        ███
  //██████████████████████████████████████████████████████████████████████
  #region Package_Definition
  const String CLASS_LOCAL = "ScheduleUtil";
  static readonly String CLASS_NAME
      = "com.brilerix.agent.timerutil"
      + "." + Support.ToString(CLASS_LOCAL);

  //██████████████████████████████████████████████████████████████████████
  //██ Package Definition END                                          ███
  //██████████████████████████████████████████████████████████████████████
  #endregion Package_Definition


  //////////////////////////////////////////////////////////////////////
  /////// static_Class_Field /////// START //////////////////////////////
  //////////////////////////////////////////////////////////////////////
  #region Static_Class_Field

  static Logger SLogger = Logger.GetLogger(CLASS_NAME);

  #endregion Static_Class_Field
  //////////////////////////////////////////////////////////////////////
  /////// static_Class_Field /////// END ////////////////////////////////
  //////////////////////////////////////////////////////////////////////

  public static bool CronScheduleImpl (ScheduleDef schedDefinition) {
    // Holds a calendar-style schedule only when a day-of-month pattern exists and neither index 6
    // nor index 7 is set, and the offset from the day of month down is determinable.
    SchedulePattern[] fpatterns = schedDefinition.GetSchedulePatterns();

    if (fpatterns[SchedulePattern.DAY_MONTH_PATTERN] == null ||
      fpatterns[SchedulePattern.YEARS_PATTERN] != null ||
      fpatterns[SchedulePattern.MONTHS_PATTERN] != null) {
      return false;
    }
    // CalcOffset returns -1 when a finer pattern has more than one value, so such a schedule has
    // no single fixed offset and is rejected.
    if (CalcOffset(SchedulePattern.DAY_MONTH_PATTERN,
             fpatterns,
             schedDefinition.GetTimerName())
        == -1) {
      return false;
    }
    return true;
  }

  /// <summary>
  /// Sums the offsets of the pattern at index which and every finer pattern below it, walking down
  /// through NextLowerPattern until index 0. Null or empty levels add nothing; any level with more
  /// than one value makes the result -1.
  /// </summary>
  public static long CalcOffset (int which,
            SchedulePattern[] patterns,
            qname tName) {
    bool isLoggable = SLogger.IsLoggable(Level.FINEST);
    int j = which;
    long offset =
        patterns[j] == null ? 0 : patterns[j].CalcOffset();

    // The walk stops only when NextLowerPattern reaches 0, so the chain from which must end at 0
    // or this never ends.
    while (j != 0) {
      j = SchedulePattern.NextLowerPattern(j);
      SchedulePattern lower = patterns[j];
      if (lower == null || lower.IsEmpty()) {
        continue;
      } else if (lower.NumValues() > 1) {
        // A multi-valued level means more than one alert per cycle, so a single offset cannot
        // describe it; the caller treats -1 as "not fixed".
        offset = -1;
        break;
      }
      offset += lower.CalcOffset();
    }
    if (isLoggable) {
      // The offset is in milliseconds; dividing by 1000 logs whole seconds, e.g. 90500 logs as 90.
      SLogger.Finest(Support.ToString(tName)
              + " offset in seconds: "
              + Support.ToString(JLong.ToString((offset / 1000))));
    }
    return offset;
  }

  //
  // returns the index of the first non-empty pattern, checking from the
  // coarsest pattern down to the finest, or -1 if all are empty
  //
  public static int FindNonEmptyPattern (SchedulePattern[] patterns) {
    bool isLoggable = SLogger.IsLoggable(Level.FINEST);
    int which = -1;

    // Index 5 is never checked, so a pattern held only there leaves the result at -1.
    if (patterns[SchedulePattern.YEARS_PATTERN] != null &&
            !patterns[SchedulePattern.YEARS_PATTERN].IsEmpty()) {
      which = SchedulePattern.YEARS_PATTERN;
    } else if (patterns[SchedulePattern.MONTHS_PATTERN] != null &&
            !patterns[SchedulePattern.MONTHS_PATTERN].IsEmpty()) {
      which = SchedulePattern.MONTHS_PATTERN;
    } else if (patterns[SchedulePattern.DAY_MONTH_PATTERN] != null &&
            !patterns[SchedulePattern.DAY_MONTH_PATTERN].IsEmpty()) {
      which = SchedulePattern.DAY_MONTH_PATTERN;
    } else if (patterns[SchedulePattern.DAY_WEEK_PATTERN] != null &&
            !patterns[SchedulePattern.DAY_WEEK_PATTERN].IsEmpty()) {
      which = SchedulePattern.DAY_WEEK_PATTERN;
    } else if (patterns[SchedulePattern.HOURS_PATTERN] != null &&
            !patterns[SchedulePattern.HOURS_PATTERN].IsEmpty()) {
      which = SchedulePattern.HOURS_PATTERN;
    } else if (patterns[SchedulePattern.MINUTES_PATTERN] != null &&
            !patterns[SchedulePattern.MINUTES_PATTERN].IsEmpty()) {
      which = SchedulePattern.MINUTES_PATTERN;
    } else if (patterns[SchedulePattern.SECONDS_PATTERN] != null &&
            !patterns[SchedulePattern.SECONDS_PATTERN].IsEmpty()) {
      which = SchedulePattern.SECONDS_PATTERN;
    }
    if (isLoggable) {
      SLogger.Finest("non empty pattern #: "
                  + Support.ToString(JInteger.ToString(which)));
    }
    return which;
  }



  //
  // Imagine a schedule like every Tuesday at 05:00 and want to start today, Wednesday
  // This routine finds a valid DoM and DoW searching forwards in time
  //

  public static JDate GetCronSchedTime (ScheduleDef mSched,
                 JDate startTime, 
                 JDate stopTime,
                 bool after,
                 long schedOffs) {
    return GetCronSchedTime(mSched,
                 startTime, 
                 stopTime,
                 after,
                 schedOffs,
                 1);
  }

  /// <summary>
  /// Finds the next calendar alert at or after startTime that matches the month, year, day-of-month
  /// and day-of-week patterns, shifted by schedOffs. Returns a date at NEVER_MILLIS when the match
  /// is past stopTime or fails the month or year check. monthUnit is 1 to search forward and -1 to
  /// search backward.
  /// </summary>
  public static JDate GetCronSchedTime (ScheduleDef mSched,
                 JDate startTime, 
                 JDate stopTime,
                 bool after,
                 long schedOffs,
                 int monthUnit) {
    bool isLoggable = SLogger.IsLoggable(Level.FINEST);
    
    if (isLoggable) {
      SLogger.Log(Level.FINEST,
                "getCronSchedTime prevTime: {0}",
                startTime.ToString());
    }
    
    JCalendar cal = JCalendar.GetInstance();
    JTimeZone tz;
    // Working in the schedule's own zone keeps the day boundaries on the schedule's local
    // midnight, not the process default.
    if ((tz = mSched.GetStartTime().GetTimeZone()) != null) {
      cal.SetTimeZone(tz);
    }
    cal.SetTime(startTime);
    // Clearing these fields drops the time of day, so the search starts from the date alone and
    // schedOffs later supplies the clock time.
    cal.Clear(JCalendar.MILLISECOND);
    cal.Clear(JCalendar.SECOND);
    cal.Clear(JCalendar.MINUTE);
    cal.Clear(JCalendar.HOUR_OF_DAY);
    cal.Clear(JCalendar.HOUR);
    if (isLoggable) {
      SLogger.Log(Level.FINEST,
                "after clearing cal time is {0}",
                cal.GetTime().ToString());
    }

    SchedulePattern[] ptns = mSched.GetSchedulePatterns();

    SchedulePattern monthPatt = ptns[SchedulePattern.MONTHS_PATTERN];
    SchedulePattern yearPatt  = ptns[SchedulePattern.YEARS_PATTERN];
    SchedulePattern domPatt   = ptns[SchedulePattern.DAY_MONTH_PATTERN];

    JCalendar wkCal = JCalendar.GetInstance(cal.GetTimeZone());
    wkCal.SetTime(cal.GetTime());
    int month   = wkCal.Get(JCalendar.MONTH);
    int year    = wkCal.Get(JCalendar.YEAR);

    bool monSpec  = false;
    bool yrSpec   = false;
    bool isFirst  = true;

    JDate newTime = new JDate(TimerConsts.NEVER_MILLIS);

    if (monthPatt != null && monthPatt.NumValues() == 1) {
      month = monthPatt.Get(0) - 1;
      //
      // set to the month first which will allow the DoW to be based on the correct month
      //
      SetMonth(wkCal, month);
      monSpec = true;
    }

    // A single fixed year replaces the current one; if that year is still ahead, month and day are
    // cleared so the later match starts from the year's beginning and not from today's date.
    if (yearPatt != null && yearPatt.NumValues() == 1) {
      year = yearPatt.Get(0);
      wkCal.Clear(JCalendar.YEAR);
      wkCal.Set(JCalendar.YEAR, year);
      if (cal.Get(JCalendar.YEAR) < year) {
  // remove month and day from the calendar because they may not be going to be the same
  // as the schedule as specifying a year pattern does not invoke the intersection
  // algorithm for deciding day and month, especially important for just yearly schedules
        wkCal.Clear(JCalendar.MONTH);
        wkCal.Clear(JCalendar.DAY_OF_MONTH);
      }
      yrSpec = true;
    }

    // test if the alert time is after the offset
    if (schedOffs != -1L &&
  schedOffs != 0L) {
      wkCal.SetTime(new JDate(wkCal.GetTime().GetTime() + schedOffs));
      if (isLoggable) {
  SLogger.Log(Level.FINEST,
        "after adding offs cal time: {0}",
        wkCal.GetTime().ToString());
      }
    }


    bool inclusive = after;
    if (monthUnit == 1) {
      // After the offset is added, a time still before startTime is already in the past, so the
      // match must step strictly past it.
      if (wkCal.GetTime().CompareTo(startTime) < 0) {
        inclusive = true;
        if (isLoggable) {
          SLogger.Log(Level.FINEST, "forcing after flag to true");
        }
      }
    }

    // A fixed month without a fixed year searches by year for that month; every other case walks
    // day by day within months. Going backward, the day's own alert counts when it is not after
    // startTime.
    if (monSpec && !yrSpec) {
            MatchMonthandDoM(wkCal, ptns, inclusive, startTime, monthUnit);
    } else {
            MatchDoMandDoW(wkCal, ptns,
                monthUnit == 1 ? inclusive : wkCal.GetTime().CompareTo(startTime) <= 0, monthUnit);
    }
    if (!monSpec &&
        !yrSpec) {
      if (wkCal.GetTime().CompareTo(stopTime) > 0) {
        isFirst = false;
      }
    } else {
      if (monSpec) {
        // The month match can wrap into another month or year, so the result is checked against
        // the expected month and the stop time before it is used.
        if (!IsValidAlert(wkCal,
              JCalendar.MONTH,
              month,
              inclusive,
              startTime,
              stopTime)) {
          isFirst = false;
        }
      }
      if (isFirst && yrSpec) {
        if (!IsValidAlert(wkCal,
              JCalendar.YEAR,
              year,
              inclusive,
              startTime,
              stopTime)) {
          isFirst = false;
        }
      }
    }
    if (isFirst) {
      newTime.SetTime(wkCal.GetTime().GetTime());
    }

    return newTime;
  }

  //
  // same as standard set method, but ensures that won't set the day of month to
  // an invalid value
  // e.g. if you call this with September and the day of month is 31, then it
  // will force the day of month to be the 30th of September (instead of the 1st of Oct)
  //

  static void SetMonth (JCalendar wkCal, int month) {
    // Setting the day to 1 first stops the month change from rolling over; e.g. 31 with September
    // becomes 1 then 30 September, not 1 October.
    int curDay = wkCal.Get(JCalendar.DAY_OF_MONTH);
    wkCal.Set(JCalendar.DAY_OF_MONTH, 1);
    wkCal.Set(JCalendar.MONTH, month);
    int maxDay = wkCal.GetActualMaximum(JCalendar.DAY_OF_MONTH);
    if (maxDay < curDay) {
      curDay = maxDay;
    }
    wkCal.Set(JCalendar.DAY_OF_MONTH, curDay);
  }

  //
  // Given a calendar, test if the time is valid
  //

  static bool IsValidAlert (JCalendar cal,
           int field,
           int expValue,
           bool afterStart,
           JDate startTime,
           JDate stopTime) {
    bool isValid = false;
    // A match must carry the expected field value and not be past stopTime; when afterStart is set
    // it must also be strictly later than startTime.
    if (cal.Get(field) == expValue &&
        cal.GetTime().CompareTo(stopTime) <= 0) {
      if (afterStart) {
        if (cal.GetTime().CompareTo(startTime) > 0) {
          isValid = true;
        } else {
          isValid = false;
        }
      } else {
        isValid = true;
      }
    }
    return isValid;
  }

  //
  // we assume that the month is set correctly
  // get closest DoM & test if DoW is set. If so, we are done
  // otherwise, go to next DoM and try again
  //


  static void MatchDoMandDoW (JCalendar cal,
      SchedulePattern[] patterns,
      bool afterStart,
        int directionUnit) {
    bool isLoggable = SLogger.IsLoggable(Level.FINEST);

    SchedulePattern DOMs = patterns[SchedulePattern.DAY_MONTH_PATTERN];
    SchedulePattern DOWs = patterns[SchedulePattern.DAY_WEEK_PATTERN];

    int calDayofWeek  = -1;
    int quotingDayofWeek  = -1;
    bool dayFits = false;

    // With no day-of-month pattern every day of the current month qualifies, so the weekday
    // pattern alone decides.
    if (DOMs == null ||
        DOMs.NumValues() == 0) {
      DOMs = GenerateDOM(cal);
    }

    int curDOMIndex = SearchDayOfMonth(cal, DOMs, afterStart);
    // Going backward, the start is the listed day before that index: the last one before today, or
    // today's own when afterStart is set; -1 sends the search into the previous month.
    if (directionUnit == -1) {
      curDOMIndex--;
    }
    do {

      if (directionUnit == 1) {
          // go on to next month if nothing in pattern
        if (curDOMIndex == DOMs.NumValues() ||
              (afterStart &&
              DOMs.Get(curDOMIndex) > cal.GetActualMaximum(JCalendar.DAY_OF_MONTH))) {
          cal.Add(JCalendar.MONTH, directionUnit);
          curDOMIndex = 0;
          if (isLoggable) {
            SLogger.Finest("going to next month");
          }
        }
      } else {
        if (curDOMIndex < 0) {
          cal.Add(JCalendar.MONTH, directionUnit);
          curDOMIndex = DOMs.NumValues() - 1;
          if (isLoggable) {
            SLogger.Finest("going to previous month");
          }
        }
      }

      int dom = DOMs.Get(curDOMIndex);
      curDOMIndex += directionUnit;
      int maxDay = cal.GetActualMaximum(JCalendar.DAY_OF_MONTH);
      // A month without the listed day is skipped: the search goes on with the next listed day
      // in the search direction, or in the month beyond.
      dayFits = dom <= maxDay;
      if (dayFits) {
        cal.Set(JCalendar.DAY_OF_MONTH, dom);
      }


      if (isLoggable) {
        SLogger.Log(Level.FINEST,
              "after setting next value cal time is: {0}",
              cal.GetTime().ToString());
      }

      calDayofWeek = cal.Get(JCalendar.DAY_OF_WEEK);

      // The weekday is derived from the calendar's own day-of-week field.
      quotingDayofWeek = SchedulePattern.CalDOWToPatternVal(calDayofWeek);
    } while (!dayFits || DOWs != null && !DOWs.Contains(quotingDayofWeek));
  }

  //
  // the month is fixed, so try each day of month in the pattern and,
  // if none fits, move on a year and try again.
  // The resulting date may need to be adjusted using IsValidAlert
  //
  static void MatchMonthandDoM (JCalendar cal,
             SchedulePattern[] patterns,
             bool afterStart,
             JDate startTime,
             int directionUnit) {
    bool isLoggable = SLogger.IsLoggable(Level.FINEST);

    SchedulePattern DOMs = patterns[SchedulePattern.DAY_MONTH_PATTERN];
    SchedulePattern DOWs = patterns[SchedulePattern.DAY_WEEK_PATTERN];

    bool foundAValidDate  = false;

    int i = 0;
    int j = DOMs.NumValues() - 1;
    int k = 1;

    //if last increment was to go backwards in time, then we want to
    //work backwards over the patterns
    if (directionUnit < 0) {
      i = DOMs.NumValues() - 1;
      j = 0;
      k = -1;
    }

    int calDayofWeek  = -1;
    int quotingDayofWeek  = -1;
    do {

      int maxDay = cal.GetActualMaximum(JCalendar.DAY_OF_MONTH);
      // A listed day over the month's length is skipped; going backward the smaller ones are
      // still tried.
      for (int d = i; IsDone(d,j,k); d += k) {
        int tDOM = DOMs.Get(d);
        if (tDOM > maxDay) {
          continue;
        }
        cal.Set(JCalendar.DAY_OF_MONTH, tDOM);
        // The candidate must be later than startTime going forward, or equal to it unless
        // afterStart is set, and strictly earlier going backward.
        bool checkTime =  (k > 0 &&
            cal.GetTime().CompareTo(startTime) >= (afterStart ? 1 : 0)) ||
            (k < 0 &&
            cal.GetTime().CompareTo(startTime) < 0);
        if (checkTime) {
          if (DOWs == null) {
            foundAValidDate = true;
            break;
          }
          calDayofWeek = cal.Get(JCalendar.DAY_OF_WEEK);
          quotingDayofWeek = SchedulePattern.CalDOWToPatternVal(calDayofWeek);
          if (DOWs.Contains(quotingDayofWeek)) {
            foundAValidDate = true;
            break;
          }
        }
      }
      if (!foundAValidDate) {
        cal.Add(JCalendar.YEAR, k); // subtract year if going back in time
      }
    } while (foundAValidDate == false);
  }

  /// <summary>
  /// Despite its name this returns true while the loop should go on, that is while curValue has not
  /// passed stopValue.
  /// </summary>
  static bool IsDone (int curValue, int stopValue, int unit) {
    bool done = false;
    if (unit > 0 &&
  curValue <= stopValue) {
      done = true;
    } else if (unit < 0 &&
     curValue >= stopValue) {
      done = true;
    }
    return done;
  }
	
  static SchedulePattern GenerateDOM(JCalendar cal) {
    SchedulePattern domPatt = new SchedulePattern(SchedulePattern.DAY_MONTH_PATTERN);
    int lm = cal.GetActualMaximum(JCalendar.DAY_OF_MONTH);
    domPatt.Add(1, lm);
    return domPatt;
  }

  public static int SearchDayOfMonth (JCalendar cal,
          SchedulePattern domPatt,
          bool afterStart) {
    int dayOfMonth = cal.Get(JCalendar.DAY_OF_MONTH);
    // A negative result is taken as -(insertion point)-1, so -i-1 gives the index of the first
    // larger listed day. On an exact hit, afterStart skips today's entry.
    int i = domPatt.Search(dayOfMonth);
    if (i < 0) {
      i = -i - 1;
    } else if (afterStart) {
      i++;
    }
    return i;
  }

  /// <summary>
  /// Snaps start onto the interval grid in the schedule's local time, adds offs, and returns the
  /// first grid point at or after start.
  /// </summary>
  public static ScheduleDate AdjustStart (ScheduleDef sched,
             ScheduleDate start,
             int clockUnit,
             int multiple,
             long offs) {
    bool isLoggable = SLogger.IsLoggable(Level.FINEST);
    long relAlertTime = TimerConsts.ClockUnitToMsec(clockUnit) * multiple;
    if (isLoggable) {
      SLogger.Log(Level.FINEST,
                "relAlertTime is {0}",
                JLong.ToString(relAlertTime));
    }
    long time = start.GetTime();
    if (isLoggable) {
      SLogger.Log(Level.FINEST,
                "start time is {0}",
                start.ToString());
    }

    long mod = 0;
    int tzDiff = sched.GetStartTime().GetTimeZoneOffset(start);
    // Adding the zone offset aligns the grid to local time; e.g. a day interval at UTC+2 falls on
    // local midnight, not UTC midnight.
    mod = (time + tzDiff) % relAlertTime;
    if (isLoggable) {
      SLogger.Log(Level.FINEST,
         "added time zone offset {0} for the mod",
         JInteger.ToString(tzDiff),
         (new JDate(time)).ToString());
    }

    if (isLoggable) {
      SLogger.Log(Level.FINEST,
                "start {0} in secs {1} & mod is {2} secs",
                start.ToString(),
                JLong.ToString(time/1000),
                JLong.ToString(mod/1000));
    }

    time = time - mod + offs;
    if (isLoggable) {
      SLogger.Log(Level.FINEST,
                "after subtracting mod and adding offs: {0}",
                (new JDate(time)).ToString());
    }
    if (clockUnit == TimerConsts.WEEK) {
      // Epoch time 0 is not a week's first day, so weekly grids are shifted by this constant
      // before alignment.
      time -= TimerConsts.JAN1_DOW_OFFSET_MSEC;
      if (isLoggable) {
        SLogger.Log(Level.FINEST,
                  "accounted for jan 1 1970 in weekly schedule start now {0}",
                  (new JDate(time)).ToString());
      }
    }

    // These two loops leave time as the first step that is not before start: never earlier, and
    // less than one interval after it.
    while (time < start.GetTime()) {
      time += relAlertTime;
      if (isLoggable) {
        SLogger.Log(Level.FINEST,
                  "added {0} seconds and start is {1}",
                  JLong.ToString((relAlertTime/1000)),
                  (new JDate(time)).ToString());
      }
    }
    while (time - relAlertTime >= start.GetTime()) {
      time -= relAlertTime;
      if (isLoggable) {
        SLogger.Log(Level.FINEST,
                  "subtracted {0} seconds and start is {1}",
                  JLong.ToString((relAlertTime/1000)),
                  (new JDate(time)).ToString());
      }
    }

    ScheduleDate retval = new ScheduleDate(time, start.GetTimeZone());
    if (isLoggable) {
      SLogger.Log(Level.FINEST,
                "adjusted start time from: {0} to: {1}",
                start.ToString(),
                retval.ToString());
    }
    return retval;
  }

  //
  // given an offs, find the next alert time after specified time
  //
  public static JDate CalcNextAlertTime ( ScheduleDef sched,
           int type,
           long schedOffs,
           ScheduledTimeRequest req,
           JDate curAlertTime) {
    bool isLoggable = SLogger.IsLoggable(Level.FINEST);
    JDate retDate = null;

    switch (type) {
      case TimerConsts.CRON_SCHEDULE:
        retDate = GetCronSchedTime(sched,
           curAlertTime, (JDate) sched.GetStopTime(),
           true, schedOffs);
        break;
      case TimerConsts.REPEAT_SCHEDULE:
        // The next time comes from the request itself, and only the DST correction below is
        // applied here.
        long newTime = req.CalcNextScheduleTime(curAlertTime.GetTime());
        retDate = new JDate(newTime);
        //
        // for intervals coarser than an hour, if the current and next alert
        // times have different time zone offsets (e.g. across a DST switch),
        // shift the next time by the difference so it stays on the same
        // clock time. Offsets here always use the tz of the schedule.
        //
        if (TimerConsts.ClockUnitCoarser(req.Interval(),
                         TimerConsts.HOUR)) {
          ScheduleDate start;
          start = sched.GetStartTime();
          int currentTZOff = start.GetTimeZoneOffset(curAlertTime);
          int nextTZOff = start.GetTimeZoneOffset(retDate);
          if (nextTZOff != currentTZOff) {
            // E.g. currentTZOff +1h and nextTZOff +2h moves the time back 1h, so a daily alert
            // stays on the same local clock time.
            newTime += currentTZOff - nextTZOff;
            retDate.SetTime(newTime);
            if (isLoggable) {
              SLogger.Log(Level.FINEST,
                        "current tz offs {0}, next {1}",
                        JInteger.ToString(currentTZOff),
                        JInteger.ToString(nextTZOff));
            }
          } else {
            if (isLoggable) {
              SLogger.Log(Level.FINEST,
                        "no difference in current and next tz offsets {0}",
                        JInteger.ToString(nextTZOff));
            }
          }
        }
        break;
      default:
        // Schedule types other than calendar and repeat never fire again.
        retDate = new JDate(TimerConsts.NEVER_MILLIS);
        break;
    }
    return retDate;
  }


  /// <summary>
  /// Steps fromTime one interval of multiple units forward or back. NONE and the non-repeatable
  /// units give NEVER_MILLIS. Going forward, a stop earlier than the result also gives
  /// NEVER_MILLIS; going back, stop is ignored.
  /// </summary>
  public static long CalcSchedTime (long fromTime,
            bool next,
            int interval,
            int multiple,
            JDate stop) {
    long curTme = TimerConsts.NEVER_MILLIS;
    if (interval == TimerConsts.NONE) {
      curTme = TimerConsts.NEVER_MILLIS;
    } else if (TimerConsts.IsRepeatableClockUnit(interval)) {
      long relAlertTime = TimerConsts.ClockUnitToMsec(interval) * multiple;

      if (next) {
        curTme = (stop != null && stop.GetTime() < fromTime + relAlertTime) ?
           TimerConsts.NEVER_MILLIS : fromTime + relAlertTime;
      } else {
        curTme = fromTime - relAlertTime;
      }
    }
    return curTme;
  }

}
}
