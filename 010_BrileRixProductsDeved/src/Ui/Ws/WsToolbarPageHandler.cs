/*
 * Supplies the web service toolbar with links and override state maps for the logging and
 * stop-management tools, each built from the current web service id. The manage entry always
 * points at the stop-management tool.
 */
using BrileRix.Awpx.Framework.Controller;
using BrileRix.Awpx.Handlers;
using BrileRix.Awpx.Page;
using BrileRix.Framework.Util;
namespace BrileRix.Products.Deved.Ui.Ws
{
	/// <summary>
	///   Navigation Object corresponding to Deved Web Service toolbar
	/// </summary>
	public class WsToolbarPageHandler : WsPageHandlerBase
	{
		public virtual string GetLoggingLink()
		{
			return WsLoggingToolPageHandler.MakeLink(GetWebServiceId());
		}
		public virtual IJMap GetLoggingOverrideStateMap()
		{
			return WsLoggingToolPageHandler.GetOverrideStateMap(GetWebServiceId());
		}
		public virtual string GetManageLink()
		{
			return WsStopManagementToolPageHandler.MakeLink(GetWebServiceId());
		}
		public virtual IJMap GetManageOverrideStateMap()
		{
			return WsStopManagementToolPageHandler.GetOverrideStateMap(GetWebServiceId());
		}
	}
}
