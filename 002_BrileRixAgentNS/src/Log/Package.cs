namespace BrileRix.AgentNS.Log {
/// <summary>
/// Module and application name. More detail specified in resource bundles.
/// </summary>
public class Package
{
	/// <summary>
	/// Module and application name. More detail specified in resource bundles.
	/// </summary>
	public const string NAME = "com.brilerix.agent.log";

	/// <summary>
	/// Container for messages.
	/// </summary>
	public static readonly Util.Text.TextManager Errors = 
		Util.Text.TextManager.GetTextManager(NAME, "Error", 
		AgentNS.Package.Errors, 
		typeof(Package));

	/// <summary>
	/// Default constructor.
	/// </summary>
	public Package()
	{
	}
}


}
