/*
 * Declares a pool lending WorkUnits for read or write access, taking them back, and closing.
 */
namespace BrileRix.DataStore
{
	public interface WorkUnitPool
	{
		WorkUnit CheckOut(bool writeAccess);
		void     CheckIn(WorkUnit wu);
		void Close();
	}
}
