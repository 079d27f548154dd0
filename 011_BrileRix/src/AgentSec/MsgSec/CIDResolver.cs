/*
 * Keeps the current Attachments collection, set at construction and replaceable through
 * SetAttachments.
 */
using BrileRix.Wsutility.Wsclient;

namespace BrileRix.AgentSec.MsgSec {
public class CIDResolver {

    internal Attachments M_attachments;

    public CIDResolver( Attachments currentAttachments ) {
	M_attachments = currentAttachments;
    }

    public virtual void SetAttachments( Attachments newAttachments ) {
	M_attachments = newAttachments;
    }
}
}
