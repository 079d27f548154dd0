/*
 * These are message-handling pieces for the agent backplane. An action answers a getAgentInfo
 * request with a SOAP document that lists build data, facilities and modules. A small manager
 * holds a default listener configuration, and a named list of actions can dump itself as text. A
 * contextSnapshot handler switches context-snapshot saving on the messaging system.
 * AgentInfoAction.Notify validates the message body, builds the response string with GetAgentInfo,
 * parses it back into a DocumentInstance and stores it in the context under "response".
 * ContextSnapshotAction registers itself as both the message handler and its own factory, so each
 * request gets a fresh Handler that walks the event arguments and reports problems through
 * Digester.
 */
using System;
using System.Text;
using System.Threading;
using System.Xml;

using BrileRix.Framework.Lang;
using BrileRix.Framework.Util;
using BrileRix.Instruments;
using BrileRix.Logging;
using BrileRix.AgentNS.ActionNS;
using BrileRix.Protocol;
using BrileRix.Util.Text;
using BrileRix.Xmlaccess;
using BrileRix.Xmlaccess.Digester;
using BrileRix.Xmlaccess.Soap;
using BrileRix.Xmlaccess.Utils;
using BrileRix.Xmlaccess.Xml;

namespace BrileRix.AgentNS.BackplaneNS
{
    using DOM = BrileRix.Xmlaccess.Xml.DOM;
    /// <summary>
    /// Actions that implement the internal-build info request.
    /// </summary>
    class AgentInfoAction : Action
    {
        internal AgentInfoAction() : base("com.brilerix.Internal Build Info Handler")
        {
        }
        
        public override String GetSynopsis()
        {
            return "AgentInfoAction";
        }
        
        /// <summary>
        /// This is the local name of the element that Notify requires as a child of the message
        /// body, in the amf namespace.
        /// </summary>
        public const String GET_AGENT_INFO = "getAgentInfo";

        public override Result Notify(Context ctx)
        {
            // A null body, or a body without a getAgentInfo child, fails with SystemException
            // before any response is built. Nothing else in the request is read.
            XmlNode msg = ctx.GetMessageBody();
            if(msg == null)
                throw new SystemException("AgentInfoAction received null msg");
            if(XMLUtil.GetChild(msg, "http://namespace.brilerix.com/amf", AgentInfoAction.GET_AGENT_INFO) == null)
                throw new SystemException("AgentInfoAction passed wrong msg");
            String response = GetAgentInfo(ctx.GetConfig().GetBackplane());

            try
            {
                // The generated SOAP text is parsed back into a DocumentInstance so that it can be
                // stored in the context under "response".
                DocumentInstance output = DocumentInstanceFactory.Create(response, false);
                ctx.Add("response", output);
            }
            catch (ThreadAbortException)
            {
                throw;
            }
            catch (Exception)
            {
                // Any other parse failure becomes a SystemException that carries the full response
                // text, and the original exception is not attached.
                throw new SystemException("AgentInfoAction can't parse response : " + response);
            }
            
            // STOP_PHASE is reached only after the response is stored, because every failure above
            // throws instead.
            return Result.STOP_PHASE;
        }
        
        /// <summary>
        /// Returns a SOAP response describing the build, the facilities and
        /// the modules of the specified backplane.
        /// </summary>
        internal static String GetAgentInfo(Backplane bp)
        {
            // Each BeginElement must be matched by an EndElement in reverse order, and the
            // indentation below mirrors that nesting. SoapHeader and SoapTrailer wrap the whole
            // body.
            SOAPCreator output = new SOAPCreator();
            output.SoapHeader();

            output.BeginElement("ap:getAgentInfoResponse");
                // The namespace is declared on the outer response element, so the ap prefix is
                // bound for every nested element.
                output.AddNamespaceAttr("ap", "http://namespace.brilerix.com/amf");
                output.BeginElement("ap:build");
                    output.AddAttr("number", BrileRixBuild.BUILD_NUMBER);
                    output.AddAttr("date", BrileRixBuild.BUILD_DATE);
                    output.AddAttr("branch", BrileRixBuild.BUILD_BRANCH);
                    output.AddAttr("label", BrileRixBuild.BUILD_LABEL);
                    output.AddAttr("changelist", BrileRixBuild.BUILD_CHANGELIST);
                output.EndElement();
                output.BeginElement("ap:facilities");
                    // If Iterator returns null the loop is skipped and an empty ap:facilities
                    // element is written. Each item is cast to Facility. For example, two
                    // facilities produce two ap:facility elements, each with name and version
                    // attributes and an ap:description child.
                    for(IJIterator iter = bp.GetFacilities().Iterator(); iter != null && iter.HasNext();)
                    {
                        Facility facility = (Facility)iter.Next();
                        output.BeginElement("ap:facility");
                            output.AddAttr("name", facility.GetName());
                            output.AddAttr("version", facility.GetVersion());
                            output.BeginElement("ap:description");
                                output.WriteText(facility.GetDescription());
                            output.EndElement();
                        output.EndElement();
                    }
                output.EndElement();
                output.BeginElement("ap:modules");
                    // Modules follow the same pattern as facilities, and each item must be a
                    // Module for the cast to succeed.
                    for(IJIterator iter = bp.GetModules().Iterator(); iter != null && iter.HasNext();)
                    {
                        Module module = (Module)iter.Next();
                        output.BeginElement("ap:module");
                            output.AddAttr("name", module.GetName());
                            output.AddAttr("version", module.GetVersion());
                            output.BeginElement("ap:description");
                                output.WriteText(module.GetDescription());
                            output.EndElement();
                        output.EndElement();
                    }
                output.EndElement();
            output.EndElement();

            output.SoapTrailer();
            return output.ToString();
        }
    }
    
