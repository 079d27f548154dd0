/*
 * Handles one plain-text management request against the Kom container. OnEnter reads the raw
 * request parameters and picks a single action, checked in this fixed order: activate, deactivate,
 * flushLog, list, dump, setDeployment. It stores the chosen name in _action and makes sure a
 * container exists, loading the model if needed, before running the action. Failures are not
 * thrown; they are recorded through SetError. Render then writes either the error with a
 * deployment listing, or a confirmation line followed by the container dump or the sorted listing.
 */
using System;
using System.Collections;
using System.Text;

using BrileRix.Framework.Util;
using BrileRix.Framework.IO;

using BrileRix.Products.Deved.Ui.Common;
using BrileRix.Products.Deved.Ui.Model;

using BrileRix.Products.Deved.Model;

using BrileRix.Awpx.Page;

using BrileRix.Util;

namespace BrileRix.Products.Deved.Ui.Util
{

public class ManagerPageHandler : DevedPageHandler
{
/// <summary>
/// Orders deployments by ascending id using the id's own CompareTo. Both arguments must be
/// KomDeployment, or the casts throw.
/// </summary>
internal class Sorter : IComparer
{
    public virtual int Compare(Object o1, Object o2) {
	KomDeployment dep1 = (KomDeployment)o1;
	KomDeployment dep2 = (KomDeployment)o2;

	return dep1.GetId().CompareTo(dep2.GetId());
	}

    /// <summary>
    /// Every Sorter compares alike, so any two instances are treated as equal.
    /// </summary>
    public override bool Equals(Object o) {
	return o is Sorter;
	}

