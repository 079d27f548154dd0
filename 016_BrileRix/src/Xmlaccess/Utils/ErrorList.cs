/*
 * Collects reported problems, each with a severity, a message, an optional exception and an
 * optional XPath of the offending XML node, and renders them as plain text or as ap-prefixed XML.
 * ErrorList sets the reporting path: node-based ReportError turns an XmlNode into an XPath and
 * passes it to RawReportError, and the TextManager overload first resolves a message ID to text.
 * BasicErrorList stores the entries in a list created on first use and keeps error and warning
 * counters in step with it. BoundErrorList stores nothing itself; it forwards every call to a
 * target list and supplies a default context node when a report gives none.
 */
using System;
using System.Xml;
using System.Text;
using System.Threading;
using System.Xml.XPath;
using System.Xml.Schema;

using BrileRix.Framework;
using BrileRix.Framework.Util;
using BrileRix.Framework.Lang;
using BrileRix.Framework.IO;
using BrileRix.Framework.Text;


using BrileRix.Util;
using BrileRix.Util.Text;
using BrileRix.Xmlaccess.Xml;

using StringBuilder = BrileRix.System_Mappings.StringBuilder;


namespace BrileRix.Xmlaccess.Utils {
  public abstract class ErrorList: ICloneable {
    /// <summary>
    /// Only three instances can exist because the constructor is private, so code elsewhere
    /// compares severities by reference, as BasicErrorList does against WARNING.
    /// </summary>
    public sealed class Severity {
      internal static readonly ErrorList.Severity FATAL = new ErrorList.Severity("FATAL");    
      internal static readonly ErrorList.Severity ERROR = new ErrorList.Severity("ERROR");    
      internal static readonly ErrorList.Severity WARNING = new ErrorList.Severity("WARNING");
      internal string Description;

      private Severity(string description) {
        this.Description = description;
      }

      public override string ToString() {
        return Description;
      }
    }
    
    /// <summary>
    /// These public aliases point at the same instances as the nested constants, but they are
    /// writable; reassigning one does not change counting, which compares against Severity.WARNING
    /// directly.
    /// </summary>
    public static ErrorList.Severity FATAL = ErrorList.Severity.FATAL;
      
    public static ErrorList.Severity ERROR = ErrorList.Severity.ERROR;
      
    public static ErrorList.Severity WARNING = ErrorList.Severity.WARNING;

    /// <summary>
    /// An immutable-message entry whose node XPath can still be replaced later through
    /// SetNodeErrorXpath.
    /// </summary>
    public class Error {
      private ErrorList Owner;
      internal ErrorList.Severity Severity;
      internal string NodeWithErrorStr;
      internal Exception RootCause;
      internal string Msg;

      public Error(ErrorList owner, ErrorList.Severity severity, string atNodeXPath, Exception rootCause, string msg) {
        this.Owner = owner;
        this.Severity = severity;
        this.NodeWithErrorStr = atNodeXPath;
        this.RootCause = rootCause;
        this.Msg = msg;
      }

      public virtual ErrorList.Severity GetSeverity() {
        return Severity;
      }
      public virtual string GetErrorMessage() {
        return Msg;
      }
      public virtual Exception GetRootCause() {
        return RootCause;
      }
      public virtual string GetNodeErrorXpath() {
        return NodeWithErrorStr;
      }
      public virtual void SetNodeErrorXpath(string s) {
        NodeWithErrorStr = s;
      }

      public override string ToString() {
        return ToString(true);
      }

      /// <summary>
      /// Plain-text form with no indent; ToString() without an argument includes the stack trace.
      /// </summary>
      public virtual string ToString(bool includeStackTrace) {
        System.Text.StringBuilder err = new System.Text.StringBuilder();
        AppendToBuf(err, "", includeStackTrace);
        return err.ToString();
      }

