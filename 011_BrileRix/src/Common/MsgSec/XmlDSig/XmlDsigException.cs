namespace BrileRix.Common.MsgSec.XmlDSig
{
	/// <summary>
	/// Marks the exceptions of XML Digital Signature (configuration and runtime), so that callers
	/// can tell them from other failures.
	/// </summary>
	public interface XmlDsigException
	{
	}
}
