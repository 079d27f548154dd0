/*
 * Signals a bad authentication definition and can carry the XML node at fault. ConfigReadStep
 * reports its error against that node, or against the whole definition element when no node is
 * carried.
 */
using System;
using BrileRix.Util;

using System.Xml;

namespace BrileRix.AgentSec.Authn {
  [Serializable]
  public class AuthnConfigException : RuntimeExceptionWithCause {
    private Exception Cause;
    private XmlNode BadNode;
    public AuthnConfigException ()  {
      Cause = this;
      BadNode = null;
    }
    public AuthnConfigException(XmlNode n)  {
      Cause = this;
      BadNode = n;
    }
    public AuthnConfigException (string message) : base(message) {
      Cause = this;
      BadNode = null;
    }
    public AuthnConfigException(string message, XmlNode n) : base(message) {
      Cause = this;
      BadNode = n;
    }
    public AuthnConfigException (string message,Exception cause) : base(message,cause) {
      Cause = this;
      BadNode = null;
    }
    public AuthnConfigException(string message, Exception cause, XmlNode n) : base(message,cause) {
      Cause = this;
      BadNode = n;
    }
    /// <summary>
    /// Null when the exception was built by a constructor that takes no node.
    /// </summary>
    public virtual XmlNode GetBadNode () {
      return BadNode;
    }
  }
}
