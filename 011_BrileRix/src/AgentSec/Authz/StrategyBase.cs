/*
 * Common base for authorization strategies. It keeps the configurator and a strategy name, which
 * GetStrategyType and ToString return. Subclasses implement Judge, and StdDenyVerdict gives them a
 * shared deny path that sets a fault on the action before returning STD_DENY.
 */
namespace BrileRix.AgentSec.Authz
{
	using Action = BrileRix.AgentNS.Action;
	using Context = BrileRix.AgentNS.Context;
	using TextManager = BrileRix.Util.Text.TextManager;

	public abstract class StrategyBase : Strategy
	{
		protected internal AuthzFacilityConfigurator AzCfg = null;
		protected internal string StratName = null;

		public abstract Verdict Judge(BrileRix.AgentNS.Context ctx, OperationDescriptor opPhase, BrileRix.AgentNS.Action action);

		protected internal StrategyBase(AuthzFacilityConfigurator azCfg, string stratName)
		{
			AzCfg = azCfg;
			StratName = stratName;
		}

		public virtual AuthzFacilityConfigurator GetAuthzConfigurator()
		{
			return AzCfg;
		}

		public virtual string GetStrategyType()
		{
			return StratName;
		}

		public override string ToString()
		{
			return GetStrategyType();
		}

		/// <summary>
		/// The message is the verdict-is text with the phase and "DENIED", set as a
		/// Client.AccessDenied fault with no exception attached.
		/// </summary>
		protected internal static Verdict StdDenyVerdict(Context ctx, OperationDescriptor opPhase, TextManager errors, Action action)
		{
			string msg = errors.GetText("verdict-is", opPhase, "DENIED");
			ctx.SetProcessingFault(action, "Client.AccessDenied", null, msg, null);
			return Verdict.STD_DENY;
		}
	}
}
