namespace BrileRix.AgentSec.MsgSec.XMLEnc {
	using System;
	using System.Xml;
	using System.Security.Cryptography.Xml;
	using System.Security.Cryptography.X509Certificates;

	using BrileRix.Framework;
	using BrileRix.Framework.Util;
	using BrileRix.Xmlaccess.Xml;
	using BrileRix.Xmlaccess.Soap;
	using BrileRix.AgentNS;
	using BrileRix.Logging;
	using BrileRix.Util.Text;
	using BrileRix.Instruments;
	using BrileRix.Security.Util;
	using BrileRix.Common.MsgSec;
	using BrileRix.Common.MsgSec.XmlEnc;
	using BrileRix.Common.MsgSec.XmlDSig;

	/// <summary>
	/// The &lt;encrypt&gt; Action, which can appear in &lt;request-phase&gt; or
	/// &lt;response-phase&gt;.
	/// </summary>
	public class EncryptAction : EncryptionActionBase, Validatable {

		/// <summary>
		/// The &lt;encrypt&gt; tag's encryptionRefId attribute.
		/// Its value must be that of the EncryptedData Id attribute in the encrypted output.
		/// </summary>
		private const String ENC_REFID_ATTR = "encryptionRefId";

		/// <summary>
		/// The &lt;encrypt&gt; tag's contentsOnly attribute.
		/// </summary>
		private const String CONTENTS_ONLY_ATTR = "contentsOnly";

		/// <summary>
		/// The name of this class.
		/// </summary>
		private static readonly String CLASS_NAME = Package.NAME + ".EncryptAction";

		/// <summary>
		/// The <code>Logger</code> for this instance.
		/// </summary>
		private static Logger Logger = BrileRix.Logging.Logger.GetLogger(CLASS_NAME);

		/// <summary>
		/// The error message <code>TextManager</code> for this instance.
		/// </summary>
		private static TextManager Errors = Package.Errors;

		/// <summary>
		/// The instrument that tracks the number of encrypts
		/// performed by this encrypt action.
		/// </summary>
		private Counter EncryptsPerformed;

		/// <summary>
		/// Are we encrypting just the node contents?
		/// </summary>
		private bool EncryptingContentsOnly;

		/// <summary>
		/// If non-null, the value for the EncryptedData Id attribute in the encrypted output.
		/// </summary>
		private String EncRefId;

		/// <summary>
		/// Encryption parameters for this action.
		/// </summary>
		private EncryptionParameters EncParams;

		/// <summary>
		/// The XML encryption platform-specific provider.
		/// </summary>
		private EncryptProvider Provider;

		/// <summary>
		/// Gets the logger instance.
		/// </summary>
		/// <returns> the logger
		/// </returns>
		protected internal override Logger GetLogger() {
			return Logger;
		}

		/// <summary>
		/// Gets text manager instance for error messages.
		/// </summary>
		/// <returns> the text manager
		/// </returns>
		protected internal override TextManager GetErrorTextMgr() {
			return Errors;
		}

		/// <summary>
		/// Takes the provider from the configurator. ConfigReadStep looks up the provider before
		/// ConfigureEncrypts builds any action, so it is in place here. If that lookup failed, this
		/// field is null.
		/// </summary>
		public EncryptAction(AgentConfig newConf, XmlNode root, XmlEncModuleConfigurator encCfg)
				: base(newConf, root, encCfg) {
			Provider = (EncryptProvider) encCfg.GetMsgSecProvider();
			Logger.Log(Level.FINE, "new <ap:encrypt> Action");
		}

		/// <summary>
		/// Process the configuration settings.
		/// </summary>
		///
		/// <param name="conf"> the configuration instance. </param>
		internal virtual void ProcessConfig(AgentConfig conf) {
			// A reference gets its settings from the action it resolves to, so it keeps none of
			// its own.
			if (IsAnyReference()) {
				// References can't possibly have settings be changed
				return;
			}
			// When the module is disabled, this warns and returns before EncParams is assigned.
			// DereferenceObjects, Validate and Notify make the same enabled check, so they never
			// reach the unset EncParams.
			if (!GetEncCfg().IsEnabled()) {
				String msg = Errors.GetText("action-ignored-not-enabled", "Encrypt");
				conf.ReportError(AgentConfig_Constants.WARNING, ActionElem, null, msg);
				return;
			}
			SuperConfigure(conf, ActionElem, 2);

			// GetAttribute returns an empty string when the attribute is absent. An empty value
			// therefore means "no id", and it is stored as null because Notify tests for null.
			EncRefId = ActionElem.GetAttribute(ENC_REFID_ATTR);
			if ("".Equals(EncRefId)) {
				EncRefId = null;
			}
			// If contentsOnly is absent, only the contents of each selected node are encrypted,
			// not the element itself.
			EncryptingContentsOnly = TrueOrFalse(ActionElem.GetAttributeNode(CONTENTS_ONLY_ATTR), true);
				// Defaults to true.

			XmlEncModuleConfigurator cfg = GetEncCfg();
			XmlElement encParamsElem = BrileRix.Xmlaccess.Xml.DOM.GetChildElement(ActionElem, "http://namespace.brilerix.com/amf", "encryptionParameters");
			if (encParamsElem != null)
 {
				// Action-level parameters use the module's encryption keystore reference. Any
				// value the action leaves out is filled from the module defaults.
				EncParams = new EncryptionParameters(encParamsElem, cfg.GetEncryptionKeystoreRef());
				EncParams.SetNeededDefaults(cfg.GetDefaultEncryptionParams());
			}
			else {
				// use module config defaults
				EncParams = cfg.GetDefaultEncryptionParams();
			}
		}

