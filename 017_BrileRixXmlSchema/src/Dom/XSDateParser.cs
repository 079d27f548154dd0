using System;
using BrileRix.Framework;
using BrileRix.Framework.Lang;
using BrileRix.Framework.Util;


namespace BrileRix.XmlSchema.Dom
{
  /// <summary>
  /// Formats a timeInstant string as defined by XSD. The recognized format, according to
  /// W3C specification, is yyyy-mm-ddThh:mm:ss.sssZ where the last 'Z' is optional and
  /// denotes GM time. The 'T' can also be substituted with a space (' ') as defined by 
  /// RFC 3339. To express local timezone in addition to
  /// GMT, use the following format: yyyy-mm-ddThh:mm:ss.sss[-|+]hh[:mm]. If the 'T' is omitted, 
  /// simple date format is assumed (no time), e.g. yyyy-mm-dd.
  /// </summary>
  public class XSDateParser
  {
    private const int CAL_YEAR = 1;
    private const int CAL_MONTH = 2;
    private const int CAL_DAY_OF_MONTH = 5;
    private const int CAL_HOUR_OF_DAY = 7;
    private const int CAL_MINUTE = 9;
    private const int CAL_SECOND = 10;
    private const int CAL_MILLISECOND = 11;

    private string _dateStr;
    private JCalendar _cal = JCalendar.GetInstance();

    /// <summary>
    /// Main constructor. Parses the given date right away. 
    /// </summary>
    /// <param name="dateStr">the XML string to parse</param>
    public XSDateParser(string dateStr)
    { _dateStr = dateStr;
      // Clearing drops the current-time fields taken by GetInstance, so any field the string does
      // not set stays at the calendar's cleared default instead of now.
      _cal.Clear();

      Parse();
    }

    /// <summary>
    /// Returns the parsed date
    /// </summary>
    /// <returns></returns>
    public virtual JDate GetDate()
    { return _cal.GetTime();
    }

    /// <summary>
    /// Parses the date. 
    /// </summary>
    public virtual void Parse()
    { int dtSepIndex = this.GetDateTimeSepIndex();

      string date = null;
      string time = null;

      // No date
      if (dtSepIndex == 0)
      { date = null;
        // A colon at index 2 with no 'T' or space means the whole string is a time, e.g. "12:30:00Z".
        time = _dateStr;
      }
      // No time
      else if (dtSepIndex == -1)
      { date = _dateStr;
        time = null;
      }
	  else
      { date = StringSupport.Substring(_dateStr, 0, dtSepIndex);
        // The separator character itself is skipped; "2004-05-06T07:08" gives date "2004-05-06"
        // and time "07:08".
        time = _dateStr.Substring(dtSepIndex + 1);
      }

      // The zone is taken before any field is set, since setting it moves the calendar.
      if (time != null)
        time = this.ExtractTimeZone(time);

      if (date != null)
        this.ParseDate(date);

      if (time != null)
        this.ParseTime(time);
    }

    /// <summary> 
    /// Returns the index of the date/time separater; 0 if only a time is given,
    /// -1 if only a date is given.
    /// </summary>
    protected internal virtual int GetDateTimeSepIndex()
    { int result = _dateStr.IndexOf('T');
      // A space is accepted as the separator only when no 'T' is present.
      if (result < 0)
        result = _dateStr.IndexOf(' ');

      if (result < 0)
      { // hh:mm:ss has its first colon at index 2; a date's zone colon comes after the year.
        if (_dateStr.IndexOf(':') == 2)
          return 0; 
        // Format: yyyy-mm-dd
        else 
          return -1;
      }
      else
        return result;
    }

