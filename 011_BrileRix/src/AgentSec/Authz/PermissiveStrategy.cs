/*
 * The "permitAll" strategy returns STD_PERMIT for every call without looking at the context, the
 * operation or the action, and sets no fault.
 */
namespace BrileRix.AgentSec.Authz
{
	using Action = BrileRix.AgentNS.Action;
	using Context = BrileRix.AgentNS.Context;

	public class PermissiveStrategy : StrategyBase
	{
		private static string STRATEGY_NAME = "permitAll";

		public PermissiveStrategy(AuthzFacilityConfigurator azCfg) : base(azCfg, STRATEGY_NAME)
		{
		}

		public override Verdict Judge(BrileRix.AgentNS.Context ctx, OperationDescriptor opPhase, BrileRix.AgentNS.Action action)
		{
			return Verdict.STD_PERMIT;
		}
	}
}
