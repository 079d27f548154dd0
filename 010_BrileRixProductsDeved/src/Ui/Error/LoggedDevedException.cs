using System;

using BrileRix.Logging;

namespace BrileRix.Products.Deved.Ui.Error {
	/// <summary>
	/// Marks failures already written to the log.
	/// </summary>
	[Serializable]
	public class LoggedDevedException : DevedException {
		public LoggedDevedException(string logText, Exception e)
			: base(logText, e) { /* nothing special for now */ }
		/// <summary>
		/// Also carries text to show the user.
		/// </summary>
		public LoggedDevedException(string displayText, string logText, Exception e)
			: base(displayText, logText, e) { /* nothing special for now */ }
	}
}
