/*
 * Defines an action that, when notified, writes a fixed overall status, last status and fault onto
 * the processing context. ConfigureSetActionStatus finds every setActionStatus element under a
 * configuration node, builds one action per element and registers it with the AgentConfig. Each
 * action reads its optional overallStatus, lastStatus and fault children once, at construction.
 * Notify then passes those stored values unchanged to ContextStandard.SetActionStatus, so the
 * context given to it must be a ContextStandard.
 */
using BrileRix.Util.Text;
using BrileRix.Xmlaccess;
using BrileRix.Xmlaccess.Digester;
using BrileRix.Xmlaccess.Utils;
using System;
using System.Xml;
using XmlNodeMapping = BrileRix.System_Mappings.Xml_Mappings.XmlNode;

namespace BrileRix.AgentNS.BackplaneNS
{
	internal class SetActionStatus:Action
	{
        /* DON'T REMOVE REFERENCED BY SUBCLASSES */
        protected internal const string SET_ACTION_STATUS_TAG = "setActionStatus";
        /* DON'T REMOVE REFERENCED BY SUBCLASSES */
        protected internal const string OVERALL_STATUS_TAG = "overallStatus";
        /* DON'T REMOVE REFERENCED BY SUBCLASSES */
        protected internal const string LAST_STATUS_TAG = "lastStatus";
        /* DON'T REMOVE REFERENCED BY SUBCLASSES */
        protected internal const string FAULT_TAG = "fault";

        private static readonly string CLASS_NAME = "com.brilerix.agent.backplane" + ".SetActionStatus";
        private static readonly TextManager TxtMgr = Package.Errors;
        /// <summary>
        /// Relative XPath that matches setActionStatus elements at any depth below the context
        /// node, using the ap prefix.
        /// </summary>
        protected internal static readonly string ACTION_LIST_XPATH = ".//" + "ap" + ":" + SET_ACTION_STATUS_TAG;

        /// <summary>
        /// Each field stays null when its child element is absent or, for the two statuses, fails
        /// to parse. Notify passes nulls through as they are.
        /// </summary>
        internal Context.ActionStatus M_overallStatus = null;
        internal Context.ActionStatus M_lastStatus = null;
        internal XmlNode M_fault = null;

        public SetActionStatus(AgentConfig newConf, XmlNode root):base(newConf, root)
        {
            if (!IsAnyReference())
            {
                Configure(newConf, root);
            }
        }

        public static void ConfigureSetActionStatus(AgentConfig conf, XmlNode confDoc)
        {
            // The iterator may be null, and in that case nothing is registered.
            BrileRix.DOM.NodeIterator actionIter = conf.GetNodeIterator(confDoc, ACTION_LIST_XPATH);

            if (actionIter != null)
            {
                for (XmlNode actionNode = null; ((actionNode = actionIter.NextNode()) != null);)
                {
                    SetActionStatus newAction = new SetActionStatus(conf, actionNode);
                    conf.RegisterAction(newAction);
                }
            }
        }

        /// <summary>
        ///	<code>getSynopsis</code> returns a succinct indenting summary of what a
        /// given runtime configuration element does. This simply creates a summary
        /// of the action; it is not a validation process.
        /// </summary>
        /// <returns> a string value
        /// </returns>
        public override string GetSynopsis()
        {
            // A reference action takes its summary from the action it resolves to.
            if (IsAnyReference())
            {
                return Resolve().GetSynopsis();
            }
            return SET_ACTION_STATUS_TAG;
        }


        /// <summary>
        ///	<code>notify</code> sets the configured overall status, last status
        ///	and fault on the context.
        /// </summary>
        /// <param name="context">a <code>Context</code> value
        /// </param>
        /// <returns> a <code>Result</code> value
        /// </returns>
        public override Result Notify(Context context)
        {
            // The cast throws InvalidCastException for any other Context implementation.
            ContextStandard ctx = (ContextStandard) context;
            ctx.SetActionStatus(this, M_overallStatus, M_lastStatus, M_fault);
            return Result.CONTINUE_PHASE;
        }


        private void Configure(AgentConfig conf, XmlNode root)
        {
            XmlElement actionNode = (XmlElement) root;
            // A wrong element is reported as fatal, and none of the fields are set.
            if (!BrileRix.Xmlaccess.Xml.DOM.IsNodeNamed(actionNode, "http://namespace.brilerix.com/amf", SET_ACTION_STATUS_TAG))
            {
                conf.ReportError(AgentConfig_Constants.FATAL, root, null,
                    "setActionStatus configuration method passed wrong node. This is an internal system error and needs to be reported.", null);
            }
            else
            {
                // Children are matched by namespace and name, and anything else is ignored. A
                // repeated child overwrites the value taken from an earlier one.
                for (XmlNode node = root.FirstChild;
                    (node != null);
                    node = node.NextSibling)
                {
                    if (BrileRix.Xmlaccess.Xml.Namespace.IsNodeNamed(node, "http://namespace.brilerix.com/amf", OVERALL_STATUS_TAG))
                    {
                        string statstr = XMLUtils.GetNodeString(node);
                        try
                        {
                            // The element text is parsed by ActionStatus.GetInstance. An
                            // ArgumentException is reported as a fatal bad-status-value error that
                            // names the text and the tag, and the field keeps its previous value.
                            M_overallStatus = Context.ActionStatus.GetInstance(statstr);
                        }
                        catch (ArgumentException)
                        {
                            conf.ReportError(AgentConfig_Constants.FATAL, node, null,
                                TxtMgr, "bad-status-value", new object[]{statstr, OVERALL_STATUS_TAG});
                        }
                    }
                    else if (BrileRix.Xmlaccess.Xml.Namespace.IsNodeNamed(node, "http://namespace.brilerix.com/amf", LAST_STATUS_TAG))
                    {
                        string statstr = XMLUtils.GetNodeString(node);
                        try
                        {
                            // Parsed and reported in the same way as overallStatus, with the
                            // lastStatus tag in the error.
                            M_lastStatus = Context.ActionStatus.GetInstance(statstr);
                        }
                        catch (ArgumentException)
                        {
                            conf.ReportError(AgentConfig_Constants.FATAL, node, null,
                                TxtMgr, "bad-status-value", new object[]{statstr, LAST_STATUS_TAG});
                        }
                    }
                    else if (BrileRix.Xmlaccess.Xml.Namespace.IsNodeNamed(node, "http://namespace.brilerix.com/amf", FAULT_TAG))
                    {
                        // The fault is imported into a new document and appended as its root, so
                        // each fault element gets its own document. A later fault element replaces
                        // the stored one.
                        XmlDocument doc = DocumentInstanceFactory.NewDocument();
                        M_fault = XMLUtils.ImportNode(node, doc);
                        XmlNodeMapping.appendChild(doc, M_fault);
                    }
                }
            }
        }
    }
}
