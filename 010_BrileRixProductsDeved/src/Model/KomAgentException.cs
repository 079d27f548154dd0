using System;

namespace BrileRix.Products.Deved.Model
{
	/// <summary> This exception is thrown when an error occurs in the communication or
	/// processing of a command to the agent.
	/// </summary>
	[Serializable]
	public class KomAgentException : Exception {
		/// <summary>
		/// Signals failed agent communication or command processing.
		/// </summary>
		public KomAgentException() {
		}
		public KomAgentException(String message) : base(message) {
		}
	}
}
