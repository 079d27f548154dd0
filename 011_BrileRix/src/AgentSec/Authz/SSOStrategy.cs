/*
 * Authorization strategy that permits an action only when the caller holds the BrileRixSSO role.
 * For any other caller it returns the base class's standard deny verdict, built with this
 * package's error texts.
 */
namespace BrileRix.AgentSec.Authz {
using System;
using TextManager = BrileRix.Util.Text.TextManager;
using Context = BrileRix.AgentNS.Context;
using Action = BrileRix.AgentNS.Action;
using UserInfoHelper = BrileRix.Security.PIP.UserInfoHelper;

/**
 * <code>SSOStrategy</code>
 */
public class SSOStrategy : StrategyBase {

	private static TextManager /* final */ Errors = Package.Errors;

	/// <summary>
	/// The factory picks this strategy when the configured type attribute equals this same string.
	/// </summary>
	private static /* final */ string /* String */ STRATEGY_NAME
	   = "permitBrileRixSSO";

	public SSOStrategy(AuthzFacilityConfigurator azCfg) : base(azCfg, STRATEGY_NAME) {
	}// ctor

	// impl API...

	public override Verdict Judge(Context ctx, OperationDescriptor opPhase, Action action)
	{
		if (UserInfoHelper.IsUserInRole(ctx, "BrileRixSSO")) {
			// This is the shared permit instance, whose result lets the phase continue.
			return Verdict.STD_PERMIT;
		}
		else {
			return StdDenyVerdict(ctx, opPhase, Errors, action);
		}
	}
} // SSOStrategy
} 
