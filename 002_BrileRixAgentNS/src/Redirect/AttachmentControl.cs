/*
 * Parses an attachment-routing element into two settings: which of a Context's attachment sets to
 * read, and which one to write. The constructor walks the element's children. For each input or
 * output child, GetValue turns a single requestAttachments, responseAttachments or
 * ignoreAttachments element into one of three int codes. GetRequestAttachments and
 * SetResponseAttachments later switch on those codes to call the matching Context getter or
 * setter. Configuration problems are passed to conf.ReportError instead of being thrown, so
 * parsing goes on, and any setting that is missing or broken keeps the default set by _AP_Init.
 */
using System;
using System.Xml;
using BrileRix.DOM;
using BrileRix.Xmlaccess.Digester;
using BrileRix.Xmlaccess.Utils;
using BrileRix.Xmlaccess.Xml;
using BrileRix.Wsutility.Wsclient;

namespace BrileRix.AgentNS.Redirect
{
    ///<summary>
    ///  Configurable list of the attachments to be copied from inputs to outputs.
    ///</summary>
    public class AttachmentControl {
        /// <summary> Constant indicating that no attachment should be copied.</summary>
        private const int IGNORE = 0;
        /// <summary>
        /// Constant indicating that attachments should be output as request
        /// attachments.
        /// </summary>
        private const int REQUEST = 1;
        /// <summary>
        /// Constant indicating that attachments should be output as response
        /// attachments.
        /// </summary>
        private const int RESPONSE = 2;
        /// <summary>
        /// The text manager for this class.
        /// </summary>
        private static readonly BrileRix.Util.Text.TextManager TxtMgr = BrileRix.AgentNS.Package.Errors;

        /// <summary>
        /// The configured input.
        /// </summary>
        private int Input;
        /// <summary>
        /// The configured output.
        /// </summary>
        private int Output;
        /// <summary>
        /// Create a new AttachmentControl from a DOM.
        /// </summary>
        ///<param name="node">This contains the DOM. During error recovery, null
        ///  is legal, and the default configuration is kept.
        ///</param>
        public AttachmentControl(AgentConfig conf, XmlNode node) {
            String name;
            // Defaults are set before the null check, so a null node still gives input from
            // request attachments and output to response attachments.
            _AP_Init();
            XmlElement root = (XmlElement)node;
            if (root == null)
                return;
            // These flags make the first input and first output element win; any later duplicate
            // is reported and its contents are never parsed.
            bool haveInput = false;
            bool haveOutput = false;
            for (XmlNode child = node.FirstChild;
                 child != null;
                 child = child.NextSibling
                 ) {
                // Only elements in the amf namespace are matched by local name; text and comment
                // nodes are skipped silently, and elements from other namespaces fall through to
                // the branch below.
                if (NodeSupport.GetNodeType(child) == NodeSupport.ELEMENT_NODE
                    && "http://namespace.brilerix.com/amf".Equals(NodeSupport.GetNamespaceURI(child))
                    && (name = child.LocalName) != null) {
                    if (name.Equals("input")) {
                        if (haveInput) {
                            conf.ReportError(AgentConfig_Constants.ERROR, child, null, TxtMgr,
                                             "duplicate-attach-phase", "input");
                        } else {
                            // REQUEST is passed as the fallback, so an input element with no valid
                            // choice leaves the same value _AP_Init set.
                            Input = GetValue(conf, child, REQUEST, name);
                            haveInput = true;
                        }
                    } else if (name.Equals("output")) {
                        if (haveOutput) {
                            conf.ReportError(AgentConfig_Constants.ERROR, child, null, TxtMgr,
                                             "duplicate-attach-phase", "output");
                        } else {
                            Output = GetValue(conf, child, RESPONSE, name);
                            haveOutput = true;
                        }
                    } else {
                        conf.ReportError(AgentConfig_Constants.ERROR, child, null, TxtMgr,
                                         "unknown-attach-phase", name);
                    }
                } else if (NodeSupport.GetNodeType(child) == NodeSupport.ELEMENT_NODE) {
                    // Foreign-namespace elements are reported by their qualified Name, since their
                    // local name is not checked.
                    conf.ReportError(AgentConfig_Constants.ERROR, child, null, TxtMgr,
                                     "unknown-attach-phase", child.Name);
                }
            }
            // A missing phase is reported only after every child has been seen; its field keeps
            // the _AP_Init default.
            if (!haveInput) {
                conf.ReportError(AgentConfig_Constants.ERROR, node, null, TxtMgr,
                                 "missing-attach-phase", "input");
            }
            if (!haveOutput) {
                conf.ReportError(AgentConfig_Constants.ERROR, node, null, TxtMgr,
                                 "missing-attach-phase", "output");
            }
        }

