/*
 * Message-security provider that supplies signature verifiers, signers and ID resolvers.
 */
namespace BrileRix.AgentSec.MsgSec.XMLDSig
{
	using System.Xml;

	public interface DigSigProvider : MsgSecProvider
	{
		SigHolder GetSignatureVerifier(XmlElement node);
		SigBuilder GetSigner();
		SigIDResolver GetIDResolver();
	}
}
