using System;
using System.Xml;
using BrileRix.Framework;
using BrileRix.Framework.Lang;
using BrileRix.Logging;
using BrileRix.Util.Text;
using BrileRix.AgentNS;
using BrileRix.DOM;
using BrileRix.Security.Util;
using BrileRix.Xmlaccess;
using BrileRix.Xmlaccess.Digester;
using BrileRix.Instruments;
using BrileRix.Common.MsgSec.XmlDSig;
using BrileRix.Framework.Util;
using BrileRix.Common.MsgSec;
using BrileRix.Common.Trust;
using BrileRix.Common.MsgSec.XmlEnc;
using Action = BrileRix.AgentNS.Action;
namespace BrileRix.AgentSec.MsgSec.XMLEnc
{
	/// 
	///Action which decrypts encrypted data in a message.
	/// 
	public class DecryptAction : EncryptionActionBase, Validatable
	{
		protected internal override Logger GetLogger() 
		{
			return Logger;
		}
		protected internal override TextManager GetErrorTextMgr() 
		{
			return Errors;
		}
		private static readonly string CLASS_NAME = "com.brilerix.agent.msgsec.xmlenc" + ".DecryptAction";
		private static Logger Logger = Logger.GetLogger(CLASS_NAME);
		private static TextManager Errors =  Package.Errors;
		private Instruments.Counter DecryptsPerformed;
		private EncryptProvider Provider;
		///
		///Constructs a new DecryptAction with a raw configuration expression and a root DOM and Position.
		/// @param newConf the configuration receiving this expression
		/// @param root the raw configuration DOM
		/// @param encCfg this extensions configuration.
		///
		public DecryptAction(AgentConfig newConf, XmlNode root, XmlEncModuleConfigurator encCfg)
			:base(newConf, root, encCfg)
		{			     
			// The cast assumes the configurator's provider is an EncryptProvider. It can be null
			// if the lookup failed.
			Provider = (EncryptProvider) encCfg.GetMsgSecProvider();
			Logger.Log(Level.FINE, "new <ap:decrypt> Action");
		}
		// 
		//Configure this action.
		// @param conf the configuration 
		// @throws RuntimeException in unexpected cases
		// @throws ConfigException if some configuration error is encountered
		//
		internal virtual void ProcessConfig(AgentConfig conf)
		{
			// A reference action takes its configuration from the action it resolves to, so it is
			// not configured here.
			if (IsAnyReference()) 
			{
				return;
			}
			// check to see if this extension is enabled.
			if (!GetEncCfg().IsEnabled())
			{
				string msg = Errors.GetText("action-ignored-not-enabled", "Decrypt");
				((Digester)conf).ReportError(AgentConfig_Constants.WARNING, ActionElem, null, msg);
				return;
			}
			// The third argument is passed through unchanged to the base configuration.
			SuperConfigure(conf, ActionElem, 3);
		}
		protected internal override void SetInstruments()
		{
			if (EncInstruments == null) 
			{
				return;
			}
			IJIterator it = EncInstruments.Iterator();
			while (it.HasNext())
			{
				Instrument ins = (Instrument) it.Next();
				string name = ins.GetName();
				// Only the decryption counter is kept; it stays null if the module has no
				// instrument of that name.
				if ("ap:DecryptionsPerformed".Equals(name)) 
				{
					DecryptsPerformed = (Instruments.Counter) ins;
					continue;
				}
			}
		}
		///
		///Gets the synopsis of the action.  This is used in error reporting
		///messages.
		/// @return a short synopsis of the action (String).
		///
		public override string GetSynopsis() 
		{
			if (IsAnyReference())
			{
				// References report the synopsis of the resolved action, so errors name the real
				// action.
				return Resolve().GetSynopsis();
			}
			else 
			{
				return "decrypt";
			}
		}
		///
		///Processes the notification of an event from the agent, performing the
		///decryption of the data in the message, if any.
		/// @param ctx the context of the runtime request and response (Context).
		/// @return the result of processing (Action.Result)
		///
		public override Action.Result Notify(Context ctx)
		{
			// When the module is disabled the message passes through untouched and the phase
			// continues.
			if (!GetEncCfg().IsEnabled())
			{
				return Action.Result.CONTINUE_PHASE;
			}
			bool logit = Logger.IsLoggable(Level.FINE);
			string log = null; 
			Action.Result result = null;
			if (logit) 
			{
				log = Errors.GetText("log-decrypt");
				Logger.Log(Level.FINE, log);
			}
			string documentName = GetDocumentName(ctx);
			XmlDocument doc = GetDocument(ctx);
			if (doc == null) 
			{
				log = Errors.GetText("document-not-found", GetDocumentName(ctx), "decrypt");
				return ctx.SetProcessingFault(this, "Client.InvalidDocument", null, log);
			}
			
			IJSet nodes = null;
			try 
			{
				// The candidate nodes come from the selection the action was configured with; an
				// XPath failure is treated as a server fault.
				nodes = SignedData.GetNodes(ctx, doc);
			}
			catch (XmlDsigRuntimeException e) 
			{
				log = Errors.GetText("xpath-error-for", "decrypt");
				return ctx.SetProcessingFault(this, "Server.UnexpectedError", e, log);
			}
			// Only element nodes that the decryptor recognises as EncryptedData are kept, so other
			// selected nodes are skipped without error.
			IJSet enabledNodes = FilterEncryptedDataElements(nodes);
			if (logit) 
			{
				log = Errors.GetText("elements-to-decrypt", "" + nodes.Size(), "" + enabledNodes.Size());
				Logger.Fine(log);
			}
			
			// Nothing to decrypt is not an error; the phase continues.
			if (enabledNodes.IsEmpty()) 
			{
				result = Action.Result.CONTINUE_PHASE;
			}
			else 
			{
				try 
				{
					XmlDecryptor decryptor = Provider.GetDecryptor();
					result = 
						decryptor.DoDecryptions(ctx, documentName, enabledNodes,
						GetEncCfg().GetDecryptionKeystore());
				}
				catch (Exception e) 
				{
					log = Errors.GetText("unexpected-encrypt-exception", "decrypt",
						GetDocumentName(ctx), e);
					Logger.Log(Level.WARNING, log, e);
					// Any decryption failure is reported as a client fault and stops the phase.
					ctx.SetProcessingFault(this, "Client.DecryptionException", null, log);
					return Action.Result.STOP_PHASE;
				}
			}
			return result;
		}
		private IJSet FilterEncryptedDataElements(IJSet nodes) 
		{
			// A hash set, so duplicate nodes collapse and the order of decryption is not kept.
			IJSet enabledNodes = new JHashSet();
			IJIterator it = nodes.Iterator();
			while (it.HasNext()) 
			{
				XmlNode n = (XmlNode) it.Next();
				if (NodeSupport.GetNodeType(n) != (int) XmlNodeType.Element) {
					continue;
				}
				XmlElement xe = (XmlElement) n;
				// The decryptor is fetched for each node here, not once for the whole loop.
				XmlDecryptor decryptor = Provider.GetDecryptor();
				if (!decryptor.IsEncryptedData(xe)) 
				{
					continue;
				}
				enabledNodes.Add(xe);
			}
			return enabledNodes;
		}
		protected internal override bool DoMayPivot() 
		{
			return true;
		}
	}
}