		/// <summary>
		/// Dereferences the various objects we need for encryption
		/// </summary>
		///
		/// <param name="deref"> Dereferencer to use </param>
		public override void DereferenceObjects(Dereferencer deref) {
			if (!GetEncCfg().IsEnabled()) {
				return;
			}
			// The configurator calls this after ProcessConfig, which is what assigns EncParams.
			EncParams.DereferenceObjects(deref);
		}

		/// <summary>
		/// Checks this encryption configuration for errors.
		/// </summary>
		public override void Validate() {
			if (!GetEncCfg().IsEnabled()) {
				return;
			}
			EncParams.Validate();
		}

		/// <summary>
		/// Obtains instrumentation for encryption-specific metrics.
		/// </summary>
		protected internal override void SetInstruments() {
			// With no instruments, EncryptsPerformed stays null.
			if (EncInstruments == null) {
				return;
			}

			IJIterator iter = EncInstruments.Iterator();
			while (iter.HasNext()) {
				Instrument instrument = (Instrument) iter.Next();
				String name = instrument.GetName();
				// The name must match XmlEncModule.ENCRYPTS_PERFORMED_NAME.
				if ("ap:EncryptionsPerformed".Equals(name)) {
					EncryptsPerformed = (Counter) instrument;
				}
			}
		}

		/// <summary>
		/// Gets a description of this Action suitable for output in a configuration summary and similar tools.
		/// </summary>
		/// <returns> Synopsis </returns>
		public override String GetSynopsis() {
			// A reference reports the synopsis of the action it resolves to.
			if (IsAnyReference()) {
				return Resolve().GetSynopsis();
			}
			return "encrypt";
		}

		/// <summary>
		/// Perform the required encryptions on the input document.
		/// </summary>
		///
		/// <param name="ctx"> the Message context. </param>
		/// <returns> the result of performing the action. </returns>
		public override Result Notify(Context ctx) {
			// When the module is disabled, the message passes through this action untouched.
			if (!GetEncCfg().IsEnabled()) {
				return Result.CONTINUE_PHASE;
			}

			// Some debugging messages will occur only if this Logger logs
			// at the FINE level.
			bool isDebug = Logger.IsLoggable(Level.FINE);
			String debugMsg = null;
			Result res = null;
			if (isDebug == true) {
				debugMsg = Errors.GetText("log-encrypt");
				Logger.Log(Level.FINE, debugMsg);
			}

			String docName = GetDocumentName(ctx);
			XmlDocument doc = GetDocument(ctx);
			// A missing document is reported as a client fault rather than being skipped.
			if (doc == null) {
				debugMsg = Errors.GetText("document-not-found", GetDocumentName(ctx), "encrypt");
				return ctx.SetProcessingFault(this, "Client.InvalidDocument", null, debugMsg);
			}
			IJSet nodes = null;
			try {
				// The nodes are chosen by the XPath configured for this action. An XPath failure
				// becomes a server fault.
				nodes = SignedData.GetNodes(ctx, doc);
			} catch(XmlDsigRuntimeException e) {
				debugMsg = Errors.GetText("xpath-error-for", "encrypt");
				return ctx.SetProcessingFault(this, "Server.UnexpectedError", e, debugMsg);
			}

			/*
			 * First, minimize the input node list so it contains no two nodes where
			 * one node is a descendant of the other.
			 */
			NodeCoverageAnalyzer cov = new NodeCoverageAnalyzer(nodes, EncryptingContentsOnly);
			// Encrypting an ancestor already covers its descendants. For example, if both the Body
			// and a child of the Body are selected, only the Body is kept, so nothing is encrypted
			// twice.
			IJSet nodesToEncrypt = cov.GetMinimalElementSet();

			if (isDebug == true) {
				debugMsg = Errors.GetText("elements-to-encrypt", "" + nodes.Size(), "" + nodesToEncrypt.Size());
				Logger.Fine(debugMsg);
			}

			/*
			 * Check if something to do.
			 */
			if (nodesToEncrypt.IsEmpty()) {
				// Selecting no nodes is not an error, and the phase simply continues.
				res = Result.CONTINUE_PHASE;
			}
			else {
				/*
				 * Handling of refId when performing multiple encrypts is undefined.
				 */
				int numNodes = nodesToEncrypt.Size();
				// encryptionRefId names a single EncryptedData element. So when two or more nodes
				// remain, this faults before any node is encrypted.
				if (EncRefId != null && numNodes > 1) {
					debugMsg = Errors.GetText("multiple-elems-with-refid", "" + numNodes);
					Logger.Fine(debugMsg);
					return ctx.SetProcessingFault(this, "Client.EncryptionError", null, debugMsg);
				}

				/*
				 * Encrypt
				 */
				try {
					// Any exception from the provider or the encryption is logged at WARNING and
					// turned into a client fault.
					XmlEncryptor encryptor = Provider.GetEncryptor();
					res = encryptor.DoEncryptions(ctx, docName, nodesToEncrypt, EncParams,
							EncryptingContentsOnly, EncRefId);
				} catch(System.Exception e) {
					debugMsg = Errors.GetText("unexpected-encrypt-exception", "encrypt", GetDocumentName(ctx), e);
					Logger.Log(Level.WARNING, debugMsg, e);
					return ctx.SetProcessingFault(this, "Client.EncryptionException", e, debugMsg);
				}
			}

			return res;
		}

	 }
}
