/*
 * An exception for policy-store configuration errors that can carry the XML node at fault, so the
 * caller can point to the offending element. The constructors cover message and cause
 * combinations, each with or without a node.
 */
namespace BrileRix.AgentSec.Authz
{
	using System.Xml;
	using RuntimeExceptionWithCause = BrileRix.Util.RuntimeExceptionWithCause;

	[System.Serializable]
	public class PRPUsageConfigException : BrileRix.Util.RuntimeExceptionWithCause
	{
		private System.Exception Cause;
		/// <summary>
		/// Stays null unless a constructor that takes a node was used.
		/// </summary>
		private System.Xml.XmlNode BadNode = null;

		public PRPUsageConfigException()
		{
			Cause = this;
		}

		public PRPUsageConfigException(XmlNode n)
		{
			Cause = this;
			BadNode = n;
		}

		public PRPUsageConfigException(string message) : base(message)
		{
			Cause = this;
		}

		public PRPUsageConfigException(string message, XmlNode n) : base(message)
		{
			Cause = this;
			BadNode = n;
		}

		public PRPUsageConfigException(string message, System.Exception cause) : base(message, cause)
		{
			Cause = this;
		}

		public PRPUsageConfigException(string message, System.Exception cause, XmlNode n) : base(message, cause)
		{
			Cause = this;
			BadNode = n;
		}

		public virtual XmlNode GetBadNode()
		{
			return BadNode;
		}
	}
}
