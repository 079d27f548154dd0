namespace BrileRix.Wsutility.Wsclient
{
	/// <summary>
	/// Extra sender settings of a destination, supplied by a transport extension.
	/// </summary>
	public interface EndpointAuxConfig
	{
	}
}
