using BrileRix.Awpx.Framing;
using BrileRix.Awpx.Framework.Controller;
using BrileRix.Awpx.Handlers;
using BrileRix.Awpx.Page;
namespace BrileRix.Products.Deved.Ui.Ws
{
	/// <summary>
	///   Navigation Object corresponding to Deved Web Service info frame
	/// </summary>
	public class WsInfoPageHandler : WsPageHandlerBase
	{
	}
}
