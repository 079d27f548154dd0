/*
 * Signals an invalid trust model configuration. Each of the six constructors passes its message,
 * cause and XML node unchanged to the ConfigException base, so a caller can point at the element
 * that failed, as the factory and TrustModelIDs do.
 */
using System;
using BrileRix.Framework.Misc;

namespace BrileRix.Common.Trust
{

	/// <summary>
	/// Thrown when the configuration of a trust model is invalid.
	/// </summary>
	[Serializable]
	public class TrustModelConfigException : BrileRix.Util.ConfigException, TrustModelException, JThrowableWithCauseIntf
	{
		public TrustModelConfigException():base()
		{
		}
		public TrustModelConfigException(System.Xml.XmlNode n):base(n)
		{
		}

		public TrustModelConfigException(string message):base(message)
		{
		}
		public TrustModelConfigException(string message, System.Xml.XmlNode n):base(message, n)
		{
		}

		public TrustModelConfigException(string message, System.Exception cause):base(message, cause)
		{
		}
		public TrustModelConfigException(string message, System.Exception cause, System.Xml.XmlNode n):base(message, cause, n)
		{
		}
	}

}
