using System;
using BrileRix.Util;

namespace BrileRix.Common.MsgSec.XmlDSig
{
/// <summary>
/// Unchecked error of XML Digital Signature while signing or verifying, also marked by
/// XmlDsigException.
/// </summary>
[Serializable]
public class XmlDsigRuntimeException : RuntimeExceptionWithCause, XmlDsigException, BrileRix.Framework.Misc.JThrowableWithCauseIntf
{
  public XmlDsigRuntimeException() {}
  public XmlDsigRuntimeException(string message) : base(message) {}
  public XmlDsigRuntimeException(string message, Exception cause) : base(message, cause) {}
}
}
