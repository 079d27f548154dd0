/*
 * Keeps the documents, variables, status, faults and per-facility objects of one message while the
 * agent's actions run on it. Document access, XPath evaluation and XSLT go through a DocumentMap
 * built for this context, and the current variables of the scope manager are passed along on each
 * evaluation. The current phase picks which message GetMessageBody and GetMessageHeader read, and
 * it decides whether a pivot is allowed. The operationInformation and actionHistory documents are
 * built by the nested classes, which add themselves to the context under fixed names. StartAction
 * and EndAction bracket each action, and AddActionHistory uses the end time and last status they
 * leave behind.
 */
using System;
using System.Xml;
using BrileRix.AgentNS.BackplaneNS;
using BrileRix.Framework.Lang;
using BrileRix.Framework.Text;
using BrileRix.Framework.Util;
using BrileRix.Logging;
using BrileRix.Wsutility.Messaging.Messages;
using BrileRix.Wsutility.Wsclient;
using BrileRix.Xmlaccess;
using BrileRix.Xmlaccess.Intrinsics;
using BrileRix.Xmlaccess.Utils;
using BrileRix.Xmlaccess.Xml;

namespace BrileRix.AgentNS {
    using DOM = BrileRix.Xmlaccess.Xml.DOM;

    /// <summary>
    /// The agent's context: the documents are kept in a DocumentMap owned by this context, so
    /// XPath functions reach them (and this context) through its DocumentFinder.
    /// </summary>
    public class ContextStandard : Context {
        private const string AMF = "http://namespace.brilerix.com/amf";
        private const string OPINFO_DOC_NAME = "operationInformation";
        private const string ACTION_HISTORY_DOC_NAME = "actionHistory";

        /// <summary>
        /// Used for the warning in ReportIllegalPivot and for the FINE trace of each processing
        /// fault.
        /// </summary>
        private static readonly Logger Logger = Logger.GetLogger("com.brilerix.agent" + ".Context");

        /// <summary>
        /// Built once in the constructor; every document, XPath and XSLT method here delegates to
        /// it.
        /// </summary>
        private readonly DocumentMap Documents;
        /// <summary>
        /// The constructor opens a "context" scope on it. Its variables are fetched again on every
        /// Evaluate and TransformToBytes call.
        /// </summary>
        private readonly VariableScopeManager ScopeManager = new VariableScopeManager();
        private AgentConfig Config;
        private readonly RequestMessage Request;
        private ResponseMessage Response;
        private Attachments RequestAttachments;
        private Attachments ResponseAttachments;
        /// <summary>
        /// Starts empty and is grown only by PutSlot, so a context that never stores a facility
        /// object allocates no slot array.
        /// </summary>
        private object[] Slots = new object[0];

        private OpInfo OperationInfo;
        private OpInfoDoc OpInfoDocument;
        private ActionHistoryDocument ActionHistory;
        private bool ManagementDisabled = false;
        /// <summary>
        /// Starts at INPUT and is changed only by SetProcessingPhase. It selects the request or the
        /// response in GetEnvelopePart and is checked by PhaseAllowsPivot.
        /// </summary>
        private Phase CurrentPhase = Phase.INPUT;
        private string CurrentConfigurationName;

        /// <summary>
        /// Carries over from action to action. StartAction does not touch it; only SetActionStatus
        /// and SetErrorStatus change it.
        /// </summary>
        private ActionStatus OverallStatus = ActionStatus.OK;
        /// <summary>
        /// Reset to OK by StartAction, so it reflects only the action currently running;
        /// AddActionHistory writes it as the action's status.
        /// </summary>
        private ActionStatus LastStatus = ActionStatus.OK;
        /// <summary>
        /// Created on the first recorded fault by AddStatusFault; it stays null while no action has
        /// failed.
        /// </summary>
        private XmlDocument StatusFaults;
        /// <summary>
        /// ActionEndMillis is read by ActionHistoryDocument to compute durations. AddActionHistory
        /// takes its start time as a parameter rather than reading ActionStartMillis.
        /// </summary>
        internal long ActionStartMillis;
        internal long ActionEndMillis;

