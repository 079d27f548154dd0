using System;
using System.Xml;
using BrileRix.DOM;
using BrileRix.Framework.Lang;
using BrileRix.Framework.Text;
using BrileRix.Framework.Util;
using BrileRix.Logging;
using BrileRix.Util.Text;
using BrileRix.Xmlaccess;
using BrileRix.Xmlaccess.Intrinsics;
using BrileRix.Xmlaccess.Utils;
using BrileRix.Xmlaccess.Xml;

namespace BrileRix.AgentNS {
    /// <summary>
    /// An action that can be performed in response to a
    /// specified event.
    /// <br/>
    /// <br/>
    /// An action has a name of the form <code>{namespace}name</code>.
    /// If the author does not specify a name explicitly, a unique
    /// generated name with an empty namespace URI is assigned.
    /// </summary>
    public abstract class Action : AgentConfigItem, IComparable {
        /**
         * Name of this Class
         */
        private static readonly string CLASS_NAME = "com.brilerix.agent" + ".Action";

        private const string UNIQUE_NAME_PREFIX = "com-brilerix-generated";

        private static readonly TextManager TxtMgr = Package.Errors;

        private static Logger Logger = Logger.GetLogger(CLASS_NAME);

        public abstract Result Notify(Context ctx);

        private MessageSelector Selector = null;

        // PRIVATE DATA /////////////////////////////////////////////////////////

        private QName Name = null;

        /**
         * iff non-null, the action is a reference
         */
        private QName RefName = null;
        private Action RefAction = null;  // resolution of RefName

        private XPathExpression RefExpr = null;

        private JBoolean Enabled = null;

        private XmlNode RootNode;

        private static long NameCounter = 0;

        private static object NameMutex = new Object();

        private string Description = null;

        private QName ActionType = null;

        //---------------------------------------------------------------------
        private bool HasGenName = false;

        public string GetActor() {
            return "http://namespaces.brilerix.com/amf";
        }

        /// <summary>
        /// Configures from the XML node before storing it, so RootNode is still null while
        /// ConfigureAction and anything it calls run.
        /// </summary>
        public Action(AgentConfig newConf, XmlNode rootNode) {
            ConfigureAction(newConf, rootNode);
            RootNode = rootNode;
        }


        //---------------------------------------------------------------------
        private bool AlwaysRun = false;

        /// <summary>
        /// Config-built actions without XML always get a generated name, start enabled and resolve
        /// to themselves at once.
        /// </summary>
        public Action(AgentConfig newConf) : base(newConf) {
            Name = GetUniqueActionName();
            HasGenName = true;
            Enabled = JBoolean.TRUE;
            Resolve();
        }

        public Action(string name, bool alwaysRun) : this(name) {
            AlwaysRun = alwaysRun;
        }

        /// <summary>
        /// The null config skips registration; a null name falls back to a generated name, while a
        /// given name gets a null namespace.
        /// </summary>
        public Action(string name) 
            : base((AgentConfig) null)  // forces no config registration
        {
            if (name == null) {
                Name = GetUniqueActionName();
                HasGenName = true;
            } else {
                Name = new QName(null, name);
            }
            Enabled = JBoolean.TRUE;
            Resolve();
        }

        /**
         * Returns <code>true</code> if this is a valid name for an action.
         */
        public virtual bool MayBeGlobal(AgentConfig conf) {
            if (! conf.GetBackplane().EnforcesActionRules()) {
                return true;
            }

            return false;
        }

        /**
         * Returns <code>true</code> if action must be global
         */
        public virtual bool MustBeGlobal(AgentConfig conf) {
            if (! conf.GetBackplane().EnforcesActionRules()) {
                return false;
            }

            return false;
        }

        /// <summary>
        /// Resolve must run before Override, because Override reads the selector and enabled state
        /// from the resolved target.
        /// </summary>
        public virtual void Compile(AgentConfig conf) {
            Resolve();      // force resolution or error
            Override();     // set Enabled & Selector iff not specified
               // we don't override Description because actions
               // don't actually have descriptions in normal use.
        }

        public virtual void WsComplete(AgentConfig conf) {
            // Nothing to do...
        }

        /// <summary>
        /// A null target means resolution failed and, for dynamic references, a fault is already
        /// set on the context, so no Notify happens.
        /// </summary>
        public virtual Result Dispatch(Context ctx) {
            Action action = ResolveForDispatch(ctx);
            if (action == null) {
                return Result.PROCESSING_FAULT;
            }
            return action.Notify(ctx);
        }

