using BrileRix.Framework.Util;
using BrileRix.Logging;
using BrileRix.Metadata;
using BrileRix.Protocol;
using BrileRix.Products.Deved.Model;
namespace BrileRix.Products.Deved.Model
{
	/// <summary>
	///   KomListener is the interface for receiving notifications about 
	///   the Deved model. A KomListener is registered with a 
	///   KomContainer using the 
	///   KomContainer.addListener(BrileRix.Products.Deved.Model.KomListener) method.
	/// </summary>
	/// <seealso cref="KomContainer.AddListener(KomListener)">KomContainer#addListener(KomListener)</seealso>
	public interface KomListener
	{
		/// <summary>
		///   The following events are defined in BrileRix.Products.Deved.Model.KomConstant:
		///   <ul>
		///     <li>EVT_DISCOVERED   - a new discovery operation has taken 
		///                              place upon BrileRix.Products.Deved.Model.KomContainer initialization</li>
		///     <li>EVT_META_CHANGED - metadata has changed upon a new 
		///                              discovery operation</li>
		///   </ul>
		/// </summary>
		/// <param name="event">
		///   an integer representing
		///            the kind of event that occurred.
		/// </param>
		void HandleEvent(int @event, object o);
	}
}
