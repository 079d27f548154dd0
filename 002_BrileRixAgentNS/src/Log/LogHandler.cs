using BrileRix.AgentNS.BackplaneNS.Intrinsics;
using BrileRix.System_Mappings;
using BrileRix.Util;
using BrileRix.Util.Text;
using BrileRix.Xmlaccess;
using BrileRix.Xmlaccess.Digester;
using BrileRix.Xmlaccess.Utils;
using BrileRix.Xmlaccess.Xml;
using System.Xml;

namespace BrileRix.AgentNS.Log
{
    /// <summary> A LogHandler consumes a LogRecord.
    /// </summary>
    public abstract class LogHandler : AgentConfigItem
    {
        /// <summary>
        /// This is the mnemonic used for build-time typing of configuration; each concrete handler
        /// returns a fixed name.
        /// </summary>
        public abstract string GetHandlerName();
        /// <summary> Write a record to the log.
        /// </summary>
        /// <param name="ctx">  The XPath runtime context
        /// </param>
        /// <param name="action">The action instance to record
        /// </param>
        /// <param name="what"> The log structure to write
        /// </param>
        public abstract void Log(Context ctx, Action action, LogRecord what);

        /// <summary> The logging destination.</summary>
        private string Destination;

        /// <summary> Constructor.</summary>
        public LogHandler()
            : base((AgentConfig)null)
        {
        }

        /// <summary> Parameterized constructor.</summary>
        public LogHandler(AgentConfig conf, XmlNode root)
            : base(conf, root)
        {
        }

        /// <summary> Record the name of the log destination.</summary>
        /// <param name="destination">  The destination name.
        /// </param>
        public virtual void SetDestinationName(string destination)
        {
            // The destination name is only stored here; nothing in this class requires it to be
            // set before Log is called.
            Destination = destination;
        }

        /// <summary> Returns the name of the log destination.</summary>
        /// <returns>  The destination name.
        /// </returns>
        public virtual string GetDestinationName()
        {
            return Destination;
        }

        /// <summary> Handle instructions that were loaded after initial configuration.</summary>
        public virtual void WsComplete(AgentConfig conf)
        {
        }
    }
}
