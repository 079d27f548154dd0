/*
 * Extends Resource with a location string alongside its name and content.
 */
namespace BrileRix.Modman.Resources
{
	public interface LocatableResource:Resource
	{
        
		string GetLocation();
	}
}
