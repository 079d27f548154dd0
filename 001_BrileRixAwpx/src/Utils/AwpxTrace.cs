using System;
using System.Text;

using BrileRix.Framework;
using BrileRix.Framework.Util;
using BrileRix.Framework.Lang;
using BrileRix.Framework.Text;
using BrileRix.System_Mappings;

using BrileRix.Logging;

using BrileRix.Awpx.Page;
using BrileRix.Awpx.Format;
using BrileRix.Awpx.Framework.Common;
using BrileRix.Awpx.Framework.Controller;

using StringBuilder = System.Text.StringBuilder;
using Object = System.Object;
using String = System.String;
using EventHandler = BrileRix.Awpx.Framework.Controller.EventHandler;

namespace BrileRix.Awpx.Utils
{
  /// <summary> This class provides tracing functionality for awpx applications.
  /// This is a first time attempt on integrating tracing functionality into AWPX.
  /// 
  /// CAUTION: If any changes or additions are planned for this class
  /// they need to be done very carefully since AWPX framework owns
  /// this class and uses it automatically.
  /// </summary>
  public class AwpxTrace
  {
    public const String ENTRY_TYPE_APPLICATION = "application";
    public const String ENTRY_TYPE_PAGE_HANDLER = "pageHandler";
    public const String ENTRY_TYPE_FORWARD = "forward";
    public const String ENTRY_TYPE_PARAM_HANDLER = "paramHandler";
    public const String ENTRY_TYPE_SUBMIT_HANDLER = "submitHandler";
    public const String ENTRY_TYPE_DEFAULT_HANDLER = "defaultHandler";
    public const String ENTRY_TYPE_VALIDATE = "validate";
    public const String ENTRY_TYPE_ON_ENTER = "onEnter";
    public const String ENTRY_TYPE_ON_EXIT = "onExit";
    public const String ENTRY_TYPE_DESTROY = "destroy";
    public const String ENTRY_TYPE_EXCEPTION = "exception";
    public const String ENTRY_TYPE_GENERATED_EXCEPTION_PAGE = "generatedExceptionPage";
    public const String ENTRY_TYPE_SETFROMREQUEST = "setFromRequest";
    public const String ENTRY_TYPE_SETFROMREQUEST_ERROR = "setFromRequestError";
    public const String ENTRY_TYPE_ERROR = "error";
    public const String ENTRY_TYPE_LOCALIZER = "localizer";
    public const String ENTRY_TYPE_LOCALIZER_ERROR = "localizer error";
    public const String ENTRY_TYPE_TAGENGINE = "tags";
    public const String ENTRY_TYPE_PAGE_REQUEST_DRIVER = "pageRequestDriver";
    public const String ENTRY_TYPE_RENDER = "render";

    // statuses for method .Verify
    public const int VERIFY_OK = 0;
    public const int VERIFY_NOTHING_TO_VERIFY = 1;
    public const int VERIFY_ENTRY_VERIFICATION_FAILED = 2;
    public const int VERIFY_NOT_ALL_ENTRIES_VERIFIED = 3;
    public const int VERIFY_NOT_ALL_UNORDERED_ENTRIES_VERIFIED = 4;

    private String AppName;
    // The start time of this trace, initialized when AwpxTrace is created
    private JDate Start = new JDate();

    private const String LOGGER_ADD_TRACE = "  Adding Trace Entry: ";
    private const String UNORDERED_ENTRIES_NOT_MATCHED = "Verification error: some of the unordered trace entries were not matched";

    private IJList TraceList = new JLinkedList();
    private bool VerboseVerify = false;


    public AwpxTrace(String appName)
    {
      AppName = appName;
    }

    /// <summary>
    /// Set this to true when you want your trace logged by the request logger during verification.
    /// </summary>
    public virtual void SetVerboseVerify(bool setTo)
    {
      VerboseVerify = setTo;
    }

    protected internal virtual void Add(AwpxTraceEntry entry)
    {
      TraceList.Add(entry);
    }

    /// <summary>
    /// Log trace with arbitrary text.
    /// </summary>
    public virtual void Add(String text)
    {
      if (AwpxLoggerUtil.IsRequestLoggable(AppName, Level.FINEST))
      {
        AwpxLoggerUtil.GetRequestLogger(AppName).Finest(Support.ToString(LOGGER_ADD_TRACE) + "[" + Support.ToString(ENTRY_TYPE_APPLICATION) + "]" + Support.ToString(text));
      }
      Add(new AwpxTraceEntry(ENTRY_TYPE_APPLICATION, text));
    }

