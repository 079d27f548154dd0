using BrileRix.Awpx.Framing;
using BrileRix.Awpx.Framework.Controller;
using BrileRix.Awpx.Handlers;
using BrileRix.Awpx.Page;
namespace BrileRix.Products.Deved.Ui.Ws
{
	/// <summary>
	///   Base class for Navigation Object corresponding to Deved Web Service management tools
	/// </summary>
	public abstract class WsManagementToolPageHandlerBase : WsToolPageHandlerBase
	{
		/// <summary>name of frame managed by  WsInfoFrame</summary>
		private string WsInfoFrame;
		/// <returns>the frame name of the WsInfoFrame</returns>
		public virtual string GetWsInfoFrame()
		{
			return WsInfoFrame;
		}
		/// <summary>
		/// The info frame is added before the base processing, so it exists whatever tool mode
		/// results.
		/// </summary>
		public override AwpxFramingNavigator OnCommand()
		{
			// Add WsInfoFrame
			WsInfoFrame = AddChildOfType(typeof(Ui.Ws.WsInfoPageHandler));
			return base.OnCommand();
		}
		/// <summary>
		/// Throws whatever the model throws if the web service or its deployment cannot be
		/// resolved; no catch here.
		/// </summary>
		public virtual string GetDeploymentId()
		{
			// Get Deployment
			return GetWebService().GetWebService().GetDeployment().GetId();
		}
		/// <summary>
		/// Setup and start do not block the selector; stop overrides this.
		/// </summary>
		public override bool IsBlockingSelector()
		{
			return false;
		}
	}
}
