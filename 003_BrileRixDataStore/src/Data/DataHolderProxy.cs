/*
 * Declares an empty class with only a default constructor and no state.
 */
namespace BrileRix.DataStore.Data
{
	public class DataHolderProxy
	{
		public DataHolderProxy()
		{
		}
	}
}
