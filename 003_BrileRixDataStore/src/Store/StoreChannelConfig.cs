namespace BrileRix.DataStore.Store
{
	/// <summary>
	/// Marks the configuration of a store channel. The broker factory picks the broker from the
	/// runtime type of the configuration (DBMSChannelConfig or XMLChannelConfig).
	/// </summary>
	public interface StoreChannelConfig
	{
	}
}
