using System;
using System.Text;
using BrileRix.Framework;
using BrileRix.Framework.Util;

 
namespace BrileRix.XmlSchema.Dom
{
  /// <summary>
  /// Implements a simple Xml Schema duration object with operations to probe the
  /// duration attributes and perform calculations based on similar types.
  /// </summary>
  public class XSDuration
  {
    private const int CAL_YEAR = 1;
    private const int CAL_MONTH = 2;
    private const int CAL_DAY_OF_MONTH = 5;
    private const int CAL_HOUR = 8;
    private const int CAL_MINUTE = 9;
    private const int CAL_SECOND = 10;
    private const int CAL_MILLISECOND = 11;

    // Constructor
    public XSDuration()
    { 
    }

    // Attribute getters

    /// <summary>
    /// Returns the y portion of this duration. If getNegative
    /// returns true, the number returned here is also negated.
    /// </summary>
    public virtual int GetYearOffset()
    { return _yearOffset;
    }

    /// <summary>
    /// Returns the m portion of this duration (the number of calender months).
    /// If getNegative
    /// returns true, the number returned here is also negated.
    /// </summary>
    public virtual int GetMonthOffset()
    { return _monthOffset;
    }
    
    
    /// <summary>
    /// Returns the d portion of this duration (the number of calendar days).
    /// If getNegative
    /// returns true, the number returned here is also negated.
    /// </summary>
    public virtual int GetDayOffset()
    { return _dayOffset;
    }

    /// <summary>
    /// Returns the h portion of this duration (the number of clock hours).
    /// If getNegative
    /// returns true, the number returned here is also negated.
    /// </summary>
    public virtual int GetHourOffset()
    { return _hourOffset;
    }

    /// <summary>
    /// Returns the m portion of this duration (the number of clock minutes).
    /// If getNegative
    /// returns true, the number returned here is also negated. 
    /// </summary>
    public virtual int GetMinuteOffset()
    { return _minOffset;
    }

    /// <summary>
    /// Returns the s portion of this duration (the number of clock seconds).
    /// If getNegative
    /// returns true, the number returned here is also negated. 
    /// </summary>
    public virtual int GetSecondOffset()
    { return _secsOffset;
    }

    /// <summary>
    /// Returns the s.S portion of this duration (the number of clock milliseconds).
    /// </summary>
    public virtual int GetMillisecondOffset()
    { return _msecOffset;
    }

    /// <summary>
    /// Tests whether this duration is negative. This is set by the DurationParser instance.
    /// </summary>
    public virtual bool IsNegative()
    { return _negative;
    }

    /// <summary>
    /// Sets the y portion of this duration. If getNegative
    /// returns true, the number returned here is also negated.
    /// </summary>
    /// <param name="value"></param>
    public virtual void SetYearOffset(int value)
    { _yearOffset = value;
    }

    /// <summary>
    /// Sets the m portion of this duration (the number of calender months).
    /// If getNegative
    /// returns true, the number returned here is also negated.
    /// </summary>
    /// <param name="value"></param>
    public virtual void SetMonthOffset(int value)
    { _monthOffset = value;
    }


    /// <summary>
    /// Sets the d portion of this duration (the number of calendar days).
    /// If getNegative
    /// returns true, the number returned here is also negated.
    /// </summary>
    /// <param name="value"></param>
    public virtual void SetDayOffset(int value)
    { _dayOffset = value;
    }

    /// <summary>
    /// Sets the h portion of this duration (the number of clock hours).
    /// If getNegative
    /// returns true, the number returned here is also negated.
    /// </summary>
    /// <param name="value"></param>
    public virtual void SetHourOffset(int value)
    { _hourOffset = value;
    }

    /// <summary>
    /// Sets the m portion of this duration (the number of clock minutes).
    /// If getNegative
    /// returns true, the number returned here is also negated. 
    /// </summary>
    public virtual void SetMinuteOffset(int value)
    { _minOffset = value;
    }

    /// <summary>
    /// Sets the s portion of this duration (the number of clock seconds).
    /// If getNegative
    /// returns true, the number returned here is also negated. 
    /// </summary>
    public virtual void SetSecondOffset(int value)
    { _secsOffset = value;
    }

    /// <summary>
    /// Sets the s.S portion of this duration (the number of clock milliseconds).
    /// </summary>
    public virtual void SetMillisecondOffset(int value)
    { _msecOffset = value;
    }