    public virtual void Add(String type, bool value)
    {
      if (AwpxLoggerUtil.IsRequestLoggable(AppName, Level.FINEST))
      {
        AwpxLoggerUtil.GetRequestLogger(AppName).Finest(Support.ToString(LOGGER_ADD_TRACE) + "[" + Support.ToString(type) + "]" + Support.ToString(value));
      }
      // Booleans are stored as the shared JBoolean values, so the entry's value can be compared by
      // reference.
      Add(new AwpxTraceEntry(type, (value ? JBoolean.TRUE : JBoolean.FALSE)));
    }

    public virtual void Add(String type, AwpxError error)
    {
      if (AwpxLoggerUtil.IsRequestLoggable(AppName, Level.FINEST))
      {
        AwpxLoggerUtil.GetRequestLogger(AppName).Finest(Support.ToString(LOGGER_ADD_TRACE) + "[" + Support.ToString(type) + "]" + Support.ToString(error));
      }
      Add(new AwpxTraceEntry(type, error, null));
    }

    public virtual void Add(AwpxError error)
    {
      Add(ENTRY_TYPE_ERROR, error);
    }

    public virtual void Add(String type, Exception e)
    {
      if (AwpxLoggerUtil.IsRequestLoggable(AppName, Level.FINEST))
      {
        AwpxLoggerUtil.GetRequestLogger(AppName).Finest(Support.ToString(LOGGER_ADD_TRACE) + "[" + Support.ToString(type) + "]" + Support.ToString(e));
      }
      // The entry type is always "exception"; the caller's type is kept as the entry text, so
      // verifications against an exception entry give "exception" as the type.
      Add(new AwpxTraceEntry(ENTRY_TYPE_EXCEPTION, e, type));
    }

    public virtual void Add(String type, String text)
    {
      if (AwpxLoggerUtil.IsRequestLoggable(AppName, Level.FINEST))
      {
        AwpxLoggerUtil.GetRequestLogger(AppName).Finest(Support.ToString(LOGGER_ADD_TRACE) + "[" + Support.ToString(type) + "]" + Support.ToString(text));
      }
      Add(new AwpxTraceEntry(type, text));
    }

    public virtual void Add(String type, Object obj, String text)
    {
      if (AwpxLoggerUtil.IsRequestLoggable(AppName, Level.FINEST))
      {
        AwpxLoggerUtil.GetRequestLogger(AppName).Finest(Support.ToString(LOGGER_ADD_TRACE) + "[" + Support.ToString(type) + "]" + Support.ToString(obj) + " -- " + Support.ToString(text));
      }
      Add(new AwpxTraceEntry(type, obj, text));
    }


    /// <summary>
    /// Log when a localizer localizes a given key into a piece of text.
    /// </summary>
    public virtual void AddLocalizer(AwpxLocalizer localizer, String key, String text)
    {
      StringBuilder buf = new StringBuilder();
      buf.Append("resource=[").Append(key).Append("] -- localized=[").Append(text).Append("]");
      Add(new AwpxTraceEntry(ENTRY_TYPE_LOCALIZER, localizer, buf.ToString()));
    }


    public virtual void AddLocalizerError(AwpxLocalizer localizer, String key, Exception e)
    {
      StringBuilder buf = new StringBuilder();
      buf.Append("key=[").Append(key).Append("] -- error=[").Append(e.ToString()).Append("]");
      Add(new AwpxTraceEntry(ENTRY_TYPE_LOCALIZER_ERROR, localizer, buf.ToString()));
    }

    /// <summary>
    /// Log the evaluation of a param handler.
    /// </summary>
    public virtual void AddParamHandler(EventHandler eventHandler, AwpxParamHandlerEvent @event)
    {
      if (AwpxLoggerUtil.IsRequestLoggable(AppName, Level.FINEST))
      {
        AwpxLoggerUtil.GetRequestLogger(AppName).Finest(Support.ToString(LOGGER_ADD_TRACE) + "[" + Support.ToString(ENTRY_TYPE_PARAM_HANDLER) + "]" + Support.ToString(eventHandler) + " -- " + Support.ToString(@event));
      }
      Add(new AwpxTraceEntry(ENTRY_TYPE_PARAM_HANDLER, eventHandler, @event.ToString()));
    }

