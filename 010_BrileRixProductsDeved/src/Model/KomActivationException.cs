using System;

namespace BrileRix.Products.Deved.Model
{
	/// <summary> This exception is thrown when an element cannot be activated or deactivated.
	/// </summary>
	[Serializable]
	public class KomActivationException : Exception {
		/// <summary>
		/// Thrown by KomWebServiceImpl.SetManaged when the log level cannot be set after a state
		/// change.
		/// </summary>
		public KomActivationException() {
		}
		public KomActivationException(String message) : base(message) {
		}
	}
}
