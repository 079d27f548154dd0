/*
 * Base for date formatters: each instance gets its own JCalendar from JCalendar.GetInstance, and
 * the time zone accessors and subclass formatting go through it. The static factories return
 * JSimpleDateFormat objects built from the current culture's date and time patterns. BasicParse
 * reads text with DateTime.Parse, moves it from the calendar's zone to the local zone and then
 * makes a JDate, mapping format and index errors to JParseException.
 */
namespace BrileRix.Framework.Text {
  using BrileRix.Framework.Util;
  using System;
  using System.Globalization;

  /// <summary>
  /// Description of JDateFormat.
  /// </summary>
  public abstract class JDateFormat
  {
    protected JCalendar cal;
    public const int LONG = 1;
    public const int SHORT = 3;

    public JTimeZone GetTimeZone() {
      return cal.GetTimeZone();
    }

    public void SetTimeZone(JTimeZone tz) {
      cal.SetTimeZone(tz);
    }

    public abstract string Format(JDate dt);
    public abstract JDate Parse(String dateStr, JParsePosition pp);

    public virtual JDate Parse(String dateStr) {
      return BasicParse(dateStr);
    }

    protected JDateFormat() {
      cal = JCalendar.GetInstance();
    }

    public static JDateFormat GetDateTimeInstance() {
      return new JSimpleDateFormat();
    }

    /// <summary>
    /// Only LONG (1) and SHORT (3) are told apart; any other style, 2 included, gets the long
    /// pattern. GetTimeInstance works the same way.
    /// </summary>
    public static JDateFormat GetDateInstance(int style) {
      string pattern;

      switch (style)
      {
        case LONG:
          pattern = (DateTimeFormatInfo.CurrentInfo.LongDatePattern);
          break;
        case SHORT:
          pattern = (DateTimeFormatInfo.CurrentInfo.ShortDatePattern);
          break;
        default:
          pattern = (DateTimeFormatInfo.CurrentInfo.LongDatePattern);
          break;
      }
      return new JSimpleDateFormat(pattern);
    }

    public static JDateFormat GetTimeInstance(int style) {
      string pattern;

      switch (style)
      {
        case LONG:
          pattern = DateTimeFormatInfo.CurrentInfo.LongTimePattern;
          break;
        case SHORT:
          pattern = DateTimeFormatInfo.CurrentInfo.ShortTimePattern;
          break;
        default:
          pattern = DateTimeFormatInfo.CurrentInfo.LongTimePattern;
          break;
      }
      return new JSimpleDateFormat(pattern);
    }

    public static JDateFormat GetDateTimeInstance(int dateStyle, int timeStyle) {
      // Construct a pattern from our date and time patterns.
      JSimpleDateFormat dt = (JSimpleDateFormat)GetDateInstance(dateStyle);
      JSimpleDateFormat tm = (JSimpleDateFormat)GetTimeInstance(timeStyle);
      // The two patterns are joined with a space. With en-US as the current culture and SHORT for
      // both styles, this gives "M/d/yyyy h:mm tt".
      string pattern = (dt.ToPattern()) + " " + (tm.ToPattern());
      return new JSimpleDateFormat(pattern);
    }

    internal JDate BasicParse(String dateStr) {
      try {
        System.DateTime sysDate = System.DateTime.Parse(dateStr);
        System.DateTime convertedDate = AdjustToTimeZone(sysDate);

        return JDate.CreateDateFromLocal(convertedDate);
      }
      catch (System.FormatException fe) {
        throw new JParseException(fe.Message, fe);
      }
      catch (IndexOutOfRangeException ioore) {
        throw new JParseException(ioore.Message, ioore);
      }
    }

    protected System.DateTime AdjustToTimeZone(System.DateTime origDate) {
      JTimeZone localTZ = JTimeZone.GetDefault();
      JTimeZone calTZ = cal.GetTimeZone();

      // When the zones are the same, no shift is applied and no DST lookup is made.
      if (calTZ.Equals(localTZ)) return origDate;

      // The text was read as calendar-zone time, so adding the local offset minus the calendar
      // offset gives the same instant as local time. For example, with local at UTC+1 (3600000
      // ms), the calendar at UTC (0) and neither in DST, 10:00 becomes 11:00. A DST mismatch at
      // origDate adds or removes one hour.
      long diffInMS = localTZ.GetRawOffset() - calTZ.GetRawOffset();

      System.TimeSpan timeSpan;

      bool localIsDST = 
        localTZ.GetNETTimeZone().IsDaylightSavingTime(origDate);

      bool calIsDST = 
        calTZ.GetNETTimeZone().IsDaylightSavingTime(origDate);

      // Adjust for DST
      if (localIsDST && !calIsDST)
        diffInMS += VerySimpleTimeZone.MILLIS_IN_HOUR;
      else if (!localIsDST && calIsDST)
        diffInMS -=VerySimpleTimeZone.MILLIS_IN_HOUR;
 
      timeSpan = new System.TimeSpan(diffInMS * System.TimeSpan.TicksPerMillisecond);

      return origDate.Add(timeSpan);
    }
  }
}