        public MessageSelector GetSelector() {
            return this.Selector;
        }

        // INTERNAL FUNCTIONS ////////////////////////////////////////////

        // Pretty-print an action.
        public abstract string GetSynopsis();

        public virtual void SetDescription(string description) {
            Description = description;
        }
        /// <summary>
        /// A reference reports its target's description, not its own; a missing description yields
        /// an empty string rather than null.
        /// </summary>
        public virtual string GetDescription() {
            string actionDescStr = RefAction != null ?
                RefAction.Description : Description;
            if (actionDescStr == null) {
                return "";
            }
            return actionDescStr;
        }

        /// <summary>
        /// A reference reports its target's name, falling back to an empty string when ToString
        /// yields null.
        /// </summary>
        public virtual string GetResolvedName() {
            string requestName = RefAction != null ?
                ((object) RefAction.Name).ToString() : ((object) Name).ToString();
            if (requestName == null) {
                return "";
            }
            return requestName;
        }

        public string GetName() {
            return ((object) Name).ToString();
        }

        /** Get the descriptive name for the action, or name if none */
        public virtual string GetDescriptiveName() {
            string name = GetName();
            if (Description == null || Description.Equals("")) {
                return GetName();
            }
            // See if its an auto generated name, can replace with description
            if (name.IndexOf(UNIQUE_NAME_PREFIX) != -1) {
                return Description.ToString();
            }
            return name.ToString() + ":" + Description.ToString();
        }

        public QName GetQName() {
            return Name;
        }
        
        public virtual bool HasGeneratedName() {
            return this.HasGenName;
        }

        /// <summary>
        /// Enabled may still be null for a reference until Compile runs Override, so calling this
        /// earlier on a reference can fail.
        /// </summary>
        public bool IsEnabled() {
            return Enabled.BooleanValue();
        }

        public bool IsAnyReference() {
            return IsStaticReference() || IsDynamicReference();
        }

        public bool IsStaticReference() {
            return RefName != null;
        }

        public bool IsDynamicReference() {
            return RefExpr != null;
        }

        public virtual bool IsInternal() {
            return false;
        }

        /// <summary>
        /// Only the amf namespace counts; the switch on the first character is a quick filter, so
        /// the name must be non-empty.
        /// </summary>
        protected internal virtual bool IsBaseChild(string @namespace, string name) {
            bool retVal = false;
            if ("http://namespace.brilerix.com/amf".Equals(@namespace)) {
                switch (name[0]) {
                case 'd':
                    if (name.Equals(DESCRIPTION_TAG)) {
                        retVal = true;
                    }
                    break;
                case 'm':
                    if (name.Equals("messageSelector")) {
                        retVal = true;
                    }
                    break;
                }
            }
            return retVal;
        }

        public const string DESCRIPTION_TAG = "description";


        protected internal virtual bool IsBaseChild(XmlNode node) {
            String ns = NodeSupport.GetNamespaceURI(node);
            if (ns != null) {
                return IsBaseChild(ns, node.LocalName);
            }
            return false;
        }

        /// <summary>
        /// Base attributes carry no namespace; as above, an empty name would fail on the
        /// first-character index.
        /// </summary>
        protected internal virtual bool IsBaseAttr(string @namespace, string name) {
            bool retVal = false;
            if (@namespace == null) {
                switch (name[0]) {
                case 'e':
                    if (name.Equals("enabled")) {
                        retVal = true;
                    }
                    break;
                case 'g':
                    if (name.Equals("generatedName")) {
                        retVal = true;
                    }
                    break;
                case 'n':
                    if (name.Equals("name")) {
                        retVal = true;
                    }
                    break;
                case 'r':
                    if (name.Equals("ref")) {
                        retVal = true;
                    }
                    break;
                }
            }
            return retVal;
        }

        // INTERNAL FUNCTIONS ////////////////////////////////////////////

