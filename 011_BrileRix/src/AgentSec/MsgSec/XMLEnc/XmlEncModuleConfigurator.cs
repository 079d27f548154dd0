namespace BrileRix.AgentSec.MsgSec.XMLEnc {
	using NS = BrileRix.Xmlaccess.Xml.Namespace;
	using System;
	using System.Xml;

	using BrileRix.Framework;
	using BrileRix.Framework.Util;
	using BrileRix.Framework.Lang;
	using BrileRix.Logging;
	using BrileRix.Util.Text;
	using BrileRix.Util;
	using BrileRix.Xmlaccess.Digester;
	using BrileRix.AgentNS;
	using BrileRix.Security.Util;
	using BrileRix.Xmlaccess.Soap;
	using BrileRix.Common.MsgSec.XmlEnc;

	using BrileRix.DOM;

	/// <summary>
	/// Configurator for XML encryption Agent module. This module enables one to encrypt
	/// or decrypt XML data using the
	/// <code>http://www.w3.org/2001/04/xmlenc-core</code> specification.
	/// </summary>
	public class XmlEncModuleConfigurator : MsgSecConfiguratorBase, ExtensionConfig {

		/// <summary>
		/// The name of this class, without the package name.
		/// </summary>
		private const String CLASS_LOCAL = "XmlEncModuleConfigurator";

		/// <summary>
		/// The name of this class.
		/// </summary>
		private static readonly String CLASS_NAME = Package.NAME + "." + CLASS_LOCAL;

		/// <summary>
		/// The <code>Logger</code> for this instance.
		/// </summary>
		private static Logger Logger = BrileRix.Logging.Logger.GetLogger(CLASS_NAME);

		/// <summary>
		/// The error message <code>TextManager</code> for this instance.
		/// </summary>
		private static TextManager Errors = Package.Errors;

		/// <summary>
		/// The XML tag of an XML encryption Agent module specification.
		/// </summary>
		private const String XMLENC_CONFIG_TAG = "xmlencConfiguration";

		/// <summary>
		/// The XML tag of a decrypt Action specification.
		/// </summary>
		private const String DECRYPT_TAG = "decrypt";

		/// <summary>
		/// The XML tag of an encrypt Action specification.
		/// </summary>
		private const String ENCRYPT_TAG = "encrypt";

		/// <summary>
		/// XPath expression that matches all error config elements.
		/// </summary>
		private static readonly String XMLENC_CONFIG_XPATH = ".//" + Support.ToString(NS.AP_PREFIX) + ":" + XMLENC_CONFIG_TAG;

		/// <summary>
		/// XPath expression that matches all decrypt elements.
		/// </summary>
		private static readonly String DECRYPT_XPATH = ".//" + Support.ToString(NS.AP_PREFIX) + ":" + DECRYPT_TAG;

		/// <summary>
		/// XPath expression that matches all encrypt elements.
		/// </summary>
		private static readonly String ENCRYPT_XPATH = ".//" + Support.ToString(NS.AP_PREFIX) + ":" + ENCRYPT_TAG;

		/// <summary>
		/// The <code>XmlEncModule</code> that this configurator configures.
		/// </summary>
		private XmlEncModule XmlEncModule;

		/// <summary>
		/// Encryption settings for XML encryption Agent module instance.
		/// </summary>
		private XmlEncSettings XmlEncSettings;

		/// <summary>
		/// Decrypt Action specifications for XML encryption Agent module instance.
		/// It's a List of <code>DecryptAction</code>.
		/// </summary>
		private IJList DecryptActions = new JLinkedList();

		/// <summary>
		/// Encrypt Action specifications for encryption Agent module instance.
		/// It's a List of <code>EncryptAction</code>.
		/// </summary>
		private IJList EncryptActions = new JLinkedList();

		/// <summary>
		/// The XML encryption platform-specific provider.
		/// </summary>
		private EncryptProvider Provider;

		/// <summary>
		/// Constructor
		/// 
		/// </summary>

		internal XmlEncModuleConfigurator(XmlEncModule ds) {
			this.XmlEncModule = ds;
		}

		/// <summary>
		/// Performs initial per-module configuration tasks.
		/// <para>
		/// In a pre-read step, we initialize previous/old instances.
		/// </para>
		/// </summary>
		///
		/// <param name="newConf"> the new configuration </param>
		public override void StartConfigSteps(AgentConfig newConf) {
			base.StartConfigSteps(newConf);
			Logger.Log(Level.FINE, Errors.GetText("configuring-xmlenc-module", "startConfigSteps"));
		}

		/// <summary>
		/// Performs final per-module configuration tasks.
		/// </summary>
		///
		/// <param name="newConf"> the new configuration </param>
		public override void EndConfigSteps(AgentConfig newConf) {
			Logger.Log(Level.FINE, Errors.GetText("configuring-xmlenc-module", "endConfigSteps"));
		}

		/// <summary>
		/// Reads data from configuration document for per-module configuration settings.
		/// Note that we cannot look up objects by name because they may not be created yet,
		/// hence the need for the two-step configuration process.
		/// </summary>
		///
		/// <param name="newConf"> the new config
		/// </param>
		/// <param name="configDoc"> the config doc
		/// </param>
		/// <param name="step"> the step </param>
		public override void ConfigReadStep(AgentConfig newConf, XmlNode configDoc, ConfigStep step) {
			Logger.Log(Level.FINE, Errors.GetText("configuring-xmlenc-module", "configReadStep"));

			try {
				if (Provider == null) {
					// The provider is looked up only once per configurator. A failure is reported
					// as a configuration error, but reading carries on, and actions built
					// afterwards receive a null provider.
					Provider = (EncryptProvider) ProviderFactory.GetEncryptProvider(null);
				}
			} catch(System.Exception e) {
				ThrowableSupport.printStackTraceToConsole(e);
				String errMsg = Errors.GetText("cannot-find-encrypt-provider", e);
				newConf.ReportError(AgentConfig_Constants.ERROR, null, null, errMsg);
			}

			// The provider and the settings must be read before the actions. Action constructors
			// fetch the provider, and IsMsgSecPkgInstalled and later steps depend on the settings.
			ConfigureSettings(newConf, configDoc);
			ConfigureDecrypts(newConf, configDoc);
			ConfigureEncrypts(newConf, configDoc);
		}

		/// <summary>
		/// Replaces references to later-defined items with objects.
		/// </summary>
		///
		/// <param name="newConf"> the new config
		/// </param>
		/// <param name="step"> the step </param>
		public override void ConfigProcessStep(AgentConfig newConf, ConfigStep step) {
			Logger.Log(Level.FINE, Errors.GetText("configuring-xmlenc-module", "configProcessStep"));
			/*
			 * We can't validate config until the main security module's config processing step,
			 * because module-level stuff like keystores aren't available until then.
			 */
			if (XmlEncSettings != null) {
				try {
					IJIterator iter = null;

					// Every object is dereferenced before anything is validated, because
					// validation relies on keystores that have already been resolved.
					XmlEncSettings.DereferenceObjects(KeystoreFinder);

					// Process object refernces to other actions
					iter = DecryptActions.Iterator();
					while (iter.HasNext()) {
						DecryptAction act = (DecryptAction) iter.Next();
						act.ProcessConfig(newConf);
						act.DereferenceObjects(KeystoreFinder);
					}

					iter = EncryptActions.Iterator();
					while (iter.HasNext()) {
						EncryptAction act = (EncryptAction) iter.Next();
						// ProcessConfig must come before DereferenceObjects, since it is the step
						// that creates EncParams.
						act.ProcessConfig(newConf);
						act.DereferenceObjects(KeystoreFinder);
					}

					// Check configuration
					XmlEncSettings.Validate();

					iter = DecryptActions.Iterator();
					while (iter.HasNext()) {
						DecryptAction act = (DecryptAction) iter.Next();
						act.Validate();
					}

					iter = EncryptActions.Iterator();
					while (iter.HasNext()) {
						EncryptAction act = (EncryptAction) iter.Next();
						act.Validate();
					}
				} catch(System.Exception e) {
					XmlNode errNode = null;
					String errMsg = null;

					// A ConfigException carries the offending node, so the error can point to it.
					// Any other exception is reported without a node.
					if (e is ConfigException) {
						ConfigException cfge = (ConfigException) e;
						errNode = cfge.GetBadNode();
						errMsg = cfge.Message;
					}
					else {
						ThrowableSupport.printStackTraceToConsole(e);
						errMsg = Errors.GetText("compile-err-xmlenc-module", e);
					}
					newConf.ReportError(AgentConfig_Constants.ERROR, errNode, null, errMsg);
				}
			}
		}

		/// <summary>
		/// Executes final duties for this per-module configuration.
		/// Mostly, it moves the settings for this per-module configuration
		/// into place as replacing the previous settings.
		/// </summary>
		///
		/// <param name="newConf"> the new config </param>
		public override void ConfigurationComplete(AgentConfig newConf) {
			Logger.Log(Level.FINE, Errors.GetText("configuring-xmlenc-module", "configurationComplete"));
			// Set this config as the, the current config
			XmlEncModule.SetCurrentConfigurator(this);
		}

		/// <summary>
		/// Aborts this per-module configuration process.  It attempts to
		/// undo any actions that were successfully completed.
		/// </summary>
		///
		/// <param name="newConf"> Configuration object </param>
		public override void ConfigurationAbort(AgentConfig newConf) {
			// Nothing is undone because nothing has touched the module yet. The module is changed
			// only in ConfigurationComplete.
			Logger.Log(Level.FINE, Errors.GetText("configuring-xmlenc-module", "configurationAbort"));
			// Nothing to do here.
		}

		/// <summary>
		/// Configure this module's settings using the low-level method.
		/// </summary>
		///
		/// <param name="newConf"> The new config </param>
		/// <param name="configDoc"> The config document. </param>
		private void ConfigureSettings(AgentConfig newConf, XmlNode configDoc) {
			NodeIterator iter = newConf.GetNodeIterator(configDoc, XMLENC_CONFIG_XPATH);

			// A null iterator means there is no configuration element. The module then has no
			// settings, so it stays disabled.
			if (iter == null) {
				Logger.Log(Level.CONFIG, Errors.GetText("no-xmlenc-config-element"));
				return;
			}

			/*
			 * Process config element
			 */
			int nConfigs = 0;
			XmlNode n;
			XmlNode badNode = null;
			String badMsg = null;

			while ((n = iter.NextNode()) != null) {
				// Only the first xmlencConfiguration element is used. A second one is reported as
				// an error and ends the loop.
				if (nConfigs > 0) {
					badNode = n;
					badMsg = Errors.GetText("multiple-xmlenc-config-nodes");
					newConf.ReportError(AgentConfig_Constants.ERROR, badNode, null, badMsg);
					break;
				}
				nConfigs++;

				if (Logger.IsLoggable(Level.CONFIG)) {
					Logger.Log(Level.FINE, Errors.GetText("configuring-xmlenc-config-node"));
				}

				try {
					// The XPath matches elements by tag name, so the cast holds. If construction
					// fails, the previous value of XmlEncSettings, which may be null, is left as
					// it is.
					XmlEncSettings = new XmlEncSettings((XmlElement) n);
				} catch(System.Exception e) {
					if (e is ConfigException) {
						ConfigException cfge = (ConfigException) e;
						badNode = cfge.GetBadNode();
						badMsg = cfge.Message;
					}
					else {
						ThrowableSupport.printStackTraceToConsole(e);
						badMsg = Errors.GetText("bad-xenc-settings", e);
					}
					newConf.ReportError(AgentConfig_Constants.ERROR, badNode, null, badMsg);
				}

				// The platform package is checked only when encryption is enabled, because a
				// disabled configuration needs no provider package.
				if (XmlEncSettings != null && XmlEncSettings.IsEnabled()) {
					// Check for presence of platform-specific package.
					// This method handles signaling any errors.
					IsMsgSecPkgInstalled(newConf, n);
				}
			}
		}

		/// <summary>
		/// Configure the decrypt Action by creating/configuring against initial settings.
		/// It doesn't check for sanity.
		/// </summary>
		///
		/// <param name="newConf"> The config to which to register the Action. </param>
		/// <param name="configDoc"> The document can contain XML config data. </param>
		private void ConfigureDecrypts(AgentConfig newConf, XmlNode configDoc) {
			NodeIterator iter = newConf.GetNodeIterator(configDoc, DECRYPT_XPATH);

			if (iter == null) {
				Logger.Log(Level.CONFIG, Errors.GetText("no-decrypt-nodes"));
				return;
			}

			int nDecrypts = 0;
			XmlNode n = iter.NextNode();

			/*
			 * Process <ap:decrypt> elements.
			 */
			if (n != null && IsMsgSecPkgInstalled(newConf, n)) {
				while (n != null) {
					if (Logger.IsLoggable(Level.CONFIG)) {
						nDecrypts++;
						Logger.Log(Level.FINE, Errors.GetText("configuring-nth-decrypt-node", Nth(nDecrypts)));
					}

					DecryptAction action = new DecryptAction(newConf, n, this);
					DecryptActions.Add(action);
					newConf.RegisterAction(action);

					n = iter.NextNode();
				}
			}
		}

		/// <summary>
		/// Configure the encrypt Action by creating/configuring against initial
		/// settings.  It doesn't check for sanity.
		/// </summary>
		///
		/// <param name="newConf"> the new config to which to register the Action. </param>
		/// <param name="configDoc"> the document containing XML config data. </param>
		private void ConfigureEncrypts(AgentConfig newConf, XmlNode configDoc) {
			NodeIterator iter = newConf.GetNodeIterator(configDoc, ENCRYPT_XPATH);
			if (iter == null) {
				Logger.Log(Level.CONFIG, Errors.GetText("no-encrypt-nodes"));
				return;
			}

			int nEncrypts = 0;
			XmlNode n = iter.NextNode();

			/*
			 * Process <ap:encrypt> elements.
			 */
			if (n != null && IsMsgSecPkgInstalled(newConf, n)) {
				while (n != null) {
					if (Logger.IsLoggable(Level.CONFIG)) {
						nEncrypts++;
						Logger.Log(Level.FINE, Errors.GetText("configuring-nth-encrypt-node", Nth(nEncrypts)));
					}

					EncryptAction action = new EncryptAction(newConf, n, this);
					EncryptActions.Add(action);
					newConf.RegisterAction(action);

					n = iter.NextNode();
				}
			}
		}

		/// <summary>
		/// Determines whether this Agent module is enabled.
		/// </summary>
		///
		/// <returns> true if enabled, false if not. </returns>
		public virtual bool IsEnabled() {
			// No settings means the module is disabled.
			if (XmlEncSettings == null) {
				return false;
			}
			return XmlEncSettings.IsEnabled();
		}

		/// <summary>
		/// Gets the Agent module instance that this configurator governs.
		/// </summary>
		///
		/// <returns> the Agent module instance. </returns>
		public virtual XmlEncModule GetXmlEncModule() {
			return XmlEncModule;
		}

		/// <summary>
		/// Gets module-level default encryption parameters for encryption.
		/// </summary>
		///
		/// <returns> default encryption parameters. </returns>
		public virtual EncryptionParameters GetDefaultEncryptionParams() {
			// Returns null when there are no settings. EncryptAction.ProcessConfig may then pass
			// that null into SetNeededDefaults.
			if (XmlEncSettings == null) {
				return null;
			}
			return XmlEncSettings.GetDefaultEncryptionParams();
		}

		/// <summary>
		/// Gets a placeholder for a keystore for encryption at the module level.
		/// It may be unresolved or resolved, but not null if there is a
		/// module-level keystore specified.
		/// </summary>
		///
		/// <returns> a module-level reference to an encryption keystore. </returns>
		public virtual KeystoreRef GetEncryptionKeystoreRef() {
			if (XmlEncSettings == null) {
				return null;
			}
			return XmlEncSettings.GetEncryptionKeystoreRef();
		}

		/// <summary>
		/// Gets module-level default keystore (or the resolution of a reference
		/// to one) against which to encrypt.
		/// 
		/// It may be null if not specified.
		/// </summary>
		///
		/// <returns> the module's encryption keystore. </returns>
		public virtual Keystore GetEncryptionKeystore() {
			if (XmlEncSettings == null) {
				return null;
			}
			return XmlEncSettings.GetEncryptionKeystore();
		}

		/// <summary>
		/// Gets a placeholder for a keystore for decryption at the module level.
		/// It may be unresolved or resolved, but not null if there is a
		/// module-level keystore specified.
		/// </summary>
		///
		/// <returns> a module-level reference to a decryption keystore. </returns>
		public virtual KeystoreRef GetDecryptionKeystoreRef() {
			if (XmlEncSettings == null) {
				return null;
			}
			return XmlEncSettings.GetDecryptionKeystoreRef();
		}

		/// <summary>
		/// Gets module-level default keystore (or the resolution of a reference
		/// to one) against which to decrypt.
		/// 
		/// This may be null if not specified at the module level.
		/// </summary>
		///
		/// <returns> the module's decryption keystore. </returns>
		public virtual Keystore GetDecryptionKeystore() {
			if (XmlEncSettings == null) {
				return null;
			}
			return XmlEncSettings.GetDecryptionKeystore();
		}

		/// <summary>
		/// Gets the name of the Agent module that this configurator governs.
		/// </summary>
		///
		/// <returns> the name of the module. </returns>
		public override String GetName() {
			return XmlEncModule.GetName();
		}

		/// <summary>
		/// Gets the version of the Agent module that this configurator governs.
		/// </summary>
		///
		/// <returns> the version of the module. </returns>
		public override String GetVersion() {
			return XmlEncModule.GetVersion();
		}

		public override MsgSecProvider GetMsgSecProvider() {
			return (MsgSecProvider) Provider;
		}
	 }
}