        public ContextStandard(AgentConfig config, int @event) {
            Config = config;
            // The factory receives this context while the constructor is still running. With the
            // four-argument constructor, Request and Response are still null at that point.
            Documents = DocumentMapFactory.Create(this);
            ScopeManager.CreateScope("context");
        }

        /// <summary>
        /// Chains to the two-argument constructor, so the document map and the "context" scope
        /// exist before the request and response are stored.
        /// </summary>
        public ContextStandard(AgentConfig config, int @event,
                               ListenerRequestMessage request, ListenerResponseMessage response)
            : this(config, @event) {
            Request = request;
            Response = response;
        }

        // documents ///////////////////////////////////////////////////////

        public override DocumentInstance Add(string name, DocumentInstance doc) {
            return Documents.Add(name, doc);
        }

        public override DocumentInstance Add(QName name, DocumentInstance doc) {
            return Documents.Add(name, doc);
        }

        public override DocumentInstance Get(string name) {
            return Documents.Get(name);
        }

        public override DocumentInstance Get(QName name) {
            return Documents.Get(name);
        }

        public override XmlDocument GetDocument(string name) {
            return Documents.GetDocument(name);
        }

        public override void Invalidate(string name) {
            Documents.Invalidate(name);
        }

        public override IJSet GetNames() {
            return Documents.GetNames();
        }

        public override DocumentFinder GetDocumentFinder() {
            return Documents.GetDocumentFinder();
        }

        /// <summary>
        /// Every document of the context as the text of an ap:document element named after it, in
        /// the ap:context form DocumentMapFactory.FromSnapshot reads back.
        /// </summary>
        public override XmlDocument GetSnapshot() {
            // Each entry holds the document's root element as escaped text, not as child nodes.
            // The snapshot therefore keeps one flat ap:context root whatever the documents
            // contain.
            XmlDocument snapshot = DocumentInstanceFactory.NewDocument();
            XmlElement root = DOM.CreateElementWithNamespaceDecl(snapshot, AMF, "ap", "context");
            snapshot.AppendChild(root);
            // Each name is cast to QName; a name of another type would throw InvalidCastException.
            for (IJIterator names = GetNames().Iterator(); names.HasNext(); ) {
                QName name = (QName) names.Next();
                DocumentInstance doc = Documents.Get(name);
                XmlElement entry = DOM.CreateChildElement(root, AMF, "ap", "document");
                entry.SetAttribute("name", name.ToString());
                // A document with no DOM or no root element still gets an ap:document entry
                // carrying its name, but with no text, so the list of names stays complete.
                if (doc != null && doc.GetDOM() != null && doc.GetDOM().DocumentElement != null) {
                    DOM.SetText(entry, doc.GetDOM().DocumentElement.OuterXml);
                }
            }
            return snapshot;
        }

        /// <summary>
        /// The SOAP Body of the message of the current phase (the response in the output and
        /// fault phases, else the request); the document itself when it isn't a SOAP envelope.
        /// </summary>
        public override XmlNode GetMessageBody() {
            return GetEnvelopePart("Body");
        }

        public override XmlNode GetMessageHeader() {
            return GetEnvelopePart("Header");
        }

        private XmlNode GetEnvelopePart(string part) {
            // OUTPUT and FAULT read "response"; INPUT, FINISH and any other phase read "request".
            string docName = (CurrentPhase == Phase.OUTPUT || CurrentPhase == Phase.FAULT) ? "response" : "request";
            XmlDocument doc = GetDocument(docName);
            if (doc == null) {
                return null;
            }
            XmlElement env = doc.DocumentElement;
            // The root is matched by local name only, in any namespace. For a non-envelope
            // document, "Body" yields the whole document and "Header" yields null.
            if (env == null || env.LocalName != "Envelope") {
                return "Body".Equals(part) ? doc : null;
            }
            for (XmlNode n = env.FirstChild; n != null; n = n.NextSibling) {
                // Only element children in the envelope's own namespace count, and the first match
                // wins, so a Body in another namespace is skipped.
                if (n.NodeType == XmlNodeType.Element && n.LocalName == part && n.NamespaceURI == env.NamespaceURI) {
                    return n;
                }
            }
            return null;
        }