        private void ConfigureAction(AgentConfig newConf, XmlNode rootNode) {
            // The element name becomes ActionType; Resolve and dispatch later require a target's
            // ActionType to equal the referrer's.
            BaseConfigure(newConf, rootNode);

            XmlElement root = (XmlElement) rootNode;

            // Set the node element name as the action type.
            if( NodeSupport.GetNamespaceURI(root) == null ) {
                ActionType = new QName(null, root.Name);
            } else {
                ActionType = new QName(NodeSupport.GetNamespaceURI(root),
                                       root.LocalName, root.Name);
            }

            // Parent of parent node implicitly names this action as a
            // user-defined action.
            XmlNode parent = root.ParentNode;
            // Starts as parent so that grandparent is null, not an unset value, when the element
            // has no parent.
            XmlNode grandparent = parent;
            if( parent != null ) {
                grandparent = parent.ParentNode;
            }
            // Only direct children of an amf "actions" element inside the configuration node count
            // as definitions and may carry a name.
            bool defActionModel
                = ( BrileRix.Xmlaccess.Xml.Namespace.IsNodeNamed
                    (parent, "http://namespace.brilerix.com/amf", "actions")
                    && newConf.IsConfigurationNode(grandparent) );

            // process name
            XmlAttribute nameAttr = root.GetAttributeNode("name");
            // A name outside the definition area is an error; the attribute is dropped and
            // replaced with a generated name so processing can go on.
            if (nameAttr != null) {             // a name is specified...
                Name = newConf.BuildDefinitionQName(nameAttr.Value);
                if (! defActionModel)  {
                    newConf.ReportError(AgentConfig_Constants.ERROR, rootNode,
                                        null, TxtMgr, "named-action-illegal", new object[] { Name });
                    root.RemoveAttributeNode(nameAttr);
                    Name = GetUniqueActionName();
                    HasGenName = true;
                    root.SetAttribute("generatedName", Name.GetLocalname());
                } else {
                    // Another registered action under the same name is a duplicate; finding this
                    // very action is allowed.
                    Action old = newConf.GetAction(Name);
                    if (old != null && old != this) {
                        newConf.ReportError(AgentConfig_Constants.ERROR, rootNode,
                                            null, TxtMgr, "duplicate-action-name", new object[] { Name });
                    }
                }
            } else {
                // name is not specified...
                if (defActionModel) {
                    // A definition without a name is reported, yet still gets a generated name so
                    // later steps always have a Name.
                    newConf.ReportError(AgentConfig_Constants.ERROR, rootNode,
                                        null, TxtMgr, "unnamed-action-illegal", null);
                }
                Name = GetUniqueActionName();
                HasGenName = true;
                // Recording the generated name on the element lets ReadAction find this unnamed
                // action again through "generatedName".
                root.SetAttribute("generatedName", Name.GetLocalname());
            }

            // Ref is handled here, but can also be specified in child RefExpr element.
            nameAttr = root.GetAttributeNode("ref");
            RefName = null;
            if (nameAttr != null) {
                RefName = newConf.BuildReferenceQName(nameAttr.Value, root);
            }

            {
              nameAttr = root.GetAttributeNode("enabled");
              // Enabled stays null for a reference with no explicit value, so Override can later
              // inherit it from the target.
              Enabled = null;
              if (nameAttr != null) {
                Enabled = JBoolean.ValueOf(nameAttr.Value);
              }
              if (Enabled == null && ! IsAnyReference()) {
                Enabled = JBoolean.TRUE;
              }
            }

            // MessageSelector
            XmlNode messageSelectorNode
                = XMLUtil.GetChild(rootNode, "http://namespace.brilerix.com/amf",
                                   "messageSelector" );
            if( messageSelectorNode != null ) {
                Selector = new MessageSelector
                    (newConf, (XmlElement) messageSelectorNode);
            }

            {
                XmlNode descNode = XMLUtil.GetChild(rootNode, "http://namespace.brilerix.com/amf", DESCRIPTION_TAG);
                if (descNode != null) {
                    Description = XMLUtils.GetNodeString(descNode);
                }
            }

            // 3rd possible reference
            XmlNode refExprNode = XMLUtil.GetChild(rootNode, "http://namespace.brilerix.com/amf", "refExpr");
            if (refExprNode != null) {
                XmlNode xpathNode
                    = newConf.GetRequiredChild(refExprNode, "http://namespace.brilerix.com/amf", "xpath",
                                               "XPath expression");

                // With both ways to do this, its an error if both happen.
                if (RefName != null) {
                    // "ref" and "refExpr" together are ambiguous; the error is reported but
                    // RefExpr is still parsed and set as well.
                    newConf.ReportError(AgentConfig_Constants.ERROR, rootNode,
                                        null, TxtMgr, "ambiguous-action-ref", null);
                }
                if (xpathNode != null) {
                    RefExpr = newConf.ParseXPathExpression((XmlElement) xpathNode);
                }
            }

            // Definitions must be allowed to be global; inline non-reference actions are checked
            // for whether they must be global.
            if (defActionModel) {
                if (!MayBeGlobal(newConf)) {
                    newConf.ReportError(AgentConfig_Constants.ERROR, rootNode,
                                        null, TxtMgr, "global-action-illegal",
                                        null);
                }
            } else {
                if ((RefName == null && RefExpr == null)
                    && MustBeGlobal(newConf)) {
                    newConf.ReportError(AgentConfig_Constants.ERROR, rootNode,
                                        null, TxtMgr, "global-action-required",
                                        null);
                }
            }

            Logger.Log(Level.FINEST, 
                       "Creating new Action: type={0}, name={1}, ref={2}",
                       new object[] { root.LocalName, Name,
                                      (RefName == null
                                       ? "(nothing)"
                                       : ((object) RefName).ToString()) });
        }

