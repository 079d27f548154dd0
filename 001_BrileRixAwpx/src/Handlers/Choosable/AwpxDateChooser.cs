using System;
using BrileRix.Framework;
using BrileRix.Framework.Lang;
using BrileRix.Framework.Util;
using StringBuilder = BrileRix.System_Mappings.StringBuilder;

namespace BrileRix.Awpx.Handlers.Choosable {

 /// <summary>Creates a date for the calendar from a Java date.</summary>
 [Serializable]
 public class AwpxDateChooser : AwpxChoosableExpression
 {
  /// <summary>The default date format for the displayed date.</summary>
  /// <remarks><seealso cref="AP.Support.Date.DateFormatter">
  /// AP.Support.Date.DateFormatter</seealso></remarks>
  public const string DEFAULT_DATE_FORMAT = "D, M d, y";

  /// <summary>The date format for the expression.</summary>
  /// <remarks><seealso cref="AP.Support.Date.DateFormatter">
  /// AP.Support.Date.DateFormatter</seealso></remarks>
  public const string DEFAULT_DATE_EXPR_FORMAT = "mm-dd-y";

  /// <summary>The date format for the displayed date.</summary>
  /// <remarks><seealso cref="AP.Support.Date.DateFormatter">
  /// AP.Support.Date.DateFormatter</seealso></remarks>
  private string _dateFormat = DEFAULT_DATE_FORMAT;

  /// <summary>The date used for this chooser.</summary>
  private JDate _date = new JDate();

  /// <summary>Used with LocalDate.  If true, LocalDate will create a date 
  /// object with time preserved down to seconds.  Otherwise, it will 
  /// ignore seconds.</summary>
  private bool _useSeconds = true;

  /// <summary>Used with LocalDate.  If set, LocalDate will call the script 
  /// specified here to judge whether a date is disabled.</summary>
  private string _disabledHandler = null;

  /// <summary>Constructor that sets the date.</summary>
  public AwpxDateChooser() : this( new JDate())
  { 
  } //end constructor

  /// <summary>Constructor that sets the date.</summary>
  public AwpxDateChooser( JDate date)
    : base("Chooser", "DateChooser")
  {_AP_InitFields();
   // The DateChooser function comes from an included script, so GetExpressionDefinition writes no
   // function for it. Its class name is still recorded as known.
   SetPredefined(true);
   // Set after _AP_InitFields, which would otherwise replace it with the current date.
   _date = date;
  } //end constructor

  /// <summary>Sets a date for this instance.</summary>
  /// <param name="date">The date to set for this instance.</param>
  public virtual void SetDate( JDate date)
  {_date = date;} //end method SetDate

  /// <summary>Returns the date for this instance.</summary>
  /// <returns>Returns the date for this instance.</returns>
  public virtual JDate GetDate()
  {return _date;} //end method GetDate 

  /// <summary>Sets the date format for the chooser.</summary>
  /// <param name="dateFormat">The date format to set.</param>
  /// <remarks><seealso cref="AP.Support.Date.DateFormatter">
  /// AP.Support.Date.DateFormatter</seealso></remarks>
  public virtual void SetDateFormat( string dateFormat)
  {_dateFormat = dateFormat;} //end method SetDateFormat

  /// <summary>Gets the date format for the chooser.</summary>
  /// <returns>Returns the date format to get.</returns>
  /// <remarks><seealso cref="AP.Support.Date.DateFormatter">
  /// AP.Support.Date.DateFormatter</seealso></remarks>
  public virtual string GetDateFormat()
  {return _dateFormat;} //end method GetDateFormat

  /// <summary>Sets the disabled handler for this date chooser (the JS function 
  /// to call that determines if a date is disabled).</summary>
  /// <param name="disabledHandler">The LocalDate disabled handler to set.  
  /// Can be <code>null</code>. </param>
  public virtual void SetDisabledHandler( string disabledHandler)
  {_disabledHandler = disabledHandler;} //end method SetDisabledHandler

  /// <summary>Returns the disabled handler for this date chooser (the JS 
  /// function to call that determines if a date is disabled).</summary>
  /// <returns>Returns the LocalDate disabled handler for this 
  /// instance.</returns>
  public virtual string GetDisabledHandler()
  {return _disabledHandler;} //end method GetDisabledHandler

