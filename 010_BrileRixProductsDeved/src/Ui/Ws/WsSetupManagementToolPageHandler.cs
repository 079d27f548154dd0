/*
 * Tool handler that turns on management of a web service; WsMainPageHandler shows it for an
 * unmanaged web service whose deployment is inactive. Its links and override maps set the
 * "setupManagement" flag to "1", and the base DefaultHandler calls DoActionDone on "done" or
 * DoCancel on "cancel".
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
	///   Navigation Object corresponding to Deved Web Service Tool: Setup Management<p>
	///</summary>
	public class WsSetupManagementToolPageHandler : WsManagementToolPageHandlerBase
	{
		public const string CMD = "setupManagement";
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
				// The handler's GetWebService returns a wrapper; its own GetWebService yields the
				// model object that KuiModel marks as managed.
				KuiModel.SetManaged(GetWebService().GetWebService(), true);
			}
			catch (KuiWebServiceNotFoundException e)
			{
				return DisplayPartialException(GetTextOrKey("error.label.webServiceNotFound", GetWebServiceId()), "Cannot Setup Management for Web Service [" + Support.ToString(GetWebServiceId()) + "]", e);
			}
			catch (KomActivationException e)
			{
				return DisplayPartialException(GetTextOrKey("error.label.activationError", GetWebServiceId()), "Cannot Setup Management for Web Service [" + Support.ToString(GetWebServiceId()) + "]", e);
			}
			// Returning null makes the base DefaultHandler redirect to this page.
			return null;
		}
		protected internal override AwpxForward DoCancel()
		{
			// Clearing the cookie and the ws id attribute means the redirect shows no selected web
			// service rather than reopening this tool.
			SetWsIdToCookies(null);
			RemoveNavigationStateAttribute(WsPageHandlerBase.PARAM_WS_ID);
			return CreateRedirectToSelf(true);
		}
	}
}