      /// <summary>
      /// Produces "SEVERITY:message", then optional "with root cause" and "at node" blocks, each
      /// line prefixed by indent; for example, with indent "    ", severity ERROR and message "bad"
      /// the first line is "    ERROR:bad".
      /// </summary>
      internal virtual void AppendToBuf(System.Text.StringBuilder err, string indent, bool includeStackTrace) {
        StringBuilder.append(err, indent);
        StringBufferSupport.Append(err, Severity);
        StringBuilder.append(err, ":");
        StringBuilder.append(err, Msg);
        if (RootCause != null) {
          StringBuilder.append(err, "\n");
          StringBuilder.append(err, indent);
          StringBuilder.append(err, "with root cause:\n");
          StringBuilder.append(err, indent);
          StringBufferSupport.Append(err, RootCause);
          // The stack trace is written after the exception text, so the exception appears twice
          // when traces are on.
          if (includeStackTrace) {
            StringBuilder.append(err, "\n");
            JStringWriter sw = new JStringWriter();
            JPrintWriter pw = new JPrintWriter(sw);
            ThrowableSupport.printStackTraceToWriter(RootCause, pw);
            StringBuilder.append(err, sw.ToString());
          }
        }
        if (NodeWithErrorStr != null) {
          StringBuilder.append(err, "\n");
          StringBuilder.append(err, indent);
          StringBuilder.append(err, "at node:\n");
          StringBuilder.append(err, indent);
          StringBuilder.append(err, NodeWithErrorStr);
        }
      }

      public virtual string ToXML() {
        System.Text.StringBuilder err = new System.Text.StringBuilder();
        AppendXMLToBuf(err, "");
        return err.ToString();
      }

      /// <summary>
      /// Escapes only the three characters that matter in element text, so "a&lt;b &amp; c" becomes
      /// "a&amp;lt;b &amp;amp; c"; quotes pass through unchanged.
      /// </summary>
      internal virtual void AppendEscaped(System.Text.StringBuilder err, string what) {
        for (int i = 0, n = what.Length; i < n; i++) {
          char c = what[i];
          switch (c) {
            case '<':
              StringBuilder.append(err, "&lt;");
              break;
            case '>':
              StringBuilder.append(err, "&gt;");
              break;
            case '&':
              StringBuilder.append(err, "&amp;");
              break;
            default:
              StringBuilder.append(err, c);
              break;
          }
        }
      }

      /// <summary>
      /// Same escaping as the string overload, used for the stack-trace buffer so it need not be
      /// converted to a string first.
      /// </summary>
      internal virtual void AppendEscaped(System.Text.StringBuilder err, System.Text.StringBuilder what) {
        for (int i = 0, n = what.Length; i < n; i++) {
          char c = what[i];
          switch (c) {
            case '<':
              StringBuilder.append(err, "&lt;");
              break;
            case '>':
              StringBuilder.append(err, "&gt;");
              break;
            case '&':
              StringBuilder.append(err, "&amp;");
              break;
            default:
              StringBuilder.append(err, c);
              break;
          }
        }
      }

      /// <summary>
      /// Writes one ap:error element whose child elements sit four spaces deeper than topIndent;
      /// the exception and stack trace appear only when a root cause exists, and sourceNode only
      /// when an XPath was recorded.
      /// </summary>
      internal virtual void AppendXMLToBuf(System.Text.StringBuilder err, string topIndent) {
        StringBuilder.append(err, topIndent);
        StringBuilder.append(err, "<ap:error>\n");

        string ind = Support.ToString(topIndent) + "    ";
        StringBuilder.append(err, ind);
        StringBuilder.append(err, "<ap:message>");
        AppendEscaped(err, Msg);
        StringBuilder.append(err, "</ap:message>\n");

        StringBuilder.append(err, ind);
        StringBuilder.append(err, "<ap:severity>");
        AppendEscaped(err, Severity.ToString());
        StringBuilder.append(err, "</ap:severity>\n");

        if (RootCause != null) {
          StringBuilder.append(err, ind);
          StringBuilder.append(err, "<ap:exception>");
          AppendEscaped(err, ObjectUtil.ExcToString(RootCause));
          StringBuilder.append(err, "</ap:exception>\n");

          StringBuilder.append(err, "<ap:stackTrace>");
          JStringWriter sw = new JStringWriter();
          JPrintWriter pw = new JPrintWriter(sw);
          ThrowableSupport.printStackTraceToWriter(RootCause, pw);
          AppendEscaped(err, sw.GetBuffer());
          StringBuilder.append(err, "</ap:stackTrace>\n");
        }
        if (NodeWithErrorStr != null) {
          StringBuilder.append(err, ind);
          StringBuilder.append(err, "<ap:sourceNode>");
          StringBuilder.append(err, NodeWithErrorStr);
          StringBuilder.append(err, "</ap:sourceNode>\n");
        }
        StringBuilder.append(err, topIndent);
        StringBuilder.append(err, "</ap:error>\n");
      }
    }

