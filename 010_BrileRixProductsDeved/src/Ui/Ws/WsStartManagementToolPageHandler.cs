/*
 * Tool handler that turns on management of a web service whose deployment is already active;
 * WsMainPageHandler chooses it over the setup tool in that case. The "startManagement" flag set to
 * "1" in its links selects it, and Done and Cancel are dispatched by the base DefaultHandler.
 */
using BrileRix.Awpx.Framing;
using BrileRix.Awpx.Framework.Controller;
using BrileRix.Awpx.Handlers;
using BrileRix.Awpx.Page;
using BrileRix.Framework;
using BrileRix.Framework.Util;
using BrileRix.Products.Deved.Model;
using BrileRix.Products.Deved.Ui.Common;
using BrileRix.Products.Deved.Ui.Error;
using BrileRix.Products.Deved.Ui.Model;
namespace BrileRix.Products.Deved.Ui.Ws
{
	/// <summary>
	///   Navigation Object corresponding to Deved Web Service Tool:START Management<p>
	/// </summary>
	public class WsStartManagementToolPageHandler : WsManagementToolPageHandlerBase
	{
		public const string CMD = "startManagement";
		public static new string MakeLink(string wsId)
		{
			return MakeToolLink(CMD, wsId);
		}
		public static IJMap GetOverrideStateMap(string wsId)
		{
			IJMap map = WsMainPageHandler.GetOverrideStateMap(wsId);
			map.Put(CMD, "1");
			return map;
		}
		public override string GetToolCommand()
		{
			return CMD;
		}
		public override AwpxForward DoActionDone()
		{
			// Set managed
			try
			{
				// Any not-found or activation failure is shown in the partial error frame instead
				// of ending the whole page.
				KuiModel.SetManaged(GetWebService().GetWebService(), true);
			}
			catch (KuiWebServiceNotFoundException e)
			{
				return DisplayPartialException(GetTextOrKey("error.label.webServiceNotFound", GetWebServiceId()), "Cannot Start Management for Web Service [" + Support.ToString(GetWebServiceId()) + "]", e);
			}
			catch (KomActivationException e)
			{
				return DisplayPartialException(GetTextOrKey("error.label.activationError", GetWebServiceId()), "Cannot Start Management for Web Service [" + Support.ToString(GetWebServiceId()) + "]", e);
			}
			// Null lets the base DefaultHandler redirect to self, where the now-managed web
			// service takes the normal tab layout.
			return null;
		}
		protected internal override AwpxForward DoCancel()
		{
			// Cancel drops the selected web service from cookie and navigation state before
			// redirecting.
			SetWsIdToCookies(null);
			RemoveNavigationStateAttribute(WsPageHandlerBase.PARAM_WS_ID);
			return CreateRedirectToSelf(true);
		}
	}
}
