namespace BrileRix.DataStore.Store.XML
{
	/// <summary>
	/// Marks the configuration of an XML store channel.
	/// </summary>
	public interface XMLChannelConfig : StoreChannelConfig
	{
	}
}
