namespace BrileRix.Framework.Util {
	/// <summary>
	/// The states a JTimerTask passes through, from Initial to Complete or Cancelled.
	/// </summary>
	public enum JTimerTaskState {
		Initial,
		Scheduled,
		ActiveOnce,
		ActiveRepeat,
		AwaitingCancel,
		Cancelled,
		Complete
	}
}
