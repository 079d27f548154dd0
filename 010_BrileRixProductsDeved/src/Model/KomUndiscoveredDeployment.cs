using BrileRix.Metadata;

namespace BrileRix.Products.Deved.Model
{
	/// <summary>
	///   An interface for maintaining references to deployments that were found in the container
	///   but could not be discovered; GetMessages tells why.
	/// </summary>
	public interface KomUndiscoveredDeployment : KomUndiscoveredObject, OmObject, System.IComparable
	{
	}
}
