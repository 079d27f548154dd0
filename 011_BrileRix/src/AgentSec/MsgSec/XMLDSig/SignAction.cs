/*
 * Signs selected nodes and attachments of a message document during an agent phase. ProcessConfig
 * reads an optional signature reference id and the signature parameters, either from a
 * signatureParameters child completed with module defaults or from the module defaults alone.
 * DereferenceObjects and Validate pass through to those parameters when the module is enabled.
 * Notify selects nodes and attachments, reduces the nodes with NodeCoverageAnalyzer, and hands
 * both sets to the provider's signer, returning its Result.
 */
using System;
using System.Xml;

using BrileRix.AgentNS;
using BrileRix.Common.MsgSec;
using BrileRix.Common.MsgSec.XmlDSig;
using BrileRix.Logging;
using BrileRix.Util.Text;
using BrileRix.DOM;
using BrileRix.Framework.Util;
using BrileRix.Instruments;
using BrileRix.Security.Util;

namespace BrileRix.AgentSec.MsgSec.XMLDSig
{
    public class SignAction : SignatureActionBase
    {
        private static readonly string CLASS_NAME;

        //sign-action elem attr names
        private const string SIG_REFID_ATTR = "signatureRefId";

        private static readonly Logger Logger;
        private static readonly TextManager Errors;

        //action-specific fields
        private Counter SigsPerformed;
        /// <summary>
        /// Null when the signatureRefId attribute is missing or empty.
        /// </summary>
        private string SigRefId;
        /// <summary>
        /// Either built from the action's own child element, or the configurator's default
        /// parameter object itself.
        /// </summary>
        private SignatureParameters SigParams;
        private DigSigProvider Provider;

        protected internal override Logger GetLogger()
        {
            return Logger;
        }

        protected internal override TextManager GetErrorTextMgr()
        {
            return Errors;
        }

        public SignAction(AgentConfig newConf,
                          XmlNode root,
                          XmlDsigModuleConfigurator dsigCfg)
            :
            base(newConf, root, dsigCfg)
        {
            _AP_Init();

            // Assigned after _AP_Init, which would otherwise reset it to null.
            this.Provider = (DigSigProvider)dsigCfg.GetMsgSecProvider();

            Logger.Log(Level.FINE,"new <ap:sign> Action");
        }

        internal virtual void ProcessConfig(AgentConfig conf)
        {
            string msg;

            if (IsAnyReference())
            {     // do nothing!
                return;
            }

            if (!GetDsigCfg().IsEnabled())
            {
                msg = Errors.GetText("action-ignored-not-enabled", "Sign");

                ((AgentConfig)conf).ReportError(AgentConfig_Constants.WARNING,
                                                           ActionElem,
                                                           (Exception)null,
                                                           msg);

            } else 
            {
                SuperConfigure(conf, ActionElem, 0);

                SigRefId = ActionElem.GetAttribute(SIG_REFID_ATTR);
                // XmlElement.GetAttribute returns an empty string for a missing attribute, so a
                // missing attribute and an empty one both end up null.
                if ("".Equals(SigRefId))
                    SigRefId = null;

                XmlDsigModuleConfigurator dsig = GetDsigCfg();

                XmlElement sigParamsElem =
                        BrileRix.Xmlaccess.Xml.DOM.GetChildElement(ActionElem, "http://namespace.brilerix.com/amf",
                                                 "signatureParameters");
                if (sigParamsElem != null)
                {
                    // Action-level parameters use the module's signing keystore reference, and
                    // SetNeededDefaults fills the gaps from the module defaults.
                    SigParams = new SignatureParameters(sigParamsElem, dsig.GetSigningKeystoreRef());
                    SigParams.SetNeededDefaults(dsig.GetDefaultSigParams());
                } else
                {
                    SigParams = dsig.GetDefaultSigParams();
                }
            }//else

        }