        // XPath and XSLT ////////////////////////////////////////////////////

        public override XPathObject Evaluate(XPathExpression expr) {
            // A null resolver is passed on unchanged to the map's evaluation.
            return Evaluate(expr, null);
        }

        /// <summary>
        /// Evaluates against the context's documents with the variables of the current scope.
        /// </summary>
        public override XPathObject Evaluate(XPathExpression expr, NamespaceResolver res) {
            return Documents.Evaluate(expr, ScopeManager.GetVariables(), res);
        }

        /// <summary>
        /// The element an XPath destination names in the context's documents.
        /// </summary>
        public override XmlElement Evaluate(XPathDestination dest) {
            return Documents.Evaluate(dest);
        }

        /// <summary>
        /// The first node the expression selects; an empty node-set throws EmptyResultException and
        /// any other result an XsltException.
        /// </summary>
        public override XmlNode ExpectNode(XPathExpression expr) {
            XPathObject xobj = Evaluate(expr);
            // The type is checked before emptiness. A string, number or boolean result throws an
            // XsltException even when it is non-empty.
            if (xobj.GetTypeCode() != XPathObject.NODE_SET) {
                throw new System.Xml.Xsl.XsltException("XPath expression " + expr + " evaluated to " + xobj.GetTypeName() + ", not a node-set", null);
            }
            // Only the first node is returned and any further nodes are ignored. For example, a
            // path selecting three items returns the first of them.
            XmlNode node = xobj.AsNodeSet().NextNode();
            if (node == null) {
                throw new EmptyResultException("XPath expression " + expr + " evaluated to an empty node set");
            }
            return node;
        }

        public override string ExpectString(XPathExpression expr) {
            XPathObject xobj = Evaluate(expr);
            // Only an empty node-set is rejected. Strings, numbers and booleans are converted by
            // AsString.
            if (xobj.GetTypeCode() == XPathObject.NODE_SET && xobj.AsNodeSet().NextNode() == null) {
                throw new EmptyResultException("XPath expression " + expr + " evaluated to an empty node set");
            }
            return xobj.AsString();
        }

        public override byte[] TransformToBytes(XSLTTransformer transform, XmlNode node) {
            // The transform sees the same current variables as an XPath evaluation would.
            return Documents.TransformToBytes(transform, node, ScopeManager.GetVariables());
        }

        public override VariableScopeManager GetScopeManager() {
            return ScopeManager;
        }

        // configuration and messages ///////////////////////////////////////

        public override AgentConfig GetConfig() {
            return Config;
        }

        public override void SetConfig(AgentConfig config) {
            Config = config;
        }

        public override RequestMessage GetRequestMessage() {
            return Request;
        }

        public override ResponseMessage GetResponseMessage() {
            return Response;
        }

        public virtual void SetResponseMessage(ResponseMessage response) {
            Response = response;
        }

        public override Attachments GetRequestAttachments() {
            return RequestAttachments;
        }

        public override void SetRequestAttachments(Attachments attachments) {
            RequestAttachments = attachments;
        }

        public override Attachments GetResponseAttachments() {
            return ResponseAttachments;
        }

        public override void SetResponseAttachments(Attachments attachments) {
            ResponseAttachments = attachments;
        }

        public override object GetSlot(SlotIndex slot) {
            // An index past the array, because the slot was never put in this context, yields null
            // instead of throwing.
            return slot.Index < Slots.Length ? Slots[slot.Index] : null;
        }

        public override void PutSlot(SlotIndex slot, object value) {
            if (slot.Index >= Slots.Length) {
                // The array grows to at least index + 1, and up to the number of slots allocated
                // so far. For example, with an empty array, SlotCount 3 and index 1, the new array
                // holds 3 entries, so later puts to slots 0 and 2 need no regrowth.
                object[] grown = new object[Math.Max(slot.Index + 1, SlotCount)];
                // Copying keeps the objects already stored in lower slots.
                Array.Copy(Slots, grown, Slots.Length);
                Slots = grown;
            }
            Slots[slot.Index] = value;
        }

