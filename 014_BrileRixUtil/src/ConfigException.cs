using System;
using System.Xml;
using BrileRix.Framework.Lang;
using BrileRix.Framework.Misc;

namespace BrileRix.Util
{

    /// <summary>
    /// Thrown on topological errors in the encode config
    /// </summary>
    [Serializable]
    public class ConfigException:RuntimeExceptionWithCause, JThrowableWithCauseIntf
    {
        
        /// <summary>
        /// May be null when no node was given. The node is stored as passed.
        /// </summary>
        private readonly XmlNode BadNode;

        /// <summary>
        /// Constructs a new ConfigException of this type with null as its detail
        /// message. The cause is not initialized, and may available to be
        /// later initialized via a call to <code>initCause</code>.
        /// </summary>
        public ConfigException()
        {
            BadNode = null;
        }

        /// <summary>
        /// Constructs a new ConfigException of this type with the null as its detail
        /// message and XmlNode as bad node. The cause is not initialized, and may
        /// be available to be later initialized via a call to <code>initCause</code>.
        /// </summary>
        public ConfigException(XmlNode n)
        {
            BadNode = n;
        }

        /// <summary>
        /// Constructs a new ConfigException of this type with the specified detail
        /// message. The cause is not initialized, and may available to be later
        /// initialized via a call to <code>initCause</code>.
        /// </summary>
        public ConfigException(String message)
            : base(message)
        {
            BadNode = null;
        }

        /// <summary>
        /// Constructs a new ConfigException of this type with the specified detail
        /// message and XmlNode as bad e. The cause is not initialized, and may
        /// be available to be later initialized via a call to <code>initCause</code>.
        /// </summary>
        public ConfigException(String message, XmlNode n)
            : base(message)
        {
            BadNode = n;
        }

        /// <summary>
        /// Constructs a new ConfigException of this type with the specified detail
        /// message and cause.
        /// </summary>
        /// <param name="message">the detail message and cause. Note that the
        /// detail message associated with <code>cause</code> </param>
        /// <param name="cause">the cause (retrievable later by the
        /// <code>getCause</code> method).</param>
        public ConfigException(String message, System.Exception cause)
            : base(message, cause)
        {
            BadNode = null;
        }

        /// <summary>
        /// Constructs a new ConfigException of this type with the specified detail
        /// message, cause and XmlNode as bad e.
        /// </summary>
        /// <param name="message">the detail message and cause. Note that
        /// the detail message associated with <code>cause</code></param>
        /// <param name="cause">the cause (retrievable later by the <code>getCause</code> method).</param>
        public ConfigException(String message, System.Exception cause, XmlNode n)
            : base(message, cause)
        {
            BadNode = n;
        }
        /// <summary>
        /// Allows accessing the bad node for future references.
        /// </summary>
        /// <returns>the bad node.</returns>

        public virtual XmlNode GetBadNode()
        {
            // Returns null when the exception was built without a node.
            return BadNode;
        }
    }
}