    /// <summary>
    /// Holds one ListenerConfig, created in the constructor, and the getter returns that same
    /// instance on every call.
    /// </summary>
    public class AgentMessageListenerManager
    {
        
        public const String DEFAULT_LISTENER_NAME = "defaultListener";
        private ListenerConfig DefaultListenerConfig;

        public virtual ListenerConfig GetDefaultListenerConfig()
        {
            return DefaultListenerConfig;
        }

        
        
        public AgentMessageListenerManager()
        {
            _AP_Init();
        }
        
        private void _AP_Init()
        {
            DefaultListenerConfig = ListenerConfig.CreateDefault();
        }
        
    }

    /// <summary>
    /// A set of named actions. Each configuration provides a collection of named
    /// actions for handling particular steps in the agent message processing.
    /// </summary>
    internal class ConfigurationActions
    {
        /// <summary>
        /// This concatenated name is used to obtain the class logger.
        /// </summary>
        private static readonly String CLASS_NAME =
            "com.brilerix.agent.backplane" + ".ProcessingPhaseActions";
        
        private static readonly TextManager TxtMgr = Package.Errors;
        private static Logger Logger = Logger.GetLogger(CLASS_NAME);

        private IJCollection Actions;

        private String ConfName;

        
        
        /// <summary>
        /// The given actions are copied into a new JArrayList, so later changes to the caller's
        /// collection do not reach this object. A null name is accepted and shows as "UNNAMED
        /// CONFIGURATION" in DumpToStr.
        /// </summary>
        public ConfigurationActions(String name, IJCollection actions)
        {
            Actions = new JArrayList();
            Actions.AddAll(actions);
            ConfName = name;
            
        }

        
        /// <summary>
        /// Returns the name of this configuration.
        /// </summary>
        public virtual String GetConfigurationName()
        {
            return ConfName;
        }
        
        /// <summary>
        /// Returns the actions defined for this configuration.
        /// </summary>
        public virtual IJCollection GetActions()
        {
            // Returns the internal list itself, so changes made through it alter this
            // configuration.
            return Actions;
        }
        
        /// <summary>
        /// Returns the number of actions associated with this configuration.
        /// </summary>
        public virtual int ActionCount()
        {
            return Actions.Size();
        }
        
        /// <summary>
        /// Adds more actions to this collection of actions.
        /// </summary>
        internal virtual void AddActions(IJCollection newActions)
        {
            // New actions are appended after the existing ones in the same internal list.
            Actions.AddAll(newActions);
        }

				/// <summary>
				/// Writes the name on one line, then each action's descriptive name on its own
				/// line, indented four more spaces. For example, indent "  " and name "conf" give "
				/// conf\n" followed by "      &lt;action&gt;\n" for each action. The longer indent
				/// is local and is not passed back.
				/// </summary>
				public virtual void DumpToStr(StringBuilder buf, String indent)
				{
           System_Mappings.StringBuilder.append(buf,indent);
           if (ConfName != null)
           {
             System_Mappings.StringBuilder.append(buf,ConfName);
           }
           else
           {
             System_Mappings.StringBuilder.append(buf,"UNNAMED CONFIGURATION");
           }
           System_Mappings.StringBuilder.append(buf,"\n");
           indent += "    ";
           for (IJIterator e = Actions.Iterator(); e.HasNext();)
           {
             Action act = (Action) e.Next();
             System_Mappings.StringBuilder.append(buf,indent);
             System_Mappings.StringBuilder.append(buf,act.GetDescriptiveName());
             System_Mappings.StringBuilder.append(buf,"\n");
           }
				}
    }

    class ContextSnapshotAction : MessageHandlerAction, MessageHandlerFactory
    {
        
