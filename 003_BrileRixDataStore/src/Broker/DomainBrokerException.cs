/*
 * Declares a serializable broker exception that adds no members of its own and passes each
 * constructor's arguments unchanged to the data store exception base class.
 */
namespace BrileRix.DataStore.Broker
{
	/// <summary><code>DomainBrokerException</code> extends 
	/// <code>DataStoreException</code>
	/// </summary>
	[System.Serializable()]
	public class DomainBrokerException : BrileRix.DataStore.DataStoreException
	{
		public DomainBrokerException():base()
		{
		}
		public DomainBrokerException(System.String s)
			: base(s)
		{
		}
		public DomainBrokerException(System.String s, System.Exception throwable)
			: base(s, throwable)
		{

		}
	}
}