        /**
         * Takes values of enabled and messageSelector from
         * the target action if they've not been specified directly
         * on this one.
         */
        private void Override() {
            // Only a missing selector is inherited; an explicit one on the reference wins over the
            // target's.
            if (Selector == null) {
              if (IsAnyReference()) {
                Selector = Resolve().GetSelector();
              } else {
                // No selector, no ref.
              }
            }

            if( Enabled == null ) {
              if (IsAnyReference()) {
                // enabled defaults to true unless this is a reference
                // and enabled wasn't specified.  In that case, we
                // inherit from the ref.
                Enabled = new JBoolean(Resolve().IsEnabled());
              } else {
                Enabled = JBoolean.TRUE;
              }
            }
        }

        // Returns the resolved action.
        public Action Resolve() {
            // The result is cached in RefAction, so only the first call reports errors; a
            // non-reference resolves to itself.
            if (RefAction == null) {
              Action actionToTest = this;
              if (actionToTest.IsStaticReference()) {
                AgentConfig conf = GetConfig();
                actionToTest = conf.GetAction(RefName);
                bool recovered = false;
                if (actionToTest == null) {
                  conf.ReportError(AgentConfig_Constants.ERROR, RootNode,
                                   null,
                                   TxtMgr, "unknown-action-ref", new object[] { RefName });
                  // A placeholder stands in for a missing target so resolution can finish;
                  // notifying it throws.
                  actionToTest = new UnknownAction(this, ((object) RefName).ToString());
                  recovered = true;
                }
                // A target that is itself a reference is rejected outright, so reference chains
                // are never followed past one level.
                if (actionToTest.IsAnyReference()) {
                  throw new System.InvalidOperationException("Multi-level action reference in " + RefName);
                }
                // action types not setup due to errors, so don't crash
                if (! recovered && actionToTest.ActionType == null) {
                  conf.ReportError(AgentConfig_Constants.ERROR, RootNode,
                                   null,
                                   TxtMgr, "no-action-type", new object[] { RefName });
                }
                else if (! recovered
                         && !actionToTest.ActionType.Equals(ActionType)) {
                  conf.ReportError(AgentConfig_Constants.ERROR, RootNode,
                                   null,
                                   TxtMgr, "illegal-action-type",
                         new object[] {RefName, actionToTest.ActionType,
                           ActionType});
                }
              }
                            
              RefAction = actionToTest;
            }

            return (RefAction);
        }