        public virtual bool IsManagementDisabled() {
            return ManagementDisabled;
        }

        public virtual void SetManagementDisabled(bool disabled) {
            ManagementDisabled = disabled;
        }

        // operation information and phases /////////////////////////////////

        public override OpInfo GetOpInfo() {
            return OperationInfo;
        }

        /// <summary>
        /// Each call builds a fresh OpInfoDoc, which adds itself to the context under
        /// "operationInformation". It uses the web service's QName, WSDL and service, and the
        /// operation's ACF name and one-way flag.
        /// </summary>
        internal virtual OpInfoDoc CreateOpInfo(Operation op, long startTime) {
            UserWebService ws = op.GetWebService();
            OperationInfo = new OpInfo(ws.GetQName(), op.GetACFName(), op.IsOneWay());
            OpInfoDocument = new OpInfoDoc(this, OperationInfo, ws.GetTargetWSDL(), ws.GetService(), startTime);
            return OpInfoDocument;
        }

        public virtual OpInfoDoc CreateOpInfo(OpInfo info) {
            OperationInfo = info;
            // Without an Operation, the WSDL and service are written as empty text, and the start
            // time is taken as now.
            OpInfoDocument = new OpInfoDoc(this, info, null, null, JSystem.CurrentTimeMillis());
            return OpInfoDocument;
        }

        internal virtual void SetProcessingPhase(ProcessingPhaseActions actions) {
            // The phase field changes even before CreateOpInfo has been called. The
            // operationInformation document only follows once it exists.
            CurrentPhase = actions.GetPhase();
            if (OpInfoDocument != null) {
                OpInfoDocument.SetPhase(actions.GetPhase(), actions.GetSubphaseName());
            }
        }

        public virtual void SetCurrentConfigurationName(string name) {
            CurrentConfigurationName = name;
        }

        /// <summary>
        /// Stopping a phase is meaningful until the finish phase; there the message is done.
        /// </summary>
        public virtual bool PhaseAllowsPivot() {
            // Every phase but FINISH allows a pivot.
            return CurrentPhase != Phase.FINISH;
        }

        public virtual void ReportIllegalPivot(Action action) {
            // The configuration name is whatever SetCurrentConfigurationName last stored, and is
            // null if it was never called.
            Logger.Log(Level.WARNING, "Action {0} of configuration {1} tried to stop the {2} phase; the pivot is ignored.",
                       action.GetResolvedName(), CurrentConfigurationName, CurrentPhase);
        }

        public virtual void StartAction() {
            // Resetting only the last status lets a warning or error from an earlier action remain
            // visible in OverallStatus.
            LastStatus = ActionStatus.OK;
            ActionStartMillis = JSystem.CurrentTimeMillis();
        }

        public virtual void EndAction() {
            // Must run before AddActionHistory, which computes the duration from this value.
            ActionEndMillis = JSystem.CurrentTimeMillis();
        }

        internal virtual void CreateActionHistory(Context ctx, Operation op) {
            // The history is labelled with the operation's full ACF name.
            ActionHistory = new ActionHistoryDocument(this, op.GetFullACFName());
        }

        public virtual void CreateActionHistory(Context ctx, OpInfo info) {
            // A null OpInfo leaves the root without an operation attribute.
            ActionHistory = new ActionHistoryDocument(this, info == null ? null : info.GetOperationName());
        }

        public virtual ActionHistoryDocument GetActionHistory() {
            return ActionHistory;
        }

        // status and faults ////////////////////////////////////////////////

        public override ActionStatus GetOverallStatus() {
            return OverallStatus;
        }

        public virtual ActionStatus GetLastStatus() {
            return LastStatus;
        }

        /// <summary>
        /// The faults recorded by failing actions and setActionStatus, under one
        /// ap:actionStatusFaults element; null while there are none.
        /// </summary>
        public override XmlNode GetActionStatusFaults() {
            return StatusFaults == null ? null : StatusFaults.DocumentElement;
        }

