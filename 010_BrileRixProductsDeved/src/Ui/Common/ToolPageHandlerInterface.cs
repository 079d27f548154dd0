using BrileRix.Awpx.Framing;
using BrileRix.Awpx.Handlers;
using BrileRix.Awpx.Page;
namespace BrileRix.Products.Deved.Ui.Common
{
	/// <summary>Interface to be implemented by Navigation Object corresponding to BrileRix.Products.Deved.Ui Tool Pages.</summary>
	public interface ToolPageHandlerInterface : AwpxFramingPageHandler
	{
		/// <summary>
		/// Returns the navigation-state key cleared when the tool finishes; it must match the flag
		/// in the tool link.
		/// </summary>
		string GetToolCommand();
		/// <summary>
		/// Return null to redirect to self after success, or a forward such as a partial error.
		/// </summary>
		AwpxForward DoActionDone();
		bool IsBlockingSelector();
	}
}
