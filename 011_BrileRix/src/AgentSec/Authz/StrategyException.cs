namespace BrileRix.AgentSec.Authz {
	/// <summary> Marks the exceptions raised by an authorization strategy.
	/// </summary>
	public interface StrategyException {
	}
}
