using BrileRix.DataStore.Data;
using BrileRix.Framework.IO;
using BrileRix.Framework.Util;

namespace BrileRix.DataStore.Broker
{
	/// <summary>
	/// Builds write, update and delete commands based on a data holder
	/// </summary>
	public interface PersistenceEngine
	{
		/// <summary>
		/// Each method only builds a command; running it and reporting Succeeded or Failed is left
		/// to the caller.
		/// </summary>
		StoreCommand Write(DataHolder @object);
		StoreCommand Update(DataHolder @object);
		StoreCommand Delete(DataHolder @object);
	}
}
