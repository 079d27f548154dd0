using BrileRix.AgentNS.BackplaneNS;
using BrileRix.AgentNS.BackplaneNS.Intrinsics;
using BrileRix.System_Mappings;
using BrileRix.Util.Text;
using BrileRix.Xmlaccess;
using BrileRix.Xmlaccess.Utils;
using BrileRix.Xmlaccess.Xml;
using System.Xml;
namespace BrileRix.AgentNS.Log
{
    /// <summary> A logging destination.  Writes using the container's log pass-through.
    /// </summary>
 	public class ContainerHandler : LogHandler, AgentConfigurable
	{
        /// <summary>
        /// Container is set only in Configure; Log relies on Configure having run first.
        /// </summary>
        private BrileRix.AgentNS.BackplaneNS.Container Container;

        /// <summary> Parameterless constructor.</summary>
        public ContainerHandler()
            : base()
        {

        }

        /// <summary> Configure this object from an XML configuration node.
        /// </summary>
        /// <param name="conf">The configuration context object.
        /// </param>
        /// <param name="root">The configuration element (destinationBinding).
        /// </param>
        public virtual void Configure(AgentConfig conf, XmlNode root)
        {
            // The base configuration must run first, because GetConfig below returns the
            // configuration it records.
            BaseConfigure(conf, root);


            // Get pass-through handle
            StandardBackplane bpl = (StandardBackplane)GetConfig().GetBackplane();
            // The cast requires the agent's backplane to be a StandardBackplane, and it throws
            // InvalidCastException otherwise.
            Container = bpl.GetContainer();
        }

        /// <summary> Write a record to the log.
        /// </summary>
        /// <param name="ctx">  The XPath runtime context
        /// </param>
        /// <param name="action">The action instance to record
        /// </param>
        /// <param name="rec">  The log structure to write
        /// </param>
        public override void Log(Context ctx, Action action, LogRecord rec)
        {
            // The record is handed on unchanged; ctx and action are not used by this destination.
            Container.Log(rec);
        }

        /// <summary> Return the mnemonic name of this handler: used for build-time typing of configuration.
        /// </summary>
        public override string GetHandlerName()
        {
            // This name must match the name used for this handler in configuration.
            return "containerLog";
        }
    }
}
