/*
 * An action that runs an ordered list of nested actions, or stands in for a reference that calls
 * another list with parameters. ConfigureActionLists registers one instance for each actionList
 * element. The constructor reads either call parameters and a return variable, or selector mode
 * and parameter defaults. Compile checks the call's parameter names against the target and loads
 * nested actions. Dispatch evaluates parameter XPaths into a Call and hands it to the target's
 * Notify. Pivot results are computed once and cached.
 */
namespace BrileRix.AgentNS.BackplaneNS {
using System;
using Action = BrileRix.AgentNS.Action;
using System.Xml;
using System.Xml.Xsl;
using BrileRix.Framework.Lang;
using BrileRix.Framework.Util;
using BrileRix.DOM;
using BrileRix.Logging;
using BrileRix.Util.Text;
using BrileRix.Xmlaccess;
using BrileRix.Xmlaccess.Xml;
using BrileRix.Xmlaccess.XPath;
using BrileRix.Xmlaccess.Utils;
using BrileRix.Xmlaccess.Digester;
using BrileRix.Xmlaccess.Intrinsics;

public class ActionList : Action {
	
	/// <summary>
	/// Bundles the evaluated parameters, the caller's return variable and the target name for one
	/// nested run.
	/// </summary>
	public class Call {
		private IJMap Variables;
		private String ReturnVar;
		private String Name;
		
		internal Call(IJMap vars, String ret, String nm) { 
			Variables = vars;
			ReturnVar = ret;
			Name = nm;
		}
		
		internal virtual String GetReturnVar() {
			return ReturnVar;
		}
		
		internal virtual IJIterator GetVariables() {
			// Yields null when the call carries no parameters.
			return (Variables == null) ? null : Variables.EntrySet().Iterator();
		}
		
		internal virtual String GetName() {
			return Name;
		}
	} // end of class Call
	
    private const String PACKAGE_NAME = "com.brilerix.agent.backplane";

    private static readonly String CLASS_NAME = PACKAGE_NAME + ".ActionList";

    private static readonly TextManager TxtMgr = Package.Errors;

    public const String ACTION_LIST_TAG = "actionList";
    public const String PARAMS_TAG      = "parameters";
    public const String PARAM_TAG       = "parameter";
    public const String ACTIONS_TAG     = "actions";
    public const String CHK_SEL_TAG     = "checkMessageSelectors";

    private static Logger Logger = Logger.GetLogger(CLASS_NAME);
    
    /// <summary>
    /// Matches actionList elements at any depth below the context node.
    /// </summary>
    public static readonly String ACTION_LIST_XPATH = @".//"+"ap"+":"+BrileRix.Framework.Support.ToString(ACTION_LIST_TAG)+"";
	
    /// <summary>
    /// Runs before configuration so the action list and the cached pivot state start empty on every
    /// instance.
    /// </summary>
    private void _AP_Init() {
	Actions = new JArrayList();
	M_computedPivot = false;
	M_willPivot = false;
	M_mayPivot = false;
	M_pivotingAction = null;
    }
    
    private JArrayList Actions;
    private Boolean CheckMessageSelectors;
    private XmlNode RootNode;
    /// <summary>
    /// Maps parameter name to an XPath. For a definition this is the default value, or null if none
    /// is given; for a call it is the value passed.
    /// </summary>
    private IJMap /* XPath */ ParamValues;
    private String ReturnVar;
    private bool M_computedPivot;
    private bool M_willPivot;
    private bool M_mayPivot;
    private Action M_pivotingAction;

    public ActionList(AgentConfig newConf, XmlNode root)
	: base(newConf, root) { 
	_AP_Init();
	if (IsAnyReference())
	    ConfigureActionListCall(newConf, root);
	else
	    Configure(newConf, root);
	// Kept for Compile, which reads the nested actions from it later, and as the location for
	// error reports.
	RootNode = root;
    }

    public static void ConfigureActionLists(AgentConfig conf, 
						 XmlNode confDoc) {
	NodeIterator iter = conf.GetNodeIterator(confDoc, ACTION_LIST_XPATH);
	if (iter != null) { 
	    for (XmlNode actList; (actList = iter.NextNode()) != null; ) {
		ActionList newAction = new ActionList(conf, actList);
		conf.RegisterAction(newAction);
	    }
	}
    }

