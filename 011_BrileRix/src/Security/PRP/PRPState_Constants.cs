namespace BrileRix.Security.PRP
{
	/// <summary>
	/// The low byte holds the action (NONE to INVALID, masked by AFILTER). The second byte holds
	/// the processing state (masked by PFILTER). The two are OR-ed, e.g. UPDATE with PROCESSED
	/// gives 0x402.
	/// </summary>
	public abstract class PRPState_Constants
	{
		public const int NONE = 0;
		public const int NEW = NONE + 1;
		public const int UPDATE = NEW + 1;
		public const int REMOVE = UPDATE + 1;
		public const int INVALID = REMOVE + 1;

		public const int AFILTER = 0x000000ff;

		public const int PENDING = 0x00000100;
		public const int PROCESSING = PENDING + 0x00000100;
		public const int ERRPROCESSING = PROCESSING + 0x00000100;
		public const int PROCESSED = ERRPROCESSING + 0x00000100;
		public const int STALE = PROCESSED + 0x00000100;

		public const int PFILTER = 0x0000ff00;

		/// <summary>
		/// The states of a policy that the accessor manages: POLICY_MODE is the action byte of a
		/// kept policy, CACHE the progress byte the broker gives it once the store has it (added
		/// or fetched), PENDING the one PRPCache gives it while a change waits to be saved. A
		/// policy handed to the broker for adding or updating is put in the pending state first
		/// (CACHE_IGNORE, IGNORE_ALL_EXCEPT_PENDING), so an unsaved change is listed for saving.
		/// </summary>
		public const int POLICY_MODE = UPDATE;
		public const int CACHE = PROCESSED;
		public const int CACHE_IGNORE = POLICY_MODE;
		public const int IGNORE_ALL_EXCEPT_PENDING = PENDING;
	}
}
