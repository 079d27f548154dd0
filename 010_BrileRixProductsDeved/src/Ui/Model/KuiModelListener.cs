using BrileRix.Products.Deved.Model;
namespace BrileRix.Products.Deved.Ui.Model
{
	/// <summary>
	///   KuiModelListener is the interface for receiving notifications about 
	///   the UI.  A KuiModelListener is registered with a 
	///   KuiModel using the 
	///   KuiModel.addListener(BrileRix.Products.Deved.Ui.Model.KuiModelListener) method.
	/// </summary>
	/// <seealso cref="KuiModel.addListener(KuiModelListener)"></seealso>
	public interface KuiModelListener
	{
		/// <summary>
		///   Called when the UI model data value has changed.
		/// </summary>
		/// <param name="eventId">
		///   as defined in KuiModel
		/// </param>
		void HandleEvent(int eventId);
	}
}