    public override String GetSynopsis() {
	if (IsStaticReference()) 
	    return Resolve().GetSynopsis();
	else if (CheckMessageSelectors)
	    return "actionList : check individual conditions";
	return "actionList : do not check individual conditions";
    }

    public override Boolean MayBeGlobal(AgentConfig conf) {
	// Both branches return true, so any action list may be global.
	if (! conf.GetBackplane().EnforcesActionRules())
	    return true;
	return true;
    }

    public override Boolean MustBeGlobal(AgentConfig conf) {
	// True only when the backplane enforces action rules.
	if (! conf.GetBackplane().EnforcesActionRules())
	    return false;
	return true;
    }

    /// <summary>
    /// The caller's values are evaluated first, so they win over the target's defaults in
    /// CopyVariables. Because the target's own defaults are copied too, only a name the target does
    /// not declare can trigger the invalid-parameter fault.
    /// </summary>
    public override Action.Result Dispatch(Context ctx) {
	ActionList dispatch = (ActionList)ResolveForDispatch(ctx);
	if (dispatch == null)
	    return Action.Result.PROCESSING_FAULT;
	IJMap newparams = null;
	try {
	    if (IsAnyReference() && ParamValues != null) {
		newparams = new JHashMap();
		CopyVariables(ctx, newparams, ParamValues);
	    }
	    if (dispatch.ParamValues != null) {
		if (newparams == null) 
		    newparams = new JHashMap();
		CopyVariables(ctx, newparams, dispatch.ParamValues);
	    }
	} catch (XsltException) {
	    // CopyVariables has already recorded the fault in the context before rethrowing.
	    return Action.Result.PROCESSING_FAULT;
	}
	if (newparams != null) {
	    // Parameters were passed to a list that declares none.
	    if (dispatch.ParamValues == null)
		return ctx.SetProcessingFault(this,  "Server.InvalidCall",
			      (System.Exception)null,
			      TxtMgr.GetText("invalid-use-of-parameters"),
			      (Object[])null);
	    IJSet paramNames = dispatch.ParamValues.KeySet();
	    IJIterator iter = newparams.EntrySet().Iterator();
	    while (iter.HasNext()) { 
		IJMap_Entry entry = (IJMap_Entry)iter.Next();
Object key = entry.GetKey();
		if(!paramNames.Contains(key))
		    return ctx.SetProcessingFault(this,  "Server.InvalidCall",
				  (System.Exception)null,
				  TxtMgr.GetText("invalid-use-of-parameters"),
				  new Object[]
				  { key });
	    }
	}
	// The call carries this reference's return variable but the resolved target's name.
	return dispatch.Notify(ctx, new ActionList.Call(newparams, ReturnVar,
							dispatch.GetName()));
    }

/// <summary>
/// Fills only keys still unset in target, so the first source copied keeps priority. For example,
/// if the caller passes x and the target declares x and y, x keeps the caller's value and y takes
/// the target default.
/// </summary>
private void CopyVariables( Context ctx, IJMap target, IJMap source) {
	IJIterator iter = source.EntrySet().Iterator();
	while (iter.HasNext()) {
	    IJMap_Entry entry = (IJMap_Entry)iter.Next();
Object key = entry.GetKey();
	    if (target.Get(key) == null) {
Object val = entry.GetValue();
		// A parameter with no default becomes an empty node-set instead of null.
		if (val == null) 
		    val = XPathObjectFactory.GetEmptyNodeset();
		else {
		    XPathExpression xpath = (XPathExpression) val;
		    try { 
			val = ctx.Evaluate(xpath);
		    } catch(XsltException e) {
			ctx.SetProcessingFault(this, 
						   "Server.UnexpectedException",
						   (Exception)e,
						   TxtMgr.GetText("xpath-exception"),
						   new Object[]
						   { GetSynopsis(),
						     xpath, PARAMS_TAG });
			// Rethrown so Dispatch stops and returns PROCESSING_FAULT.
			throw;
		    }
		}
		target.Put(key, val);
	    }
	}
    }

    public override Action.Result Notify(Context ctx) {
	return Notify(ctx, (ActionList.Call) null);
    }

    public virtual Action.Result Notify(Context ctx, ActionList.Call call) {
	return MessageProcessorStandard.RunNestedActions(ctx, 
							 CheckMessageSelectors,
							 Actions, 
							 call);
    }