    /// <summary>
    /// Factory for the storing implementation; callers that need a context-bound view build a
    /// BoundErrorList around this result instead.
    /// </summary>
    public static ErrorList Create() {
      return new BasicErrorList();
    }

    /// <summary>
    /// MemberwiseClone is shallow, so subclasses holding references must override this if copies
    /// should not share them.
    /// </summary>
    public virtual object Clone() {
      return MemberwiseClone();
    }

    public abstract void ClearErrors();
    /// <summary>
    /// FATAL entries count as errors here, because the storing subclass counts every non-warning
    /// severity as an error.
    /// </summary>
    public virtual bool HasErrors() {
      return (GetErrorCount() != 0);
    }
    public virtual bool HasWarnings() {
      return (GetWarningCount() != 0);
    }
    public abstract int GetErrorCount();
    public abstract int GetWarningCount();

    /// <summary>
    /// A null node yields a null XPath, which the Error later treats as "no node" and omits from
    /// its output.
    /// </summary>
    public virtual void ReportError(ErrorList.Severity severity, XmlNode atNode, Exception rootCause, string msg, params object[] @params) {
      string atNodeXPath = atNode != null ? XMLUtils.GetXPathForNode(atNode) : null;
      RawReportError(severity, atNodeXPath, rootCause, msg, @params);
    }
    public abstract void RawReportError(ErrorList.Severity severity, string atNodeXPath, Exception rootCause, string msg, object[] @params);
    /// <summary>
    /// Resolves msgID through txtMgr; if the lookup throws, a fallback message naming the ID, the
    /// TextManager and the arguments is reported instead, so a missing text never loses the report.
    /// </summary>
    public virtual void ReportError(ErrorList.Severity severity, XmlNode atNode, Exception rootCause, TextManager txtMgr, string msgID, params object[] @params) {
      string msg;
      try {
        msg = txtMgr.GetString(msgID);
      } catch (ThreadAbortException) {
        throw;
      } catch (Exception) {
        System.Text.StringBuilder buf = new System.Text.StringBuilder();
        StringBuilder.append(buf, "SYSTEM ERROR : Missing error message for tag ");
        StringBuilder.append(buf, msgID);
        StringBuilder.append(buf, " in TextManager ");
        StringBuilder.append(buf, txtMgr.GetName());
        StringBuilder.append(buf, ".");
        if (@params != null) {
          StringBuilder.append(buf, " With arguments : ");
          // For two arguments this appends "#0 = ({0}),#1 = ({1}),", placeholders that the
          // formatting in RawReportError receives together with the same params.
          for (int i = 0; i < @params.Length; i++) {
            StringBuilder.append(buf, "#");
            StringBuilder.append(buf, i);
            StringBuilder.append(buf, " = ({");
            StringBuilder.append(buf, i);
            StringBuilder.append(buf, "}),");
          }
        }
        msg = buf.ToString();
      }

      // Goes through the virtual node-based overload, so a subclass that substitutes a context
      // node still gets its chance.
      ReportError(severity, atNode, rootCause, msg, @params);
    }
    public abstract void ReportErrors(ErrorList errs);
    public abstract IJCollection GetErrors();
    public override string ToString() {
      return ToString(false);
    }
    public abstract string ToString(bool includeStackTraces);
    public abstract string ToXML();
    public abstract void ToXML(XMLCreator xc);
  }
  public class BasicErrorList: ErrorList {
    /// <summary>
    /// Created only on first report, so a list that never received anything stays null and every
    /// reader checks for that.
    /// </summary>
    private JArrayList ErrorList;
    private int ErrorCnt = 0;
    private int WarningCnt = 0;
    /// <summary>
    /// Builds a fresh instance rather than using MemberwiseClone so the clone gets its own list
    /// object instead of sharing this one.
    /// </summary>
    public override object Clone() {
      BasicErrorList retVal = new BasicErrorList();
      retVal.ErrorCnt = ErrorCnt;
      retVal.WarningCnt = WarningCnt;
      if (ErrorList != null)
        retVal.ErrorList = (JArrayList)ErrorList.Clone();
      return retVal;
    }
    public override void ClearErrors() {
      ErrorCnt = 0;
      WarningCnt = 0;
      if (ErrorList != null)
        ErrorList.Clear();
    }
    public override int GetErrorCount() {
      return ErrorCnt;
    }
    public override int GetWarningCount() {
      return WarningCnt;
    }
    /// <summary>
    /// The message is formatted with params once, at report time; the Error keeps only the
    /// formatted text.
    /// </summary>
    public override void RawReportError(ErrorList.Severity severity, string atNodeXPath, Exception rootCause, string msg, object[] @params) {
      ErrorList.Error newErr = new ErrorList.Error(this, severity, atNodeXPath, rootCause, JMessageFormat.Format(msg, @params));
      // Any severity other than WARNING, FATAL included, raises the error count.
      if (severity != Severity.WARNING) {
        ErrorCnt++;
      } else {
        WarningCnt++;
      }

      if (ErrorList == null) {
        ErrorList = new JArrayList();
      }
      ErrorList.Add(newErr);
    }
    /// <summary>
    /// Appends the same Error objects held by errs rather than copies, counting each non-null one
    /// as an error or warning; null entries are skipped.
    /// </summary>
    public override void ReportErrors(ErrorList errs) {
      if (errs == null) {
        return;
      }
      // Rejected because it would iterate the very list being appended to.
      if (errs == this) {
        throw new InvalidOperationException("reportErrors: this == errs");
      }
      IJIterator iter = errs.GetErrors().Iterator();
      while (iter.HasNext()) {
        ErrorList.Error curErr = (ErrorList.Error)(iter.Next());
        if (curErr != null) {
          if (curErr.Severity != Severity.WARNING) {
            ErrorCnt++;
          }
          else {
            WarningCnt++;
          }
          if (ErrorList == null) {
            ErrorList = new JArrayList();
          }
          ErrorList.Add(curErr);
        }
      }
    }
    /// <summary>
    /// Returns the live list when one exists, so callers see later reports; the empty list handed
    /// out before any report is detached, and changes to the returned list never touch the
    /// counters.
    /// </summary>
    public override IJCollection GetErrors() {
      if (ErrorList == null) return new JArrayList();
      return ErrorList;
    }
    /// <summary>
    /// Unlike the base class, the default text form here includes stack traces.
    /// </summary>
    public override string ToString() {
      return ToString(true);
    }
    /// <summary>
    /// Starts with a summary such as "Found 2 errors and 1 warnings." and then lists each entry
    /// indented four spaces, one per block.
    /// </summary>
    public override string ToString(bool includeStackTraces) {
      System.Text.StringBuilder buf = new System.Text.StringBuilder();
      StringBuilder.append(buf, "Found ");
      StringBuilder.append(buf, ErrorCnt);
      StringBuilder.append(buf, " errors and ");
      StringBuilder.append(buf, WarningCnt);
      StringBuilder.append(buf, " warnings.\n");
      
      if (ErrorList != null) {
        for (int i = 0; i < ErrorList.Size(); i++) {
          ErrorList.Error err = (ErrorList.Error) ErrorList.Get(i);
          if (err != null) {
            err.AppendToBuf(buf, "    ", includeStackTraces);
            StringBuilder.append(buf, "\n");
          }
        }
      }
      return buf.ToString();
    }
    /// <summary>
    /// Wraps every entry in an ap:errors root that carries both counts as attributes and declares
    /// the ap namespace prefix used by the children.
    /// </summary>
    public override string ToXML() {
      System.Text.StringBuilder buf = new System.Text.StringBuilder();
      StringBuilder.append(buf, "<ap:errors errorCount=\"");
      StringBuilder.append(buf, ErrorCnt);
      StringBuilder.append(buf, "\" warningCount=\"");
      StringBuilder.append(buf, WarningCnt);
      StringBuilder.append(buf, "\" xmlns:ap=\"");
      StringBuilder.append(buf, "http://namespace.errors.example/amf");
      StringBuilder.append(buf, "\">\n");
      
      if (ErrorList != null) {
        for (int i = 0; i < ErrorList.Size(); i++) {
          ErrorList.Error err = (ErrorList.Error) ErrorList.Get(i);
          if (err != null) {
            err.AppendXMLToBuf(buf, "    ");
          }
        }
      }
      StringBuilder.append(buf, "</ap:errors>\n");
      return buf.ToString();
    }
    /// <summary>
    /// Passes the finished string as raw markup, so the writer does not escape it again.
    /// </summary>
    public override void ToXML(XMLCreator xc) {
      xc.WriteRaw(ToXML());
    }
  }
  /// <summary>
  /// Decorator that forwards all calls to Target; Target must be set before any call, since none of
  /// the overrides check for null.
  /// </summary>
  public class BoundErrorList: ErrorList {
    private ErrorList Target;
    /// <summary>
    /// Default node used when a report passes no node or XPath; may stay null, in which case
    /// reports carry no location.
    /// </summary>
    private XmlNode Context;
    public virtual void SetTarget(ErrorList target) {
      this.Target = target;
    }
    public virtual ErrorList GetTarget() {
      return Target;
    }
    public virtual void SetContext(XmlNode context) {
      this.Context = context;
    }
    public virtual XmlNode GetContext() {
      return Context;
    }
    /// <summary>
    /// The shallow copy keeps the same Target and Context references, so reports made through the
    /// clone land in the same target list.
    /// </summary>
    public override object Clone() {
      return (BoundErrorList) base.Clone();
    }
    public override void ClearErrors() {
      Target.ClearErrors();
    }
    public override bool HasErrors() {
      return Target.HasErrors();
    }
    public override bool HasWarnings() {
      return Target.HasWarnings();
    }
    public override int GetErrorCount() {
      return Target.GetErrorCount();
    }
    public override int GetWarningCount() {
      return Target.GetWarningCount();
    }
    /// <summary>
    /// An explicit node always wins over Context; the target then turns whichever node was chosen
    /// into an XPath.
    /// </summary>
    public override void ReportError(ErrorList.Severity severity, XmlNode atNode, Exception rootCause, string msg, object[] @params) {
      XmlNode theNode = atNode == null ? Context : atNode;
      Target.ReportError(severity, theNode, rootCause, msg, @params);
    }
    /// <summary>
    /// Only computes Context's XPath when the caller gave none, avoiding a path lookup for reports
    /// that already carry one.
    /// </summary>
    public override void RawReportError(ErrorList.Severity severity, string atNodeXPath, Exception rootCause, string msg, object[] @params) {
      string theNode = atNodeXPath;
      if ((atNodeXPath == null) && (Context != null))
        theNode = XMLUtils.GetXPathForNode(Context);
      Target.RawReportError(severity, theNode, rootCause, msg, @params);
    }
    /// <summary>
    /// Forwards to the target's TextManager overload, so message lookup and the missing-text
    /// fallback run in the target.
    /// </summary>
    public override void ReportError(ErrorList.Severity severity, XmlNode atNode, Exception rootCause, TextManager txtMgr, string msgID, object[] @params) {
      XmlNode theNode = atNode == null ? Context : atNode;
      Target.ReportError(severity, theNode, rootCause, txtMgr, msgID, @params);
    }
    public override void ReportErrors(ErrorList errs) {
      Target.ReportErrors(errs);
    }
    public override IJCollection GetErrors() {
      return Target.GetErrors();
    }
    public override string ToString() {
      return Target.ToString();
    }
    public override string ToString(bool includeStackTraces) {
      return Target.ToString(includeStackTraces);
    }
    public override string ToXML() {
      return Target.ToXML();
    }
    public override void ToXML(XMLCreator xc) {
      Target.ToXML(xc);
    }
  }
}
