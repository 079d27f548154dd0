/*
 * Routes incoming messages on an agent to processors and holds the messaging state that each
 * request reads. Configuration arrives in stages. The nested configurator reads the message-system
 * configuration element to switch action history on or off, and at the end of configuration it
 * copies the log facility's config and snapshot destination onto the messaging system.
 * SetNewConfig then publishes the active configuration under ConfigLock, and FinishConfig hands
 * the built-in operation handlers to the core web service. StartRequest copies the current
 * configuration, looks up the protocol group list for a listener and path, and returns a standard
 * processor, a fault-returning processor or null. BuildContext, ProcessActions and SaveSnapshot
 * serve the per-message context, its action history and snapshot logging.
 */
using BrileRix.AgentNS.BackplaneNS.Intrinsics;
using LogRecord = BrileRix.AgentNS.BackplaneNS.Intrinsics.LogRecord;
using BrileRix.Framework;
using BrileRix.Framework.Lang;
using BrileRix.Framework.Util;
using BrileRix.Logging;
using BrileRix.Util.Text;
using BrileRix.Wsutility.Messaging.Messages;
using BrileRix.Wsutility.Messaging.Service;
using BrileRix.Wsutility.Wsdl;
using BrileRix.Xmlaccess;
using BrileRix.Xmlaccess.Digester;
using BrileRix.Xmlaccess.Utils;
using BrileRix.Xmlaccess.Xml;
using System.Xml;

namespace BrileRix.AgentNS.BackplaneNS
{	
    public class StandardMessagingSystem : MessagingSystem, MessageService
    {	
        /// <summary>
        /// Pairs a registered built-in action with whether it may run before the agent is
        /// configured. Instances are stored in BuiltInHandlers keyed by operation name and are
        /// passed to the core web service in FinishConfig.
        /// </summary>
        internal class BuiltInAction
        {	
            private StandardMessagingSystem owner;
            internal Action M_action;
            internal bool M_runWithoutConfig;
			
            internal BuiltInAction(StandardMessagingSystem owner, Action action, bool runWithoutConfig)
            {	
                this.owner = owner;
                this.M_action         = action;
                this.M_runWithoutConfig = runWithoutConfig;
            }
        }
		
        /// <summary>
        /// Configuration hook for the messaging system, returned by GetConfigurator. Only
        /// ConfigReadStep and EndConfigSteps do any work; the other steps are empty.
        /// </summary>
        internal class Configurator : ExtensionConfig
        {	
            internal Configurator()
            {	
            }

            public virtual void  StartConfigSteps(AgentConfig conf)
            {	
            }
			
            public virtual void  EndConfigSteps(AgentConfig conf)
            {	
                // Only a configuration without errors updates the logging fields. On errors,
                // logConfig and ContextSnapshotDest are left untouched.
                if (!conf.HasErrors())
                {	
                    // The messaging system is reached through the configuration's backplane, so
                    // the values land on whichever instance that backplane holds.
                    StandardMessagingSystem sys = (StandardMessagingSystem) conf.GetBackplane().GetMessagingSystem();
					
                    sys.logConfig = (LogConfig) conf.GetFacilityConfig("com.brilerix.log");
                    // ContextSnapshotDest is overwritten only when a log facility exists.
                    // SetSaveContextSnapshot needs both fields present before it will enable
                    // snapshots.
                    if (sys.logConfig != null)
                    {	
                        sys.ContextSnapshotDest = sys.logConfig.GetContextSnapshotDest();
                    }
                }
            }

