/*
 * Serializable ActionException subtype whose three constructors just forward an optional message
 * and cause to the base.
 */
using System;

namespace BrileRix.AgentNS {
	[Serializable]
	public class ActionConfigException : ActionException {
		public ActionConfigException() : base() { }
		public ActionConfigException(string message) : base(message) { }
		public ActionConfigException(string message, Exception t) : base(message, t) { }
	} // ActionConfigException
} // BrileRix.AgentNS