        /// <summary>
        /// Static references resolve once through Resolve; refExpr is evaluated against each
        /// message's context, so it can name a different action every time.
        /// </summary>
        protected internal Action ResolveForDispatch(Context ctx) {
          Action ret;

          if (RefExpr == null) {
            return Resolve();
          } else {
            // may set ActionFault
            QName qname = GetXPathQName(ctx, RefExpr, "refExpr");
            if (qname == null) {
              return null;      // bad xpath, or empty string.
            }
            
            ret = GetConfig().GetAction(qname);
            if (ret == null) {
              ctx.SetProcessingFault(this, "Client.IllegalDocument",
                       null,
                       TxtMgr.GetText("dyn-action-notfound"), new object[] { GetSynopsis(), qname });
              return (null);
            }

            // The same rules as static references apply: one level only, and the target must have
            // the same element type.
            if (ret.IsAnyReference()) {
              ctx.SetProcessingFault(this, "Client.IllegalDocument",
                       null,
                       TxtMgr.GetText("dyn-action-multiref"), new object[] { GetSynopsis(), qname });
              return (null);
            } else if (ret.ActionType == null) {
              ctx.SetProcessingFault(this, "Client.IllegalDocument",
                       null,
                       TxtMgr.GetText("dyn-action-notype"), new object[] { qname });
              return (null);
            } else if (!ret.ActionType.Equals(ActionType)) {
              ctx.SetProcessingFault(this, "Client.IllegalDocument",
                       null,
                       TxtMgr.GetText("dyn-action-wrongtype"), new object[] { qname, ActionType, ret.ActionType });
              return (null);
            } else {
              // good.. continue and return the resolved action.
            }

            return (ret);
          }
        }



        /**
         * Sets a processing fault on the context if there's a problem.
         *
         * @param expr the expression containing the xpath to evaluate
         * @param containingElement the name of the containing element, for use
         *  in error descriptaion.
         */
        public virtual QName GetXPathQName(Context ctx, XPathExpression expr,
                                   string containingElement) {
          // A null result means EvaluateXPath has already set a fault on the context.
          XPathObject str = EvaluateXPath(ctx, expr, containingElement);

          if (str == null)
            return null;     // set error in sub-function

          // The evaluated XPath string is parsed as a QName; an empty string or an unknown prefix
          // becomes a client fault instead of an exception.
          try {
            return new QName(str);
          } catch (System.ArgumentException e) {
            ctx.SetProcessingFault(this, "Client.IllegalDocument", e,
                     TxtMgr.GetText("xpath-qname-empty"), new object[] { GetSynopsis(),
                                   containingElement });
            return (null);
          } 
          catch (QName.UnknownNamespaceException e) {
            ctx.SetProcessingFault(this, "Client.IllegalDocument", e,
                     TxtMgr.GetText("xpath-qname-exception"),
                                   new object[] { GetSynopsis(), containingElement,
                                   e.GetQname(), e.GetPrefix() });
            return (null);
          }
        }


        /**
         * Sets a processing fault on the context if there's a problem.
         *
         * @param expr the expression containing the xpath to evaluate
         * @param containingElement the name of the containing element, for use
         *  in error descriptaion.
         */
        public virtual XPathObject EvaluateXPath(Context ctx,
                                    XPathExpression expr,
                                    string containingElement) {
          // XSLT errors during evaluation become a server fault, and the caller gets null.
          try {
            return ctx.Evaluate(expr);
          } catch (System.Xml.Xsl.XsltException e) {
            ctx.SetProcessingFault(this, "Server.UnexpectedException", e,
                     TxtMgr.GetText("xpath-exception"), new object[] { GetSynopsis(), expr,
                                   containingElement });
            return (null);
          }
        }

        private static QName GetUniqueActionName() {
            long val;
            // The lock keeps concurrent construction from handing out the same counter value
            // twice.
            lock(NameMutex) {
                val = NameCounter;
                NameCounter = NameCounter + 1;
            }
            return new QName(null, ReferToUniqueActionName(val));
        }

        /// <summary>
        /// The counter is padded to at least three digits, so 7 gives "com-brilerix-generated-007"
        /// and 1234 gives "...-1234".
        /// </summary>
        public static string ReferToUniqueActionName(long val) {
          JDecimalFormat df = new JDecimalFormat("000");
          System.Text.StringBuilder buf = new System.Text.StringBuilder();
          buf.Append(UNIQUE_NAME_PREFIX);
          buf.Append("-");
          String formattedVal = df.Format(val);
          buf.Append(formattedVal);
          return buf.ToString();
        }
    

