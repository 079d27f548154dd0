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
	}
}
