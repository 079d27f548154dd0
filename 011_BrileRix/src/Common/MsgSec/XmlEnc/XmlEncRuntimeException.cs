/*
 * Unchecked exception type for XML encryption failures. Each constructor stores in Cause either
 * the cause it was given or, when none is given, the exception itself.
 */
using System;
using BrileRix.Util;

namespace BrileRix.Common.MsgSec.XmlEnc
{
[Serializable]
public class XmlEncRuntimeException : RuntimeExceptionWithCause, BrileRix.Common.MsgSec.XmlEnc.XmlEncException, BrileRix.Framework.Misc.JThrowableWithCauseIntf
{
  private Exception Cause;
  public XmlEncRuntimeException() { Cause = this; }
  public XmlEncRuntimeException(string message) : base(message) { Cause = this; }
  public XmlEncRuntimeException(string message, Exception cause) : base(message, cause) { Cause = cause; }
}
}