        /// <summary>
        /// A null argument leaves that part unchanged. For example, SetActionStatus(a, null,
        /// WARNING, null) changes only the last status and records no fault.
        /// </summary>
        public virtual void SetActionStatus(Action action, ActionStatus overall, ActionStatus last, XmlNode fault) {
            if (overall != null) {
                OverallStatus = overall;
            }
            if (last != null) {
                LastStatus = last;
            }
            if (fault != null) {
                AddStatusFault(action, fault);
            }
        }

        public override void SetErrorStatus(Action action, XmlNode fault) {
            // Both statuses become ERROR regardless of their earlier values, and the fault is
            // appended to the status faults.
            OverallStatus = ActionStatus.ERROR;
            LastStatus = ActionStatus.ERROR;
            AddStatusFault(action, fault);
        }

        public override void SetErrorStatus(Action action, string faultCode, Exception exc, string message, params object[] args) {
            DocumentInstance fault = BuildFault(faultCode, exc, message, args);
            // The Fault element is found by the SOAP 1.1 envelope namespace inside the built
            // document. The status records that element, not the whole document.
            XmlNode faultNode = fault.GetDOM().GetElementsByTagName("Fault", "http://schemas.xmlsoap.org/soap/envelope/")[0];
            SetErrorStatus(action, faultNode);
        }

        /// <summary>
        /// Records the error, puts the fault into the context as the response and ends the phase
        /// with PROCESSING_FAULT.
        /// </summary>
        public override Action.Result SetProcessingFault(Action action, string faultCode, Exception exc, string message, params object[] args) {
            DocumentInstance fault = BuildFault(faultCode, exc, message, args);
            XmlNode faultNode = fault.GetDOM().GetElementsByTagName("Fault", "http://schemas.xmlsoap.org/soap/envelope/")[0];
            SetErrorStatus(action, faultNode);
            // The whole fault document is stored as "response" after the status fault has been
            // recorded.
            Add("response", fault);
            Logger.Log(Level.FINE, "Processing fault {0} from action {1}: {2}",
                       faultCode, action == null ? "(none)" : action.GetResolvedName(), FormatMessage(message, args));
            return Action.Result.PROCESSING_FAULT;
        }

        /// <summary>
        /// As above, with the fault's string and actor given as they are and the detail's text.
        /// </summary>
        public override Action.Result SetProcessingFault(Action action, string faultCode, string faultString, string actor, object detail) {
            // The detail is passed as its ToString text, and a null detail stays null. The fault
            // string and actor go in unformatted.
            DocumentInstance fault = XMLUtil.BuildFault(faultCode, faultString, actor, detail == null ? null : detail.ToString());
            XmlNode faultNode = fault.GetDOM().GetElementsByTagName("Fault", "http://schemas.xmlsoap.org/soap/envelope/")[0];
            SetErrorStatus(action, faultNode);
            Add("response", fault);
            return Action.Result.PROCESSING_FAULT;
        }

        public override DocumentInstance BuildFault(string faultCode, Exception exc, string message, params object[] args) {
            string text = FormatMessage(message, args);
            if (exc != null) {
                // With an exception, the overload taking an Exception builds the fault. Otherwise
                // the cast selects the overload with a string detail, which gets null.
                return XMLUtil.BuildFault(faultCode, text, null, exc);
            }
            return XMLUtil.BuildFault(faultCode, text, null, (string) null);
        }

        private static string FormatMessage(string message, object[] args) {
            // A null message gives empty text. With no arguments, the message is returned as is,
            // so braces or quotes in it are not treated as a pattern.
            if (message == null) {
                return "";
            }
            return (args == null || args.Length == 0) ? message : JMessageFormat.Format(message, args);
        }

