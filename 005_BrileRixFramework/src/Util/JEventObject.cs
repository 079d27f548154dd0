using System;

namespace BrileRix.Framework.Util {
	/// <summary>
	/// Base of events: holds the object the event came from.
	/// </summary>
	[Serializable]
	public class JEventObject {
		protected Object source;

		public JEventObject(Object source) {
			this.source=source;
		}

		public virtual Object GetSource() {
			return source;
		}
	}
}