    public override int GetHashCode() {
	return base.GetHashCode();
	}
    }

public const String HANDLER_NAME = "manager.awpx";

/// <summary>
/// An empty parameter value, for example "activate=" with nothing after it, targets every
/// deployment in activate, deactivate and flushLog.
/// </summary>
public const String VALUE_ALL = "";
public const String PARAM_ACTIVATE = "activate";
public const String PARAM_DEACTIVATE = "deactivate";
public const String PARAM_LIST = "list";
public const String PARAM_FLUSH_LOG = "flushLog";
public const String PARAM_DUMP = "dump";
public const String PARAM_SET_DEPLOYMENT = "setDeployment";
public const String PARAM_NAME = "name";
public const String PARAM_URL = "url";
public const String PARAM_PATH = "path";

/// <summary>
/// Parameter name of the action chosen by OnEnter, or null when none was chosen; Render prints it
/// on the confirmation line.
/// </summary>
private String _action;
/// <summary>
/// A non-null key marks the request as failed. Only the most recent SetError call is kept.
/// </summary>
private String _errorKey;
private Object _errorArg;

public ManagerPageHandler()
{
	_AP_Init();
}

public override void Init() {
    base.Init();
    }


protected internal virtual void SetError(String errorKey, Object errorArg) {
    _errorKey = errorKey;
    _errorArg = errorArg;
    }


protected internal virtual bool HasError() {
    return _errorKey != null;
    }


/// <summary>
/// Builds the text arguments from the stored argument: none gives an empty array, an exception
/// gives its stack trace as one string, and any other object is passed as is. Returns null when no
/// error is recorded.
/// </summary>
protected internal virtual String GetErrorMessage() {

    if (HasError())  {
	Object[] args = null;
	if (_errorArg == null) {
	    args = new Object[]{};
	    }
	else if (_errorArg is Exception) {
	    args = new Object[]{ StringUtil.GetStackTrace((Exception)_errorArg) };
	    }
	else {
	    args = new Object[]{ _errorArg };
	    }

	return GetTextOrKey(_errorKey, args);
	}

    return null;
    }


/// <summary>
/// The response headers disable caching. An error prints its message, a blank line and the
/// deployment listing; the confirmation line is not printed in that case.
/// </summary>
public override void Render() {

    AwpxResponse response = GetRequestContext().GetResponse();
    response.SetContentType("text/plain");

    response.AddHeader("Pragma", "no-cache");
    response.AddHeader("Cache-Control", "no-cache");

    AwpxResponseWriter writer = response.GetWriter();

    if (HasError())  {
	writer.Println(GetErrorMessage());
	writer.Println();
	writer.Println(Dump());
	}

    else {

	if (_action != null)  {
	    writer.Println(_action + ": " + GetTextOrKey("manager.label.ok"));
	    writer.Println();
	    }

	// The container's own dump is used only for the dump action and only when a container exists.
	// The list action, and a dump without a container, fall back to the sorted listing.
	if (PARAM_DUMP.Equals(_action) && KomContainerFactory.GetContainer() != null)  {
	    writer.Println(KomContainerFactory.GetContainer().Dump());
	    }

	else {
	    writer.Println(Dump());
	    }

	}

    writer.Flush();
    }


/// <summary>
/// Returns only the header when there is no container. Otherwise it gives one line per deployment,
/// such as "   d1 [active]".
/// </summary>
public virtual String Dump() {

    StringBuilder builder = new StringBuilder();
    builder.Append("Deployments:\n\n");

    KomContainer container = KomContainerFactory.GetContainer();
    if (container == null)  {
	return builder.ToString();
	}

    // The deployments are copied into a new list first, so sorting does not reorder the
    // container's own collection.
    IJList deployments = new JArrayList(container.GetDeployments());
    JCollections.Sort(deployments, new Sorter());

    IJIterator it = deployments.Iterator();
    while (it.HasNext())  {

	KomDeployment deployment = (KomDeployment)it.Next();

	builder.Append("   ").Append(deployment.GetId()).Append(' ');

	if (deployment.IsActive())  {
	    builder.Append("[active]");
	    }
	else  {
	    builder.Append("[inactive]");
	    }

	builder.Append('\n');
	}

    return builder.ToString();
    }


/// <summary>
/// A forward from the base handler wins and skips all actions. Otherwise exactly one action runs
/// per request, even if several parameters are present. Null is returned on every other path, so
/// this page renders its own result.
/// </summary>
public override AwpxForward OnEnter() {

    AwpxForward forward = base.OnEnter();
    if (forward != null)  {
	return forward;
	}

    String activate = GetRequestContext().GetRawParameter(PARAM_ACTIVATE);
    String deactivate = GetRequestContext().GetRawParameter(PARAM_DEACTIVATE);
    String list = GetRequestContext().GetRawParameter(PARAM_LIST);
    String flushLog = GetRequestContext().GetRawParameter(PARAM_FLUSH_LOG);
    String dump = GetRequestContext().GetRawParameter(PARAM_DUMP);
    String setDeployment = GetRequestContext().GetRawParameter(PARAM_SET_DEPLOYMENT);

    String name = GetRequestContext().GetRawParameter(PARAM_NAME);
    String url = GetRequestContext().GetRawParameter(PARAM_URL);
    // Name, url and path are read on every request but used only by setDeployment.
    String path = GetRequestContext().GetRawParameter(PARAM_PATH);

    if (activate != null)  {

	_action = PARAM_ACTIVATE;
	if (CheckContainer())  {
	    PerformActivate(activate, true);
	    }
	}

    else if (deactivate != null)  {

	_action = PARAM_DEACTIVATE;
	if (CheckContainer())  {
	    PerformActivate(deactivate, false);
	    }
	}

    else if (flushLog != null)  {

	_action = PARAM_FLUSH_LOG;
	if (CheckContainer())  {
	    PerformFlushLog(flushLog);
	    }
	}

    else if (list != null)  {

	_action = PARAM_LIST;
	// List and dump only need the container loaded; Render produces their output.
	CheckContainer();
	}

    else if (dump != null)  {

	_action = PARAM_DUMP;
	CheckContainer();
	}

    else if (setDeployment != null)  {

	_action = PARAM_SET_DEPLOYMENT;
	if (CheckContainer())  {
	    PerformSetDeployment(name, url, path);
	    }
	}

    else {
	SetError("manager.label.unknownAction", null);
	}

    return null;
    }


/// <summary>
/// Returns whether a container exists, calling ModelLoader.Load once if none does yet. Any
/// exception during loading is recorded and the method returns false.
/// </summary>
private bool CheckContainer() {

    try  {

	KomContainer container = KomContainerFactory.GetContainer();
	if (container == null)  {

	    ModelLoader.Load(this);
	    container = KomContainerFactory.GetContainer();
	    }

	return container != null;
	}

    catch (Exception ex)  {
	SetError("manager.label.exception", ex);
	return false;
	}
    }


/// <summary>
/// With an empty target, logs are flushed for every active deployment. A target whose separator
/// appears after its first character is taken as a web service id. Anything else is taken as a
/// deployment id and flushed only when that deployment is active. Exceptions are recorded as
/// errors.
/// </summary>
private void PerformFlushLog(String target) {

    try  {

	KomContainer container = KomContainerFactory.GetContainer();
	if (container != null)  {

	    if (VALUE_ALL.Equals(target))  {

		IJIterator depIt = container.GetDeployments().Iterator();
		while (depIt.HasNext())  {
		KomDeployment dep = (KomDeployment)depIt.Next();
		if (dep.IsActive())  {
		IJIterator wsIt = dep.GetWebServices(true).Iterator();
		while (wsIt.HasNext())  {
		KomWebService  ws = (KomWebService )wsIt.Next();
		ws.GetLog().Flush();
		}}}

		}

	    else if (target.IndexOf(KomUtils.ID_SEPARATOR) > 0)  {

		KomWebService  ws = container.GetWebService(target);
		ws.GetLog().Flush();
		}

	    else {

		KomDeployment dep = container.GetDeployment(target);
		if (dep.IsActive())  {

		IJIterator wsIt = dep.GetWebServices(true).Iterator();
		while (wsIt.HasNext())  {
		KomWebService  ws = (KomWebService )wsIt.Next();
		ws.GetLog().Flush();
		}}
		}}}

	catch (Exception ex)  {
	SetError("manager.label.exception", ex);
	}}


/// <summary>
/// Marks each web service that GetWebServices(true) returns for the deployment as unmanaged.
/// </summary>
private void UnmanageAll(KomDeployment deployment) {
    IJIterator it = deployment.GetWebServices(true).Iterator();
    while (it.HasNext())  {
    KomWebService ws = (KomWebService)it.Next();
    ws.SetManaged(false);
    }
}


/// <summary>
/// Only deployments whose active state differs from the requested one are changed. With the empty
/// target, each such deployment has its services unmanaged before the switch; a single named
/// deployment is switched without that step. Discover runs once at the end, and only if something
/// changed. An unknown id records deploymentNotFound and skips discovery.
/// </summary>
private void PerformActivate(String target, bool active) {

    try  {

	KomContainer container = KomContainerFactory.GetContainer();
	if (container != null)  {

	    bool discover = false;

	    if (VALUE_ALL.Equals(target))  {

		IJIterator depIt = container.GetDeployments().Iterator();
		while (depIt.HasNext())  {
		    KomDeployment dep = (KomDeployment)depIt.Next();
		    if (dep.IsActive() != active)  {
			discover = true;
			UnmanageAll(dep);
			dep.SetActive(active);
			}}
		}

	    else  {

		KomDeployment dep = container.GetDeployment(target);
		if (dep != null)  {

		    if (dep.IsActive() != active)  {
			discover = true;
			dep.SetActive(active);
			}}

		else  {
		    SetError("manager.label.deploymentNotFound", target);
		    }}

	    if (discover)  {
		container.Discover();
		}}

	else {
	    SetError("manager.label.noContainer", null);
	    }}

    catch (Exception ex)  {
	SetError("manager.label.exception", ex);
	}}


/// <summary>
/// Passes name, url and path unchanged, including nulls for absent parameters, then rediscovers so
/// the container reflects the new deployment.
/// </summary>
private void PerformSetDeployment(String depName, String depUrl, String depPath) {

    try  {

	KomContainer container = KomContainerFactory.GetContainer();
	if (container != null)  {
	    container.SetDeployment(depName, depUrl, depPath);
	    container.Discover();
	    }

	else {
	    SetError("manager.label.noContainer", null);
	    }}

    catch (Exception ex)  {
	SetError("manager.label.exception", ex);
	}}
/// <summary>
/// Resets the action and error state; the constructor calls this.
/// </summary>
private void _AP_Init(){_action=null;_errorKey=null;_errorArg=null;}}
}
