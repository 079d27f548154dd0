/*
 * Provides an XPath extension function that takes no arguments and returns the evaluation's start
 * time as an xsd:dateTime. Execute reads that time from the finder passed in, and the descriptor
 * methods give the function's name, namespace, argument range and return type.
 */
using BrileRix.Xmlaccess;
using BrileRix.Xmlaccess.Xml;
using BrileRix.Xmlaccess.Intrinsics;

using System.Xml.Xsl;

namespace BrileRix.Xmlaccess.Net {
    // {class}

  public class
    CurrentDateTimeFunction : FunctionExecutor, FunctionDescriptor
    {

    // {operation}

    /// <summary>
    /// The start of the current evaluation as xsd:dateTime, so every call within one evaluation
    /// gives the same time.
    /// </summary>
    public XPathObject Execute(XPathObject[] param, DocumentFinder finder) {
      DotnetDocumentFinder dotnetFinder = finder as DotnetDocumentFinder;
      // Falls back to the current time when the finder is not a DotnetDocumentFinder or its start
      // time is MinValue, the value it holds before any start time is set.
      System.DateTime start = (dotnetFinder == null || dotnetFinder.StartTime == System.DateTime.MinValue)
        ? System.DateTime.Now : dotnetFinder.StartTime;
      // Milliseconds since the Unix epoch in UTC; for example, 1970-01-01T00:00:01Z gives 1000.
      long millis = (long) (start.ToUniversalTime() - new System.DateTime(1970, 1, 1, 0, 0, 0, System.DateTimeKind.Utc)).TotalMilliseconds;
      return XPathObjectFactory.Create(BrileRix.Xmlaccess.Intrinsics.DateTime.GetDateTime(millis));
    }

    public string GetName() {
      return "current-dateTime";
    }

    public string GetURI() {
      return "http://namespace.brilerix.com/amf";
    }
    
    public string GetDescription() {
      return "XSchema dateTime representation of current time";
    }

    /// <summary>
    /// Minimum and maximum are both 0, so the function accepts no arguments.
    /// </summary>
    public int GetMinArgs(
    )   {
    return 0;
    }

    public int GetMaxArgs(
    )   {
    return 0;
    }

    public bool CurrentNodeIsDefaultArg(
    )   {
    return false;
    }

    public int GetReturnType(
    )   {
    return 3;
    }
  }
}