    /// <summary>
    /// Tests whether this duration is negative. This is set by the DurationParser instance.
    /// </summary>
    public virtual void SetNegative(bool value)
    { _negative = value;
    }

    /// <summary>
    /// Applies the duration to the given base date.
    /// </summary> 
    /// <param name="baseline">the date representing the start of the
    /// time-line.</param>
    /// <returns>a timeInstant on the timeline shifted from the 
    /// given base, taking into account the current settings
    /// for this duration</returns>
    public virtual JDate Apply(JDate baseline)
    { JCalendar cal = JCalendar.GetInstance();
      cal.SetTime(baseline);

      // Only positive offsets are applied; the sign comes from the negative flag alone, so a
      // stored negative value is skipped instead of being reversed.
      if (_yearOffset > 0)
        cal.Add(CAL_YEAR, IsNegative()? -_yearOffset : _yearOffset);
      
      if (_monthOffset > 0)
        cal.Add(CAL_MONTH, IsNegative()? -_monthOffset : _monthOffset);
      
      if (_dayOffset > 0)
        cal.Add(CAL_DAY_OF_MONTH, IsNegative()? -_dayOffset : _dayOffset);

      if (_hourOffset > 0)
        cal.Add(CAL_HOUR, IsNegative()? -_hourOffset : _hourOffset);
      
      if (_minOffset > 0)
        cal.Add(CAL_MINUTE, IsNegative()? -_minOffset : _minOffset);

      if (_secsOffset > 0)
        cal.Add(CAL_SECOND, IsNegative()? -_secsOffset : _secsOffset);
      
      // Milliseconds are added as stored, so a parsed "1.5S" adds 500 ms.
      if (_msecOffset > 0)
        cal.Add(CAL_MILLISECOND, IsNegative()? -_msecOffset : _msecOffset);

      return cal.GetTime();
    }

    /// <summary>
    /// Returns true if this duration is empty, i.e.
    /// all offset attributes are 0. This should be considered
    /// equivalent to a specified lifespan of 0 ticks.
    /// </summary> 
    public virtual bool IsEmpty()
    { return _yearOffset == 0 && _monthOffset == 0 &&
        _dayOffset == 0 && _hourOffset == 0 &&
        _minOffset == 0 && _secsOffset == 0 &&
        _msecOffset == 0;
    }

    public override string ToString()
    { StringBuilder buff = new StringBuilder();

      // The sign is written before the P, the only place the parser accepts it.
      if (IsNegative())
        buff.Append('-');

      buff.Append('P');

      // Special case.  An empty dur is 0 s (no lifespan).
      // We assume all offsets are non-negative.

      if (IsEmpty())
      { buff.Append("T0S");
        return buff.ToString();
      }

      if (_yearOffset > 0)
        buff.Append(_yearOffset).Append('Y');

      if (_monthOffset > 0)
        buff.Append(_monthOffset).Append('M');

      if (_dayOffset > 0)
        buff.Append(_dayOffset).Append('D');

      // Tracks whether the 'T' separator has been written, so it appears once and only when some
      // time field is positive, e.g. P1DT2H but just P1D.
      bool notnull = false;
      if (_hourOffset > 0)
      { if (!notnull)
        { buff.Append('T');
          notnull = true;
        }

        buff.Append(_hourOffset).Append('H');
      }

      if (_minOffset > 0)
      { 
        if (!notnull)
        { buff.Append('T');
          notnull = true;
        }

        buff.Append(_minOffset).Append('M');
      }
        
      if (_secsOffset > 0 || _msecOffset > 0)
      { if (!notnull)
         { buff.Append('T');
          notnull = true;
        }

        buff.Append(_secsOffset);
        // Milliseconds print as three digits after the point, less trailing zeros, so 5 ms
        // gives "0.005S" and 300 ms "0.3S".
        if (_msecOffset > 0)
          buff.Append('.').Append(_msecOffset.ToString("000").TrimEnd('0'));

        buff.Append('S');
      }
      
      return buff.ToString();
    }

    // fields
    private int _yearOffset;
    private int _monthOffset;
    private int _dayOffset;
    private int _hourOffset;
    private int _minOffset;
    private int _secsOffset;
    private int _msecOffset;
    private bool _negative;
  }
}
