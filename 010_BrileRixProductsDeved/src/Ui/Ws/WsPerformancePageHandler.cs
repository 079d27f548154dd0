using BrileRix.Awpx.Page;
namespace BrileRix.Products.Deved.Ui.Ws
{
	/// <summary>
	///   Navigation Object corresponding to Deved Web Service Performance tab
	/// </summary>
	public class WsPerformancePageHandler : WsPageHandlerBase
	{
		public override AwpxForward OnEnter()
		{
			return base.OnEnter();
		}
		/// <summary>
		/// Ends with an empty bufferId so the page can append the chosen buffer value to the link.
		/// </summary>
		public virtual string GetExcelLinkIncomplete()
		{
			return WsExcelPageHandler.MakeLink(GetWebServiceId(), "");
		}
		public virtual string GetExcelLinkDefault()
		{
			return WsExcelPageHandler.MakeLink(GetWebServiceId(), "0");
		}
		/// <summary>get encoded bufferId parameter name</summary>
		/// <returns>name</returns>
		public virtual string GetBufferIdParam()
		{
			// The encoded name lets page code add bufferId to the incomplete link.
			return AwpxNavigator.EncodeParamName(WsExcelPageHandler.PARAM_BUFFER_ID);
		}
		/// <summary>get flashTab param, also defaulting the value</summary>
		/// <returns>param value</returns>
		public virtual string GetParamFlashTab()
		{
			string flashTab = GetNavigationStateAttribute("flashTab");
			if (flashTab != null)
			{
				return flashTab;
			}
			// Used when no flashTab value is in navigation state.
			return "5Minutes";
		}
	}
}
