using BrileRix.AgentNS.Redirect;
using BrileRix.DOM;
using BrileRix.Framework.Util;
using BrileRix.Instruments;
using BrileRix.Logging;
using BrileRix.Protocol;
using BrileRix.Framework;
using BrileRix.Util.Text;
using BrileRix.Wsutility.Wsdl;
using BrileRix.XmlSchema;

namespace BrileRix.AgentNS.BackplaneNS
{
	/// <summary> The agent module for core backplane functionality.</summary>
	///
	/// <remarks>
	///    $RCSfile$   $Revision: #3 $
	/// </remarks>
	public class CoreModule:Module, ExtensionConfig
	{
		private const System.String MODULE_NAME = "com.brilerix.agent.backplane.CoreModule";
		private const System.String MODULE_DESC = "Agent Core Module";
		private const System.String MODULE_VER = "2.1";
		private static Logger Logger;
		
		/// <summary> Create a new core module.
		/// 
		/// </summary>
		/// <returns> the new core module.
		/// </returns>
		public CoreModule():base(MODULE_NAME, MODULE_DESC, MODULE_VER)
		{
		}
		
		
		// implements Extension
		
		/// <summary> Perform initialization.</summary>
		public override void  Initialize(Backplane bp)
		{
			// Every handler below is registered on the backplane's messaging system, so they are
			// available before any configuration step runs.
			MessagingSystem msgSys = bp.GetMessagingSystem();
			
			// message handlers for the core agent library
			msgSys.RegisterMessageHandler("traceLogger", new InternalLoggerAction());
			msgSys.RegisterMessageHandler("getAgentInfo", new AgentInfoAction());
			msgSys.RegisterMessageHandler(ProcessingPhase.GET_SUBPHASES, new ProcessingPhase.GetSubphasesAction());
			
			// The constructor is kept for its side effect: it is given the messaging system, and
			// the created object is not stored.
			new ContextSnapshotAction(msgSys);
			
			// This cast throws if the backplane is not a StandardBackplane, so this module needs
			// one.
			StandardBackplane stdBp = (StandardBackplane) bp;
			stdBp.RegisterMessageHandlers(msgSys);
			
			// RT web services related handlers
			WSDLOperations.RegisterMessageHandlers(msgSys);
			
			// eagerly create service protocols
			SOAPProtocol.GetInstance();
			// Calling GetInstance here creates the protocol singletons during initialization, not
			// on first use.
			HTTPProtocol.GetInstance();
			
			// register the messaging settings.
			bp.RegisterConfigurationNode("http://namespace.brilerix.com/amf", "messageSystemFacility", "urn:com.brilerix.amf.settings.messaging");
		}
		
		/// <summary> Get the configuration complete notification recepient.
		/// 
		/// </summary>
		/// <returns> the recipient.
		/// </returns>
		public override ExtensionConfig GetConfigurator()
		{
			// The module is its own configurator, so the configuration steps below arrive on this
			// same instance.
			return this;
		}
		
		/// <summary> Notify this module that initialization has completed.</summary>
		public override void  InitializationComplete()
		{
		}
		
		
		// implements ExtensionConfig
		
		/// <summary>Start the config sequence. </summary>
		public virtual void  StartConfigSteps(AgentConfig newConf)
		{
		}
		
		/// <summary>all steps are done</summary>
		public virtual void  EndConfigSteps(AgentConfig newConf)
		{
			// Global documents are validated only after every read and process step, so each one
			// is checked against the full new configuration.
			IJIterator it = newConf.GetGlobalConfDocuments();
			while (it.HasNext())
			{
				GlobalDocument doc = (GlobalDocument) it.Next();
				doc.Validate(newConf);
			}
		}
		
		
		/// <summary> Read an augmentation.</summary>
		public virtual void  ConfigReadStep(AgentConfig newConf, System.Xml.XmlNode configDoc, ConfigStep step)
		{
			// Core actions are registered first, before action lists, logger settings, global
			// documents and named XPath expressions are read from the same document.
			ConfigureCoreActions(newConf, configDoc, step);
			ActionList.ConfigureActionLists(newConf, configDoc);
			InternalLoggerAction.Configure(newConf, configDoc);
			SetActionStatus.ConfigureSetActionStatus(newConf, configDoc);
			GlobalDocument.ConfigureAll(newConf, configDoc);
			NamedXPathExpression.ConfigureAll(newConf, configDoc);
		}
		
		/// <summary> Process an augmentation.</summary>
		public virtual void  ConfigProcessStep(AgentConfig newConf, ConfigStep step)
		{
			// Named XPath references are resolved in the process step, after the read steps have
			// collected every named expression.
			IJIterator it = newConf.GetNamedXPathExpressionRefs();
			while (it.HasNext())
				((XPathRef) it.Next()).Resolve();
		}
		
		
		// implements ConfigReceiver
		
		/// <summary> Notify that configuration has completed.</summary>
		public virtual void  ConfigurationComplete(AgentConfig newConf)
		{
		}
		
		/// <summary> Notify that configuring has aborted.</summary>
		public virtual void  ConfigurationAbort(AgentConfig newConf)
		{
		}
		
		private void  ConfigureCoreActions(AgentConfig newConf, System.Xml.XmlNode configDoc, ConfigStep step)
		{
			// register with dispatcher
			System.Xml.XmlNode el;
			
			// A null iterator means nothing to scan, and the loop ends without registering
			// anything.
			for (DOM.NodeIterator iter = newConf.GetNodeIterator(configDoc, ".//ap:pivot"); iter != null && (el = iter.NextNode()) != null; )
			{
				PivotAction pivAct = new PivotAction(newConf, el);
				newConf.RegisterAction(pivAct);
			}
			
			// Set actions are registered after every pivot action in the document, whatever their
			// order in the document.
			for (DOM.NodeIterator iter = newConf.GetNodeIterator(configDoc, ".//ap:set"); iter != null && (el = iter.NextNode()) != null; )
			{
				SetAction setAct = new SetAction(newConf, el);
				newConf.RegisterAction(setAct);
			}
			
			for (DOM.NodeIterator iter = newConf.GetNodeIterator(configDoc, ".//ap:return"); iter != null && (el = iter.NextNode()) != null; )
			{
				ReturnAction ret = new ReturnAction(newConf, el);
				newConf.RegisterAction(ret);
			}
		}
		static CoreModule()
		{
			// Every CoreModule shares one logger, which is created once when the type is first
			// used.
			Logger = Logger.GetLogger("com.brilerix.agent.backplane");
		}
	}
}
