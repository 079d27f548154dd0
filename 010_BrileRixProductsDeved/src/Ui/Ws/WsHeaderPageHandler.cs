using BrileRix.Awpx.Framework.Controller;
using BrileRix.Awpx.Handlers;
using BrileRix.Awpx.Page;
namespace BrileRix.Products.Deved.Ui.Ws
{
	/// <summary>
	///   Navigation Object corresponding to Deved Web Service Header frame
	/// </summary>
	public class WsHeaderPageHandler : WsPageHandlerBase
	{
		public const string TRACE_TOKEN = "WsHeader";
		/// <summary>
		/// Records the web service id in the request trace only when tracing is on; returning null
		/// keeps the default page flow.
		/// </summary>
		public override AwpxForward OnEnter()
		{
			if (GetRequestContext().IsTrace())
			{
				GetRequestContext().GetTrace().Add(TRACE_TOKEN, GetWebServiceId());
			}
			return null;
		}
	}
}
