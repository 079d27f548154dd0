namespace BrileRix.AgentSec.MsgSec.XMLDSig
{
	using BrileRix.AgentNS;
	using BrileRix.Common.MsgSec.XmlDSig;
	using BrileRix.Framework.Util;

	/// <summary>
	/// Signs elements and attachments of an action's message.
	/// </summary>
	public interface SigBuilder
	{
		/// <summary>
		/// Performs bottom-up signing of the given action, using action.msg.soap, elems2sign (a
		/// list of xmlelements) and attachs2sign (a list of framework.activation.DataHandler and
		/// another string).
		/// Attachments are specified by their contentId.
		/// Zero sized sets to be signed may be specified.
		/// SignatureParameters sigParams specifies the key to be used, and the canonicalization parameter name used.
		/// </summary>
		Action.Result Sign(Context ctx, Action action, string docName, IJSet elems2sign, IJSet attachs2sign, SignatureParameters sigParams, string sigRefId);
	}
}
