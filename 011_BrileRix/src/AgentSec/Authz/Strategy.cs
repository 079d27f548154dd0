namespace BrileRix.AgentSec.Authz
{
	using BrileRix.AgentNS;

	/// <summary>
	/// Authorization strategy: supplies a device-specific configurator, judges actions and reports
	/// its type.
	/// </summary>
	public interface Strategy
	{
		/// <summary>
		/// Called to get a component of the agent that is capable of actually
		/// enforcing the authorization logic that is embodied in the implementing
		/// Strategy. Authorization capabilities differ widely from branded XML server
		/// to XMLhardware device, and this component is responsible for part of the
		/// interface between capabilities in a specific device or type and the more
		/// general purpose Strategy settings.
		/// </summary>
		AuthzFacilityConfigurator GetAuthzConfigurator();

		/// <summary>
		/// Called to determine whether an Action is allowed or denied.  This method
		/// should use its local capabilities to set the Verdict on the Action
		/// xq.authzverdict property, and then return it. Strategy will call this method
		/// at least once before a message is transmitted to the endpoint service. If
		/// the message must also be tested prior to transmission from the endpoint
		/// service, another call to judge will be made. However, an attachment, if any,
		/// will only be tested in one direction, and that direction is indicated by the
		/// op parameter.
		/// 
		/// The Action must not be mutated except to supply the a
		/// xq.authzverdict=strAuthz:nnn/denied or xq.authzverdict=strAuthz:nnn/allowed
		/// message property. The nnn must be replaced by the index of this Strategy, an
		/// integer, as given to its configurator in the initXXX method. This is the
		/// first parameter passed in all versions of init. Any other values will leave
		/// the agent in a state that cannot proceed with judging a message and will break
		/// at an unspecified point afterwards.
		/// 
		/// If this method is expected to find the value of some operation or controlled
		/// property, context.lastOp should be used to specify what op ("s2c" or "c2s" or
		/// "cert") to search for the value under. Actions and Contexts are guaranteed to
		/// be thread-confined, so it is valid to reset lastOp, or any other mutable state
		/// of the Context object, in any Strategy.
		/// </summary>
		/// <param name="ctx">
		///            the context in which this Action occurs, borrowed from the
		///            caller. This method is NOT allowed to retain any references
		///            to the Context. </param>
		/// <param name="opPhase">
		///            the phase of the operation in which this Action occurs </param>
		/// <param name="action">
		///            the Action object which has information about the message being
		///            handled, or null </param>
		/// <returns> the Verdict from this Strategy. </returns>
		Verdict Judge(Context ctx, OperationDescriptor opPhase, Action action);

		/// <summary>
		/// Called to get the type string for this strategy.
		/// </summary>
		string GetStrategyType();
	}
}