    /// <summary>
    /// Log the evaluation of a submit handler.
    /// </summary>
    public virtual void AddSubmitHandler(EventHandler eventHandler, AwpxSubmitHandlerEvent @event)
    {
      if (AwpxLoggerUtil.IsRequestLoggable(AppName, Level.FINEST))
      {
        AwpxLoggerUtil.GetRequestLogger(AppName).Finest(Support.ToString(LOGGER_ADD_TRACE) + "[" + Support.ToString(ENTRY_TYPE_SUBMIT_HANDLER) + "]" + Support.ToString(eventHandler) + " -- " + Support.ToString(@event));
      }
      Add(new AwpxTraceEntry(ENTRY_TYPE_SUBMIT_HANDLER, eventHandler, @event.ToString()));
    }

    /// <summary>
    /// Log the evaluation of a default handler.
    /// </summary>
    public virtual void AddDefaultHandler(String text)
    {
      if (AwpxLoggerUtil.IsRequestLoggable(AppName, Level.FINEST))
      {
        AwpxLoggerUtil.GetRequestLogger(AppName).Finest(Support.ToString(LOGGER_ADD_TRACE) + "[" + Support.ToString(ENTRY_TYPE_DEFAULT_HANDLER) + "]" + Support.ToString(text));
      }
      Add(new AwpxTraceEntry(ENTRY_TYPE_DEFAULT_HANDLER, null, text));
    }

    /// <summary>
    /// Log the evaluation of a pages <code>validate</code> method.
    /// </summary>
    public virtual void AddValidate(String text)
    {
      if (AwpxLoggerUtil.IsRequestLoggable(AppName, Level.FINEST))
      {
        AwpxLoggerUtil.GetRequestLogger(AppName).Finest(Support.ToString(LOGGER_ADD_TRACE) + "[" + Support.ToString(ENTRY_TYPE_VALIDATE) + "]" + Support.ToString(text));
      }
      Add(new AwpxTraceEntry(ENTRY_TYPE_VALIDATE, null, text));
    }

    /// <summary>
    /// Log a forward resolution.
    /// </summary>
    public virtual void Add(AwpxForward forward, String text)
    {
      if (AwpxLoggerUtil.IsRequestLoggable(AppName, Level.FINEST))
      {
        AwpxLoggerUtil.GetRequestLogger(AppName).Finest(Support.ToString(LOGGER_ADD_TRACE) + "[" + Support.ToString(ENTRY_TYPE_FORWARD) + "]" + Support.ToString(forward) + " -- " + Support.ToString(text));
      }
      Add(new AwpxTraceEntry(ENTRY_TYPE_FORWARD, forward, text));
    }

    public virtual AwpxTraceEntry[] GetAll()
    {
      if (TraceList == null) return null;
      // The trace list is created when the object is made and never reassigned here, so the null
      // check above does not fire for traces built by this class.
      AwpxTraceEntry[] entries = (AwpxTraceEntry[])TraceList.ToArray(new AwpxTraceEntry[TraceList.Size()]);

      return entries;
    }


    /// <summary>
    /// Checks if there is a trace entry in this trace that matches the 'traceEntryVerification'.
    /// </summary>
    public virtual bool Verify(AwpxTraceEntryVerification traceEntryVerification)
    {
      for (IJIterator it = TraceList.Iterator(); it.HasNext(); )
      {
        AwpxTraceEntry traceEntry = (AwpxTraceEntry)it.Next();
        if (traceEntryVerification.Verifies(traceEntry))
          return true;
      }
      return false;
    }

    public virtual int Verify(IJList traceVerification)
    {
      return Verify(traceVerification, false);
    }

    public virtual int Verify(AwpxTraceEntryVerification[] traceVerification)
    {
      return Verify(traceVerification, false);
    }

    public virtual int Verify(IJList traceVerification, bool verbose)
    {
      return Verify((AwpxTraceEntryVerification[])traceVerification.ToArray(new AwpxTraceEntryVerification[0]), verbose);
    }

