using System;

namespace BrileRix.DataStore.Broker
{
	/// <summary>
	/// Broker specific implementation to cache pre-compiled commands for a given
	/// type of operation
	/// </summary>
	public interface StoreCommandCache
	{
		/// <summary>
		/// Caches by operation type; setting the same type again replaces the cached command.
		/// </summary>
		void SetPreCompiledCommand(String type, Object command);
		Object GetPreCompiledCommand(String type);
	}
}
