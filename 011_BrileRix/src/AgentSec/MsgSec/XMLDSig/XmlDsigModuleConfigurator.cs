using System;
using System.Xml;
using BrileRix.AgentNS;
using BrileRix.Framework;
using BrileRix.Framework.Lang;
using BrileRix.Framework.Util;
using BrileRix.Logging;
using BrileRix.Util;
using BrileRix.Util.Text;
using BrileRix.Xmlaccess.Digester;
using BrileRix.DOM;
using BrileRix.Security.Util;
using BrileRix.Common.MsgSec.XmlDSig;
using BrileRix.Common.MsgSec;
using BrileRix.Common.Trust;
namespace BrileRix.AgentSec.MsgSec.XMLDSig
{
	using Keystore = BrileRix.Security.Util.Keystore;
	/// 
	///ConfigurationAuthority for the MsgSec Pkg module.
	/// 
	public class XmlDsigModuleConfigurator : MsgSecConfiguratorBase, ExtensionConfig
	{
		/// <summary>
		/// Built from a package prefix and CLASS_LOCAL, so the logger name follows the package path
		/// rather than the C# namespace.
		/// </summary>
		private static readonly string CLASS_NAME = "com.brilerix.agent.msgsec.xmldsig" + "." + CLASS_LOCAL;
		private static Logger Logger = Logger.GetLogger(CLASS_NAME);
		private const string CLASS_LOCAL = "XmlDsigModuleConfigurator";
		private static TextManager Errors =  Package.Errors;
		private const string XMLDSIG_CONFIG_TAG = "xmldsigConfiguration";
		/// <summary>
		/// Matches xmldsigConfiguration elements at any depth under the config node, using the "ap"
		/// prefix the config iterator must resolve.
		/// </summary>
		private static readonly String XMLDSIG_CONFIG_XPATH = ".//" + "ap" + ":" +  XMLDSIG_CONFIG_TAG;
		private const string CHECKSIG_TAG = "checkSignature";
		private static readonly String CHECKSIG_XPATH = ".//" + "ap" + ":" + CHECKSIG_TAG;
		private const string SIGN_TAG = "sign";
		private static readonly String SIGN_XPATH = ".//" + "ap" + ":" + SIGN_TAG;
		private XmlDsigModule XmlDsigModule;
		private XmlDsigSettings XmlDsigSettings;
		private IJList CheckSigActions;
		private IJList SignActions;
		private DigSigProvider Provider;
		internal XmlDsigModuleConfigurator(XmlDsigModule ds)  
		{
			this.XmlDsigModule = ds;
			XmlDsigSettings = null;
			// Both action lists start empty and are filled only during the read step, then walked
			// again during the process step.
			CheckSigActions =  new JLinkedList();;
			SignActions =  new JLinkedList();;
			Provider = null;
		}
		///
		///Start a new step in the configuration process for Ws-Security configuration.
		///This method is called once by the AgentConfig for this agent instance at the beginning of configuration.
		/// @param newConf the new AgentConfig.
		/// @see #endConfigSteps
		/// 
		public override void StartConfigSteps(AgentConfig newConf)
		{
			base.StartConfigSteps(newConf);
			Logger.Log(Level.FINE, Errors.GetText("configuring-xmldsig-module", "startConfigSteps"));
		}
		///
		///Ends a configuration step for the raw configuration document for Ws-Security configuration.
		///This method is called after all agent extensions have processed the
		///raw configuration document.
		/// @param newConf the new AgentConfig.
		/// @see #startConfigSteps
		/// 
		public override void EndConfigSteps(AgentConfig newConf)
		{
			Logger.Log(Level.FINE, Errors.GetText("configuring-xmldsig-module", "endConfigSteps"));
		}
		///
		///Phase 1 (read) configuration step for Ws-Security configuration.
		///This method is called for each step during raw configuration document processing.
		/// @param newConf the new AgentConfig.
		/// @param configDoc   the config document currently being processed? (Node)
		/// @param step the phase of configuration information being provided (ConfigStep).
		/// 
		public override void ConfigReadStep(AgentConfig newConf, XmlNode configDoc, ConfigStep step) 
		{
			Logger.Log(Level.FINE, Errors.GetText("configuring-xmldsig-module", "configReadStep"));
			// get the provider:
			try
			{
				if (Provider == null) 
				{
					// The provider is looked up once and cached; later read steps reuse it. On
					// failure it stays null and the error is reported instead of thrown.
					Provider = (DigSigProvider)ProviderFactory.GetDigSigProvider(null);
				}
			}
			catch (Exception t) 
			{
				ThrowableSupport.printStackTraceToConsole(t);
				string msg = Errors.GetText("cannot-find-digsig-provider", t);
				((Digester)newConf).ReportError(AgentConfig_Constants.ERROR, null, null, msg);
				// note we will have null values in checks below and be able
				// to report them.
			}
			// process config:
			ConfigureSettings(newConf, configDoc);
			ConfigureCheckSigs(newConf, configDoc);
			ConfigureSigns(newConf, configDoc);
		}
		///
		///Phase 2 (process) configuration step for Ws-Security configuration.
		///Extensions may cross-check and interrogate configuration information here.
		/// 
		/// @param newConf the new AgentConfig.
		/// @param step the phase of configuration information being provided (ConfigStep).
		/// @see ConfigStep
		/// 
		public override void ConfigProcessStep(AgentConfig newConf, ConfigStep step)
		{
			Logger.Log(Level.FINE, Errors.GetText("configuring-xmldsig-module", "configProcessStep"));
			// Setup keystore stuff
			if (XmlDsigSettings != null)
			{
				try
				{
					IJIterator it = null;
					// All keystore references are resolved before any Validate call, so validation
					// sees the resolved keystores.
					XmlDsigSettings.DereferenceObjects(this.KeystoreFinder);
					it = CheckSigActions.Iterator();
					while (it.HasNext()) 
					{
						CheckSignatureAction action = (CheckSignatureAction) it.Next();
						action.ProcessConfig(newConf);
						action.DereferenceObjects(this.KeystoreFinder);
					}
					it = SignActions.Iterator();
					while (it.HasNext()) 
					{
						SignAction action = (SignAction) it.Next();
						action.ProcessConfig(newConf);
						action.DereferenceObjects(this.KeystoreFinder);
					}
					// Validation runs only after every action has been processed and dereferenced;
					// the first failure skips every step after it.
					XmlDsigSettings.Validate();
					it = CheckSigActions.Iterator();
					while (it.HasNext()) 
					{
						CheckSignatureAction action = (CheckSignatureAction) it.Next();
						action.Validate();
					}
					it = SignActions.Iterator();
					while (it.HasNext()) 
					{
						SignAction action = (SignAction) it.Next();
						action.Validate();
					}
				}
				catch (Exception t) 
				{
					XmlNode badNode = null;
					string msg = null;
					// A ConfigException carries the offending node, so the error can point at it;
					// other exceptions are reported without a node.
					if (t is ConfigException) 
					{
						ConfigException ce = (ConfigException) t;
						badNode = ce.GetBadNode();
						msg = ce.Message;
					}
					else 
					{
						ThrowableSupport.printStackTraceToConsole(t);
						msg = Errors.GetText("compile-err-xmldsig-module", t);
					}
					((Digester)newConf).ReportError(AgentConfig_Constants.ERROR, badNode, null, msg);
				}
			}
		}
		///
		///End configuration to provide an opportunity to clean up.
		/// 
		/// @param newConf the new AgentConfig.
		///
		public override void ConfigurationComplete(AgentConfig newConf)
		{
			Logger.Log(Level.FINE, Errors.GetText("configuring-xmldsig-module", "configurationComplete"));
			// The module switches to this configurator only once configuration completes; an
			// aborted run leaves the previous one in place.
			XmlDsigModule.SetCurrentConfigurator(this);
		}
		///
		///Abort configuration to provide an opportunity to the extension to cleanup.
		/// @param newConf the new AgentConfig.
		///
		public override void ConfigurationAbort(AgentConfig newConf)
		{
			Logger.Log(Level.FINE, Errors.GetText("configuring-xmldsig-module", "configurationAbort"));
		}
		///
		///Configure settings
		/// @param newConf AgentConfig we are configuring
		/// @param configDoc the configuration document
		/// 
		private void ConfigureSettings(AgentConfig newConf, XmlNode configDoc)
		{
			NodeIterator it = newConf.GetNodeIterator(configDoc, XMLDSIG_CONFIG_XPATH);
			// A null iterator means no settings element; XmlDsigSettings stays null and the module
			// counts as disabled.
			if (it == null)
			{
				Logger.Log(Level.CONFIG, Errors.GetText("no-xmldsig-config-element"));
				return;
			}
			int nGot = 0;
			XmlNode settingsNode;
			XmlNode errorNode = null;
			string errorMsg = null;
			while ((settingsNode=it.NextNode()) != null)
			{
				// Only one settings element is allowed. The second is reported as an error and
				// ignored, and so are any after it.
				if (nGot > 0)
				{
					errorNode = settingsNode;
					errorMsg = Errors.GetText("multiple-xmldsig-config-nodes");
					((Digester)newConf).ReportError(AgentConfig_Constants.ERROR, errorNode, null, errorMsg);
					break;
				}
				nGot++;
				if (Logger.IsLoggable(Level.CONFIG))
				{
					Logger.Log(Level.FINE, Errors.GetText("configuring-xmldsig-config-node"));
				}
				// Configure XmlDsigSettings:
				try
				{
					// On failure XmlDsigSettings keeps its earlier value, which is null on the
					// first pass.
					XmlDsigSettings = new XmlDsigSettings((XmlElement) settingsNode);
				}
				catch (Exception t)
				{
					if (t is ConfigException) 
					{
						ConfigException ce = (ConfigException) t;
						errorNode = ce.GetBadNode();
						errorMsg = ce.Message;
					}
					else 
					{
						ThrowableSupport.printStackTraceToConsole(t);
						errorMsg = Errors.GetText("bad-dsig-settings", t);
					}
					((Digester)newConf).ReportError(AgentConfig_Constants.ERROR, errorNode, null, errorMsg);
				}
				// Check for the existence of the DigSigProvider
				if (XmlDsigSettings != null && XmlDsigSettings.IsEnabled())
				{
					IsMsgSecPkgInstalled(newConf, settingsNode);
				}
			}
		}
		///
		///Configure CheckSignature Elements
		/// @param newConf AgentConfig we are configuring
		/// @param configDoc the configuration document
		/// 
		private void ConfigureCheckSigs(AgentConfig newConf, XmlNode configDoc) 
		{
			NodeIterator it = newConf.GetNodeIterator(configDoc, CHECKSIG_XPATH);
			if (it == null) 
			{
				Logger.Log(Level.CONFIG, Errors.GetText("no-checksig-nodes"));
				return;
			}
			int ncount = 0;
			XmlNode node = it.NextNode();
			// The package check runs once against the first node; if it fails, none of the
			// checkSignature elements are registered.
			if (node == null || !IsMsgSecPkgInstalled(newConf, node)) 
			{
				return;
			}
			while (node != null) 
			{
				if (Logger.IsLoggable(Level.CONFIG)) 
				{
					// The counter only advances while CONFIG logging is on, so it serves the log
					// message alone.
					ncount++;
					Logger.Log(Level.FINE, Errors.GetText("configuring-nth-checksig-node", Nth(ncount)));
				}
				CheckSignatureAction action = new CheckSignatureAction(newConf, node, this);
				CheckSigActions.Add(action);
				// Each action is kept locally for the process step and also registered with the
				// agent config so it runs at runtime.
				newConf.RegisterAction(action);
				node = it.NextNode();
			}
		}
		///
		///Configure Sign Elements
		/// @param newConf AgentConfig we are configuring
		/// @param configDoc the configuration document
		/// 
		private void ConfigureSigns(AgentConfig newConf, XmlNode configDoc)
		{
			NodeIterator it = newConf.GetNodeIterator(configDoc, SIGN_XPATH);
			if (it == null) 
			{
				Logger.Log(Level.CONFIG, Errors.GetText("no-sign-nodes"));
				return;
			}
			int ncount = 0;
			XmlNode node = it.NextNode();
			// Same gate as for checkSignature: an empty result or a failed package check registers
			// no sign actions.
			if (node == null || !IsMsgSecPkgInstalled(newConf, node)) 
			{
				return;
			}
			while (node != null) 
			{
				if (Logger.IsLoggable(Level.CONFIG)) 
				{
					ncount++;
					Logger.Log(Level.FINE, Errors.GetText("configuring-nth-sign-node", Nth(ncount)));
				}
				SignAction action = new SignAction(newConf, node, this);
				SignActions.Add(action);
				newConf.RegisterAction(action);
				node = it.NextNode();
			}
		}
		///
		///Returns whether the XML Digital Signature module envelopes are enabled or not.
		/// @return  boolean.
		/// 
		public virtual bool IsEnabled() 
		{
			// Settings that are missing or failed to parse count as disabled.
			if (XmlDsigSettings == null) 
			{
				return false;
			}
			return XmlDsigSettings.IsEnabled();
		}
		///
		///Get the associated XmlDsigModule.
		/// @return XmlDsigModule.
		/// 
		public virtual XmlDsigModule GetXmlDsigModule() 
		{
			return XmlDsigModule;
		}
		///
		///Get the trust model.
		/// @return the trust model.
		/// 
		public virtual TrustModel GetTrustModel() 
		{
			// The getters below return null until settings have been read successfully.
			if (XmlDsigSettings == null) 
			{
				return null;
			}
			return XmlDsigSettings.GetTrustModel();
		}
		///
		///Get the default signature parameters.
		/// @return the default signature parameters
		/// 
		public virtual SignatureParameters GetDefaultSigParams() 
		{
			if (XmlDsigSettings == null) 
			{
				return null;
			}
			return XmlDsigSettings.GetDefaultSigParams();
		}
		///
		///Get the default signing keystore ref.
		/// @return the default signing keystore ref
		/// 
		public virtual KeystoreRef GetSigningKeystoreRef() 
		{
			if (XmlDsigSettings == null) 
			{
				return null;
			}
			return XmlDsigSettings.GetSigningKeystoreRef();
		}
		///
		///Get the signing keystore.
		/// @return the signing keystore.
		/// 
		public virtual Keystore GetSigningKeystore() 
		{
			if (XmlDsigSettings == null) 
			{
				return null;
			}
			return XmlDsigSettings.GetSigningKeystore();
		}
		///
		///Returns the name of this extension.
		/// @return the name of this extension (String).
		///
		public override string GetName()
		{
			return XmlDsigModule.GetName();
		}
		///
		///Retrieves the version of this extension (e.g., "2.5").
		/// @return the version of this extension (String).
		///
		public override string GetVersion()
		{
			return XmlDsigModule.GetVersion();
		}
		///
		///Gets the cached MsgSecProvider.
		/// @return the cached MsgSecProvider.
		/// 
		public override MsgSecProvider GetMsgSecProvider()
		{
			// Null if the provider lookup failed in ConfigReadStep.
			return Provider;
		}
	}                                     
}
