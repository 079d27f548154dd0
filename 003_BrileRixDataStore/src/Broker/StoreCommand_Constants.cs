namespace BrileRix.DataStore.Broker {
	
	/// <summary>
	/// Numeric ids for the three store operations; the values must stay distinct.
	/// </summary>
	public abstract class StoreCommand_Constants {

        public const int STORE = 1; // id for store
        public const int UPDATE = 2; // id for update
        public const int REMOVE = 3; // id for remove

	}
	
}
