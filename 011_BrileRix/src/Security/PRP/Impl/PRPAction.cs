namespace BrileRix.Security.PRP.Impl
{
	/// <summary>
	/// The operations an accessor asks of the broker (PRPBroker.Dispatch); the values are the
	/// broker's operation codes. ADD, UPDATE and REMOVE are also the action states of a policy
	/// (PolicyImpl: new, update, remove).
	/// </summary>
	public abstract class PRPAction
	{
		public const int ADD = PRPBroker.ADD;
		public const int UPDATE = PRPBroker.UPDATE;
		public const int REMOVE = PRPBroker.REMOVE;
		public const int GET_MATCHING = PRPBroker.GETBYMATCH;
		public const int GET_EQUAL = PRPBroker.GETEQUAL;
		public const int LIST_GROUP = PRPBroker.GETBYGROUP;
	}
}
