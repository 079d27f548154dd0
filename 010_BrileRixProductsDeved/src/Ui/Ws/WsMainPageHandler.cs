using BrileRix.Awpx.Framework.Controller;
using BrileRix.Awpx.Framing;
using BrileRix.Awpx.Handlers;
using BrileRix.Awpx.Page;
using BrileRix.Framework;
using BrileRix.Framework.Util;
using BrileRix.Products.Deved.Model;
using BrileRix.Products.Deved.Ui.Common;
using BrileRix.Products.Deved.Ui.Util;
namespace BrileRix.Products.Deved.Ui.Ws
{
	/// <summary>
	///   Navigation Object corresponding to Deved main Web Service page
	/// </summary>
	public class WsMainPageHandler : WsPageHandlerBase, AwpxFramingPageHandler
	{
		private const string TRACE_TOKEN = "WsPageHandler";
		private const string FRAME_TABS = "WsTabsFrame";
		public new const string CMD = "ws";
		/// <summary>frame name for toolbar</summary>
		private string ToolbarFrame;
		/// <summary>frame name for header</summary>
		private string HeaderFrame;
		/// <summary>frame name for tool</summary>
		private string ToolFrame;
		/// <summary>frame name for partial error</summary>
		private string PartialErrorFrame;
		/// <summary>frame name for tabs</summary>
		private string TabsFrame = FRAME_TABS;
		/// <summary>formats IDs for display</summary>
		private KomObjectIdFormatter IdFormatter = new KomObjectIdFormatter();
		/// <summary>
		/// Frame choice goes in priority order: partial error, then unmanaged setup or start, then
		/// logging, then stop, then the normal tabbed view. Only the first match adds frames.
		/// </summary>
		public virtual AwpxFramingNavigator OnCommand()
		{
			string wsId = GetWebServiceId();
			FramingNavigator = new Ui.Framing.FramingNavigator(this);
			FramingNavigator.SetRootTitle(Support.ToString(GetTextOrKey("label.webService")) + " " + Support.ToString(IdFormatter.Format(GetRequestContext(), wsId)));
			if (GetRequestContext().IsTrace())
			{
				GetRequestContext().GetTrace().Add(TRACE_TOKEN, wsId);
			}
			bool managed;
			try
			{
				managed = GetWebService().IsManaged();
			}
			catch (Model.KuiWebServiceNotFoundException e)
			{
				throw new Ui.Error.TotalDisplayDevedException(this, GetTextOrKey("error.label.webServiceNotFound", GetWebServiceId()), "Cannot get Web Service [" + Support.ToString(GetWebServiceId()) + "]", e);
			}
			// Upon Error in Managing WebService
			if ("1".Equals(GetNavigationStateAttribute("PartialDisplayException")))
			{
				RemoveNavigationStateAttribute("PartialDisplayException");
				ToolbarFrame = AddChildOfType(typeof(Ui.Ws.WsToolbarPageHandler));
				PartialErrorFrame = AddChildOfType(typeof(Ui.Error.PartialDisplayDevedExceptionPageHandler));
				return FramingNavigator;
			}
			// Cannot manage inactive Web Service
			if (!managed)
			{
				bool isActive;
				try
				{
					// Unmanaged services on an inactive deployment get the setup tool; on an
					// active deployment, the start tool.
					isActive = GetWebService().GetWebService().GetDeployment().IsActive();
				}
				catch (Model.KuiWebServiceNotFoundException e)
				{
					throw new Ui.Error.TotalDisplayDevedException(this, GetTextOrKey("error.label.webServiceNotFound", GetWebServiceId()), "Cannot get Web Service [" + Support.ToString(GetWebServiceId()) + "]", e);
				}
				if (!isActive)
				{
					ToolFrame = AddChildOfType(typeof(Ui.Ws.WsSetupManagementToolPageHandler));
				}
				else
				{
					ToolFrame = AddChildOfType(typeof(Ui.Ws.WsStartManagementToolPageHandler));
				}
				return FramingNavigator;
			}
			// Logging
			if ("1".Equals(GetNavigationStateAttribute(Ui.Ws.WsLoggingToolPageHandler.CMD)))
			{
				ToolFrame = AddChildOfType(typeof(Ui.Ws.WsLoggingToolPageHandler));
				return FramingNavigator;
			}
			// Stop Management
			if ("1".Equals(GetNavigationStateAttribute(Ui.Ws.WsStopManagementToolPageHandler.CMD)))
			{
				ToolFrame = AddChildOfType(typeof(Ui.Ws.WsStopManagementToolPageHandler));
				return FramingNavigator;
			}
			// Normal case
			FramingNavigator.SetReplaceableUrl(MakeLink(GetWebServiceId()));
			ToolbarFrame = AddChildOfType(typeof(Ui.Ws.WsToolbarPageHandler));
			HeaderFrame = AddChildOfType(typeof(Ui.Ws.WsHeaderPageHandler));
			AwpxTabsHandler th = (AwpxTabsHandler) AddChildOfType(FRAME_TABS, typeof(AwpxTabsHandler));
			// The messages tab receives the web service id under the same parameter name, with the
			// "ws" command prefix.
			th.AddChildNamePrefix("messages", CMD);
			th.AddChildNameMapping("messages", WsPageHandlerBase.PARAM_WS_ID, WsPageHandlerBase.PARAM_WS_ID);
			th.SetTabs(new AwpxTabsHandler.TabEntry[] { CreateTab("performance", "tab.label.performance", "tab_performance", typeof(Ui.Ws.WsPerformancePageHandler)), CreateTab("messages", "tab.label.messages", "tab_messages", typeof(Ui.Message.ShowStatementPageHandler)) });
			return FramingNavigator;
		}
		/// <summary>factory method for creating TabEntry</summary>
		/// <param name="tabName">tab name</param>
		/// <param name="tabLabel">tab label in properties</param>
		/// <param name="helpId">help topic ID or null or "-" for help NONE</param>
		/// <param name="cls">tab Navigation Class</param>
		private AwpxTabsHandler.TabEntry CreateTab(string tabName, string tabLabel, string helpId, System.Type cls)
		{
			AwpxTabsHandler.TabEntry tab = new AwpxTabsHandler.TabEntry(tabName, GetTextOrKey(tabLabel), cls);
			tab.SetHelpId(helpId);
			return tab;
		}
		/// <summary>
		/// State map selecting this page for one web service; the tool pages copy it and add their
		/// own flag.
		/// </summary>
		public static new IJMap GetOverrideStateMap(string wId)
		{
			IJMap map = AwpxFramingNavigator.CommandMap(CMD);
			map.Put(PARAM_WS_ID, wId);
			return map;
		}
		public static new string MakeLink(string wsId)
		{
			string link = Ui.Framing.FramingNavigator.AddCommand(CMD);
			link = AwpxFramingNavigator.AddUrlParameter(link, WsPageHandlerBase.PARAM_WS_ID, wsId);
			return link;
		}
		public static new string MakeLinkMessages(string wsId)
		{
			string link = MakeLink(wsId);
			// Opens the main page with the messages tab preselected.
			link = AwpxFramingNavigator.AddUrlParameter(link, "Tab", "messages");
			return link;
		}
		/// <summary>Get toolbar frame name.</summary>
		/// <returns>frame name</returns>
		public virtual string GetToolbarFrame()
		{
			return ToolbarFrame;
		}
		/// <summary>Get header frame name.</summary>
		/// <returns>frame name</returns>
		public virtual string GetHeaderFrame()
		{
			return HeaderFrame;
		}
		/// <summary>Get tabs frame name.</summary>
		/// <returns>frame name</returns>
		public virtual string GetTabsFrame()
		{
			return TabsFrame;
		}
		/// <summary>Get tool frame name, or null if no tool is active.</summary>
		/// <returns>frame name</returns>
		public virtual string GetToolFrame()
		{
			// Null unless OnCommand took an unmanaged or tool branch.
			return ToolFrame;
		}
		/// <summary>Get error frame name, or null if no partial failure is in progress.</summary>
		/// <returns>frame name</returns>
		public virtual string GetPartialErrorFrame()
		{
			// Set only on the partial-error branch of OnCommand.
			return PartialErrorFrame;
		}
	}
}