    /// <summary> 
    /// Parses only the yyyy-mm-dd portion</summary>
    /// <param name="date"></param>
    protected internal virtual void ParseDate(string date)
    { string year = null;
      string month = null;
      string day = null;

      // A zone ends the date: "Z", or [+|-]hh:mm, whose sign is the sixth character from the end.
      if (date.EndsWith("Z") || date.IndexOf(':') >= 0)
      { int zoneIndex = date.EndsWith("Z") ? date.Length - 1 : date.Length - 6;
        this.ExtractTimeZone(date.Substring(zoneIndex));
        date = StringSupport.Substring(date, 0, zoneIndex);
      }

      // Format --MM-- (gMonth as XML Schema 1.0 writes it): the trailing "--" holds no day.
      if (date.EndsWith("--"))
        date = date.Substring(0, date.Length - 2);

      // Format --MM-DD... 
      if (date.StartsWith("--"))
        date = date.Substring(1);
       
      // After a leading "--" is trimmed to "-", the first '-' sits at index 0, so the year part is
      // empty and is never set.
      int sepIndex = date.IndexOf('-');

      // only year specified?
      if (sepIndex < 0)
        year = date;
      else
      { year = StringSupport.Substring(date, 0, sepIndex);

        int firstIndex = sepIndex;
        sepIndex = date.IndexOf('-', firstIndex + 1);
        // year and month ?
        if (sepIndex < 0)
          month = date.Substring(firstIndex + 1);
        // else year, month, and day?
        else
        { month = StringSupport.Substring(date, firstIndex + 1, sepIndex);
          day = date.Substring(sepIndex + 1);
        } 
      }

      if (year != null && year.Length > 0)
        _cal.Set(CAL_YEAR, JInteger.ParseInt(year));
      
      if (month != null && month.Length > 0)
        _cal.Set(CAL_MONTH, JInteger.ParseInt(month) - 1);
      
      if (day != null && day.Length > 0)
        _cal.Set(CAL_DAY_OF_MONTH, JInteger.ParseInt(day));
    }

    /// <summary>
    /// Parses only the hh:mm:ss.sssZ portion. </summary>
    /// <param name="time"></param>
    protected internal virtual void ParseTime(string time)
    { string hrsStr = null;
      string minStr = null;
      string secStr = null;
      string msecStr = null;

      // extract the time zone for this timestamp, if provided.
      time = ExtractTimeZone(time);

      // Extract the hrs:mins:secs.millisecs
      int sepIndex = time.IndexOf(':');
      if (sepIndex < 0)
        hrsStr = time;
      else
      { hrsStr = StringSupport.Substring(time, 0, sepIndex);
        
        int firstIndex = sepIndex;
        sepIndex = time.IndexOf(':', firstIndex + 1);
        // hr:min
        if (sepIndex < 0)
          minStr = time.Substring(firstIndex + 1);
        else
        { minStr = StringSupport.Substring(time, firstIndex + 1, sepIndex);

          firstIndex = sepIndex;
          // The fraction digits are read as milliseconds, so ".5" sets 500 and ".05" 50; digits
          // past the third are dropped.
          sepIndex = time.IndexOf('.', firstIndex + 1);
          // hr:min:sss
          if (sepIndex < 0)
            secStr = time.Substring(firstIndex + 1);
          else
          { secStr = StringSupport.Substring(time, firstIndex + 1, sepIndex);
            msecStr = (time.Substring(sepIndex + 1) + "00").Substring(0, 3);
          } 
        }
      }

      if (hrsStr != null)
        _cal.Set(CAL_HOUR_OF_DAY, JInteger.ParseInt(hrsStr));
      
      if (minStr != null)
        _cal.Set(CAL_MINUTE, JInteger.ParseInt(minStr));
      
      if (secStr != null)
        _cal.Set(CAL_SECOND, JInteger.ParseInt(secStr));
      
      if (msecStr != null)
        _cal.Set(CAL_MILLISECOND, JInteger.ParseInt(msecStr));
    }


    /// <summary> 
    /// Parses out the time zone, if any and sets up the timezone for the date object. If
    /// none provided, returns the time without the timezone...
    /// </summary>
    protected internal virtual string ExtractTimeZone(string time)
    { int tmpIndex = time.IndexOf('Z');
      // 'Z' is searched first; '+' and '-' are searched only after it, so a time carrying both
      // uses the 'Z'.
      if (tmpIndex < 0)
        tmpIndex = time.IndexOf('+');

      // The search covers only the time part, so date hyphens are never mistaken for a negative
      // offset.
      if (tmpIndex < 0)
        tmpIndex = time.IndexOf('-');

      if (tmpIndex < 0)
        return time;

      string timeStr = StringSupport.Substring(time, 0, tmpIndex);
      string timeZone = time.Substring(tmpIndex);

      if (timeZone[0] == 'Z')
        _cal.SetTimeZone(JTimeZone.GetTimeZone("GMT"));
      else 
      { if (timeZone.IndexOf(':') < 0)
          timeZone = timeZone + ":00";

        _cal.SetTimeZone(JTimeZone.GetTimeZone("GMT" + timeZone));
      }
      // Setting the zone moves the wall clock into it; clearing sets it back to the epoch there.
      _cal.Clear();
      
      return timeStr;
    }
  }
}
