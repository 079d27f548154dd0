/*
 * Tool handler that stops management of a web service, reached from the toolbar's manage link
 * through the "stopManagement" flag. Done unmanages the web service and, when that leaves its
 * deployment with no managed web services, deactivates the deployment too. Unlike the start and
 * setup tools it keeps the base DoCancel and blocks the selector.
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
	///   Navigation Object corresponding to Deved Web Service Tool:STOP Management<p>
	///
	///   (implements {@link AwpxFramingPageHandler})
	///</summary>
	public class WsStopManagementToolPageHandler : WsManagementToolPageHandlerBase
	{
		public const string CMD = "stopManagement";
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
				KuiModel.SetManaged(GetWebService().GetWebService(), false);
				// The count is read after unmanaging, so 0 means this was the last managed one;
				// the deployment is then set inactive, and the main page will offer setup rather
				// than start for its web services.
				if (GetWebService().GetWebService().GetDeployment().GetNbWebServices(true) == 0)
				{
					GetWebService().GetWebService().GetDeployment().SetActive(false);
				}
			}
			catch (KuiWebServiceNotFoundException e)
			{
				return DisplayPartialException(GetTextOrKey("error.label.webServiceNotFound", GetWebServiceId()), "Cannot Stop Management for Web Service [" + Support.ToString(GetWebServiceId()) + "]", e);
			}
			catch (KomActivationException e)
			{
				return DisplayPartialException(GetTextOrKey("error.label.activationError", GetWebServiceId()), "Cannot Stop Management for Web Service [" + Support.ToString(GetWebServiceId()) + "]", e);
			}
			return null;
		}
		public override bool IsBlockingSelector()
		{
			return true;
		}
		/// <summary>
		/// This is checked before stopping, so a count of 1 means stopping this web service will
		/// also deactivate its deployment.
		/// </summary>
		public virtual bool IsLastManagedWebService()
		{
			return GetWebService().GetWebService().GetDeployment().GetNbWebServices(true) == 1;
		}
	}
}
