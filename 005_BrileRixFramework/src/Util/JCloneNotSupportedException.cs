using System;

namespace BrileRix.Framework.Util {
	/// <summary>
	/// Thrown when an object refuses to be cloned.
	/// </summary>
	public class JCloneNotSupportedException : Exception {
		public JCloneNotSupportedException() {
		}

		public JCloneNotSupportedException(String msg): base(msg) {
		}
	}
}
