/*
 * Holds the query-type code the parameterless exception fetch passes.
 */
namespace BrileRix.Wsm.Deploy
{
	public abstract class DeployOps_Constants
	{
		
		
		
		/// <summary>
		/// Passed along with skip 0, result size -1 and a null criterion.
		/// </summary>
		public const int QUERY_ADHOC = - 1;
	}
}
