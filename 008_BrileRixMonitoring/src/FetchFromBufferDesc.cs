/*
 * Describes the XPath extension function fetchFromSnapshotBuffer in the amf namespace. It has a
 * fixed name and description, takes one or two arguments and returns a string. The current node is
 * never supplied as a default argument.
 */
using System;
using BrileRix.AgentNS;
using BrileRix.Framework;
using BrileRix.Framework.Util;
using BrileRix.Instruments;
using BrileRix.Logging;
using BrileRix.Util.Text;
using BrileRix.Xmlaccess;
using BrileRix.Xmlaccess.Intrinsics;
using BrileRix.Xmlaccess.Utils;
using BrileRix.Xmlaccess.Xml;

namespace BrileRix.Monitoring {
public class FetchFromBufferDesc : FunctionDescriptor {
  private const String FUNCTION_NAME = "fetchFromSnapshotBuffer";
  private const String FUNCTION_DESC = "Returns a string representing the contents of the snapshot buffer.";

  public virtual String GetName() {
    return FUNCTION_NAME;
  }

  public virtual String GetDescription() {
    return FUNCTION_DESC;
  }

  public virtual int GetMinArgs() {
    return 1;
  }

  /// <summary>
  /// The optional second argument is the dialogue ID that the executor uses to return only entries
  /// newer than that ID's previous fetch.
  /// </summary>
  public virtual int GetMaxArgs() {
    return 2;
  }

  public virtual bool CurrentNodeIsDefaultArg() {
    return false;
  }

  public virtual String GetURI() {
    return "http://namespace.brilerix.com/amf";
  }

  public virtual int GetReturnType() {
    return XPathObject.STRING;
  }
}
}
