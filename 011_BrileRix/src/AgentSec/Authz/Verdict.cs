namespace BrileRix.AgentSec.Authz {
using System;
using Action = BrileRix.AgentNS.Action;
		
	/// <summary> Encapsulates result of evaluating a policy:  access permitted, access
	/// forbidden, or undetermined.
	/// </summary>
	public class Verdict {
		/// <summary> Create a verdict instance with no associated
		/// <code>AuthzResult</code>.
		/// 
		/// </summary>
		/// <param name="v">either 1 or -1
		/// </param>
		internal Verdict(int v) {
			// Resets the fields to undetermined with no result before the constructor's arguments
			// overwrite them.
			_AP_Init();
			this.TheVerdict = v;
			this.Result = null;
		} // Verdict()
		
		/// <summary> Create a verdict instance indicating a specific
		/// <code>AuthzResult</code>.<p>
		/// 
		/// <i>Does not verify consistency of results...</i>
		/// </summary>
		/// <param name="v">either 1 or -1
		/// </param>
		/// <param name="r">an authorization result
		/// </param>
		internal Verdict(int v, Action.Result r) {
			_AP_Init();
			this.TheVerdict = v;
			this.Result = r;
		} // Verdict

		/// <summary> Sets the result member.
		/// </summary>
		/// <param name="r">an authorization result for a given strategy
		/// </param>
		virtual internal void SetResult(Action.Result r) {
			this.Result = r;
		}

		/// <summary> Returns a <code>String</code> representation of the
		/// <code>Verdict</code>.
		/// 
		/// </summary>
		/// <returns> the literal <code>String</code> <code>"PERMITTED"</code>,
		/// <code>"DENIED"</code> or <code>"UNDETERMINED"</code>
		/// 
		/// </returns>
		override public System.String ToString() {
			// Any value other than PERMIT or DENY, including an unchecked constructor argument,
			// prints as UNDETERMINED.
			switch (TheVerdict) {

				case PERMIT: 
					return "PERMITTED";

				case DENY: 
					return "DENIED";

				default: 
					return "UNDETERMINED";

			}
		}

		internal const int /* int */ PERMIT = 1;
		internal const int /* int */ UNDETERMINED = 0;
		internal const int /* int */ DENY = -1;

		/// <summary>
		/// Shared static instances: a SetResult call on either one changes the result seen by every
		/// caller that returns it.
		/// </summary>
		internal static Verdict STD_PERMIT = new Verdict(PERMIT, Action.Result.CONTINUE_PHASE);
		internal static Verdict STD_DENY = new Verdict(DENY, Action.Result.STOP_PHASE);

		//
		//
		// instance structure
		//
		//
		internal int TheVerdict;

		internal Action.Result Result;

		private void _AP_Init() {
			TheVerdict = UNDETERMINED;
			Result = null;
		}
	} // Verdict
} 
