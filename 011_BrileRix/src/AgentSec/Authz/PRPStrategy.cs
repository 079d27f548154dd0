/*
 * The "usePolicyStore" authorization strategy passes each decision to an OperationJudge for that
 * operation phase. Judges are created on first use and cached in a map keyed by the
 * OperationDescriptor, so each keeps its own rule lists and refresh schedule. When the
 * configurator has no PRP accessor, every call is permitted without creating a judge.
 */
namespace BrileRix.AgentSec.Authz
{
	using Action = BrileRix.AgentNS.Action;
	using Context = BrileRix.AgentNS.Context;
	using Support = BrileRix.Framework.Support;
	using IJMap = BrileRix.Framework.Util.IJMap;
	using JHashMap = BrileRix.Framework.Util.JHashMap;
	using Level = BrileRix.Logging.Level;
	using Logger = BrileRix.Logging.Logger;
	using TextManager = BrileRix.Util.Text.TextManager;

	public class PRPStrategy : StrategyBase
	{
		private static readonly string CLASS_NAME;
		private static BrileRix.Logging.Logger Logger;
		private static BrileRix.Util.Text.TextManager Errors;
		private static string STRATEGY_NAME = "usePolicyStore";
		/// <summary>
		/// Keyed by the OperationDescriptor passed to Judge; entries are added only while holding
		/// the map's lock.
		/// </summary>
		private IJMap OpJudges = new JHashMap();

		public PRPStrategy(AuthzFacilityConfigurator azCfg) : base(azCfg, STRATEGY_NAME)
		{
		}

		public override Verdict Judge(BrileRix.AgentNS.Context ctx, OperationDescriptor opPhase, BrileRix.AgentNS.Action action)
		{
	/*
	*  Get the OperationJudge for the given operation phase.
	*/
			OperationJudge judge;
			// This check comes before the lookup, so phases judged while no store is configured
			// never get a judge.
			if (AzCfg.GetPRPAccessor() == null)
			{
				if (Logger.IsLoggable(Level.FINE))
				{
					Logger.Log(Level.FINE, Errors.GetText("permit-because-no-policy-store", opPhase));
				}
				return Verdict.STD_PERMIT;
			}
			judge = GetOpJudge(opPhase);
			return judge.Judge(ctx, action);
		}

		private OperationJudge GetOpJudge(OperationDescriptor opPhase)
		{
			// The first lookup is made without the lock. The second lookup, inside the lock, makes
			// sure two threads racing on a new phase create only one judge.
			OperationJudge opJudge = (OperationJudge) OpJudges.Get(opPhase);
			if (opJudge == null)
			{
				lock (OpJudges)
				{
					opJudge = (OperationJudge) OpJudges.Get(opPhase);
					if (opJudge == null)
					{
						// The shelf life in seconds and the usage descriptor come from the
						// configurator when the judge is created.
						opJudge = new OperationJudge(opPhase, AzCfg.GetPRPUsageDescriptor(), AzCfg.GetPolicyShelfLife());
						OpJudges.Put(opPhase, opJudge);
					}
				}
			}
			return opJudge;
		}

		static PRPStrategy()
		{
			CLASS_NAME = Package.NAME + ".PRPStrategy";
			Logger = BrileRix.Logging.Logger.GetLogger(CLASS_NAME);
			Errors = Package.Errors;
		}
	}
}
