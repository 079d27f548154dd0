/*
 * Exception for action failures that can carry the XML node at fault. Each constructor passes its
 * optional message and inner cause to the base exception and stores an optional node, which
 * GetBadNode later returns.
 */
using System;
using System.Xml;
using BrileRix.Util;

namespace BrileRix.AgentNS {
    [Serializable]
    public class ActionException : ExceptionWithCause {
        private Exception Cause;
        private XmlNode BadNode;
        public ActionException() {
        Cause = this;
            BadNode = null;
        }
    
        public ActionException(XmlNode n) {
        Cause = this;
            BadNode = n;
        }
    
        public ActionException(string message) : base(message) {
        Cause = this;
            BadNode = null;
        }
    
        public ActionException(string message, XmlNode n) : base(message) {
        Cause = this;
            BadNode = n;
        }
    
        public ActionException(string message, Exception cause) : base(message, cause) {
        Cause = this;
            BadNode = null;
        }

        public ActionException(string message, Exception cause, XmlNode n) : base(message, cause) {
        Cause = this;
            BadNode = n;
        }


        /// <summary>
        /// Returns null when the exception was built by one of the three constructors that take no
        /// node.
        /// </summary>
        public virtual XmlNode GetBadNode() {
            return BadNode;
        }

    }
}
