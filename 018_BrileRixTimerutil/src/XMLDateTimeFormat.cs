using System;
using System.Text;
using BrileRix.Framework.Lang;
using BrileRix.Framework.Text;
using BrileRix.Framework.Util;
using StringBuilderMapping = BrileRix.System_Mappings.StringBuilder;

namespace BrileRix.Timerutil {

[Serializable]
public class XMLDateTimeFormat : JSimpleDateFormat {

  //array for XML DateTime String format pattern.
  //0: "yyyy-MM-dd'T'HH:mm:ss.SSS" display mode
  //1: "yy-M-d'T'HH:mm:ss" parsing mode for unformmated digit
  //2: "yy-M-d" parsing mode for date part only
  static readonly String[] XML_DATETIME_FMTS = new String[] {
    "yyyy-MM-dd'T'HH:mm:ss.SSS",
    "yy-M-d'T'HH:mm:ss",
    "yy-M-d"
  };

  //indecates indexis of XML_DATETIME_FMTS[]
  const int OUT_FORMAT    = 0;
  /// <summary>
  /// Shares index 0 with OUT_FORMAT: input with milliseconds parses using the full display pattern.
  /// </summary>
  const int ALL_BUT_TIMEZONE  = 0;
  const int ALL_BUT_MSEC    = 1;
  const int DATE_ONLY     = 2;

  //indicates pharse the parser reach.
  const int IN_DATE       = 0;
  /// <summary>
  /// Set on 'T' and turned into IN_TIME by the next character, so the 'T' itself is not read as a
  /// letter that starts a time zone.
  /// </summary>
  const int IN_BETWEEN_DATE_TIME  = 4;
  const int IN_TIME       = 1;
  const int IN_TIME_MSEC    = 2;
  const int IN_TIME_ZONE    = 3;

  //class for parse work need.need not in serialize.
  [NonSerialized] JParsePosition MPP;
	
	/// <summary>
	/// Formatting uses the millisecond pattern; Parse replaces the pattern for every input, so
	/// Format applies it again every time.
	/// </summary>
	public XMLDateTimeFormat () : base() {
		_AP_Init();
    base.ApplyPattern(XML_DATETIME_FMTS[OUT_FORMAT]);
  }

  public virtual String SimpleFormat (JDate date) {
    StringBuilder formatted = new StringBuilder();

    return StringSupport.CreateString(Format(date, formatted));
  }

  public virtual String SimpleFormat (ScheduleDate schedDate) {
    StringBuilder formatted = new StringBuilder();

    return StringSupport.CreateString(Format(schedDate, formatted));
  }

  //
  //format a ScheduleDate, adding timezone information and so on
  //

  public virtual StringBuilder Format (ScheduleDate schedDate,
           StringBuilder appendHere) {

  //
  // temporarily switch the format's timezone to get the correct date in
  // that timezone
  //

    JTimeZone formatterTZ = base.GetTimeZone();
  // The shared formatter's zone is changed and then restored, so a single instance must not be
  // used by two threads at once.
  base.SetTimeZone(schedDate.GetTimeZone());
    StringBuilder rString = Format((JDate) schedDate, appendHere);
    base.SetTimeZone(formatterTZ);
    return rString;
  }

  //
  //format a JDate, adding timezone information and so on
  //

  public virtual StringBuilder Format (JDate date, StringBuilder appendHere) {
    base.ApplyPattern(XML_DATETIME_FMTS[OUT_FORMAT]);

    //use the XML string code in XMLDateTimeHelper.

    StringBuilder result = XMLDateTimeHelper.Format(this, date, appendHere);

    JTimeZone tzBuf;
    if ((tzBuf = base.GetTimeZone()) != null) {
      EmitTimeZone(date, tzBuf, result);
    }
    return result;
  }

  //add timezone info.
  void EmitTimeZone (JDate date,
      JTimeZone tz,
      StringBuilder result) {
    JCalendar cal = JCalendar.GetInstance(tz);
    cal.SetTime(date);

    // The zone offset plus the DST offset, in milliseconds; e.g.
    // 19800000 prints +05:30.
    int offset = cal.Get(JCalendar.ZONE_OFFSET) + cal.Get(JCalendar.DST_OFFSET);

    if (offset < 0) {
      StringBuilderMapping.append(result, '-');
      offset = -offset;
    } else {
      StringBuilderMapping.append(result, '+');
    }

    int hour = offset / (60 * 60 * 1000);
    int min = (offset - hour * 60 * 60 * 1000) / (1000 * 60);

    if (hour < 10) StringBuilderMapping.append(result, '0');
    StringBuilderMapping.append(result, hour);
    StringBuilderMapping.append(result, ':');
    if (min < 10) StringBuilderMapping.append(result, '0');
    StringBuilderMapping.append(result, min);
    
  }

  //
  // parse date
  //

  public override JDate Parse (String dtSpec) {
    // Uses a shared parse position, so this overload is not safe across threads.
    MPP.SetIndex(0);
    return Parse(dtSpec, MPP);
  }

  //
  // parse date into destination ScheduleDate
  //

  public virtual ScheduleDate Parse (String dtSpec, ScheduleDate sd) {
    MPP.SetIndex(0);
    return Parse(dtSpec, MPP, sd);
  }
  public virtual ScheduleDate Parse
    (String dtSpec,
     JParsePosition pp,
     ScheduleDate sd) {

    // The cast holds only when Parse returns a ScheduleDate or null, as the override below does.
    ScheduleDate success = (ScheduleDate) Parse(dtSpec, pp);
    if (success != null) {
      sd.SetTime(success.GetTime());
      sd.SetTimeZone(success.GetTimeZone());
    }
    return success;
  }