    /// <summary>
    /// Verifies this trace against the given verification entries. If the verification failed
    /// (returned not equal to VERIFY_OK), the reason is logged to the request logger
    /// with the prefix "AwpxTrace verify: ".
    /// </summary>
    public virtual int Verify(AwpxTraceEntryVerification[] traceVerification, bool verbose)
    {
      // The verbose flag passed here stays on this trace and also governs later verifications.
      SetVerboseVerify(verbose);

      // An empty array is not treated as nothing to verify: the loop breaks at once and the method
      // returns VERIFY_OK.
      if (traceVerification == null)
        return VERIFY_NOTHING_TO_VERIFY;

      IJIterator it = TraceList.Iterator();
      int index = 0;
      bool atLeastOneVerified = false;
      JHashSet entriesToBeMatched = null;

      while (it.HasNext())
      {
        // Once every verification entry has been consumed and no unordered entry is pending the
        // loop exits, so trace entries beyond the expected list are never checked and do not
        // cause a failure.
        if (traceVerification.Length > index || entriesToBeMatched != null)
        {
          // We're in "unordered entry" mode, start collecting them in this long stateful place.
          if (traceVerification.Length > index && traceVerification[index] is AwpxTraceEntryVerificationUnorderedSequenceBegin)
          {
            // Don't allow nested "unordered entry" mode at all.
            if (entriesToBeMatched != null && !entriesToBeMatched.IsEmpty())
            {
              if (VerboseVerify)
              {
                LogVerify(UNORDERED_ENTRIES_NOT_MATCHED);
                if (entriesToBeMatched != null)
                  LogVerify(UnorderedSequenceOfVerificationEntriesToString(entriesToBeMatched));
              }
              return VERIFY_NOT_ALL_UNORDERED_ENTRIES_VERIFIED;
            }

            if (VerboseVerify)
              LogVerify("Starting an unordered sequence at index " + index);

            // The set is a hash set, so verification entries that are equal under their own
            // equality collapse into one and need only one matching trace entry.
            entriesToBeMatched = new JHashSet();
            int i = index + 1;
            while (i < traceVerification.Length)
            {
              if (traceVerification[i] is AwpxTraceEntryVerificationUnorderedSequenceEnd)
              {
                if (VerboseVerify)
                  LogVerify("Ending the unordered sequence of " + entriesToBeMatched.Size() + " entries");
                // index goes past the end marker, to Length when the marker is the last element;
                // the loop goes on while the unordered entries are pending.
                i++;
                break;
              }
              entriesToBeMatched.Add(traceVerification[i]);
              if (VerboseVerify)
                LogVerify("  adding entry to the unordered sequence " + Support.ToString(traceVerification[i]));

              i++;
            }
            index = i;

            // An empty begin/end pair is dropped so that the following entries are matched in
            // order again.
            if (entriesToBeMatched.IsEmpty())
            {
              entriesToBeMatched = null;
              if (VerboseVerify)
                LogVerify("Discarding the empty unordered sequence");
            }
            continue;
          }

          AwpxTraceEntry traceEntry = (AwpxTraceEntry)it.Next();
          if (VerboseVerify) LogVerify("Verifying trace entry " + Support.ToString(traceEntry));

          // In unordered mode a trace entry that matches nothing in the set is skipped, not
          // reported, and it is still taken from the trace iterator, so the trace entries consumed
          // here never reach an ordered verification entry.
          if (entriesToBeMatched != null)
          {
            // In "unordered entry" mode.
            IJIterator iter = entriesToBeMatched.Iterator();
            while (iter.HasNext())
            {
              AwpxTraceEntryVerification verification = (AwpxTraceEntryVerification)iter.Next();
              if (VerboseVerify) LogVerify(" against (unordered) verification entry: " + Support.ToString(verification));
              // Only the first matching verification in the set is removed, so one trace entry
              // satisfies at most one unordered expectation.
              if (verification.Verifies(traceEntry))
              {
                atLeastOneVerified = true;
                if (VerboseVerify) LogVerify(" matches (unordered) verification entry: " + Support.ToString(verification));
                entriesToBeMatched.Remove(verification);
                if (entriesToBeMatched.IsEmpty())
                {
                  if (VerboseVerify) LogVerify("We have examined all the unordered entries.");
                  // Clearing the set returns to ordered matching; index already points past the
                  // end marker.
                  entriesToBeMatched = null;
                }
                break;
              }
            }
          }
          else
          {
            if (VerboseVerify) LogVerify(" against verification entry (" + index + "): " + Support.ToString(traceVerification[index]));
            if (!traceVerification[index].Verifies(traceEntry))
            {
              // Before the first match, non-matching trace entries are skipped, so the expected
              // sequence may start anywhere in the trace. After any match, the next expected entry
              // must match the very next trace entry or verification fails. Example: with expected
              // [A, B] and trace [X, A, C, B], X is skipped, A matches, and C then fails.
              if (atLeastOneVerified)
              {
                LogVerify("Verification error: Trace verification failed for trace entry [" + Support.ToString(traceEntry) + "] -- Expected: [" + Support.ToString(traceVerification[index]) + "]");
                return VERIFY_ENTRY_VERIFICATION_FAILED;
              }
              else if (VerboseVerify) LogVerify(" ... no match found, keep looking for a match.");
            }
            else
            {
              if (VerboseVerify) LogVerify(" ... trace entry verified OK.");
              atLeastOneVerified = true;
              index++;
            }
          }
        }
        else break; // we are done verifying, exit loop
      }

      // Running out of trace entries while an unordered set is still pending is reported ahead of
      // the count check.
      if (entriesToBeMatched != null && !entriesToBeMatched.IsEmpty())
      {
        if (VerboseVerify)
        {
          LogVerify(UNORDERED_ENTRIES_NOT_MATCHED);
          if (entriesToBeMatched != null)
            LogVerify(UnorderedSequenceOfVerificationEntriesToString(entriesToBeMatched));
        }
        return VERIFY_NOT_ALL_UNORDERED_ENTRIES_VERIFIED;
      }
      else if (traceVerification.Length > index)
      {
        // This log line and the one for a mismatched entry are written even when verbose
        // verification is off.
        LogVerify("Verification error: " + index + " traceEntries were verified, out of " + traceVerification.Length);
        return VERIFY_NOT_ALL_ENTRIES_VERIFIED;
      }
      return VERIFY_OK;
    }

