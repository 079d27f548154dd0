/*
 * A serializable ExceptionWithCause subclass, built from a message alone or a message with a
 * causing exception.
 */
using System;
using BrileRix.Util;

namespace BrileRix.Products.Deved.Model.Log {
  [Serializable]
  public class KomQueryException:ExceptionWithCause {

    public KomQueryException(String msg):base(msg) {}
    public KomQueryException(String msg, Exception t):base(msg, t) {}
  }
}
