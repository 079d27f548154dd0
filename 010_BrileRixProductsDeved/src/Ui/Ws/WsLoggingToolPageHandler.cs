/*
 * Tool handler for a web service's logging: its link and override map set the "logging" flag to
 * "1", which WsMainPageHandler checks to show this tool frame. It blocks the selector, and Done
 * does nothing, so the base class redirects to self.
 */
using BrileRix.Awpx.Framing;
using BrileRix.Awpx.Page;
using BrileRix.Framework.Util;
namespace BrileRix.Products.Deved.Ui.Ws
{
	/// <summary>
	///   Navigation Object corresponding to Deved Web Service Logging tool
	/// </summary>
	public class WsLoggingToolPageHandler : WsToolPageHandlerBase
	{
		public const string CMD = "logging";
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
			return null;
		}
		public override bool IsBlockingSelector()
		{
			return true;
		}
	}
}
