/*
 * Represents one web-service operation in the agent backplane. It keeps a list of processing-phase
 * action entries for each phase, plus a status code that summarizes which phases have actions.
 * Actions arrive either one at a time through AddInputAction/AddForwardAction, or by MergeIn,
 * which folds a MessageEventOperation's phases into the runtime lists in comparator order and then
 * recomputes the status. CheckActions reports finish-phase actions that can pivot. Equality,
 * hashing and ordering use the parent service name plus the ACF name, and fall back to reference
 * identity when a service is absent.
 */
using System;
using System.Text;
using System.Collections;

using BrileRix.Framework;
using BrileRix.Framework.Util;
using BrileRix.Framework.Lang;
using BrileRix.Protocol;
using BrileRix.Instruments;
using BrileRix.Logging;
using BrileRix.Util.Text;
using static BrileRix.Util.StringSorter;
using BrileRix.Wsutility;
using BrileRix.Wsutility.Wsdl;
using BrileRix.Xmlaccess;
using BrileRix.Xmlaccess.Digester;
using BrileRix.Xmlaccess.Utils;
using BrileRix.AgentNS;
using BrileRix.AgentNS.BackplaneNS;
using BrileRix.XmlSchema;

namespace BrileRix.AgentNS.BackplaneNS {

public class Operation : AbstractOperation, System.IComparable {

/// <summary>
/// Status codes held in ActionStatus. OP_HASOUTPUT is set when any phase other than INPUT has
/// entries.
/// </summary>
internal const int OP_NOACTIONS    = 0x0;
internal const int OP_FORWARDONLY  = 0x1;
internal const int OP_INPUTONLY    = 0x2;
internal const int OP_HASOUTPUT    = 0x3;

/// <summary>
/// Static field initializers run before this body, so the loggers assigned here replace the null
/// initial values. The pattern and merge loggers are named after CLASS_NAME with ".patterns" and
/// ".merge" suffixes.
/// </summary>
static Operation() {
CLASS_NAME = "com.brilerix.agent.backplane" + ".Operation";
TxtMgr = Package.Errors;
Logger = BrileRix.Logging.Logger.GetLogger(CLASS_NAME);
PatternLogger = BrileRix.Logging.Logger.GetLogger(BrileRix.Framework.Support.ToString(CLASS_NAME) + ".patterns");
MergeLogger = BrileRix.Logging.Logger.GetLogger(BrileRix.Framework.Support.ToString(CLASS_NAME) + ".merge");
}

private static readonly string CLASS_NAME;
private static readonly TextManager TxtMgr;
internal static Logger Logger = null;
internal static Logger PatternLogger = null;
internal static Logger MergeLogger = null;

private UserWebService WebService = null;

private string AcfName;
private OperationExtension OpExt;

// Indexed by phase
internal JArrayList[] M_actions = null;

private bool OneWay = false;

private int ActionStatus = OP_NOACTIONS;

internal bool M_runWithoutConfig = false;

/// <summary>
/// _AP_Init must run first to allocate the array. The loop then gives every phase an empty list,
/// which lets MergeIn's null check pass for operations built this way.
/// </summary>
internal Operation(AgentConfig newConf, string acfName, UserWebService parent, OperationExtension opExt) :
    base(newConf) {
    _AP_Init();
this.WebService = parent;
AcfName = acfName;
OpExt = opExt;
OneWay = opExt.GetOperation().getType() == BrileRix.Wsutility.Wsdl.Operation.Type.ONE_WAY;
for(int i = 0; i < Phase.PHASE_LIST.Length; i++) {
M_actions[i] = new JArrayList();
}
}

/*
* Gets the action status for the Operation. The action status represents how actions are configured for the Operation.
*/

internal virtual int GetActionStatus() {
return ActionStatus;
}

/* We have two condition that require that we let the input get passed, even if there's no config.
* First, if we have configured some of the ports, we want to let the configured ones pass through while blocking the unconfigured ones.
* So we should run through when we have at least some configuration.
* The other case is a mixed agent.
* We'll need to be able to tell in merge if any of the runtime operations need to be able to run without config in order to
* determine if we can merge the Operation in at all.
*/

internal virtual void SetRunWithoutConfig(bool runWithoutConfig) {
M_runWithoutConfig = runWithoutConfig;
}

internal virtual void AddInputAction(Action a) {
if(M_actions[Phase.INPUT.GetIndex()] == null) {
M_actions[Phase.INPUT.GetIndex()] = new JArrayList();
}
// Each action gets its own single-element ConfigurationActions with no name, wrapped in its own
// INPUT/FORWARD/DURING entry, so every call adds a separate entry to the INPUT list.
JArrayList list = new JArrayList();
list.Add(a);
ConfigurationActions actions = new ConfigurationActions(null, list);

ProcessingPhaseActions procActions = new ProcessingPhaseActions(Phase.INPUT, Subphase.FORWARD, PhaseInterval.DURING, actions);
M_actions[Phase.INPUT.GetIndex()].Add(procActions);

// The status is only raised here: OP_HASOUTPUT is left unchanged.
if(ActionStatus == OP_NOACTIONS || ActionStatus == OP_FORWARDONLY) {
ActionStatus = OP_INPUTONLY;
}
}

internal virtual void AddForwardAction(Action a) {
AddInputAction(a);
// Forward-only holds only while this is the sole INPUT entry. The first call on an empty operation
// goes to INPUTONLY, then to FORWARDONLY at size 1. A second call turns it back to INPUTONLY, and
// it stays there at size 2.
if(ActionStatus == OP_INPUTONLY && M_actions[Phase.INPUT.GetIndex()].Size() == 1) {
ActionStatus = OP_FORWARDONLY;
}
}

public virtual string GetACFName() {
return AcfName;
}

/// <summary>
/// Yields "service.acf" when a parent service exists, otherwise just the ACF name.
/// </summary>
public virtual string GetFullACFName() {
	if(WebService != null) {
		return BrileRix.Framework.Support.ToString(WebService.GetName()) + "." + BrileRix.Framework.Support.ToString(AcfName);
	}
	
	return AcfName;
}

/**
* Return the Operation.Type constant of this operation.
* @return The Operation.Type constant of this operation.
*/
public virtual string getType() {
return AbstractOperation.getType(OneWay);
}

public virtual bool IsOneWay() {
return OneWay;
}

public virtual bool IsCore() {
return WebService.IsCore();
}

public virtual JArrayList GetPhaseActions(Phase phase) {
return M_actions[phase.GetIndex()];
}

internal virtual UserWebService GetWebService() {
return WebService;
}

internal virtual OperationExtension GetOperationExtension() {
return OpExt;
}

internal virtual void SetOperationExtension(OperationExtension op) {
OpExt = op;
}

/// <summary>
/// Only the FINISH phase is inspected; each of its entries is checked per configuration.
/// </summary>
public virtual void CheckActions(AgentConfig conf) {
JArrayList finish = M_actions[Phase.FINISH.GetIndex()];
if(finish != null) {
for(int i = 0; i < finish.Size(); ++i) {
ProcessingPhaseActions p = (ProcessingPhaseActions)finish.Get(i);
CheckActions(conf, p);
}
}
}

private void CheckActions(AgentConfig conf, ProcessingPhaseActions p) {
var iter = p.GetConfigurationActions().Iterator();
while(iter.HasNext()) {
var cfgActions = (ConfigurationActions)iter.Next();
CheckActions(conf, cfgActions);
}
}

/// <summary>
/// The scan stops at the first action that will always pivot. Otherwise each action that may pivot
/// replaces the pivot chain, so the last such chain found is kept.
/// </summary>
private void CheckActions(AgentConfig conf, ConfigurationActions c) {
bool pivotAlways = false;
JArrayList pivot = null;

var iter = c.GetActions().Iterator();
while(iter.HasNext()) {
var a = (Action)iter.Next();
if(a.WillPivot(false)) {
pivot = a.FindPivotingAction();
pivotAlways = true;
break;
} else if(a.MayPivot()) {
pivot = a.FindPivotingAction();
}
}

// Example: an always-pivoting chain of three actions gives key "pivot_in_finish_always_list", with
// extra holding the first two names in parentheses and the third reported through its synopsis. A
// one-action chain leaves extra null.
if(pivot != null && pivot.Size() > 0) {
string err = "pivot_in_finish_";
ErrorList.Severity sev = AgentConfig_Constants.ERROR;

var lastAction = (Action)pivot.Get(pivot.Size() - 1);
string extra = null;
if(!pivotAlways) {
sev = AgentConfig_Constants.WARNING;
err = err + "may";
} else {
err = err + "always";
}
if(pivot.Size() > 1) {
err = err + "_list";
extra = "(";
for(int j = 0; j < pivot.Size() - 1; j++) {
var a = (Action)pivot.Get(j);
if(j != 0) {
extra = extra + " ";
}
// Actions with generated names are listed with a placeholder instead of their QName.
if(a.HasGeneratedName()) {
extra = extra + "UNAMED_ACTION_LIST";
} else {
extra = extra + BrileRix.Framework.Support.ToString(a.GetQName().ToString());
}
				}
				extra = extra + ")";
}

conf.ReportError(sev, null, null, TxtMgr, err, new Object[] { c.GetConfigurationName(), lastAction.GetSynopsis(), extra });
}
}

/// <summary>
/// Every phase list must exist. Before-counts are gathered only when FINER logging is on, and they
/// are used to log before-&gt;after action counts per phase. The status is recomputed after all
/// phases merge.
/// </summary>
internal virtual void MergeIn(MessageEventOperation op, string owningNS) {
int[] ac = null;
if(MergeLogger.IsLoggable(Level.FINER)) {
ac = new int[Phase.PHASE_LIST.Length];
}

for(int i = 0; i < Phase.PHASE_LIST.Length; i++) {
if(M_actions[i] == null) {
throw new InvalidOperationException("Operation mergeIn called on non-runtime operation");
}

if(MergeLogger.IsLoggable(Level.FINER)) {
ac[i] = RtActionCount(M_actions[i]);
}

Phase p = Phase.Get(i);
MergeIn(M_actions[i], op.M_phases[i], owningNS, p.ToString());
}

if(MergeLogger.IsLoggable(Level.FINE)) {
var msg = "Merging runtime operations from " + BrileRix.Framework.Support.ToString(owningNS) + " to " +
BrileRix.Framework.Support.ToString(op.GetFullACFName()) + ".";
if(MergeLogger.IsLoggable(Level.FINER)) {
for(int i = 0; i < Phase.PHASE_LIST.Length; i++) {
Phase p = Phase.Get(i);
msg = msg + " " + BrileRix.Framework.Support.ToString(p.ToString()) + ":" + ac[i] + "->" +
RtActionCount(M_actions[i]);
}
}
MergeLogger.Log(Level.FINE, msg);
}

CheckStatus();
}

/// <summary>
/// Does a two-pointer walk over rtPhases, which must already be in comparator order, and the
/// sorted, coalesced phases. A smaller runtime entry is skipped. An equal one receives the new
/// ConfigurationActions. For a greater one, a new entry is inserted before it. Example: rt [A,C]
/// with phases [B,C,D] gives [A,B,C+,D]. Phases with no actions are skipped but still consumed.
/// </summary>
internal virtual void MergeIn(JArrayList rtPhases, JArrayList phases, string owningNS, string logName) {
bool loggable = MergeLogger.IsLoggable(Level.FINEST);
// This early return also guarantees that the Get(0) below has an element.
if(phases.Size() == 0) {
return;
}

phases = MergeProcessingPhases(phases, logName);

var pComp = ProcessingPhase.Comparator.GetInstance();
int i = 0;
int j = 0;
ProcessingPhaseActions curActions = null;
ProcessingPhase curPhase = null;
curPhase = (ProcessingPhase)phases.Get(j);
if(loggable) {
MergeLogger.Log(Level.FINEST, "Merging phase {0}.", curPhase);
}

while(i < rtPhases.Size()) {
curActions = (ProcessingPhaseActions)rtPhases.Get(i);
if(loggable) {
MergeLogger.Log(Level.FINEST, "Current RT phase {0}.", curActions);
}

int comp = pComp.CompareTo(curActions, curPhase);
if(comp < 0) {
if(loggable) {
MergeLogger.Log(Level.FINEST, "Current RT phase {0} < phase {1}.", curActions, curPhase);
}

i++;
continue;
}

if (curPhase.ActionCount() > 0)
{
ConfigurationActions cfgActions = curPhase.NewConfigActions(owningNS);
if (comp == 0)
{
if (loggable)
{
MergeLogger.Log(Level.FINEST, "RT phase {0} == phase {1}.", curActions, curPhase);
}

// i is not advanced, because coalesced phases have distinct intervals and the next one will
// compare greater.
curActions.Add(cfgActions);
}
else
{
if (loggable)
{
MergeLogger.Log(Level.FINEST, "RT phase {0} > phase {1} adding at {2}.", curActions, curPhase, new JInteger(i));
}

rtPhases.Add(i, curPhase.NewPhaseActions(cfgActions));
// This moves i past the inserted entry so that it again points at curActions.
i++;
}
}

j++;
if(j >= phases.Size()) {
break;
}

curPhase = (ProcessingPhase)phases.Get(j);
if(loggable) {
MergeLogger.Log(Level.FINEST, "Merging phase {0}.", curPhase);
}
}

// Phases left over after the runtime list ran out sort after everything in it, so they are
// appended in order.
for(; j < phases.Size(); j++) {
curPhase = (ProcessingPhase)phases.Get(j);
if(curPhase.ActionCount() == 0) {
continue;
}

ConfigurationActions cfgActions = curPhase.NewConfigActions(owningNS);
curActions = curPhase.NewPhaseActions(cfgActions);
rtPhases.Add(curActions);
}
}

/// <summary>
/// A non-empty INPUT list raises NOACTIONS to INPUTONLY, and raises FORWARDONLY to INPUTONLY when
/// there is more than one entry. An entry in any other phase overrides this with OP_HASOUTPUT.
/// </summary>
private void CheckStatus() {
	int inputSize = M_actions[Phase.INPUT.GetIndex()].Size();
	
	if(inputSize > 0) {
		if(ActionStatus == OP_NOACTIONS || (ActionStatus == OP_FORWARDONLY && inputSize > 1)) {
			ActionStatus = OP_INPUTONLY;
		}
	}
	
	for(int i = 0; i < Phase.PHASE_LIST.Length; i++) {
	
		if(i == Phase.INPUT.GetIndex()) {
			continue;
		}
	
		if(M_actions[i].Size() > 0) {
			ActionStatus = OP_HASOUTPUT;
			break;
		}
	}	
}

/// <summary>
/// The caller's list is sorted in place. Adjacent phases with the same processing interval are
/// combined: the first is copied and the actions of later ones are added to the copy. Example: [X1,
/// X2, Y], where X1 and X2 share an interval, gives [copy of X1 with X2's actions, Y].
/// </summary>
internal virtual JArrayList MergeProcessingPhases(JArrayList phase, string logName) {
JArrayList ret = new JArrayList();
ProcessingPhase curPhase = null;

IComparer pComp = ProcessingPhase.Comparator.GetInstance();
JCollections.Sort(phase, pComp);
for(int i = 0; i < phase.Size(); i++) {
ProcessingPhase p = (ProcessingPhase)phase.Get(i);
Logger.Log(Level.FINEST, Support.ToString(logName) + " {0} - {1}", new JInteger(i), p);
if(curPhase != null && curPhase.SameProcessingInterval(p)) {
curPhase.AddAllActions(p);
} else {
curPhase = p.Copy();
ret.Add(curPhase);
}
}

return ret;
}

/// <summary>
/// Sums action counts across all entries of one phase list.
/// </summary>
internal virtual int RtActionCount(JArrayList rtPhases) {
int ret = 0;
for(int i = 0; i < rtPhases.Size(); i++) {
ProcessingPhaseActions pa = (ProcessingPhaseActions)rtPhases.Get(i);
ret += pa.ActionCount();
}

return ret;
}

/// <summary>
/// Matches Equals. Without a service, reference equality pairs with the identity hash; with one,
/// both use the ACF name and service name.
/// </summary>
public override int GetHashCode() {
	if(WebService == null) {
		return JSystem.IdentityHashCode(this);
	} else			return AcfName.GetHashCode() + WebService.GetName().GetHashCode();
}

public override bool Equals(Object obj) {
if(obj is Operation) {
Operation op = (Operation)obj;
if(WebService == null || op.WebService == null) {
return this == op;
} else			return AcfName.Equals(op.AcfName) && WebService.GetName().Equals(op.WebService.GetName());
}
return false;
}

/// <summary>
/// Operations without a service sort before those with one. Two service-less operations compare
/// only by ACF name. Otherwise the service name decides first, then the ACF name. A null or
/// non-Operation argument throws InvalidCastException.
/// </summary>
public virtual int CompareTo(Object obj) {
if(obj is Operation) {
Operation op = (Operation)obj;
if(WebService == null || op.WebService == null) {
if(WebService == null && op.WebService != null) {
return -1;
}
if(WebService != null && op.WebService == null) {
return 1;
}
} else {
int service = Sorter.Compare(WebService.GetName(), op.WebService.GetName());
if(service != 0) {
return service;
}
}
return Sorter.Compare(AcfName, op.AcfName);
}
if(obj == null) {
throw new InvalidCastException("Can't compare a null value to an Operation.");
}
throw new InvalidCastException("Can't compare a " + BrileRix.Framework.Support.ToString(obj.GetType().FullName) + " to an Operation.");
}

/// <summary>
/// Writes a header line "service.acf - firstpart", then every phase entry indented four more
/// spaces.
/// </summary>
public virtual void DumpToStr(System.Text.StringBuilder buf, string indent) {
System_Mappings.StringBuilder.append(buf, indent);
System_Mappings.StringBuilder.append(buf, WebService.GetName());
System_Mappings.StringBuilder.append(buf, ".");
System_Mappings.StringBuilder.append(buf, AcfName );
System_Mappings.StringBuilder.append(buf, " - " );
System_Mappings.StringBuilder.append(buf,  GetFirstPartRTName());
System_Mappings.StringBuilder.append(buf, "\n");

indent = BrileRix.Framework.Support.ToString(indent) + "    ";
for(int i = 0; i < Phase.PHASE_LIST.Length; i++) {
if(M_actions[i] != null) {
for(int j = 0; j < M_actions[i].Size(); j++) {
ProcessingPhaseActions p = (ProcessingPhaseActions)M_actions[i].Get(j);
p.DumpToStr(buf, indent);
}
}
}
}

/// <summary>
/// Yields an empty string when no operation extension is set.
/// </summary>
private string GetFirstPartRTName() {
if(OpExt != null) {
return WebService.GetProtocol().OpGetFirstPartRTName(OpExt);
}
return "";
}





/// <summary>
/// Only allocates the array; its slots stay null until the constructor fills them.
/// </summary>
private void _AP_Init() {
M_actions = new JArrayList[Phase.PHASE_LIST.Length];

}

} // class Operation
#pragma warning disable 109
 } //namespace
#pragma warning restore 109
