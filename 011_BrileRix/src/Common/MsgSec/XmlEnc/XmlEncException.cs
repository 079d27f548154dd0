namespace BrileRix.Common.MsgSec.XmlEnc
{
	/// <summary>
	/// Marks the exceptions of XML Encryption (configuration and runtime), so that callers can
	/// tell them from other failures.
	/// </summary>
	public interface XmlEncException
	{
	}
}
