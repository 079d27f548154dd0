/*
 * Reads an XML Schema duration string into an XSDuration in one left-to-right pass, run from the
 * constructor, so a parser is filled as soon as it exists. Parse strips an optional sign and the
 * 'P', then asks FindEndNumberRange for each next designator letter and takes the characters
 * before it as that part's value. An int state holds the earliest part still allowed, and each
 * accepted letter moves it forward, so parts out of order reach FieldError and throw. GetDuration
 * returns the one XSDuration the parser creates and fills.
 */
using System;
using BrileRix.Framework;
using BrileRix.Framework.Lang;


namespace BrileRix.XmlSchema.Dom
{
  /// <summary>
  /// Parser class for XML Duration type,
  /// which uses integers for all parts.
  /// PnYnMnDTnHnMnS,
  /// e.g., P1Y4M11DT22H33M55.3S, PT2H4M7S, P3D0S
  /// 
  /// Any quantity of parts can be dropped, and the whole
  /// duration may be negated by a leading '-'.
  /// Sorry, but P-5Y7H-9S wouldn't parse.  Only the
  /// seconds part may be fractional.
  /// </summary>
  public class XSDurationParser
  {
    public XSDurationParser(string durationStr)
    { _durationStr = durationStr;

      Parse();
    }

    /// <summary>
    /// Returns the duration.
    /// </summary>
    public virtual XSDuration GetDuration()
    { return _duration; 
    }

    // Requires a properly formatted duration
    public virtual void Parse()
    { int index = 0;
      
      // A leading '-' only sets the negative flag; every stored part stays non-negative.
      if (_durationStr[index] == '-')
      { _duration.SetNegative(true);
        index++;
      }
      else if (_durationStr[index] == '+')
        index++;

      if (_durationStr[index] != 'P')
        throw new ArgumentException("Illegal format.  Missing leading  'P': " + _durationStr);
      
      index++;

      // States are ordered, and a part is accepted only while the state is no later than its own;
      // accepting it moves the state just past it.
      int state = STATE_YEAR;
      // For "P1Y4M11DT22H33M55.3S" the loop takes "1" at 'Y', "4" at 'M', "11" at 'D', an empty
      // field at 'T', then "22", "33" and "55.3"; it stops once only digits or points remain.
      int endNumberIndex = FindEndNumberRange(index);
      while (endNumberIndex >= 0)
      { string field = StringSupport.Substring(_durationStr, index, endNumberIndex);

        switch (_durationStr[endNumberIndex])
        { case 'Y':
            if (state <= STATE_YEAR)
            { _duration.SetYearOffset(JInteger.ParseInt(field));
              state = STATE_MONTH;
            }
            else
              FieldError("Year");

            break;
          // 'M' is months while the state is at most STATE_MONTH, and minutes while it lies from
          // STATE_TIME to STATE_MINUTE; in "PT33M" the 'T' has set STATE_TIME, so 33 becomes
          // minutes.
          case 'M':
            if (state <= STATE_MONTH)
            { _duration.SetMonthOffset(JInteger.ParseInt(field));
              state = STATE_DAY;
            }
            else if (state >= STATE_TIME && state <= STATE_MINUTE)
            { _duration.SetMinuteOffset(JInteger.ParseInt(field));
              state = STATE_SECOND;
            }
            else if (state < STATE_TIME)
              FieldError("Month");
            else
              FieldError("Minute");

            break;
          case 'D':
            if (state <= STATE_DAY)
            { _duration.SetDayOffset(JInteger.ParseInt(field));
              state = STATE_TIME;
            }
            else
              FieldError("Day");

            break;
          // 'T' carries no value; its field is not read, and it only moves the state into the time
          // range.
          case 'T':
            if (state <= STATE_TIME)
              state = STATE_TIME;
            else
              FieldError("Time");

            break;
          case 'H':
            if (state >= STATE_TIME && state <= STATE_HOUR)
            { _duration.SetHourOffset(JInteger.ParseInt(field));
              state = STATE_MINUTE;
            }
            else
              FieldError("Hour");

            break;
          case 'S':
            if (state >= STATE_TIME && state <= STATE_SECOND)
            { int pointIndex = field.IndexOf('.');
              if (pointIndex < 0)
                _duration.SetSecondOffset(JInteger.ParseInt(field));
              else
              { _duration.SetSecondOffset(JInteger.ParseInt(StringSupport.Substring(field, 0, pointIndex)));
                // The fraction is read as milliseconds: "55.3S" sets 300, "55.03S" 30; digits
                // past the third are dropped.
                _duration.SetMillisecondOffset(JInteger.ParseInt((field.Substring(pointIndex + 1) + "00").Substring(0, 3)));
              }

              // STATE_DONE lies past every case's accepted range, so any designator after the
              // seconds throws.
              state = STATE_DONE;
            }
            else
              FieldError("Second");

            break;
          default:
            throw new ArgumentException("Illegal character '" + _durationStr[endNumberIndex] +
                                        "': " + _durationStr);
        }

        index = endNumberIndex + 1;
        endNumberIndex = FindEndNumberRange(index);
      }
    }

    protected internal virtual void FieldError(string field)
    { throw new ArgumentException("Illegal format: " + field + " set in wrong order: " + _durationStr);
    }

    /// <summary>
    /// Returns the index of the first character from index that is neither a digit nor '.', or -1
    /// when the string ends first.
    /// </summary>
    protected internal virtual int FindEndNumberRange(int index)
    { while (index < _durationStr.Length)
      { char ch = _durationStr[index];

        if (!char.IsDigit(ch) && ch != '.') // note that this also regards '.' as a number
          return index;

        index++;
      }

      return -1;
    }

    // fields
    private const int STATE_YEAR = 0;
    private const int STATE_MONTH = 1;
    private const int STATE_DAY = 2;
    private const int STATE_TIME = 3;
    private const int STATE_HOUR = 4;
    private const int STATE_MINUTE = 5;
    private const int STATE_SECOND = 6;
    private const int STATE_DONE = 7;

    private string _durationStr;
    private XSDuration _duration = new XSDuration();
  }
}
