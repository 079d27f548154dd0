namespace BrileRix.Wsutility.Messaging.Transports
{
	/// <summary>
	/// Further details of how a WSDL endpoint's binding is used.
	/// </summary>
	public interface BindingDetails
	{
	}
}