    /// <summary>
    /// Runs for definitions; a wrong element is reported as FATAL and nothing is read.
    /// </summary>
    private void Configure(AgentConfig conf, XmlNode root) {
	XmlElement xroot = (XmlElement)root;
	if (!DOM.IsNodeNamed(xroot,
			     "http://namespace.brilerix.com/amf", ACTION_LIST_TAG)) {
	    conf.ReportError(AgentConfig_Constants.FATAL,
			     root,
			     (Exception) null,
			     "ActionList configuration method passed wrong " +
			     "node. This is an internal system error and " + 
			     "needs to be reported.", 
			     (Object[]) null);
	    return;
	}
	XmlNode child = root.FirstChild;
	while (child != null) {
	    if (Namespace.IsNodeNamed(child,
				      "http://namespace.brilerix.com/amf", ACTIONS_TAG)) {
		JBoolean tmp = conf.GetBooleanAttr((XmlElement)child, null,
						   CHK_SEL_TAG, 
						   false);
		// Selectors are checked unless the attribute is explicitly false; without an actions
		// element the flag keeps its default false.
		if (tmp != null && !tmp.BooleanValue())
		    CheckMessageSelectors = false;
		else
		    CheckMessageSelectors = true;
	    } else if (Namespace.IsNodeNamed(child,
					     "http://namespace.brilerix.com/amf", PARAMS_TAG)) {
		XmlNode paramChild = child.FirstChild;
		while (paramChild != null) {
		    if (Namespace.IsNodeNamed(paramChild,
					      "http://namespace.brilerix.com/amf", PARAM_TAG)) {
			String name = CheckParamName(conf, paramChild);
			// For definitions the defaultValue element is optional (null description), so a
			// missing value is stored as null.
			XPathExpression val = CheckParamValue(conf,
							      paramChild,
							      "defaultValue",
							      null);

			SetParamValue(conf, name, val, paramChild);
		    }
		    paramChild = paramChild.NextSibling;
		}
	    }
	    child = child.NextSibling;
	}
    }

    /// <summary>
    /// Runs for references: each parameter must supply a value, and an optional returnValue names
    /// the variable for the result, checked as an NCName.
    /// </summary>
    private void ConfigureActionListCall(AgentConfig newConf,
					 XmlNode root) {
	XmlNode paramList = DOM.GetChild(root, "http://namespace.brilerix.com/amf",
					 PARAMS_TAG);
	if (paramList != null) {
	    XmlNode paramChild = paramList.FirstChild;
	    while (paramChild != null) {
		if (Namespace.IsNodeNamed(paramChild, "http://namespace.brilerix.com/amf", 
					  PARAM_TAG)) {
		    String name = CheckParamName(newConf, paramChild);
		    XPathExpression val = CheckParamValue(newConf,
							  paramChild,
							  "value",
							  "parameter value");
		    SetParamValue(newConf, name, val, paramChild);
		}
		paramChild = paramChild.NextSibling;
	    }
	}
	XmlElement ret = (XmlElement)DOM.GetChild(root,
						  "http://namespace.brilerix.com/amf",
						  "returnValue");
	if (ret != null) {
	    ReturnVar = newConf.GetRequiredAttr(ret, null, "name",
						       "return variable name");
	    newConf.CheckNCName(ReturnVar, (XmlNode)ret, "return variable name");
	}
    }

    public override void Compile(AgentConfig conf) {
	base.Compile(conf);
	// For a static reference, every passed parameter name must be declared by the target list;
	// each unknown name is reported as an ERROR.
	if (IsStaticReference() && ParamValues != null) {
	    Action action = Resolve();
	    if (action is ActionList) {
		ActionList actionList = (ActionList) action;
		IJMap callParams = actionList.ParamValues;
		IJIterator iter = ParamValues.KeySet().Iterator();
		while (iter.HasNext()) {
		    String paramName = (String) iter.Next();
		    if (callParams == null || !callParams.ContainsKey(paramName))
			conf.ReportError(AgentConfig_Constants.ERROR,  RootNode,
					 (Exception) null, TxtMgr, 
					 "unknown-parameter",
					 new Object[] { action.GetResolvedName(),
							paramName });
		}
	    }
	}
	// References have no actions of their own; only definitions read nested actions.
	if (IsAnyReference() || RootNode == null)
	    return;
	AgentConfig config = GetConfig();
	if (config == null)
	    throw new SystemException("There is no configuration object " +
				      "for an action list.");
	XmlNode curr = RootNode.FirstChild;
	while (curr != null) {
	    if (Namespace.IsNodeNamed(curr,
				      "http://namespace.brilerix.com/amf", 
				      ACTIONS_TAG)) {
		XmlNode actionChild = curr.FirstChild;
		while (actionChild != null) {
		    // Only element children become actions; text and comments are skipped, and any null
		    // ReadAction result is dropped.
		    if (NodeSupport.GetNodeType(actionChild) == (int) XmlNodeType.Element) {
			Action action = ReadAction(config, 
						   actionChild);
			if (action != null)
			    Actions.Add(action);
		    }
		    actionChild = actionChild.NextSibling;
		}
	    }
	    curr = curr.NextSibling;
	}
    }

