/*
 * Verifies the XML digital signatures in a message document when an agent phase runs, and can also
 * check that their signers are trusted. The constructor takes the signature provider from the
 * module configurator. ProcessConfig reads the isRequired and trustNeeded flags unless the action
 * is a reference or the module is disabled. Notify builds a SigNodeMapper holding a verifier for
 * each signature element in the document, then adds the nodes and attachments this action selects.
 * It faults when required coverage is missing. Otherwise it checks each covering signature's value
 * and, if needed, its trust, and stops the phase at the first failure.
 */
using System;
using System.Text;
using System.Xml;
using System.Xml.Xsl;

using BrileRix.AgentNS;
using BrileRix.Common.MsgSec;
using BrileRix.Common.MsgSec.XmlDSig;
using BrileRix.Common.Trust;
using BrileRix.Logging;
using BrileRix.Util.Text;
using BrileRix.Xmlaccess;
using BrileRix.DOM;
using BrileRix.Framework.Util;
using BrileRix.Framework.Security.Cert;
using BrileRix.Instruments;
using BrileRix.Xmlaccess.Utils;
using JStringBuilder = BrileRix.System_Mappings.StringBuilder;


namespace BrileRix.AgentSec.MsgSec.XMLDSig
{
    public class CheckSignatureAction : SignatureActionBase
    {
        private static readonly string CLASS_NAME;

        /// <summary>
        /// Attribute names read in ProcessConfig; _AP_Init starts both flags at true, and they keep
        /// that value when the module is disabled.
        /// </summary>
        private const string IS_REQ_ATTR = "isRequired";
        private const string TRUST_NEEDED_ATTR = "trustNeeded";

        private static readonly Logger Logger;
        private static readonly TextManager Errors;

        /// <summary>
        /// Assigned only by SetInstruments when an instrument named ap:SignatureChecksPerformed
        /// exists; otherwise it stays null.
        /// </summary>
        private Counter SigChecksPerformed;
        private bool IsRequired;
        private bool TrustNeeded;

        private DigSigProvider Provider;

        protected internal override Logger GetLogger()
        {
            return Logger;
        }

        protected internal override TextManager GetErrorTextMgr()
        {
            return Errors;
        }

        public CheckSignatureAction(AgentConfig newConf,
                               XmlNode root,
                               XmlDsigModuleConfigurator dsigCfg)
            :
            base(newConf, root, dsigCfg)
        {
            // _AP_Init nulls Provider, so it must run before Provider is assigned on the next
            // line.
            _AP_Init();

            this.Provider = (DigSigProvider)dsigCfg.GetMsgSecProvider();
            
            Logger.Log(Level.FINE,"new <ap:checkSignature> Action");
        }

        internal virtual void ProcessConfig(AgentConfig conf)
        {
            string msg;

            // A reference action holds no settings of its own; GetSynopsis reaches the referenced
            // action through Resolve.
            if (IsAnyReference())
            {     // do nothing!
                return;
            }
            // A disabled module only raises a warning, and Notify later returns CONTINUE_PHASE
            // without checking anything.
            if (!GetDsigCfg().IsEnabled())
            {
                msg = Errors.GetText("action-ignored-not-enabled", "Check Signature");

                ((AgentConfig)conf).ReportError(AgentConfig_Constants.WARNING,
                                                           ActionElem,
                                                           null,
                                                           msg);

            } else
            {
                // Base configuration runs before the two attributes are read from ActionElem.
                SuperConfigure(conf, ActionElem, 1);

                IsRequired = this.TrueOrFalse(ActionElem.GetAttributeNode(IS_REQ_ATTR), true);
                TrustNeeded = this.TrueOrFalse(ActionElem.GetAttributeNode(TRUST_NEEDED_ATTR), true);
            }
        }

        protected internal override void SetInstruments()
        {
            // Every instrument is scanned, so if several share the name, the last one seen is
            // kept.
            IJIterator iter = SigInstruments.Iterator();
            while (iter.HasNext())
            {
                Instrument instr = (Instrument)iter.Next();
                string name = instr.GetName();
                if ("ap:SignatureChecksPerformed".Equals(name))
                {
                    SigChecksPerformed = (Counter)instr;
                }
            }
        }

        public override string GetSynopsis()
        {
            if (IsAnyReference())
            {
                return Resolve().GetSynopsis();
            }

            return "checkSignature";
        }