        private void AddStatusFault(Action action, XmlNode fault) {
            // The root ap:actionStatusFaults element is created on first use, and every later
            // fault is appended under it.
            if (StatusFaults == null) {
                StatusFaults = DocumentInstanceFactory.NewDocument();
                StatusFaults.AppendChild(DOM.CreateElementWithNamespaceDecl(StatusFaults, AMF, "ap", "actionStatusFaults"));
            }
            XmlElement entry = DOM.CreateChildElement(StatusFaults.DocumentElement, AMF, "ap", "actionFault");
            if (action != null) {
                // The action attribute is written only when the action is known; the public
                // SetProcessingFault(faultCode, message) passes no action.
                entry.SetAttribute("action", action.GetResolvedName());
            }
            // The fault comes from another document, so it is imported into this one before being
            // appended, because DOM nodes cannot be inserted across documents.
            entry.AppendChild(XMLUtils.ImportNode(fault, StatusFaults));
        }

        /// <summary>
        /// The "operationInformation" document: the web service, its WSDL and service, the
        /// operation, the phase being processed and, once finished, the timing.
        /// </summary>
        public class OpInfoDoc {
            /// <summary>
            /// Phase and Subphase keep references to their elements, so SetPhase rewrites their
            /// text in place instead of adding elements.
            /// </summary>
            private readonly XmlDocument Doc;
            private readonly XmlElement Phase;
            private readonly XmlElement Subphase;
            private readonly long StartTime;

            /// <summary>
            /// The children are written in a fixed order, and absent values become empty text. The
            /// phase starts as INPUT with an empty subphase, whatever the context's current phase
            /// is, and the document is added to the context only after it is complete.
            /// </summary>
            internal OpInfoDoc(ContextStandard ctx, OpInfo info, string targetWSDL, string service, long startTime) {
                StartTime = startTime;
                Doc = DocumentInstanceFactory.NewDocument();
                XmlElement root = DOM.CreateElementWithNamespaceDecl(Doc, AMF, "ap", OPINFO_DOC_NAME);
                Doc.AppendChild(root);
                QName ws = info.GetWebServiceQName();
                DOM.SetText(DOM.CreateChildElement(root, AMF, "ap", "webService"), ws == null ? "" : ws.GetLocalname());
                DOM.SetText(DOM.CreateChildElement(root, AMF, "ap", "webServiceNamespace"), ws == null || ws.GetNamespace() == null ? "" : ws.GetNamespace());
                DOM.SetText(DOM.CreateChildElement(root, AMF, "ap", "targetWSDL"), targetWSDL == null ? "" : targetWSDL);
                DOM.SetText(DOM.CreateChildElement(root, AMF, "ap", "service"), service == null ? "" : service);
                DOM.SetText(DOM.CreateChildElement(root, AMF, "ap", "name"), info.GetOperationName() == null ? "" : info.GetOperationName());
                DOM.SetText(DOM.CreateChildElement(root, AMF, "ap", "oneWay"), info.IsOneWay() ? "true" : "false");
                Phase = DOM.CreateChildElement(root, AMF, "ap", "phase");
                // The type name is fully qualified because the field named Phase hides the Phase
                // type inside this class.
                DOM.SetText(Phase, BrileRix.AgentNS.Phase.INPUT.ToString());
                Subphase = DOM.CreateChildElement(root, AMF, "ap", "subphase");
                DOM.SetText(DOM.CreateChildElement(root, AMF, "ap", "startTimeMS"), (startTime).ToString());
                ctx.Add(OPINFO_DOC_NAME, DocumentInstanceFactory.Create(Doc, false));
            }

            internal virtual void SetPhase(Phase phase, string subphase) {
                DOM.SetText(Phase, phase.ToString());
                // A null subphase is written as empty text.
                DOM.SetText(Subphase, subphase == null ? "" : subphase);
            }

            /// <summary>
            /// Records the finish phase: the end time, the response time (end less start) and
            /// whether the response was a fault; returns the response time in milliseconds.
            /// </summary>
            public virtual long SetFinishPhaseInfo(long endTime, bool fault) {
                // For example, a start time of 1000 and an end time of 1250 give 250. The elements
                // below are appended on each call rather than updated.
                long responseTime = endTime - StartTime;
                XmlElement root = Doc.DocumentElement;
                DOM.SetText(Phase, BrileRix.AgentNS.Phase.FINISH.ToString());
                DOM.SetText(DOM.CreateChildElement(root, AMF, "ap", "endTimeMS"), (endTime).ToString());
                DOM.SetText(DOM.CreateChildElement(root, AMF, "ap", "responseTimeMS"), (responseTime).ToString());
                DOM.SetText(DOM.CreateChildElement(root, AMF, "ap", "fault"), fault ? "true" : "false");
                return responseTime;
            }
        }

