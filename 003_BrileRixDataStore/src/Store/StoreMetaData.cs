using BrileRix.DataStore.Broker.Query;
using System;

namespace BrileRix.DataStore.Store
{
	public interface StoreMetaData
	{
		/// <summary>
		/// Both return results the caller must Release.
		/// </summary>
		QueryResult GetTables();
		QueryResult GetColumns(String catalog, String schema, String table);
	}
}