        public override void DereferenceObjects(Dereferencer deref)
        {
            // SigParams is set only on the enabled path of ProcessConfig, so this guard keeps a
            // disabled module from dereferencing null. Validate uses the same guard.
            if (!GetDsigCfg().IsEnabled())
            {
                return;
            }

            SigParams.DereferenceObjects(deref);
        }

        public override void Validate()
        {
            if (!GetDsigCfg().IsEnabled())
            {
                return;
            }

            SigParams.Validate();
        }

        protected internal override void SetInstruments()
        {
            IJIterator iter = SigInstruments.Iterator();
            while (iter.HasNext())
            {
                Instrument instr = (Instrument)iter.Next();
                string name = instr.GetName();
                if ("ap:SignaturesPerformed".Equals(name))
                {
                    SigsPerformed = (Counter)instr;
                }
            }
        }

        public override String GetSynopsis()
        {
            if (IsAnyReference())
            {
                return Resolve().GetSynopsis();
            }

            return "sign";
        }

        public override Result Notify(Context ctx)
        {
            if (!GetDsigCfg().IsEnabled())
            {
                return Result.CONTINUE_PHASE;
            }

            bool loggable = Logger.IsLoggable(Level.FINE);
            string msg = null;
            Result retVal = null;

            if (loggable)
            {
                msg = Errors.GetText("log-sign");
                Logger.Fine(msg);
            }

            String docName = GetDocumentName(ctx);
            XmlDocument docElem = GetDocument(ctx);

            // A document name that resolves to nothing becomes a Client.InvalidDocument fault.
            if (docElem == null)
            {  // bad Action-level doc name?
                msg = Errors.GetText("document-not-found", GetDocumentName(ctx), "sign");
                return ctx.SetProcessingFault(this, "Client.InvalidDocument", null, msg);
            }

            IJSet nodeIter1 = null;
            try
            {
                // Only node selection is guarded; an XmlDsigRuntimeException here becomes
                // Server.UnexpectedError. Attachment selection on the next statement is outside
                // the try.
                nodeIter1 = SignedData.GetNodes(ctx, docElem);
            } catch (XmlDsigRuntimeException ex)
            {
                msg = Errors.GetText("xpath-error-for", "sign");
                return ctx.SetProcessingFault(this, "Server.UnexpectedError", ex, msg);
            }

            IJSet attSet = SignedData.GetAttachments(ctx, docElem);

            // The FINE log reports the count of selected nodes and the count left in the reduced
            // element set that is actually signed.
            NodeCoverageAnalyzer nca = new NodeCoverageAnalyzer(nodeIter1, false);
            IJSet nodeSet = nca.GetMinimalElementSet();

            if (loggable)
            {
                msg = Errors.GetText("elements-to-sign",
                                     "" + nodeIter1.Size(),
                                     "" + nodeSet.Size());
                Logger.Fine(msg);
            }

            // With no elements and no attachments left, the action does nothing and the phase
            // continues.
            if (nodeSet.IsEmpty() && attSet.IsEmpty())
            { // no nodes/atts to sign!!!
                retVal = Result.CONTINUE_PHASE;    // preserved "legacy" logic
            }
            else
            {
                SigBuilder signer = Provider.GetSigner();
                // The signer receives this action, the document name, both sets, the parameters
                // and the optional reference id, and its Result is returned unchanged.
                retVal = signer.Sign(ctx, this, docName, nodeSet, attSet, SigParams, SigRefId);
            }

            return retVal;
        }

        static SignAction()
        {
            // The logger name is formed from the package name, and error texts are shared with the
            // package.
            CLASS_NAME = Package.NAME + ".SignAction";
            Logger = Logger.GetLogger(CLASS_NAME);
            Errors = Package.Errors;
        }

        void _AP_Init()
        {
            SigsPerformed = null;
            SigRefId = null;
            SigParams = null;
            Provider = null;
        }

    }
}