        private TrustModel GetTrustModel()
        {
            return GetDsigCfg().GetTrustModel();
        }

        public override Result Notify(Context ctx)
        {
            if (!GetDsigCfg().IsEnabled())
            {
                return Result.CONTINUE_PHASE;
            }
            // The FINE check is cached so message texts that only feed FINE logging are built only
            // when they will be written.
            bool loggable = Logger.IsLoggable(Level.FINE);
            string msg = null;

            if (loggable)
            {
                msg = Errors.GetText("log-checkSignature");
                Logger.Fine(msg);
            }

            try
            {
                DocumentInstance doc = GetDocumentInstance(ctx);
                
                // A document name that resolves to nothing becomes a Client.InvalidDocument fault,
                // and the Result from SetProcessingFault is returned directly.
                if (doc == null)
                {  // bad Action-level doc name?
                    msg = Errors.GetText("document-not-found", GetDocumentName(ctx), "checkSignature");
                    return ctx.SetProcessingFault(this, "Client.InvalidDocument", (Exception)null, msg);
                }

                // The mapper first gets one verifier per signature element, and then the nodes and
                // attachments selected by SignedData. Coverage can only be computed once both are
                // present.
                SigNodeMapper sigMap = SetUpSigNodeMapper(doc);
                sigMap.Add(SignedData, ctx, doc.GetDOM());

                if (IsRequired)
                {
                    msg = Errors.GetText("sigs-required");
                    Logger.Fine(msg);

                    IJSet uncoveredNodes = sigMap.GetUncoveredNodes();
                    IJSet uncoveredAtts = sigMap.GetUncoveredAttachments();

                    // Any leftover item triggers Client.Unsigned. For example, zero uncovered
                    // nodes and one uncovered attachment still fail.
                    if (!(uncoveredNodes.IsEmpty() && uncoveredAtts.IsEmpty()))
                    {
                        msg = FmtUnsignedNodesMsg(GetDocumentName(ctx),
                                                  uncoveredNodes,
                                                  uncoveredAtts);
                        Logger.Fine(msg);

                        ctx.SetProcessingFault(this,
                                               "Client.Unsigned",
                                               (Exception)null, //Exception
                                               msg);

                        return Result.STOP_PHASE;
                    }
                }
                else
                {
                    msg = Errors.GetText("sigs-not-required");
                    Logger.Fine(msg);
                }

                // Only signatures covering at least one selected item are checked. If isRequired
                // is false and nothing is covered, the loop does not run and the phase continues.
                IJSet sigsToCheck = sigMap.GetSigsWhichCoverSomething();
                if (loggable)
                {
                    msg = Errors.GetText("num-sigs-to-check", "" + sigsToCheck.Size());
                    Logger.Fine(msg);
                }

                IJIterator iter = sigsToCheck.Iterator();
                while (iter.HasNext())
                {
                    SigHolder sig = (SigHolder)iter.Next();

                    // The first invalid signature stops the phase, and the remaining signatures
                    // are not examined.
                    bool isValid = sig.CheckSigValue();
                    if (!isValid)
                    {
                        msg = Errors.GetText("sig-not-valid", GetDocumentName(ctx));
                        Logger.Fine(msg);

                        ctx.SetProcessingFault(this,
                                               "Client.SignatureInvalid",
                                               (Exception)null, // Exception
                                               msg);

                        return Result.STOP_PHASE;
                    }
                    else
                    {
                        msg = Errors.GetText("sig-is-valid");
                        Logger.Fine(msg);
                    }

                    if (TrustNeeded)
                    {
                        msg = Errors.GetText("trust-required");
                        Logger.Fine(msg);

                        bool trusted = false;
                        TrustModel trustModel = GetTrustModel();

                        // A certificate chain is preferred for the trust decision. A signature
                        // without one is judged by its bare public key instead.
                        JX509Certificate[] certChain = sig.GetCertificateChain();
                        if (certChain != null)
                        {
                            trusted = trustModel.IsTrusted(certChain);
                        } else
                        {
                            trusted = trustModel.IsTrusted(sig.GetPublicKey());
                        }

                        if (!trusted)
                        {
                            msg = Errors.GetText("sig-not-trusted", GetDocumentName(ctx));
                            Logger.Fine(msg);

                            ctx.SetProcessingFault(this, "Client.SignatureUntrusted", null, msg);

                            return Result.STOP_PHASE;
                        }
                        else
                        {
                            msg = Errors.GetText("sig-is-trusted");
                            Logger.Fine(msg);
                        }
                    }
                    else
                    {
                        msg = Errors.GetText("trust-not-required");
                        Logger.Fine(msg);
                    }
                }
            }
            catch (XsltException ex)
            {
                // XPath evaluation errors become a server-side fault, while signature-processing
                // errors below become a client fault carrying the exception's own message.
                msg = Errors.GetText("xpath-err-checkSignature");

                return ctx.SetProcessingFault(this,
                                              "Server.UnexpectedError",
                                              ex,
                                              msg);
            } catch ( XmlDsigRuntimeException ex )
            {
                msg = ex.Message;
                Logger.Log(Level.WARNING, msg, ex);

                return ctx.SetProcessingFault( this, "Client.SignatureException", ex, msg );
            }

            // Reached only when every covering signature was valid and, if trust was needed,
            // trusted.
            return Result.CONTINUE_PHASE;
        }