            public virtual void  ConfigReadStep(AgentConfig conf, XmlNode doc, ConfigStep
                 step)
            {	
                AgentConfigStandard config = (AgentConfigStandard) conf;
				
                // A null document leaves DoActionHistory unchanged on the configuration.
                if (doc == null)
                {	
                    return; // no config
                }
				
                // Searches the descendants of doc for the message-system configuration element
                // under the ap prefix. Only the first match is parsed.
                BrileRix.DOM.NodeIterator it = conf.GetNodeIterator(doc, ".//ap:" + StandardMessagingSystem.MsgConfigTag);
                if (it != null)
                {	
                    XmlNode node = it.NextNode();
                    if (node != null)
                    {	
                        // The match is expected to sit in the messaging facility element of the
                        // amf namespace. If doc is a different element, an error is reported, but
                        // the match is still parsed below.
                        if (!Namespace.IsNodeNamed(doc, "http://namespace.brilerix.com/amf", StandardMessagingSystem.MSG_FACILITY))
                        {	
                            conf.ReportError(AgentConfig_Constants.ERROR, node, null, Package.Errors, "msg-sys-config-type", doc.Name, StandardMessagingSystem.MsgConfigTag);
                        }
						
                        XmlElement facTag = (XmlElement) node;
                        bool found = false;
                        // Walks the direct children. The first actionHistory child sets
                        // DoActionHistory from its enable attribute, and a repeat is an error. Any
                        // other element child is only a warning, so text, comment and whitespace
                        // nodes pass silently.
                        for (XmlNode child = facTag.FirstChild; child != null; child = child.NextSibling)
                        {	
                            if (Namespace.IsNodeNamed(child, "http://namespace.brilerix.com/amf", StandardMessagingSystem.ActionHistoryTag))
                            {	
                                if (found)
                                {	
                                    conf.ReportError(AgentConfig_Constants.ERROR, child, null, Package.Errors, "duplicate-element", StandardMessagingSystem.MsgConfigTag, child.Name);
                                }
                                else
                                {	
									
                                    found			= true;
                                    XmlElement logTag	= (XmlElement) child;
                                    config.DoActionHistory = XMLUtil.GetBoolAttr(config, logTag, StandardMessagingSystem.EnableTag);
                                }
                            }
                            else
                            {	
                                if (child.NodeType == XmlNodeType.Element)
                                {	
                                    conf.ReportError(AgentConfig_Constants.WARNING, child, null, Package.Errors, "unknown-element", StandardMessagingSystem.MsgConfigTag, child.Name);
                                }
                            }
                        }
                    }
						
                    // A second matching configuration element anywhere under doc is reported as a
                    // duplicate and is not parsed.
                    if ((node = it.NextNode()) != null)
                    {	
                        conf.ReportError(AgentConfig_Constants.ERROR, node, null, Package.Errors, "duplicate-element", "configuration", node.Name);
                    }
                }
            }

            public virtual void  ConfigProcessStep(AgentConfig config, ConfigStep step)
            {	
            }

            public virtual void  ConfigurationComplete(AgentConfig conf)
            {	
            }

            public virtual void  ConfigurationAbort(AgentConfig conf)
            {	
            }

            public virtual string GetName()
            {	
                // For example "com.brilerix.agent.backplane.StandardMessagingSystem.Configurator".
                return CLASS_NAME + ".Configurator";
            }

            public virtual string GetVersion()
            {	
                return "1.0";
            }
        }
		
        /// <summary>
        /// Processor that answers every request with a fixed SOAP fault, either passed in
        /// ready-made or built from a code, string, actor and detail. StartRequest returns one when
        /// the agent is unconfigured, when its configuration has errors, or when a proxy has no
        /// route for the path.
        /// </summary>
        internal class ErrorProcessor : MessageProcessorImpl
        {	
            private StandardMessagingSystem owner;
            internal DocumentInstance M_fault;

            internal ErrorProcessor(StandardMessagingSystem owner, DocumentInstance fault)
            {	
                this.owner = owner;
                this.M_fault = fault;
            }

            internal ErrorProcessor(StandardMessagingSystem owner, string code, string @string, string actor, string detail)
            {	
                this.owner = owner;
                this.M_fault = XMLUtil.BuildFault(code, @string, actor, detail);
            }
			
            public override MessageProcessorState ProcessRequest(ListenerRequestMessage
                 request, ListenerResponseMessage response)
            {
                // The base call runs first. The state is then forced to DONE, so the request is
                // answered here with the stored fault as the response.
                base.ProcessRequest(request, response);
                M_state = MessageProcessorState.DONE;
				
                SetResponseToFault(this.M_fault);
				
                return M_state;
            }

            public override MessageProcessorState ProcessResponse(SenderResponseMessage
                 response)
            {
                return base.ProcessResponse(response);
            }

            public override string ToString()
            {	
                // The op is always shown as null-op because no operation is resolved for a fault.
                return "SOAPProcessing(doReturn = " + Support.ToString(M_state == MessageProcessorState.DONE) + ", op = null-op)";
            }
        }
		
