/*
 * Provides XPath extension functions that pull a field out of a dateTime string (century, year,
 * month, day, hour, minutes, seconds, day of week) plus one that returns the current time.
 * LoadFunctions installs all nine once, under a lock on the type. BaseDateFunction fixes the arity
 * at one argument and the return type at number, and its Execute wraps each subclass's Exec so
 * that any exception becomes NaN instead of an XPath error.
 */
using System;
using BrileRix.Xmlaccess.Intrinsics;
using DateTime = BrileRix.Xmlaccess.Intrinsics.DateTime;

namespace BrileRix.Xmlaccess.Functions
{
  public class DateFunctions
  {
    /// <summary>
    /// Set only inside the lock in LoadFunctions, so repeated calls skip installation.
    /// </summary>
    private static bool FunctionsLoaded = false;

    private DateFunctions() { }

    public static void LoadFunctions()
    {
      lock (typeof(DateFunctions))
      {
        if (!FunctionsLoaded)
        {
          Install(new GetCentury());
          Install(new GetYear());
          Install(new GetMonth());
          Install(new GetDay());
          Install(new GetHour());
          Install(new GetMinutes());
          Install(new GetSeconds());
          Install(new GetDayOfWeek());
          Install(new CurrentTimeInMs());
          FunctionsLoaded = true;
        }
      }
    }

    private static void Install(BaseDateFunction func)
    {
      FunctionManager.InstallFunction(func, func);
    }

    internal abstract class BaseDateFunction : FunctionExecutor, FunctionDescriptor
    {
      private string M_name;
      private string M_description;

      /// <summary>
      /// Subclasses get only the arguments; the document finder is dropped by Execute.
      /// </summary>
      public abstract XPathObject Exec(XPathObject[] @params);

      internal BaseDateFunction(string name, string description)
      {
        M_name = name;
        M_description = description;
      }

      public virtual string GetName()
      {
        return M_name;
      }

      public virtual string GetDescription()
      {
        return M_description;
      }

      /// <summary>
      /// Default arity is exactly one argument; CurrentTimeInMs overrides both bounds to zero.
      /// </summary>
      public virtual int GetMinArgs()
      {
        return 1;
      }

      public virtual int GetMaxArgs()
      {
        return 1;
      }

      public virtual bool CurrentNodeIsDefaultArg()
      {
        return false;
      }

      /// <summary>
      /// Every date function reports a number, including the integer fields cast to double.
      /// </summary>
      public virtual int GetReturnType()
      {
        return XPathObject.NUMBER;
      }

      public virtual string GetURI()
      {
        return "http://namespace.brilerix.com/amf";
      }

      /// <summary>
      /// Any exception from Exec, such as a DateTime getter throwing on an unparsable string, turns
      /// into NaN, so a bad date surfaces as NaN in the caller's expression.
      /// </summary>
      public virtual XPathObject Execute(XPathObject[] @params, DocumentFinder finder)
      {
        try
        {
          return Exec(@params);
        }
        catch (Exception)
        {
          return XPathObjectFactory.Create(Double.NaN);
        }
      }
    }

    /// <summary>
    /// Get century from dateTime
    /// </summary>
    internal class GetCentury : BaseDateFunction
    {
      /// <summary>
      /// The name is registered exactly as written, capital C included, and differs in case from
      /// the lowercase names below.
      /// </summary>
      internal GetCentury() : base("get-Century", "Get century from dateTime") { }

      public override XPathObject Exec(XPathObject[] @params)
      {
        // The argument is converted to a string before parsing, so a node set is read through its
        // string value.
        string s = @params[0].AsString();
        return XPathObjectFactory.Create((double)DateTime.GetCentury(s));
      }
    }

    /// <summary>
    /// Get year from dateTime
    /// </summary>
    internal class GetYear : BaseDateFunction
    {
      internal GetYear() : base("get-Year", "Get year from dateTime") { }

      public override XPathObject Exec(XPathObject[] @params)
      {
        string s = @params[0].AsString();
        return XPathObjectFactory.Create((double)DateTime.GetYear(s));
      }
    }

    /// <summary>
    /// Get month from dateTime
    /// </summary>
    internal class GetMonth : BaseDateFunction
    {
      internal GetMonth() : base("get-month", "Get month from dateTime") { }

      public override XPathObject Exec(XPathObject[] @params)
      {
        string s = @params[0].AsString();
        return XPathObjectFactory.Create((double)DateTime.GetMonth(s));
      }
    }

    /// <summary>
    /// Get day from dateTime
    /// </summary>
    internal class GetDay : BaseDateFunction
    {
      internal GetDay() : base("get-day", "Get day from dateTime") { }

      public override XPathObject Exec(XPathObject[] @params)
      {
        string s = @params[0].AsString();
        return XPathObjectFactory.Create((double)DateTime.GetDay(s));
      }
    }

    /// <summary>
    /// Get hour from dateTime
    /// </summary>
    internal class GetHour : BaseDateFunction
    {
      internal GetHour() : base("get-hour","Get hour from dateTime") { }

      public override XPathObject Exec(XPathObject[] @params)
      {
        string s = @params[0].AsString();
        return XPathObjectFactory.Create((double)DateTime.GetHour(s));
      }
    }

    /// <summary>
    /// Get minutes from dateTime
    /// </summary>
    internal class GetMinutes : BaseDateFunction
    {
      internal GetMinutes() : base("get-minutes", "Get minutes from dateTime") { }

      public override XPathObject Exec(XPathObject[] @params)
      {
        string s = @params[0].AsString();
        return XPathObjectFactory.Create((double)DateTime.GetMinutes(s));
      }
    }

    /// <summary>
    /// Get seconds from dateTime
    /// </summary>
    internal class GetSeconds : BaseDateFunction
    {
      internal GetSeconds() : base("get-seconds", "Get seconds from dateTime") { }

      public override XPathObject Exec(XPathObject[] @params)
      {
        string s = @params[0].AsString();
        // Unlike the other getters, the result is passed without a cast to double, so the Create
        // overload matching GetSeconds' return type is used.
        return XPathObjectFactory.Create(DateTime.GetSeconds(s) );
      }
    }

    /// <summary>
    /// Get day of week from dateTime
    /// </summary>
    internal class GetDayOfWeek : BaseDateFunction
    {
      internal GetDayOfWeek() : base("get-day-of-week", "Get the day of the week from dateTime") { }

      public override XPathObject Exec(XPathObject[] @params)
      {
        string s = @params[0].AsString();
        return XPathObjectFactory.Create((double)DateTime.GetDayOfWeek(s));
      }
    }

    /// <summary>
    /// Current time in milliseconds since January 1, 1970 UTC.
    /// </summary>
    internal class CurrentTimeInMs : BaseDateFunction
    {
      internal CurrentTimeInMs() : base("current-time-in-ms", "milliseconds since January 1, 1970 UTC") { }

      /// <summary>
      /// Overrides both bounds so the function takes no arguments.
      /// </summary>
      public override int GetMinArgs()
      {
        return 0;
      }

      public override int GetMaxArgs()
      {
        return 0;
      }

      public override XPathObject Exec(XPathObject[] @params)
      {
        // A double holds integers exactly up to 2^53, so current millisecond counts survive the
        // conversion without rounding.
        return XPathObjectFactory.Create((double)Framework.Lang.JSystem.CurrentTimeMillis());
      }
    }
  }
}
