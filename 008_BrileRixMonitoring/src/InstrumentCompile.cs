/*
 * Reads the change actions declared for one instrument while the configuration is compiled.
 * ProcessInstrument must run first: it fills three lists, for value changes, state changes and
 * threshold crossings, through the same SetChangeActions routine. Until it has run, the getters
 * return null. Each list holds the actions built from the element children of the first matching
 * AMF-namespace element under the instrument's top element.
 */
using System;
using System.Xml;
using BrileRix.Framework.Util;
using BrileRix.Logging;
using BrileRix.AgentNS;
using BrileRix.Xmlaccess.Utils;
using BrileRix.Xmlaccess;
using BrileRix.Xmlaccess.Xml;
using BrileRix.Xmlaccess.Digester;
using BrileRix.DOM;
using BrileRix.Util.Text;
using Action = BrileRix.AgentNS.Action;

namespace BrileRix.Monitoring
{
    /// <summary>
    /// Compile information about an instrument.
    /// </summary>
    /// <remarks>Used only at compile-time.</remarks>
    internal class InstrumentCompile
    {
        private const String CLASS_LOCAL = "InstrumentCompile";
        private const String NS_AMF = "http://namespace.brilerix.com/amf";
        private static readonly String CLASS_NAME;
        private static Logger M_logger;
        private static TextManager Errors;
        private AgentConfig M_conf;
        private XmlElement M_top;
        internal IJList M_valueChangeActions;
        internal IJList M_stateChangeActions;
        internal IJList M_thresholdCrossingActions;

        static InstrumentCompile() {
            CLASS_NAME = "com.brilerix.agent.monitoring" + "." + CLASS_LOCAL;
            M_logger = Logger.GetLogger(CLASS_NAME);
            Errors = Package.Errors;
        }

        internal InstrumentCompile(AgentConfig newConf, XmlElement top) {
            M_top = top;
            M_conf = newConf;
        }

        internal virtual void ProcessInstrument() {
            SetValueChangeActions();
            SetStateChangeActions();
            SetThresholdCrossingActions();
        }

        internal virtual IJList GetStateChangeActions() {
            return M_stateChangeActions;
        }

        internal virtual IJList GetValueChangeActions() {
            return M_valueChangeActions;
        }

        internal virtual IJList GetThresholdCrossingActions() {
            return M_thresholdCrossingActions;
        }

        /// <summary>
        /// Only the first descendant named rootName is read, and further elements with that name
        /// are ignored. Each element child becomes an action through Action.ReadAction, and a null
        /// result is dropped, so the list can be shorter than the child count. When no such element
        /// exists, an empty list is returned rather than null.
        /// </summary>
        private IJList SetChangeActions(String rootName) {
            bool isFinest = M_logger.IsLoggable(Level.FINEST);

            IJList actions = new JArrayList();
            XmlNodeList nodes = M_top.GetElementsByTagName(rootName, NS_AMF);
            if (nodes.Count == 0) {
                return actions;
            }
            XmlElement root = (XmlElement) nodes.Item(0);

            for (XmlNode child = root.FirstChild; child != null; child = child.NextSibling) {
                // Text, comment and other non-element children are skipped.
                if (NodeSupport.GetNodeType(child) == NodeSupport.ELEMENT_NODE) {
                    Action action = Action.ReadAction(M_conf, child);
                    if (action != null) {
                        if (isFinest) {
                            M_logger.Log(Level.FINEST, Errors.GetText("found-action"), rootName, action.GetName());
                        }
                        actions.Add(action);
                    }
                }
            }

            return actions;
        }

        private void SetValueChangeActions() {
            M_valueChangeActions = SetChangeActions("valueChangeAction");
        }

        private void SetStateChangeActions() {
            M_stateChangeActions = SetChangeActions("stateChangeAction");
        }
        private void SetThresholdCrossingActions() {
            M_thresholdCrossingActions = SetChangeActions("thresholdCrossingAction");
        }
    }
}
