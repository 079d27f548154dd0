/*
 * Exception raised for bad authorization-strategy configuration. Each constructor only forwards
 * its message, cause and XML node to ConfigException.
 */
namespace BrileRix.AgentSec.Authz {
using System;
using System.Xml;
using ConfigException = BrileRix.Util.ConfigException;
using JThrowableWithCauseIntf = BrileRix.Framework.Misc.JThrowableWithCauseIntf;
		
	/// <summary> Exception indicating problems with configuration of an authorization
	/// strategy.
	/// </summary>
	[System.Serializable]
	public class StrategyConfigException : ConfigException, StrategyException, JThrowableWithCauseIntf {
		public StrategyConfigException() { }
		/// <summary>
		/// The node overloads let the error point at the element at fault. The factory does this
		/// with a strategy element whose type is unknown.
		/// </summary>
		public StrategyConfigException(XmlNode n):base(n) { }
		public StrategyConfigException(System.String message):base(message) { }
		public StrategyConfigException(System.String message, XmlNode n):base(message, n) { }
		public StrategyConfigException(System.String message, System.Exception cause):base(message, cause) { }
		public StrategyConfigException(System.String message, System.Exception cause, XmlNode n):base(message, cause, n) { }
	}
}
