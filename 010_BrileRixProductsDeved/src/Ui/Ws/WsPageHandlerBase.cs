/*
 * Base for pages about a single web service. The service id is kept in navigation state under
 * "wsid" and resolved to a KuiWebService through KuiModel on each call. GetWebServiceName calls
 * GetDisplayName on whatever the lookup returns.
 */
using System;

using BrileRix.Products.Deved.Ui.Model;
using BrileRix.Products.Deved.Ui.Common;

using BrileRix.Awpx.Page;

namespace BrileRix.Products.Deved.Ui.Ws
{

public class WsPageHandlerBase : DevedPageHandler
{
public const String PARAM_WS_ID = "wsid";

public virtual String GetWebServiceId() {
    return GetNavigationStateAttribute(PARAM_WS_ID);
    }

public virtual void SetWebServiceId(String webServiceId) {
    RemoveNavigationStateAttribute(PARAM_WS_ID);
    SetNavigationStateAttribute(PARAM_WS_ID, webServiceId);
    }

public virtual String GetWebServiceName() {
    KuiWebService ws = GetWebService();
    return ws.GetDisplayName();
    }

public virtual KuiWebService GetWebService() {
    return KuiModel.GetWebService(GetWebServiceId());
    }
}
}