        /**
         * Reads an action, either a concrete implementation or a reference
         * to something previously defined.
         *
         * @param config the AgentConfig... errors get reported here.
         * @param n The DOM node to process.  This must be an Element node.
         *
         * @return the Action that is built from processing XmlNode n.
         */
        public static Action ReadAction(AgentConfig config, XmlNode n) {
            // A non-element node, or a name that finds no registered action, returns null after
            // the error has been reported.
            Action ret = null;
            if (NodeSupport.GetNodeType(n) == (int) XmlNodeType.Element) {
                XmlElement a = (XmlElement) n;
                QName actionName  = null; 
                string name = XMLUtil.GetAttr(a, null, "name");
                if (name != null) {
                    // An explicit name is read as a reference QName; otherwise the generatedName
                    // attribute written during configuration is used, with a null namespace.
                    actionName = config.BuildReferenceQName(name, a); 
                } else {
                    // Must be a reference to unamed, user-specified action.
                    name = XMLUtil.GetAttr(a, null, "generatedName");
                    if (name != null) {
                        actionName = new QName(null, name);
                    }
                }
                if (actionName == null || 
                    (ret = config.GetAction(actionName)) == null) {
                    config.ReportError(AgentConfig_Constants.ERROR, a,
                                       null, TxtMgr, "unknown-action-type",
                                       new object[] { a.Name });
                }
            }
            return (ret);
        }

        // INTERFACE IMPLEMENTATIONS ///////////////////////////////////////

        public override int GetHashCode() {
            // Hashing uses Name while Equals stays reference identity; equal objects still share a
            // hash.
            return ((object) this.Name).GetHashCode();
        }
    
        public override bool Equals(object obj) {
            return base.Equals(obj);
        }

        /// <summary>
        /// Actions are ordered by QName; null and non-Action arguments throw.
        /// </summary>
        public virtual int CompareTo(object obj) {
            if (obj is Action) {
                Action a = (Action) obj;
                return (this.Name.CompareTo(a.Name));
            } else if (obj == null) {
                throw new System.InvalidCastException("Can't compare a null value to an Action.");
            } else {
                throw new System.InvalidCastException("Can't compare a " +
                                           obj.GetType().FullName +
                                           " to an Action.");
            }
        }

        /**
         * Determines if this action would pivot on any message.
         *
         * @param <code>true</code> if this action would pivot if it didn't have
         * a selector.  Ignores the selector if this is true.  If false,
         * will consider the selector when determining if it pivots.
         */
        public bool WillPivot(bool ignoreSelector) {
            // A selector may filter out messages, so with it in place the action cannot be said to
            // pivot on every message.
            if (!ignoreSelector && Selector != null) {
                return false;      // if it has a selector, it won't always pivot.
            }
            
            return Resolve().DoWillPivot();
        }

        protected internal virtual bool DoWillPivot() {
            return false;
        }

        /**
         * Determines if this action could potentially pivot on any message.
         * Selector is not considered.
         */
        public bool MayPivot() {
            return Resolve().DoMayPivot();
        }

        protected internal virtual bool DoMayPivot() {
            return false;
        }


        /**
         * Gets all of the pivoting actions that this action will perform,
         * in order.
         */
        public virtual JArrayList FindPivotingAction() {
            JArrayList list = new JArrayList();
            Resolve().GetPivotingAction(list);
            return list;
        }
    
        public virtual void GetPivotingAction(JArrayList actions) {
            actions.Add(this);
        }

        /// <summary>
        /// Not synchronised with GetUniqueActionName; after a reset, names generated earlier can be
        /// handed out again.
        /// </summary>
        public static void Reset() {
          NameCounter = 0;
        }


        public virtual bool RunIfWSDisabled() {
          return AlwaysRun;
        }

        /// <summary>
        /// Built through the name-only constructor, so it is never registered in any config.
        /// </summary>
        internal class UnknownAction : Action {
            private Action Outer;
            protected internal UnknownAction(Action outer, string name) : base(name) {
                this.Outer = outer;
            }
            public override Result Notify(Context ctx) {
                throw new System.InvalidOperationException("Unknown Action " + Name + " notified");
            }
            public override string GetSynopsis() {
                return "unknownAction";
            }
        }

        /// <summary>
        /// A closed set of outcomes: the private constructor allows only these four instances, so
        /// comparing by reference is enough.
        /// </summary>
        public class Result {
          private string Description;
          private Result(string desc) {
            Description = desc;
          }
          public static readonly Result CONTINUE_PHASE = new Action.Result("Continue Processing");
          public static readonly Result STOP_PHASE = new Action.Result("Stop processing current phase");
          public static readonly Result RETURN_FROM_ACTION_LIST = new Action.Result("Return from action list");
          public static readonly Result PROCESSING_FAULT = new Action.Result("Processing Fault during current phase");
          public override string ToString() {
            return Description;
          }
        }
    }
}
