/*
 * Declares a row cursor advanced by Next, read by column index or name, and ended by Release.
 */
using System;
namespace BrileRix.DataStore
{
	public interface QueryResult
	{
		bool Next();
		int GetInt(int index);
		int GetInt(String name);
		String GetString(int index);
		String GetString(String name);
		void Release();
	}
}
