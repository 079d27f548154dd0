namespace BrileRix.AgentSec.MsgSec
{
	/// <summary>
	/// The common type of the message-security providers (XML signature and XML encryption) that
	/// ProviderFactory creates by class name.
	/// </summary>
	public interface MsgSecProvider
	{
	}
}
