/*
 * Switches one deployment's management on or off during Init and reports the result through
 * response headers, not page content. The deployment id and the manage flag come from navigation
 * state attributes; MakeLink builds a URL carrying them. Init gets or creates the container and
 * looks up the deployment. When the active state differs, it unmanages services before
 * deactivating, or activates the deployment; when managing, it then sets every web service managed
 * through KuiModel. Each failure path installs a FAILED VSRenderer through Error and returns
 * early.
 */
using System;

using BrileRix.Products.Deved.Model;
using BrileRix.Products.Deved.Ui.Model;

using BrileRix.Awpx.Page;
using BrileRix.Awpx.Framing;
using BrileRix.Framework.Lang;
using BrileRix.Framework.Util;

namespace BrileRix.Products.Deved.Ui.Util
{

public class VSManageDeploymentPageHandler : AwpxPageHandler
{
public const String PARAM_DEPLOYMENT_ID = "deployment";
public const String PARAM_MANAGE_ID = "manage";
public const String AWPX = "VSManageDeploymentPageHandler.awpx";

/// <summary>
/// Produces "/ui/VSManageDeploymentPageHandler.awpx" with the deployment and manage parameters
/// appended by AwpxFramingNavigator. The bool is written as text through StringSupport.ValueOf.
/// </summary>
public static String MakeLink(String deploymentName, bool manage) {
    String location = "/ui" + "/" + AWPX;
    location = AwpxFramingNavigator.AddUrlParameter(location, PARAM_DEPLOYMENT_ID, deploymentName);
    location = AwpxFramingNavigator.AddUrlParameter(location, PARAM_MANAGE_ID, StringSupport.ValueOf(manage));
    return location;
    }

private String Status;

private String ErrorMessage;

public override void Init() {
    base.Init();

    if (DevedLogger.IsFiner())  {
        DevedLogger.GetLogger().Finer(">>> VSManageDeploymentPageHandler: Start of init.");
        }

    String deploymentName = GetNavigationStateAttribute(PARAM_DEPLOYMENT_ID);
    String manageStr = GetNavigationStateAttribute(PARAM_MANAGE_ID);
    bool manage = new JBoolean(manageStr).BooleanValue();

    // These defaults stand unless Error or the service loop below overwrites them.
    Status = "OK";
    ErrorMessage = "";

    KomContainer container = null;

    KomDeployment deployment = null;

try  {
try  {
    AwpxRequestContext requestContext = GetRequestContext();
    // Load Kom cache, if not loaded yet.

    if (DevedLogger.IsFiner())  {
        DevedLogger.GetLogger().Finer(">>> VSManageDeploymentPageHandler: Before KomContainerFactory.getContainer().");
        }

    container = KomContainerFactory.GetContainer();
    // Records whether a container existed before Create is called, since Create runs either way. A
    // newly made container resets KuiModel from it. An existing one is rediscovered only when
    // managing.
    bool created = (container == null);

    if (DevedLogger.IsFiner())  {
        DevedLogger.GetLogger().Finer(">>> VSManageDeploymentPageHandler: Before KomContainerFactory.create().");
        }

    container = KomContainerFactory.Create(new KomContainerInfo(requestContext));

    if (created)  {

        if (DevedLogger.IsFiner())  {
        DevedLogger.GetLogger().Finer(">>> VSManageDeploymentPageHandler: Before KuiModel.resetFromModel().");
        }

        KuiModel.ResetFromModel(container);
        }

    else {

        if (DevedLogger.IsFiner())  {
        DevedLogger.GetLogger().Finer(">>> VSManageDeploymentPageHandler: Before container.discover().");
        }

        if (manage)  {
        container.Discover();
        }}}

catch (KomDiscoveryException ex)  {

    // A discovery failure ends Init with a FAILED renderer; the deployment is left untouched.
    Error(ex.ToString(), "VSManageDeploymentPageHandler: Error discovering in container.\n");
    return;
    }

    if (DevedLogger.IsFiner())  {
        DevedLogger.GetLogger().Finer(">>> VSManageDeploymentPageHandler: Before container.getDeployment().");
        }

    // Check deployment exists.

    deployment = container.GetDeployment(deploymentName);
    if (deployment != null)  {

	try {

	    // Set active status of deployment in case it's changed.

	    if (manage != deployment.IsActive())  {

		if (DevedLogger.IsFiner())  {
		DevedLogger.GetLogger().Finer(">>> VSManageDeploymentPageHandler: Before deployment.setActive(" + manageStr + ").");
		}

	        // When deactivating, managed services are released before SetActive(false). When
	        // activating, SetActive runs first and the services are managed afterwards, further
	        // down.
	        if (!manage)  {

		    // Stop listening to WS in this to be deactivated deployment.

		    IJIterator webServices = deployment.GetWebServices().Iterator();
		    while (webServices.HasNext())  {

			KomWebService ws = (KomWebService)webServices.Next();

			if (DevedLogger.IsFiner())  {
			    DevedLogger.GetLogger().Finer(">>> VSManageDeploymentPageHandler: Before ws.setManaged().");
			    }

			if (ws.IsManaged())  {
			    ws.SetManaged(false);
			    }

			}
		    }

                deployment.SetActive(manage);

		}}

	catch (KomActivationException ex)  {

	    Error(ex.ToString(),
		"VSManageDeploymentPageHandler: Cannot set the deployment '" +
		deploymentName + "' active to " + manageStr + ".\n");
	    return;
	    }}

    else {

	// A missing deployment reports a localized message and logs it with no prefix.
	Error(GetTextOrKey("error.label.cannotGetDeploymentError", new Object[]{ deploymentName }), "");
	return;
	}

    // Start listening to all web services in the to be activated deployment.

    if (manage)  {

	// Collects one line per web service that failed to be managed. The loop keeps going past
	// failures, so the other services are still tried.
	String errMsg = "";

	if (DevedLogger.IsFiner())  {
	    DevedLogger.GetLogger().Finer(">>> VSManageDeploymentPageHandler: Before deployment.getWebServices().");
	    }

	IJIterator webServices = deployment.GetWebServices().Iterator();
	while (webServices.HasNext())  {

	    KomWebService ws = (KomWebService)webServices.Next();

	    try {

		if (DevedLogger.IsFiner())  {
		    DevedLogger.GetLogger().Finer(">>> VSManageDeploymentPageHandler: Before ws.setManaged().");
		    }

		KuiModel.SetManaged(ws, true);
		}

	    catch (Exception ex)  {

		// Error installs a renderer carrying only this exception's text. If any failure occurred,
		// that renderer is replaced after the loop by one with all the messages joined.
		Error(ex.ToString(), "");

		errMsg = errMsg + ex.ToString() + "\n";

		DevedLogger.GetLogger().Warning("VSManageDeploymentPageHandler: Cannot manage web service '" +
		    ws.GetId() + "'.\n" + ex.ToString());
		}
	    }

	if (errMsg.Length > 0)  {

	    Status = "FAILED";
	    ErrorMessage = errMsg;

	    SetRenderer(new VSRenderer(Status, ErrorMessage));

	    return;
	    }}}

catch (Exception ex)  {

    // Any other exception, including one from the lookup or the service iteration, ends Init as
    // FAILED.
    Error(ex.ToString(), "VSManageDeploymentPageHandler: Failed to activate deployment '" +
	deploymentName + "'.\n");

    return;
    }

    // Reached only when nothing failed, so the renderer carries "OK" and an empty message.
    SetRenderer(new VSRenderer(Status, ErrorMessage));

    if (DevedLogger.IsFiner())  {
        DevedLogger.GetLogger().Finer(">>> VSManageDeploymentPageHandler: End of init.");
        }
    }

/// <summary>
/// Sets status to FAILED, logs a warning made of logMsg followed by the message, and installs the
/// renderer. It does not stop Init; each caller returns right after calling it.
/// </summary>
private void Error(String errMsg, String logMsg) {

    Status = "FAILED";
    ErrorMessage = errMsg;

    DevedLogger.GetLogger().Warning(logMsg + ErrorMessage);

    SetRenderer(new VSRenderer(Status, ErrorMessage));
    }}
}