    public override void WsComplete(AgentConfig conf) {
	base.WsComplete(conf);
    }

    private String CheckParamName(AgentConfig conf, XmlNode child) {
	String name = conf.GetRequiredAttr((XmlElement)child, null,
						  "name", "parameter name");
	if (name != null)
	    conf.CheckNCName(name, child, "parameter name");
	return name;
    }

    private XPathExpression CheckParamValue(AgentConfig conf, 
					    XmlNode parent,
					    String tag, String desc) {
	XPathExpression val = null;
	XmlNode param;
    XmlNode xpath;
	// A non-null description makes the value element required and reports it when missing;
	// otherwise it is optional. Either way, an xpath child inside it is required.
	if (desc != null)
	    param = conf.GetRequiredChild(parent, 
					  "http://namespace.brilerix.com/amf", tag, desc);
	else
	    param = DOM.GetChild(parent, "http://namespace.brilerix.com/amf", 
				 tag);
	if (param != null) {
	    xpath = conf.GetRequiredChild(param, "http://namespace.brilerix.com/amf", "xpath",
					  "xpath pattern");
	    if (xpath != null)
		val = conf.ParseXPathExpression((XmlElement)xpath);
	}
	return val;
    }

    private void SetParamValue(AgentConfig conf, String paramName, 
			       XPathExpression value, XmlNode child) {
	if (ParamValues == null)
	    ParamValues = new JHashMap();
	// Put returns the value it replaced, so a non-null return marks a name seen before; the later
	// value stays in the map.
	if (ParamValues.Put(paramName, value) != null)
	    conf.ReportError(AgentConfig_Constants.ERROR, child,
			     (Exception) null, TxtMgr, "duplicate-parameters",
			     new Object[] { paramName });
    }

    protected internal override bool DoWillPivot() {
	if (!M_computedPivot)
	    ComputePivot();
	return M_willPivot;
    }
    
    protected internal override bool DoMayPivot() {
	if (!M_computedPivot)
	    ComputePivot();
	return M_mayPivot;
    }
    
    /// <summary>
    /// Scans the resolved list, so a reference inherits its target's result. The first action that
    /// will pivot sets both flags and stops the scan. Before that, the first action that may pivot
    /// is remembered. For example, with [A may, B will], B becomes the pivoting action and
    /// will-pivot is true.
    /// </summary>
    private void ComputePivot() {
	ActionList aL = (ActionList) Resolve();
	for (int i = 0; i < aL.Actions.Size(); i++) {
	    Action a = (Action) aL.Actions.Get(i);
	    if (a.WillPivot(!aL.CheckMessageSelectors)) {
		M_pivotingAction = a;
		M_willPivot = true;
		M_mayPivot = true;
		break;
	    } else if (M_pivotingAction == null && a.MayPivot()) {
		M_mayPivot = true;
		M_pivotingAction = a;
	    }
	}
	M_computedPivot = true;
    }
    
    /// <summary>
    /// Appends this list, then recurses into the pivoting action, building the chain from outer to
    /// inner. Nothing is added until DoWillPivot or DoMayPivot has run.
    /// </summary>
    public override void GetPivotingAction(JArrayList a) {
	if (M_pivotingAction != null) {
	    a.Add(this);
	    M_pivotingAction.Resolve().GetPivotingAction(a);
	}
    }
} // end of class ActionList

} // end of namespace BrileRix.AgentNS.BackplaneNS