        internal const string MSG_FACILITY = "messageSystemFacility";
        internal const string MSG_FACILITY_NS = "urn:com.brilerix.amf.settings.messaging";
        private static readonly string CLASS_NAME = "com.brilerix.agent.backplane" + ".StandardMessagingSystem";
        private static Logger Logger = Logger.GetLogger(CLASS_NAME);
        private static Logger MsgLogger = Logger.GetLogger("com.brilerix.agent.backplane" + ".MessageProcessing");
        private static readonly TextManager TxtMgr = Package.Errors;
        /// <summary>
        /// The configuration used by new requests. In the methods here it is read and written only
        /// under ConfigLock, and readers then work from a local copy of the reference.
        /// </summary>
        private AgentConfigStandard CurrentConfig;
        private System.Object ConfigLock;
        private StandardBackplane Backplane;
        private AgentMessageListenerManager ListenerManager;
        /// <summary>
        /// Set through SetSaveContextSnapshot, which allows true only when logConfig and
        /// ContextSnapshotDest are both present.
        /// </summary>
        internal bool SavingContextSnapshots;
        private LogConfig logConfig;
        private LogDestination ContextSnapshotDest;
        /// <summary>
        /// Maps an operation name to its BuiltInAction. The map also serves as the lock for
        /// registration and FinishConfig, so registering handlers and handing them to the web
        /// service never interleave.
        /// </summary>
        private BrileRix.Framework.Util.JHashMap BuiltInHandlers;

        public StandardMessagingSystem()
        {	
            ConfigLock = new System.Object();
            ListenerManager = new AgentMessageListenerManager();
            SavingContextSnapshots = false;
            BuiltInHandlers = new BrileRix.Framework.Util.JHashMap();
        }

        private const string MsgConfigTag = "messageSystemConfiguration";
        private const string EnableTag = "enable";
        private const string ActionHistoryTag = "actionHistory";

        /// <summary>
        /// Exposes the same lock that guards CurrentConfig, so callers can coordinate with
        /// SetNewConfig and with request start-up.
        /// </summary>
        internal virtual System.Object GetLock()
        {	
            return ConfigLock;
        }
		
        internal virtual void SetNewConfig(AgentConfigStandard config)
        {	
            lock (ConfigLock)
            {	
                CurrentConfig = config;
            }
        }
		
        /// <summary>
        /// The backplane stored here is used later by RegisterMessageHandler, StartRequest and the
        /// processors it creates, so this call must come before those.
        /// </summary>
        internal virtual void Initialize(StandardBackplane bp, int level)
        {	
            this.Backplane = bp;
            MessageProcessorStandard.Initialize(bp, level);
        }

        /// <summary>
        /// Registers a built-in operation handler. An ArgumentException
        /// will be thrown if there is already a handler associated with
        /// the operation.
        /// </summary>
        public virtual void  RegisterMessageHandler(string operationName, Action action)
        {	
            // Defaults runWithoutConfig to false, so the handler is not marked to run before
            // configuration.
            RegisterMessageHandler(operationName, action, false);
        }
		
        /// <summary>
        /// Register a built-in operation handler. An ArgumentException
        /// will be thrown if there is already a handler associated with
        /// the operation.
        /// 
        /// runWithoutConfig
        /// true if the operation should succeed even when the agent has
        /// not been configured.
        /// </summary>
        public virtual void  RegisterMessageHandler(string operationName, Action action, bool runWithoutConfig)
        {	
            lock (this.BuiltInHandlers)
            {	
                // The duplicate check and the insert happen inside one lock. If two threads
                // register the same name, only one succeeds and the other gets ArgumentException.
                if (BuiltInHandlers.Get(operationName) != null)
                {	
                    throw new System.ArgumentException("StandardMessagingSystem.registerMessageHandler:" + "The operation " + Support.ToString(operationName) + " already has a handler registered for it.");
                }
                // The backplane check runs before the insert, so if it throws, nothing is added.
                ManagementRegistration.CheckBuiltInOperation(Backplane, operationName);

                Logger.Log(Level.FINEST, "Adding built-in action {0} for operation {1}.",
                    action.GetName(), operationName);
                BuiltInHandlers.Put(operationName, new BuiltInAction(this, action, runWithoutConfig));
            }
        }
		
        internal virtual void FinishConfig(AgentConfigStandard config)
        {	
            // Holding the BuiltInHandlers lock keeps the set of handlers given to the web service
            // from changing midway.
            lock (BuiltInHandlers)
            {	
                BrileRix.Framework.Util.JHashMap operationMap = config.GetMessageHandlers();
                CoreWebService ws = config.GetCoreWebService();
				
                // Without a core web service, one is built from the configuration's operations. If
                // that still leaves none, the method throws instead of continuing without a
                // service.
                if (ws == null)
                {
                    // config errors or the system is being stopped.
                    ManagementRegistration reg = new ManagementRegistration(config);
                    reg.BuildRuntimeWebService(config, config.Operations, null);
                    ws = config.GetCoreWebService();
                    if (ws == null)
                    {
                        throw new System.SystemException("Core web service not built");
                    }
                }
				
                // Gives the web service both the configuration's own handler map and the built-in
                // handlers.
                ws.PutRegisteredHandlers(config, operationMap, BuiltInHandlers);
            }
        }
		
