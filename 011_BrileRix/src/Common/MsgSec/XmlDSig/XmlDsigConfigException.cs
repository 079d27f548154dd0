/*
 * Defines an exception for XML signature configuration errors that extends ConfigException,
 * implements the XmlDsigException and JThrowableWithCauseIntf interfaces, and forwards each
 * constructor's arguments to the matching base constructor.
 */
using BrileRix.Framework.Misc;
using BrileRix.Util;
using System;
using System.Xml;

namespace BrileRix.Common.MsgSec.XmlDSig {
    [Serializable]
    public class XmlDsigConfigException : ConfigException, XmlDsigException, JThrowableWithCauseIntf {
        public XmlDsigConfigException(): base() {}
        public XmlDsigConfigException(XmlNode n): base(n) {}
        public XmlDsigConfigException(string message): base(message) {}
        public XmlDsigConfigException(string message, XmlNode n): base(message, n) {}
        /// <summary>
        /// Wraps a lower-level exception as the cause, which is passed unchanged to the base
        /// constructor.
        /// </summary>
        public XmlDsigConfigException(string message, System.Exception cause): base(message, cause) {}
        public XmlDsigConfigException(string message, System.Exception cause, XmlNode n): base(message, cause, n) {}
    }
}
