/*
 * Holds integer codes for clock units, schedule kinds, set operations and period versus event, the
 * text names of the units, and helpers that check, parse, print and size clock units. A unit name
 * is read with ParseClockUnit. Only week and finer units have a fixed length here, so
 * IsRepeatableClockUnit separates them before ClockUnitToMsec is used. ClockUnitCoarser ranks
 * units by length rather than by their code values.
 */
using System;
using BrileRix.Framework.Lang;

namespace BrileRix.Timerutil {
public class TimerConsts {

  /// Not a valid index into schedule pattern array
  public const int NONE = -1;
  /// <summary>
  /// For the seven units a larger code means a finer unit, from YEAR at 1 to SECOND at 10, but the
  /// codes are not evenly spaced.
  /// </summary>
  public const int SECOND = 10;
  public const int MINUTE = 9;
  public const int HOUR   = 8;
  public const int DAY    = 4;
  public const int WEEK   = 3;
  public const int MONTH  = 2;
  public const int YEAR   = 1;

  public const String NONE_STR    = "none";
  public const String SECOND_STR  = "second";
  public const String MINUTE_STR  = "minute";
  public const String HOUR_STR    = "hour";
  public const String DAY_STR     = "day";
  public const String WEEK_STR    = "week";
  public const String MONTH_STR   = "month";
  public const String YEAR_STR    = "year";

  public const String SECONDS_STR     = "seconds";
  public const String MINUTES_STR     = "minutes";
  public const String HOURS_STR       = "hours";
  public const String DAYS_STR        = "days";
  public const String MONTHS_STR      = "months";
  public const String YEARS_STR       = "years";

  public const int PERIOD  = 0;
  public const int EVENT   = 1;

  public const int UNION_OP    = 0;
  public const int INTERSECT_OP  = 1;
  public const int SUBTRACT_OP  = 2;
  public const int NONE_OP    = 3;

  public const int UNKNOWN_SCHEDULE       = 0;
  public const int CRON_SCHEDULE          = 1;
  public const int REPEAT_SCHEDULE        = 2;
  public const int ONEALERT_SCHEDULE      = 3;

  /// <summary>
  /// Epoch-millisecond marker for no alert time; ScheduleUtil returns a date holding this value
  /// when no alert fits.
  /// </summary>
  public const long NEVER_MILLIS          = 253402243200000L;
  /// <summary>
  /// Equals four days; AdjustStart subtracts it from the aligned start of weekly schedules only.
  /// </summary>
  public const long JAN1_DOW_OFFSET_MSEC  = 345600000L;


  public static bool IsValidClockUnit (int clockUnit) {
    switch (clockUnit) {
  case YEAR:
  case MONTH:
  case WEEK:
  case DAY:
  case HOUR:
  case MINUTE:
  case SECOND:
      return true;
  case NONE:
  default:
      break;
  }
  return false;
}

  /// <summary>
  /// Matches only the singular names, ignoring case, so "days", "DAY" and "none" give DAY, DAY and
  /// an ArgumentException in turn.
  /// </summary>
  public static int ParseClockUnit (String clockUnitStr) {
    int retVal = NONE;

    if (StringSupport.EqualsIgnoreCase(clockUnitStr, SECOND_STR)) {
      retVal = SECOND;
    } else if (StringSupport.EqualsIgnoreCase(clockUnitStr, MINUTE_STR)) {
      retVal = MINUTE;
    } else if (StringSupport.EqualsIgnoreCase(clockUnitStr, HOUR_STR)) {
      retVal = HOUR;
    } else if (StringSupport.EqualsIgnoreCase(clockUnitStr, DAY_STR)) {
      retVal = DAY;
    } else if (StringSupport.EqualsIgnoreCase(clockUnitStr, WEEK_STR)) {
      retVal = WEEK;
    } else if (StringSupport.EqualsIgnoreCase(clockUnitStr, MONTH_STR)) {
      retVal = MONTH;
    } else if (StringSupport.EqualsIgnoreCase(clockUnitStr, YEAR_STR)) {
      retVal = YEAR;
    } else {
      throw new ArgumentException(clockUnitStr);
    }
    return retVal;
  }

  /// <summary>
  /// NONE prints as "none", which ParseClockUnit rejects, so NONE does not survive a
  /// print-and-parse round trip.
  /// </summary>
  public static String ClockUnitToString (int clockUnit) {
    String retVal = null;
    switch (clockUnit) {
  case SECOND:
      retVal = SECOND_STR;
      break;
  case MINUTE:
      retVal = MINUTE_STR;
      break;
  case HOUR:
      retVal = HOUR_STR;
      break;
  case DAY:
      retVal = DAY_STR;
      break;
  case WEEK:
      retVal = WEEK_STR;
      break;
  case MONTH:
      retVal = MONTH_STR;
      break;
  case YEAR:
      retVal = YEAR_STR;
      break;
  case NONE:
      retVal = NONE_STR;
      break;
  default:
      throw new ArgumentException(JInteger.ToString(clockUnit));
    }
    return retVal;
  }

  /// <summary>
  /// Unknown codes throw here, while IsValidClockUnit returns false for them.
  /// </summary>
  public static bool IsRepeatableClockUnit (int clockUnit) {
    switch (clockUnit) {
  case WEEK:
  case DAY:
  case HOUR:
  case MINUTE:
  case SECOND:
      return true;
  case NONE:
  case YEAR:
  case MONTH:
      return false;
  default:
      throw new ArgumentException(JInteger.ToString(clockUnit));
    }
  }

  /// <summary>
  /// MONTH, YEAR and NONE throw because they have no fixed length, which is why CalcSchedTime
  /// checks IsRepeatableClockUnit first.
  /// </summary>
  public static long ClockUnitToMsec (int clockUnit) {
    switch (clockUnit) {
  case SECOND:
      return 1000L;
  case MINUTE:
      return 60000L;
  case HOUR:
      return 3600000L;
  case DAY:
      return 86400000L;
  case WEEK:
      return 604800000L;
  default:
      throw new ArgumentException(JInteger.ToString(clockUnit));
    }
  }

  // We use ordering of clockUnit here
  // the numeric order of the clock unit constants
  // is wrong for our purposes
  // e.g. minute should be compared/coarser than second
  public static bool ClockUnitCoarser (int clockUnit, int compareTo) {
    // For example, DAY against HOUR compares 86400000 with 3600000 and gives true; either argument
    // being MONTH or YEAR throws.
    return ClockUnitToMsec(clockUnit) > ClockUnitToMsec(compareTo);
  }
}
}