  /// <summary>Returns the arguments for this date chooser's constructor.</summary>
  /// <param name="displayId">The name of the JS variable holdin' this chooser.</param>
  /// <returns>Returns a list of constructor javascript arguments.</returns>
  public override IJList GetConstructorArgs( string displayId)
  {IJList argv = new JLinkedList();
   // A fresh calendar per call leaves the stored date untouched.
   JCalendar cal = JCalendar.GetInstance();
   cal.SetTime(_date);

   /*note that cal expects 0-11 month values*/
   int mon = cal.Get(JCalendar.MONTH);
   int day = cal.Get(JCalendar.DATE);
   int yr = cal.Get(JCalendar.YEAR);

   // The month stays in the calendar's zero-based form, which is also what the JavaScript Date
   // constructor takes. Example: mon 2, day 15 and yr 2024 give "new Date(2024,2,15)".
   argv.Add( "new Date(" + yr + "," + mon + "," + day + ")");
   argv.Add("'" + Support.ToString(GetDateFormat()) + "'");
   argv.Add("'" + Support.ToString(DEFAULT_DATE_EXPR_FORMAT) + "'");
   // The disabled handler is passed unquoted as a script reference and only when set, so the
   // constructor gets three or four arguments.
   if (GetDisabledHandler() != null)
    argv.Add(GetDisabledHandler());
   return argv;
  } //end method GetConstructorArgs

  /// <summary>Sets the local date's expression to another string, and returns 
  /// the remainder of the given string.</summary>
  /// <param name="expression">The expression string value.</param>
  /// <returns>The remainder of the string causing the expression to be set.</returns>
  public override string SetExpressionString( string expression)
  {int i = 1;

   /*parse the month*/
   int mon = JInteger.ParseInt(StringSupport.Substring(expression, i, i+2));
   // Offsets follow the form GetExpressionString writes: quote, two-digit month, dash, two-digit
   // day, dash, four-digit year, quote. For "'02-15-2024'x" the fields are read at 1, 4 and 7, and
   // "x" is returned from index 12.
   i += 3;
   /*parse the day*/
   int day = JInteger.ParseInt(StringSupport.Substring(expression, i, i+2));
   i += 3;
   /*parse the year*/
   int yr = JInteger.ParseInt(StringSupport.Substring(expression, i, i+4));
   // The extra step skips the closing quote.
   i += 5;

   /*build the java date*/
   JCalendar cal = JCalendar.GetInstance();
   // Seeding with the current date keeps every calendar field not set below.
   cal.SetTime(_date);
   // The month is read in the same zero-based form GetExpressionString writes, so no conversion is
   // needed.
   cal.Set(JCalendar.MONTH, mon);
   cal.Set(JCalendar.DATE, day);
   cal.Set(JCalendar.YEAR, yr);
   _date = cal.GetTime();
   // The remainder starts after the closing quote and can be empty.
   return BrileRix.System_Mappings.String.substring(expression, i);
  } //end method SetExpressionString

  /// <summary>Returns the javascript initiatior for a new JS LocalDate 
  /// object.</summary>
  /// <returns>Returns a JS LocalDate initiatior and instance.</returns>
  public override string GetExpressionString()
  {/*build the javascript date*/
   JCalendar cal = JCalendar.GetInstance();
   cal.SetTime(_date);
   /*note that cal expects 0-11 month values*/
   int mon = cal.Get(JCalendar.MONTH);
   int day = cal.Get(JCalendar.DATE);
   int yr = cal.Get(JCalendar.YEAR);
   System.Text.StringBuilder ret = new System.Text.StringBuilder();
   ret.Append('\'');
   // Month and day are zero-padded to two digits so SetExpressionString's fixed offsets line up.
   // The year is written as is, and the parser reads exactly four digits for it.
   if (mon < 10) ret.Append('0');
   ret.Append(mon).Append('-');
   if (day < 10) ret.Append('0');
   ret.Append(day);
   ret.Append('-');
   ret.Append(yr);

   // The closing quote is skipped by the parser's final offset step.
   ret.Append('\'');

   return ret.ToString();
  } //end method GetExpressionString

  /// <summary>Returns the pretty-printed logic.</summary>
  /// <returns>Returns the pretty-printed logic in XML format.</returns>
  public override string ToString( string indent)
  {System.Text.StringBuilder s = new System.Text.StringBuilder();

   // Example with indent "  ": "  <AwpxDateChooser>'02-15-2024'</AwpxDateChooser>".
   StringBuilder.append(s, indent);
   StringBuilder.append(s, "<AwpxDateChooser>");

   StringBuilder.append(s, GetExpressionString());

   StringBuilder.append(s, "</AwpxDateChooser>");

   return s.ToString();
  } //end method ToString

  // BrileRix Class Instrumentor - Init Fields (Do not modify!) 
  private void _AP_InitFields() {
   // This runs first in the constructor and repeats the field initializers.
   _dateFormat = DEFAULT_DATE_FORMAT;
   _date = new JDate();
   _useSeconds = true;
   _disabledHandler = null;
  }
 } //end class AwpxDateChooser
} //end namespace BrileRix.Awpx.Handlers.Choosable
