using BrileRix.Framework.Util;

namespace BrileRix.DataStore.Broker.Query
{
	/// <summary>
	/// A query over one object type built by a broker: reads the matching data holders, all or
	/// a page of them after a number skipped, or counts them.
	/// </summary>
	public interface SimpleQuery
	{
		IJList ReadAll();

		void Skip(int count);

		IJList Read(int count);

		int Count();
	}
}
