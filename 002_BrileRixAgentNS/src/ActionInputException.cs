/*
 * Another serializable ActionException subtype with no added state; each constructor hands its
 * arguments unchanged to the base.
 */
using System;

namespace BrileRix.AgentNS {
	[Serializable]
	public class ActionInputException : ActionException {
		public ActionInputException() : base() { }
		public ActionInputException(string message) : base(message) { }
		public ActionInputException(string message, Exception t) : base(message, t) { }
	} // ActionInputException
} // BrileRix.AgentNS
