namespace BrileRix.DataStore.Broker
{
	/// <summary>
	/// Marks an engine that builds and runs queries for a broker.
	/// </summary>
	public interface QueryEngine
	{
	}
}