    private void LogVerify(String str)
    {
      AwpxLoggerUtil.GetRequestLogger(AppName).Info("AwpxTrace verify: " + Support.ToString(str));
    }

    private String UnorderedSequenceOfVerificationEntriesToString(JHashSet set)
    {
      StringBuilder buf = new StringBuilder("Unverifed Trace Verification entries:");
      IJIterator it = set.Iterator();
      while (it.HasNext())
        StringBufferSupport.Append(buf.Append("  ["), it.Next()).Append("]");

      return buf.ToString();
    }

    public override String ToString()
    {
      if (TraceList == null)
        return "";

      // The output starts with a newline so that the block begins on its own line when appended to
      // log text.
      StringBuilder str = new StringBuilder("\n--- Trace started ");
      StringBufferSupport.Append(str, Start);

      for (IJIterator i = TraceList.Iterator(); i.HasNext(); )
      {
        StringBufferSupport.Append(str.Append("\n"), i.Next());
      }

      str.Append("\n--- end trace");
      return str.ToString();
    }
  } // end AwpxTrace

  /// <summary>
  /// An immutable trace entry.
  /// </summary>
  public class AwpxTraceEntry
  {
    private static readonly JSimpleDateFormat TIME_FORMAT = new JSimpleDateFormat("HH:mm:ss.SSS");
    private String Type;
    private String Text;
    private Object Value;
    private JDate TimeStamp;

    public virtual String GetText()
    {
      return Text;
    }

    public virtual JDate GetTimeStamp()
    {
      return TimeStamp;
    }

    public AwpxTraceEntry(String type, Object value, String text)
    {
      Type = type;
      Value = value;
      Text = text;
      TimeStamp = new JDate();
    }

    public AwpxTraceEntry(String type, Object value)
    {
      Type = type;
      Value = value;
      TimeStamp = new JDate();
    }

    /// <summary>
    /// Gets the type of trace entry.
    /// </summary>
    public virtual String getType()
    {
      return Type;
    }

    /// <summary>
    /// Gets the object that was logged in the trace, if available.
    /// </summary>
    public virtual Object GetValue()
    {
      return Value;
    }

    public override String ToString()
    {
      StringBuilder str = new StringBuilder();
      str.Append(((JDateFormat)TIME_FORMAT).Format(TimeStamp)).Append(": ").Append(Type);
      if (Value != null) StringBufferSupport.Append(str.Append(" -- "), Value);
      if (Text != null) str.Append(" -- ").Append(Text);
      return str.ToString();
    }
  } // end AwpxTraceEntry

  /// <summary>
  /// Immutable entry that can verify itself against a
  /// trace entry.
  /// </summary>
  public class AwpxTraceEntryVerification
  {

    private String Type;
    private String Text;

    protected internal AwpxTraceEntryVerification()
    {
    }

    public AwpxTraceEntryVerification(String text) : this(AwpxTrace.ENTRY_TYPE_APPLICATION, text)
    {
    }

    public AwpxTraceEntryVerification(String type, String text)
    {
      Type = type;
      Text = text;
    }

    /// <summary>
    /// Gets type of the verification entry, e.g. "paramHandler", "forward" or "validate".
    /// </summary>
    public virtual String getType()
    {
      return Type;
    }

