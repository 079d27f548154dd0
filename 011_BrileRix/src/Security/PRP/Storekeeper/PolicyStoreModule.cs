/*
 * Installs the storekeeper in the agent. Initialize keeps the backplane and registers one
 * PolicyStoreAction as the handler for accessPolicyStore messages. The module is also its own
 * configurator. ConfigReadStep finds the amf policyStoreConfiguration element and passes it to the
 * action's Configure, together with this module. The module supplies the encryptor and backplane
 * that each new SKConfig needs. The other configuration hooks are empty.
 */
using System;
using BrileRix.Security.PRP;
using BrileRix.AgentNS;
using BrileRix.Xmlaccess.Xml;
using BrileRix.Util;
using BrileRix.Logging;
using BrileRix.Framework;
using BrileRix.Xmlaccess.Utils;
using BrileRix.Xmlaccess.Digester;
using BrileRix.Util.Text;
using BrileRix.Security.PRP.Transport;
using BrileRix.Xmlaccess;
using System.Xml;
using BrileRix.Framework.Lang;
using BrileRix.Util.Security;
using BrileRix.Security.PRP.Util;
using BrileRix.Security.PRP.Storekeeper;

namespace BrileRix.Security.PRP.Storekeeper
{
	using Common = BrileRix.Security.PRP.Util.Common;
	public class PolicyStoreModule : Module, ExtensionConfig
	{
		private const String PACKAGE_NAME = "com.brilerix.security.prp.storekeeper";
		private const String CLASS_LOCAL = "PolicyStoreModule";

		private const String MODULE_NAME = "com.brilerix.authorization.storekeeper";
		private const String MODULE_DESC = "BrileRix's Authorization Policy Storekeeper";
		private const String MODULE_VER = "0.1";
		private const String STOREKEEPER_CONFIG_TAG = "policyStoreConfiguration";
		public const String CHANGE_POLICY_ACTION = "accessPolicyStore";
		
		private static readonly String NL = JSystem.GetProperty("line.separator");

		private static readonly String CLASS_NAME = PACKAGE_NAME + "." + CLASS_LOCAL;

		private static Logger logger = Logger.GetLogger(CLASS_NAME);

		private static readonly String STOREKEEPER_CONFIG_XPATH = ".//" + "ap" + ":" + STOREKEEPER_CONFIG_TAG;
		private static readonly String STOREKEEPER_CONFIG_XPATH2 = ".//" + "http://namespace.brilerix.com/amf" + ":" + STOREKEEPER_CONFIG_TAG;
		private static readonly String STOREKEEPER_CONFIG_XPATH3 = ".//" + STOREKEEPER_CONFIG_TAG;

		/// <summary>
		/// Set in Initialize and used by ConfigReadStep, so Initialize must run before any
		/// configuration is read.
		/// </summary>
		private static PolicyStoreAction AccessHandler;


		private Backplane Backplane;


        public PolicyStoreModule() : base(MODULE_NAME, MODULE_DESC, MODULE_VER)
		{
            _AP_Init();
		}

		public override void Initialize(Backplane bp)
		{
			Backplane = bp;
			
			MessagingSystem msgSys = bp.GetMessagingSystem();

			// A fresh action is registered on each Initialize call. Its dispatcher and
			// configuration are static, so they are shared no matter which instance handles a
			// message.
			AccessHandler = new PolicyStoreAction();
			msgSys.RegisterMessageHandler(CHANGE_POLICY_ACTION, AccessHandler);

			logger.Log(Level.CONFIG, "installed policy storekeeper handler");
		}

		public override void InitializationComplete()
		{
		}

		public override ExtensionConfig GetConfigurator()
		{
			return this;
		}

		public virtual void StartConfigSteps(AgentConfig newConf)
		{
		}

		public virtual void EndConfigSteps(AgentConfig newConf)
		{
		}

		public virtual void ConfigReadStep(AgentConfig newConf, XmlNode configDoc, ConfigStep step)
		{
			logger.Log(Level.CONFIG, "receiving a policy storekeeper configuration");
			
			if (logger.IsLoggable(Level.FINEST))
				logger.Log(Level.FINEST, new DocumentPrettyPrinter(configDoc).ToString());

			// If the element is absent, the method only logs and returns, and the current
			// storekeeper configuration stays in force.
			XmlNode psConfigNode = Common.SearchChild(configDoc, STOREKEEPER_CONFIG_TAG, "http://namespace.brilerix.com/amf");
			if (psConfigNode == null)
			{
				logger.Log(Level.CONFIG, "policy storekeeper configuration node not found");
				return;
			}
			
			// The result is only logged here, because Configure has already reported any error to
			// newConf.
			if (AccessHandler.Configure(newConf, (XmlElement) psConfigNode, this))
				logger.Log(Level.CONFIG, "policy storekeeper configured");
			else
				logger.Log(Level.CONFIG, "failed to configure the policy storekeeper");
		}

		public virtual void ConfigProcessStep(AgentConfig newConf, ConfigStep step)
		{
		}

		public virtual void ConfigurationComplete(AgentConfig newConf)
		{
		}

		public virtual void ConfigurationAbort(AgentConfig newConf)
		{
		}

		public virtual Backplane GetBackplane()
		{
			return Backplane;
		}

		/// <summary>
		/// Asks the factory for the default encryptor each time this is called, rather than keeping
		/// one.
		/// </summary>
		public virtual Encryptor GetEncryptor()
		{
			Encryptor enc = EncryptorFactory.GetDefaultEncryptor();
			return enc;
		}


        /// <summary>
        /// Until Initialize runs, GetBackplane returns null.
        /// </summary>
        private void _AP_Init()
        {
            Backplane = null;
        }
    }
}
