using System;
using System.Xml;
using BrileRix.Framework;

namespace BrileRix.Security.PRP.Transport
{
    /// <summary> The base of the wrapper views of the DOM tree of an PRP
    /// Transport dataModel. Holds the wrapped XML node and the tag names
    /// of the transport elements.
    /// 
    /// </summary>
    public abstract class PRPWrapper
    {
        /// <summary>
        /// Tag names are prefix-qualified. Lookups also pass the amf namespace URI, so the prefix
        /// and URI must stay paired.
        /// </summary>
        internal static System.String AP_PFX = "ap" + ":";
        internal static System.String VERSION = AP_PFX + "version";
        internal static System.String MESSAGE = AP_PFX + "message";
        internal static System.String REQUEST = AP_PFX + "request";
        internal static System.String ELEMENT = AP_PFX + "element";
        internal static System.String ERROR = AP_PFX + "error";
        internal static System.String REASON = AP_PFX + "reason";
        internal static System.String INFO = AP_PFX + "info";
        internal static System.String KEY = AP_PFX + "key";
        internal static System.String GROUP = AP_PFX + "group";
        internal static System.String ID = AP_PFX + "id";
        internal static System.String OPERATION = AP_PFX + "operation";
        internal static System.String RESPONSE = AP_PFX + "response";
        internal static System.String COMPLETED = AP_PFX + "completed";
        internal static System.String WRITE_ACCESS = AP_PFX + "writeAccess";
        internal static System.String READ_ACCESS = AP_PFX + "readAccess";

        /// <summary>
        /// Null after the parameterless constructor. A subclass must call SetNode before any path
        /// accessor runs.
        /// </summary>
        internal XmlNode Node;

        /// <summary> Constructs a wrapper without an XML node.</summary>
        public PRPWrapper()
        {
        }

        /// <summary> Constructs a wrapper on the given XML node.</summary>
        /// <param name="n">the XML node to wrap
        /// </param>
        public PRPWrapper(XmlNode n)
        {
            Node = n;
        }

        /// <summary> Gets the wrapped XML node.</summary>
        /// <returns> the XML node
        /// </returns>
        public virtual XmlNode GetNode()
        {
            return Node;
        }

        /// <summary> Sets the wrapped XML node.</summary>
        /// <param name="node">the XML node
        /// </param>
        public virtual void SetNode(XmlNode node)
        {
            Node = node;
        }
    }
}