        /// <summary>
        /// Collects the WSS signature elements of the document and wraps each one in a verifier
        /// from Provider. The count is logged at FINE.
        /// </summary>
        private SigNodeMapper SetUpSigNodeMapper(DocumentInstance doc)
        {
            SigNodeMapper sigMap = new SigNodeMapper();

            int numSigsFound = 0;

            NodeIterator sigItr = GetWssSignatureElements(doc);

            // A null iterator means no signature elements, so the mapper comes back empty and
            // later coverage checks see nothing covered.
            if (sigItr != null) // could be no such nodes!
            {
                XmlElement sig;

                // Iterates until NextNode returns null, casting each result to XmlElement.
                while ((sig = (XmlElement)sigItr.NextNode()) != null)
                {
                    numSigsFound++;
                    sigMap.Add(Provider.GetSignatureVerifier(sig));
                }
            }

            if (Logger.IsLoggable(Level.FINE))
            {
                Logger.Fine(Errors.GetText("num-sigs-found", "" + numSigsFound));
            }

            return sigMap;
        }

        /// <summary>
        /// Builds a multi-line fault text from a header, then one line per uncovered node, then one
        /// line per uncovered attachment. For an element with id b1, the node line reads Node:
        /// (Element id="b1") followed by the node's XPath.
        /// </summary>
        private static string FmtUnsignedNodesMsg( String docName,
                                                   IJSet unsignedNodes,
                                                   IJSet unsignedAttachments)
        {
            StringBuilder sb = new StringBuilder(Errors.GetText("unsigned-nodes", docName));
            JStringBuilder.append(sb, MsgSecActionBase.NL);

            IJIterator iter = unsignedNodes.Iterator();

            while (iter.HasNext())
            {
                NodeHolder nh = (NodeHolder)iter.Next();
                XmlNode node = nh.GetNode();

                JStringBuilder.append(sb, "    Node: ");
                // Only elements get the id prefix; other node kinds show just their XPath.
                if (node is XmlElement)
                {     // provide element ID, if any...
                    XmlElement e = (XmlElement)node;
                    String id = XMLUtils.GetElementID(e);
                    JStringBuilder.append(JStringBuilder.append(JStringBuilder.append(sb, "(Element id=\""), id), "\") ");
                }
                JStringBuilder.append(JStringBuilder.append(sb, XMLUtils.GetXPathForNode(node)), MsgSecActionBase.NL);
            }

            iter = unsignedAttachments.Iterator();

            while (iter.HasNext())
            {
                AttachmentHolder ath = (AttachmentHolder)iter.Next();

                Object attachment = ath.GetAttachment();

                JStringBuilder.append(sb, "    Attachment: ");
                // Attachments are listed with a fixed placeholder text rather than any detail of
                // the attachment.
                JStringBuilder.append(JStringBuilder.append(sb, "????"), MsgSecActionBase.NL);
            }

            return sb.ToString();
        }

        /// <summary>
        /// The logger name is formed from the package name, and error texts come from the
        /// package-wide TextManager.
        /// </summary>
        static CheckSignatureAction()
        {
            CLASS_NAME = Package.NAME + ".CheckSignatureAction";
            Logger = Logger.GetLogger(CLASS_NAME);
            Errors = Package.Errors;
        }

        void _AP_Init()
        {
            SigChecksPerformed = null;
            IsRequired = true;
            TrustNeeded = true;
            Provider = null;
        }

        protected internal override bool DoMayPivot()
        {
            return true;
        }

    }
}