    /// <summary>
    /// Can be null.
    /// Gets text.
    /// </summary>
    public virtual String GetText()
    {
      return Text;
    }

    /// <summary>
    /// Verifies this verification entry against a trace entry.
    /// </summary>
    public virtual bool Verifies(AwpxTraceEntry entry)
    {
      // The type must match ignoring case before any text comparison is made; the literals below
      // correspond to the ENTRY_TYPE constants.
      if (!StringSupport.EqualsIgnoreCase(Type, entry.getType()))
        return false;

      if (StringSupport.EqualsIgnoreCase("paramHandler", Type) || StringSupport.EqualsIgnoreCase("submitHandler", Type))
      {
        Object value = entry.GetValue();
        // For handler entries the text has to equal the handler's method name ignoring case. When
        // the value is a string instead, a null text matches anything and otherwise a
        // case-sensitive substring is enough.
        if (value is EventHandler)
          return StringSupport.EqualsIgnoreCase(((EventHandler)value).GetMethodName(), Text);
        else if (value is String)
          return (Text == null) || (((String)value).IndexOf(Text) != -1);
        else
          return false;
      }
      else if (StringSupport.EqualsIgnoreCase("forward", Type))
      {
        // The in-server forward is logged with a text as its value, matched as a handler's text.
        if (entry.GetValue() is String)
          return (Text == null) || (((String)entry.GetValue()).IndexOf(Text) != -1);
        String forwardUrl = ((AwpxForward)entry.GetValue()).GetForwardUrl();
        if (Text == null && forwardUrl == null)
          return true;
        if (StringSupport.EqualsIgnoreCase(Text, forwardUrl))
          return true;
        // If we got here, we need to check if they are equal ignoring queries and hash params.
        Text = AwpxFrameworkUtils.RemoveQueryAndHash(Text);
        forwardUrl = AwpxFrameworkUtils.RemoveQueryAndHash(forwardUrl);
        if (StringSupport.EqualsIgnoreCase(Text, forwardUrl))
          return true;
        if (forwardUrl.EndsWith(Text))
          return true;
        return false;
      }
      else if (StringSupport.EqualsIgnoreCase("onExit", Type))
      {
        return (entry.GetValue().ToString().IndexOf(Text) != -1);
      }
      else if (StringSupport.EqualsIgnoreCase("onEnter", Type))
      {
        // Any onEnter entry matches, whatever the text.
        return true;
      }
      else if (StringSupport.EqualsIgnoreCase("exception", Type))
      {
        return (Text == null || entry.GetValue().ToString().IndexOf(Text) != -1);
      }
      else if (StringSupport.EqualsIgnoreCase("generatedExceptionPage", Type))
      {
        return (Text == null || entry.GetValue().ToString().IndexOf(Text) != -1);
      }
      else if (StringSupport.EqualsIgnoreCase("error", Type))
      {
        return (Text == null || entry.GetValue().ToString().IndexOf(Text) != -1);
      }
      else if (StringSupport.EqualsIgnoreCase("setFromRequest", Type))
      {
        return (Text == null || entry.GetValue().ToString().IndexOf(Text) != -1);
      }
      else if (StringSupport.EqualsIgnoreCase("setFromRequestError", Type))
      {
        return (Text == null || entry.GetValue().ToString().IndexOf(Text) != -1);
      }
      else if (StringSupport.EqualsIgnoreCase("validate", Type))
      {
        // Entries logged with a text only (AddValidate, AddDefaultHandler) are matched on it.
        return (Text == null || (entry.GetValue() ?? entry.GetText()).ToString().IndexOf(Text) != -1);
      }
      else
      {
        // we don't know what we're verifying but hopefully the text will help
        return (Text == null || (entry.GetValue() ?? entry.GetText()).ToString().IndexOf(Text) != -1);
      }
    }

    public override String ToString()
    {
      StringBuilder buf = new StringBuilder();
      buf.Append(Type);
      if (Text != null)
        buf.Append(" -- ").Append(Text);
      return buf.ToString();
    }
  } // end AwpxTraceEntryVerification

  /// <summary>
  /// The begin and end markers carry no type or text; Verify recognizes them by class and never
  /// calls Verifies on them.
  /// </summary>
  public sealed class AwpxTraceEntryVerificationUnorderedSequenceBegin : AwpxTraceEntryVerification 
  {
  }

  public sealed class AwpxTraceEntryVerificationUnorderedSequenceEnd : AwpxTraceEntryVerification 
  {
  }

}
