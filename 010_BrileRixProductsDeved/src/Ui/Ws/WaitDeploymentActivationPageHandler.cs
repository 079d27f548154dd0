/*
 * On a postback, sets the web service named in navigation state as managed through KuiModel and
 * forwards to MainPageHandler. A missing service or a failed activation sets HasErrors and returns
 * a partial exception display built from a localized message, a fixed description and the
 * exception. A first visit returns null, so the page itself renders.
 */
using System;

using BrileRix.Products.Deved.Ui.Model;
using BrileRix.Products.Deved.Ui.Framing;
using BrileRix.Products.Deved.Model;

using BrileRix.Awpx.Page;
using BrileRix.Awpx.Framing;

using BrileRix.Util;

namespace BrileRix.Products.Deved.Ui.Ws
{
public class WaitDeploymentActivationPageHandler : WsPageHandlerBase
{
/// <summary>
/// Becomes true only when DoSetManaged catches one of its two handled exceptions; IsHasErrors
/// exposes it.
/// </summary>
private bool HasErrors = false;

public override AwpxForward OnEnter() {
    if (GetRequestContext().IsPostBack())  {
	return DoSetManaged();
	}

    return null;
    }

public virtual AwpxForward DoSetManaged() {

    try  {

	KuiModel.SetManaged(GetWebService().GetWebService(),
	    true);

        }

    catch (KuiWebServiceNotFoundException ex)  {

	HasErrors = true;

	return DisplayPartialException(
	    GetTextOrKey("error.label.webServiceNotFound", new Object[]{ GetWebServiceId() }),
	    "Cannot Setup Management for Web Service [" + GetWebServiceId() + "]", ex);
        }

    catch (KomActivationException ex)  {

	HasErrors = true;

	return DisplayPartialException(
	    GetTextOrKey("error.label.activationError", new Object[]{ GetWebServiceId() }),
	    "Cannot Setup Management for Web Service [" + GetWebServiceId() + "]", ex);
        }

    // Reached only after a successful SetManaged call.
    return CreateForwardToPageHandler(typeof(MainPageHandler), true, true);
    }

public virtual bool IsHasErrors() {
    return HasErrors;
    }
private void _AP_Init(){HasErrors=false;}

public WaitDeploymentActivationPageHandler()
{
	_AP_Init();
}
}
}
