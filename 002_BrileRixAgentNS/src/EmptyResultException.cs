/*
 * A serializable exception type that carries only a message string and adds no other state.
 */
using System;

namespace BrileRix.AgentNS {
	[Serializable]
	public class EmptyResultException : Exception {
		public EmptyResultException(String message) : base(message) {
		}
	}
}
