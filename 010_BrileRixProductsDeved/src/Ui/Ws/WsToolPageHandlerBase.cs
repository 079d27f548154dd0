/*
 * Common base for the web service tool handlers. Links add the tool's command flag "1" to the main
 * page link; OnCommand puts blocking tools in tool mode; DefaultHandler clears the flag and tool
 * mode, then runs cancel or done.
 */
using BrileRix.Awpx.Framing;
using BrileRix.Awpx.Framework.Controller;
using BrileRix.Awpx.Handlers;
using BrileRix.Awpx.Page;
using BrileRix.Products.Deved.Ui.Common;
namespace BrileRix.Products.Deved.Ui.Ws
{
	/// <summary>
	///   Base class for Navigation Object corresponding to Deved Web Service Tool
	/// </summary>
	public abstract class WsToolPageHandlerBase : WsPageHandlerBase, ToolPageHandlerInterface
	{
		public abstract AwpxForward DoActionDone();
		public abstract string GetToolCommand();
		public abstract bool IsBlockingSelector();
		/// <summary>
		/// For command "logging" and id X, this yields the main web service link for X plus a
		/// "logging" parameter of "1".
		/// </summary>
		protected internal static string MakeToolLink(string command, string wsId)
		{
			string link = WsMainPageHandler.MakeLink(wsId);
			link = AwpxFramingNavigator.AddUrlParameter(link, command, "1");
			return link;
		}
		public virtual AwpxFramingNavigator OnCommand()
		{
			// Default processing..
			if (IsBlockingSelector())
			{
				SetToolMode(true);
			}
			return null;
		}
		public override AwpxForward OnEnter()
		{
			return base.OnEnter();
		}
		public override AwpxForward DefaultHandler()
		{
			// Clearing the flag and tool mode first closes the tool on the next request whether
			// the action was cancel, done or none.
			RemoveNavigationStateAttribute(GetToolCommand());
			SetToolMode(false);
			// Cancel is consumed before done, so a request carrying both runs only DoCancel.
			if (GetRequestContext().ConsumeAction("cancel"))
			{
				return DoCancel();
			}
			if (GetRequestContext().ConsumeAction("done"))
			{
				AwpxForward af = DoActionDone();
				// A non-null forward, such as a partial error display, takes priority over the
				// self-redirect.
				if (af != null)
				{
					return af;
				}
				else
				{
					return CreateRedirectToSelf(true);
				}
			}
			return null;
		}
		protected internal virtual AwpxForward DoCancel()
		{
			return CreateRedirectToSelf(true);
		}
	}
}
