using BrileRix.Framework.Util;
using BrileRix.Metadata;
namespace BrileRix.Products.Deved.Model
{
	/// <summary>
	///   An interface for maintaining references to tortured BrileRix.Metadata.OmObject's
	///   of an unknown type in the Deved model.  These are OmObjects that have
	///   been discovered, but whose definition has been changed to the point
	///   where they are no longer discoverable.
	/// </summary>
	public interface KomUndiscoveredObject : OmObject, System.IComparable
	{
		/// <summary>
		///   Return the messages that explain why the object failed its last discovery.
		/// </summary>
		/// <returns>
		///   an unordered list of strings.
		/// </returns>
		IJList GetMessages();
	}
}
