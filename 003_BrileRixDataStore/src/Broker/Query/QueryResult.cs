using BrileRix.Framework.Util;
using System;

namespace BrileRix.DataStore.Broker.Query
{
	/// <summary>
/// Defines the contrac for a Query result. A query result provides 
/// facilities to access data on streaming based access transparently
/// </summary>
	public interface QueryResult
	{
		/// <summary>
		/// Moves to the next row and returns false when no rows are left; call it before reading
		/// the first row.
		/// </summary>
		bool Next();
		int GetInt(int index);

		int GetInt(String name);

		long GetLong(int index);
		long GetLong(String name);
		

		/// <summary>
		/// Each getter reads a column by position or by name.
		/// </summary>
		JDate GetTimestamp(int index);
		JDate GetTimestamp(String name);

		String GetString(int index);
		String GetString(String name);

		/// <summary>
		/// Frees the underlying resources once reading is done.
		/// </summary>
		void Release();
	}
}