        /// <summary>
        /// The "actionHistory" document: one element per phase, configuration and action run,
        /// with each action's outcome and duration.
        /// </summary>
        public class ActionHistoryDocument {
            private readonly XmlDocument Doc;
            /// <summary>
            /// PhaseElement is the latest phase element. Current is where the next action entry or
            /// nested block is written.
            /// </summary>
            private XmlElement PhaseElement;
            private XmlElement Current;

            internal ActionHistoryDocument(ContextStandard ctx, string operation) {
                Doc = DocumentInstanceFactory.NewDocument();
                XmlElement root = DOM.CreateElementWithNamespaceDecl(Doc, AMF, "ap", ACTION_HISTORY_DOC_NAME);
                if (operation != null) {
                    root.SetAttribute("operation", operation);
                }
                Doc.AppendChild(root);
                // Until a phase is added, actions and configurations are recorded directly under
                // the root.
                Current = root;
                ctx.Add(ACTION_HISTORY_DOC_NAME, DocumentInstanceFactory.Create(Doc, false));
            }

            internal virtual void AddActionHistoryPhase(ProcessingPhaseActions actions) {
                // Each phase becomes a new child of the root, and later configurations and actions
                // go under it.
                PhaseElement = DOM.CreateChildElement(Doc.DocumentElement, AMF, "ap", "phase");
                PhaseElement.SetAttribute("name", actions.GetActionHistoryName());
                Current = PhaseElement;
            }

            internal virtual void AddActionHistoryConfiguration(ConfigurationActions configActions) {
                // A configuration goes under the latest phase, or under the root when there is
                // none. It becomes Current, so its actions nest inside it.
                XmlElement parent = PhaseElement != null ? PhaseElement : Doc.DocumentElement;
                Current = DOM.CreateChildElement(parent, AMF, "ap", "configuration");
                Current.SetAttribute("name", configActions.GetConfigurationName());
            }

            public virtual void AddActionHistory(ContextStandard ctx, Action action, long startMillis,
                                                 string outcome, MessageSelector selector, bool checkSelectors) {
                // The entry is written under Current. Its status is the context's last status, so
                // StartAction must have reset it and the action must have set it before this call.
                XmlElement entry = DOM.CreateChildElement(Current, AMF, "ap", "action");
                entry.SetAttribute("name", action.GetDescriptiveName());
                entry.SetAttribute("synopsis", action.GetSynopsis());
                entry.SetAttribute("result", outcome);
                entry.SetAttribute("status", ctx.GetLastStatus().ToString());
                // The duration is the context's end time less the given start. For example, a
                // start of 500 and an ActionEndMillis of 530 give "30", so EndAction must have run
                // first.
                entry.SetAttribute("milliseconds", (ctx.ActionEndMillis - startMillis).ToString());
                // The selector pattern is recorded only when selectors were checked and a selector
                // exists.
                if (checkSelectors && selector != null) {
                    entry.SetAttribute("selector", selector.GetPattern());
                }
            }

            /// <summary>
            /// Nested actions are recorded under a new element until PopNestedActionHistory
            /// restores the parent returned here.
            /// </summary>
            public virtual XmlElement PushNestedActionHistory() {
                // Returns the previous Current, which the caller must hand back to
                // PopNestedActionHistory. Deeper nesting works by each caller holding its own
                // parent.
                XmlElement parent = Current;
                Current = DOM.CreateChildElement(Current, AMF, "ap", "nestedActions");
                return parent;
            }

            public virtual void PopNestedActionHistory(XmlElement parent) {
                // Restores whatever element it is given, without checking that it matches the last
                // push.
                Current = parent;
            }
        }
    }
}