        /// <summary>
        /// Core parsing routine: Reads an input/output tag, returning the numeric
        /// value for it.
        /// </summary>
        private int GetValue(AgentConfig conf, XmlNode containingNode,
                             int defValue, String containingName) {
            // goodName remembers the first recognized choice for error messages, while value takes
            // the last one. For example, requestAttachments followed by ignoreAttachments yields
            // IGNORE and reports multiple-attach-control naming both elements.
            String goodName = null;
            bool haveError  = false;
            int value       = defValue;
            for (XmlNode child = containingNode.FirstChild;
                 child != null;
                 child = child.NextSibling) {
                String name;
                // lastName is reset for each child, so every extra choice after the first gets its
                // own multiple-attach-control report.
                String lastName = null;
                if (NodeSupport.GetNodeType(child) == NodeSupport.ELEMENT_NODE
                    && "http://namespace.brilerix.com/amf".Equals(NodeSupport.GetNamespaceURI(child))
                    && (name = child.LocalName) != null) {
                    if (name.Equals("requestAttachments")) {
                        value = REQUEST;
                        if (goodName == null) {
                            goodName = name;
                        } else {
                            lastName = name;
                        }
                    } else if (name.Equals("responseAttachments")) {
                        value = RESPONSE;
                        if (goodName == null) {
                            goodName = name;
                        } else {
                            lastName = name;
                        }
                    } else if (name.Equals("ignoreAttachments")) {
                        value = IGNORE;
                        if (goodName == null) {
                            goodName = name;
                        } else {
                            lastName = name;
                        }
                    } else {
                        // Marking the error here stops the empty-attach-control report below from
                        // also firing for the same element.
                        haveError = true;
                        conf.ReportError(AgentConfig_Constants.ERROR, child, null, TxtMgr,
                                         "unknown-attach-control", containingName, name);
                    }
                    if (lastName != null) {
                        haveError = true;
                        conf.ReportError(AgentConfig_Constants.ERROR, child, null, TxtMgr,
                                         "multiple-attach-control", containingName,
                                         goodName, lastName);
                    }
                } else if (NodeSupport.GetNodeType(child) == NodeSupport.ELEMENT_NODE) {
                    haveError = true;
                    conf.ReportError(AgentConfig_Constants.ERROR, child, null, TxtMgr,
                                     "unknown-attach-control", containingName, child.Name);
                }
            }
            // The empty report fires only when no choice was recognized and nothing else was
            // reported; the returned value is then defValue unchanged.
            if (goodName == null && !haveError) {
                conf.ReportError(AgentConfig_Constants.ERROR, containingNode, null, TxtMgr,
                                 "empty-attach-control", containingName);
            }
            return value;
        }
    
        /// <summary> Carry out the  transfer into a Context's request attachments.</summary>
        /// <param name="ctx">The Context to provide the attachments.</param>
        public virtual Attachments GetRequestAttachments(BrileRix.AgentNS.Context ctx) {
            // Input chooses the source set: REQUEST reads the context's request attachments,
            // RESPONSE reads its response attachments, and IGNORE gives the caller null instead of
            // an attachment set.
            switch (this.Input) {
                case REQUEST:
                    return ctx.GetRequestAttachments();
                case RESPONSE:
                    return ctx.GetResponseAttachments();
                case IGNORE:
                    return null;
            }
            return null;
        }
    
        /// <summary>
        /// Carry out a output-time transfer into a Context.
        /// </summary>
        /// <param name="ctx">The Context to store the attachments.</param>
        /// <param name="attachments">The Attachments to load.</param>
        public virtual void SetResponseAttachments(BrileRix.AgentNS.Context ctx, Attachments attachments) {
            // Output chooses the destination set; IGNORE matches no case, so the attachments are
            // dropped and the context is left unchanged.
            switch (this.Output) {
                case REQUEST:
                    ctx.SetRequestAttachments(attachments);
                    break;
                case RESPONSE:
                    ctx.SetResponseAttachments(attachments);
                    break;
            }
        }
    
        #region AUTO-GENERATED by ap2j from Java class 
        private void _AP_Init() {
            // These defaults pass attachments straight through: request attachments are read on
            // input and results are stored as response attachments.
            Input  = REQUEST;
            Output = RESPONSE;
        }
        #endregion
    } //:~class AttachmentControl
} //:~namespace BrileRix.AgentNS.Redirect