        public virtual AgentMessageListenerManager GetListenerManager()
        {	
            return ListenerManager;
        }
		
        public virtual bool AllDisabled(string listener, string url)
        {	
            AgentConfigStandard conf;
            lock (ConfigLock)
            {	
                conf = CurrentConfig;
            }
            // With no configuration yet, the answer is false, so nothing counts as disabled before
            // the agent is configured.
            if (conf == null)
            {
                return false;
            }
            else
            {
                return conf.Operations.AllDisabled(listener, url);
            }
        }
		
        public virtual MessageProcessor StartRequest(MessageListener listener, string path)
        {	
            ProtocolGroupList opList = null;

            // Computed once and passed on to the group lookups and the new processor, so logging
            // decisions stay consistent for the whole request.
            bool loggable = MsgLogger.IsLoggable(Level.FINE) || OperationTable.IsLoggable();
            if (loggable)
            {	
                MsgLogger.Log(Level.FINE, "Starting request on {0} with path {1}.", 
                    listener.GetName(), path);
            }
			
            AgentConfigStandard config;
            // The copy is taken under the lock. The rest of the method works from it even if
            // SetNewConfig runs meanwhile.
            lock (ConfigLock)
            {	
                config = CurrentConfig;
            }
            if (config == null)
            {	
                MsgLogger.Log(Level.SEVERE, "startRequest called before agent has been configured");
                return new ErrorProcessor(this, "Server.IllegalState", "Agent has not been configured and is not ready to process messages.", null, null);
            }
			
            opList = config.GetGroupListFor(listener, path, loggable);
			
            // A miss on a partially configured agent triggers another configuration attempt. The
            // lookup is then retried against whatever configuration is current afterwards.
            if (opList == null && config.IsPartiallyConfigured())
            {	
                Backplane.TryToConfig(null);
				
                lock (ConfigLock)
                {	
                    config = CurrentConfig;
                }
                // If the refreshed configuration is still incomplete and has errors, the caller
                // gets a fault that carries the error list as its detail instead of a null
                // processor.
                if (!config.IsFullyConfigured() && config.HasErrors())
                {	
                    if (loggable)
                    {	
                        MsgLogger.Log(Level.FINE, "Configuration has errors. - Returning null MessageProcessor for " + Support.ToString(path));
                    }
                    return new ErrorProcessor(this, "Server.IllegalState", TxtMgr.GetFormatted("not-fully-config"), null, config.GetErrorList().ToString(false));
                }
                opList = config.GetGroupListFor(listener, path, loggable);
            }
			
            // Still no route: a proxy agent answers with an unknown-URL fault, while any other
            // agent type gets null.
            if (opList == null)
            {	
                if (Backplane.GetAgentType() == AgentType.PROXY)
                {	
                    DocumentInstance fault = XMLUtil.BuildFault("Server.UnknownOperation", TxtMgr.GetFormatted("unknown-url", path), null, (string) null);
                    if (loggable)
                    {	
                        MsgLogger.Log(Level.FINE, "No groupList found for " + Support.ToString(path) + ". Returning fault for proxy : " + StringSupport.CreateString(fault.GetSource()));
                    }
                    return new ErrorProcessor(this, fault);
                }
                else
                {	
                    if (loggable)
                    {	
                        MsgLogger.Log(Level.FINE, "No groupList found for " + Support.ToString(path) + "Returning null MessageProcessor for inserver.");
                    }
                    return null;
                }
            }
            else
            {	
                if (loggable)
                {	
                    MsgLogger.Log(Level.FINE, "Returning new MessageProcessorStandard");
                }
                // The processor receives the same configuration copy and group list, so it does
                // not read CurrentConfig again.
                return new MessageProcessorStandard(this, Backplane, listener, path, config, opList, loggable);
            }
        }
		
        public virtual void  ProcessActions(Context ctx, IJCollection actions, Logger localLogger)
        {	
            // Only ContextStandard contexts are accepted. Any other class gets an
            // ArgumentException whose text names both types.
            if (!(ctx is ContextStandard))
            {	
                string text = TxtMgr.GetText("bad-context-class", ctx.GetType().FullName, typeof(ContextStandard).FullName);
                throw new System.ArgumentException(text);
            }
			
            ContextStandard context = (ContextStandard) ctx;
            ContextStandard.ActionHistoryDocument actionHistory = context.GetActionHistory();
            // Actions run against the context's own action history document, which is null unless
            // BuildContext created one.
            MessageProcessorStandard.ProcessActions(context, actions, true, localLogger, actionHistory);
        }
		
