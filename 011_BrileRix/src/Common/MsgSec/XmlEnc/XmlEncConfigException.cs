/*
 * Signals a configuration error found while reading or checking XML encryption settings. Each
 * constructor passes its message, cause and related XML node to ConfigException and adds no state
 * of its own.
 */
using System;
using System.Xml;

namespace BrileRix.Common.MsgSec.XmlEnc
{
[Serializable]
public class XmlEncConfigException : BrileRix.Util.ConfigException, XmlEncException, Framework.Misc.JThrowableWithCauseIntf
{
  public XmlEncConfigException() {}
  public XmlEncConfigException(XmlNode n) : base(n) {}
  public XmlEncConfigException(string message) : base(message) {}
  public XmlEncConfigException(string message, XmlNode n) : base(message, n) {}
  public XmlEncConfigException(string message, Exception cause) : base(message, cause) {}
  public XmlEncConfigException(string message, Exception cause, XmlNode n) : base(message, cause, n) {}
}
}