        private const String PKG_NAME = "com.brilerix.agent.backplane";
        private const String REQUEST = "contextSnapshot";
        /// <summary>
        /// CLS_NAME and Element are assigned in the static constructor, which runs before the first
        /// instance is built, so the base constructor receives non-null values.
        /// </summary>
        private static readonly String CLS_NAME;
        

        internal StandardMessagingSystem Sms;
        
        internal ContextSnapshotAction(MessagingSystem ms) : base(CLS_NAME,
                "http://namespace.brilerix.com/amf",
                Element)
        {
            // Making this object its own factory lets NewInstance create a separate Handler for
            // each message. The cast requires a StandardMessagingSystem, and any other type throws
            // before registration under "contextSnapshot".
            this.SetFactory(this);
            Sms = (StandardMessagingSystem) ms;
            ms.RegisterMessageHandler(REQUEST, this);
        }
        
        private static XMLCreator.XMLElm Element;
        
        static ContextSnapshotAction()
        {
            CLS_NAME =
                PKG_NAME + ".ContextSnapshotAction";
            // Element is the request element template "ap:contextSnapshot", and it carries its amf
            // namespace declaration.
            Element = new XMLCreator.XMLElm("ap"+":"+REQUEST);
            Element.AddAttr(new XMLCreator.XMLNamespace("ap", "http://namespace.brilerix.com/amf"));
        }
        
        public virtual MessageHandler NewInstance(Context ctx, MessageHandlerAction parent)
        {
            return new Handler(ctx, parent);
        }
        
        internal class Handler : MessageHandlerBase
        {
            public Handler(Context ctx, MessageHandlerAction parent) : base(ctx, parent)
            {
            }
            
            public virtual ContextSnapshotAction GetParent()
            {
                // Parent is the action that created this handler through NewInstance, so the cast
                // yields the ContextSnapshotAction.
                return (ContextSnapshotAction) Parent;
            }
            
            public override Action.Result Notify(XmlNode argList)
            {
                XmlNode rqst = Ctx.GetMessageBody();
                // Each event argument holds a "name" and an "enabled" flag.
                // For the "processingEnd" event the flag turns saving of the
                // context snapshot on or off.
                XmlElement eventSpecifier = null;
                String eventName = null;
                XmlElement eventEnabled = null;
                JBoolean enabled = null;
                XmlElement end = null;
                // Visits each amf-namespace child element of the argument list in document order.
                for (XmlElement eventSpecifierArg = DOM.GetFirstChildElement(argList, "http://namespace.brilerix.com/amf"); eventSpecifierArg != null; eventSpecifierArg = DOM.GetNextElement(eventSpecifierArg, "http://namespace.brilerix.com/amf"))
                {
                    // A child that is not an "event" element ends the loop, so no later arguments
                    // are examined.
                    if ( ! Digester.IsRequiredNode(argList, eventSpecifierArg, "http://namespace.brilerix.com/amf", "event", "event specifier"))
                    {
                        break;
                    }
                    // An event must contain a name element followed by an enabled element, with
                    // nothing after them.
                    eventSpecifier = DOM.GetFirstChildElement(eventSpecifierArg, "http://namespace.brilerix.com/amf");
                    
                    eventName = GetStringArg(eventSpecifier, "http://namespace.brilerix.com/amf", "name", "event name");
                    eventEnabled = DOM.GetNextElement(eventSpecifier, "http://namespace.brilerix.com/amf");
                    enabled = GetBooleanArg(eventEnabled, "http://namespace.brilerix.com/amf", "enabled", "event enabled");
                    end = DOM.GetNextElement(eventEnabled, "http://namespace.brilerix.com/amf");
                    // Trailing elements, a missing name or a missing flag skip only this event,
                    // and the loop moves on to the next one.
                    if (Digester.IsTrailingGarbage(eventSpecifierArg, end, "http://namespace.brilerix.com/amf", "event specifier") || eventName == null || enabled == null)
                    {
                        continue;
                    }
                    // Only "processingEnd" is recognised. For example, name "processingEnd" with
                    // enabled false turns snapshot saving off. Any other name is reported as an
                    // error, but the loop still continues.
                    if (eventName.Equals("processingEnd"))
                    {
                        GetParent().Sms.SetSaveContextSnapshot(enabled.BooleanValue());
                    }
                    else
                    {
                        Digester.ReportError(ErrorList.ERROR, eventSpecifier, null, "Invalid event name \"{0}\"", eventName);
                    }
                }
                // Any error recorded during the walk makes the whole request return a fault, even
                // if a processingEnd setting was already applied above.
                if (Digester.HasErrors())
                {
                    return Fault();
                }
                return EmptyResponse();
            }
        }
    }
}
