using BrileRix.DataStore.Broker;

namespace BrileRix.DataStore.Store
{
	/// <summary>
	/// Kinds of store commands a persistence engine builds.
	/// </summary>
	public class StoreCommandType
	{
		public const int STORE_COMMAND_UPDATE = StoreCommand_Constants.UPDATE;
		public const int STORE_COMMAND_DELETE = StoreCommand_Constants.REMOVE;
	}
}