  //
  // parse a date from a string
  //

  public override JDate Parse (String dtSpec, JParsePosition pp) {
    //format for parsing.
    int dtFormat = DATE_ONLY;

    //
    //eliminate timezone string and millisec string.

    //buffer for parsee.
    StringBuilder newBuffer = new StringBuilder(dtSpec.Length + 3);

    //buffer for Timezone
    StringBuilder tzBuf = null;
    bool isResolveTimeZone = false;

    int state = IN_DATE;
		int numDigit = 0;
  JStringCharacterIterator iter = new JStringCharacterIterator (dtSpec);
  for (char ch = iter.First(); ch != IJCharacterIterator_Constants.DONE; ch = iter.Next()) {
    //Ignore white spaces
    if (Char.IsWhiteSpace(ch)) {
      continue;
    }

    // The character after 'T' begins the time section, so letters from then on can start a zone.
    if (state == IN_BETWEEN_DATE_TIME) {
      state = IN_TIME;
    }

    //
    //state transition
    //

    switch(ch) {
      case 'T':
        if (state == IN_DATE) {
          state = IN_BETWEEN_DATE_TIME;
          dtFormat = ALL_BUT_MSEC;
        }
        break;
      case '.':
        if (state == IN_TIME) {
          state = IN_TIME_MSEC;
          dtFormat = ALL_BUT_TIMEZONE;
        }
        break;
      case '+':
      case '-':
      case 'Z':
        if (state == IN_TIME_MSEC || state == IN_TIME) {
          dtFormat = state == IN_TIME ? ALL_BUT_MSEC : ALL_BUT_TIMEZONE;
          state = IN_TIME_ZONE;
          if (ch == 'Z') {
            // 'Z' is stored as GMT and dropped from the text, so the parser sees no zone letter.
            tzBuf = new StringBuilder("GMT");
            continue;
          }
        }
        break;
      case ',':
        break;
    }

    //
    //extract timezone and millisecond
    //

    if (state == IN_TIME_MSEC && Char.IsDigit(ch)) {
      numDigit ++;
    // Only three millisecond digits reach the parser; the rest are dropped, so .12345 parses as
    // 123 ms.
    if (numDigit >= 4)
      continue;
    }
    if ((state == IN_TIME || state == IN_TIME_MSEC)
      && Char.IsLetter(ch)) {

      //
      //XML_DATETIME does not use this.
      //here for another usage.
      //

      dtFormat = state == IN_TIME ? ALL_BUT_MSEC : ALL_BUT_TIMEZONE;
      state = IN_TIME_ZONE;
    }

    if (state == IN_TIME_ZONE) {
  if(tzBuf == null) {
      tzBuf = new StringBuilder (8);
    }
        
	    //
      //we have state for timezone  code start to '+' or '-', or
      //simply just 'Z'
      //
      if(tzBuf.Length == 0 && (ch == '+' || ch == '-')) {
		    // An offset like +0530 gets a colon after "GMT+05", the sixth character, giving
		    // GMT+05:30.
		    isResolveTimeZone = true;
          StringBuilderMapping.append(tzBuf, "GMT");
      } else if (isResolveTimeZone && tzBuf.Length == 6 && ch != ':') {

        //
        //GMT time zones need ':' between hours and minutes
        //

        StringBuilderMapping.append(tzBuf, ':');
      }
      StringBuilderMapping.append(tzBuf, ch);

    } else {
      //
      //build parsee
      //
    	StringBuilderMapping.append(newBuffer, ch);
    }
  }

    //
    //XML format string is meaningless but parser cannot reject it.
    // we apply format string based on token state
    //

    ApplyPattern(XML_DATETIME_FMTS[dtFormat]);

    JTimeZone parseeTZ = null, currentTZ = null;

    //apply timezone to parse

   if (tzBuf != null || state == IN_TIME_ZONE) {
   	//special TZ hack.
      if (tzBuf != null && StringSupport.EqualsIgnoreCase(tzBuf.ToString(), "PDT")) {
        // PDT is not resolved through the zone lookup; it is mapped to a fixed UTC-7 offset
        // instead.
        StringBufferSupport.Delete(tzBuf, 0, tzBuf.Length);
        StringBuilderMapping.append(tzBuf, "GMT-07:00");
      }      
      parseeTZ = tzBuf == null ? JTimeZone.GetDefault() : 
        JTimeZone.GetTimeZone(StringSupport.CreateString(tzBuf));
      currentTZ = base.GetTimeZone();
      base.SetTimeZone(parseeTZ);
    }

    JDate success = base.Parse(StringSupport.CreateString(newBuffer), pp);
    if (currentTZ != null) {
      base.SetTimeZone(currentTZ);
    }
    // A zone section with no resolved zone makes the result null and moves the position to the end
    // of the date text.
    if (success != null && state == IN_TIME_ZONE && parseeTZ == null) {
      pp.SetIndex(newBuffer.Length);
      success = null;
    }
    return success == null ? null :
      new ScheduleDate(success, parseeTZ);
  }

  //initializer def
  void _AP_Init() {
    MPP = new JParsePosition(0);
  }
}
}