        public virtual void  SetSaveContextSnapshot(bool save)
        {	
            // Enabling requires both logConfig and ContextSnapshotDest; otherwise a warning is
            // logged and the flag is forced to false. Disabling always succeeds.
            if (save && !(this.logConfig != null && ContextSnapshotDest != null))
            {	
                Logger.Log(Level.WARNING, "Context snapshots cannot be enabled because logging is not enabled in the agent.");
                save = false;
            }
            SavingContextSnapshots = save;
        }

        internal virtual void SaveSnapshot(Context ctx)
        {	
            AgentConfigStandard config = (AgentConfigStandard) ctx.GetConfig();
			
            // Every callback registered on the configuration prepares the context, in list order,
            // before the snapshot document is taken.
            if (config.CtxCallbacks != null)
            {	
                for (int i = 0; i < config.CtxCallbacks.Size(); i++)
                {	
                    PrepareContextDocumentCallBack callback = (PrepareContextDocumentCallBack) config.CtxCallbacks.Get(i);
                    callback.PrepareContext(ctx);
                }
            }
			
            XmlDocument doc = ctx.GetSnapshot();

            // The callbacks and snapshot creation run even when logConfig turns out to be null
            // below.
            DocumentInstance documentInstance = DocumentInstanceFactory.Create(doc, false);
			
            // A later configuration can leave logConfig unset while snapshots stay enabled; no
            // snapshot is saved then.
            LogConfig log = logConfig;
            if (log == null)
            {	
                return;
            }
            LogRecord rec = log.NewRecord("contextSnapshot");
            // The snapshot is serialized by an identity transform with no XML declaration. The
            // bytes are stored together with the transformer's output encoding.
            IdentityTransformer identity = XSLTFactory.NewIdentityTransformer();
            identity.SetOutputProperty("omit-xml-declaration", "yes");
			
            try
            {	
                byte[] bytes = identity.TransformToBytes(documentInstance.GetDOM());
				
                string encoding = identity.GetOutputProperty("encoding");
                rec.SetBytes(bytes, encoding);
				
                // With no destination set, the record is built but never written.
                if (ContextSnapshotDest != null)
                {	
                    ContextSnapshotDest.Log(ctx, null, rec);
                }
            }
            catch (ActionException e)
            {	
                // Both of these failures are logged at SEVERE and swallowed, so they do not
                // propagate out of SaveSnapshot.
                Logger.Log(Level.SEVERE, "Internal error: log to snapshot threw {0}", e);
            }
            catch (System.Xml.Xsl.XsltException e)
            {	
                Logger.Log(Level.SEVERE, "Internal error: identity transformation failed to generate bytes for the context snapshot: {0}", e);
            }
        }

        /// <summary>
        /// Creates the context for one message event. The request document is added under "request"
        /// before the context is built. If building the context document fails, a warning is logged
        /// with the pretty-printed response, or a placeholder when there is none, and the context
        /// is still returned. Operation info is always created; action history is created only when
        /// the configuration enables it.
        /// </summary>
        public virtual Context BuildContext(AgentConfig config, int @event, DocumentInstance request, OpInfo operationInformation)
        {	
            ContextStandard context = new ContextStandard(config, @event);
            context.Add("request", request);
            try
            {	
                config.BuildContext(context, false);
            }
            catch (ContextDocumentBuilderException ex)
            {	
                string resp = "{no response document}";
                DocumentInstance respDoc = context.Get("response");
                if (respDoc != null)
                {	
                    DocumentPrettyPrinter ppr = new BrileRix.Xmlaccess.Xml.DocumentPrettyPrinter(respDoc.GetDOM());
                    resp = ppr.ToString();
                }
                string message = TxtMgr.GetText("ex-ctx-doc-build", ex, resp);
                Logger.Log(Level.WARNING, message, ex);
            }
            context.CreateOpInfo(operationInformation);
            // DoActionHistory comes from the enable attribute of the actionHistory element read by
            // the configurator.
            if (((AgentConfigStandard)config).DoActionHistory)
            {
                context.CreateActionHistory(context, operationInformation);
            }
            return context;
        }
		
        internal static ExtensionConfig GetConfigurator()
        {
            // Each call returns a new configurator, which holds no state of its own.
            return new Configurator();
        }
    }
}
