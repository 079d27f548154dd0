/*
 * Lists the store's tables, and a given table's columns, as streamed query results.
 */
using BrileRix.DataStore.Broker.Query;
using System;

namespace BrileRix.DataStore.Store
{
	using QueryResult = BrileRix.DataStore.Broker.Query.QueryResult;
	public interface StoreMetaData
	{
		QueryResult GetTables();
		QueryResult GetColumns(String catalog, String schema, String table);
	}
}
