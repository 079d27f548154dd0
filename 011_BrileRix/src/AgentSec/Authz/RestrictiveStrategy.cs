/*
 * The "permitNone" strategy denies every operation phase through StdDenyVerdict. That method
 * records a Client.AccessDenied fault naming the phase and returns STD_DENY.
 */
namespace BrileRix.AgentSec.Authz
{
	using Action = BrileRix.AgentNS.Action;
	using Context = BrileRix.AgentNS.Context;
	using TextManager = BrileRix.Util.Text.TextManager;

	public class RestrictiveStrategy : StrategyBase
	{
		/// <summary>
		/// Set in the static constructor to the package's shared text manager, which supplies the
		/// deny message.
		/// </summary>
		private static BrileRix.Util.Text.TextManager Errors;
		private static string STRATEGY_NAME = "permitNone";

		public RestrictiveStrategy(AuthzFacilityConfigurator azCfg) : base(azCfg, STRATEGY_NAME)
		{
		}

		public override Verdict Judge(BrileRix.AgentNS.Context ctx, OperationDescriptor opPhase, BrileRix.AgentNS.Action action)
		{
			return StdDenyVerdict(ctx, opPhase, Errors, action);
		}

		static RestrictiveStrategy()
		{
			Errors = Package.Errors;
		}
	}
}
