/*
 * Wraps one attachment object for coverage checks. IsCoveredBy just asks the given coverer whether
 * it covers this holder.
 */
namespace BrileRix.AgentSec.MsgSec {
public class AttachmentHolder
{
    private System.Object Attachment;

    public AttachmentHolder( System.Object attachment )
    {
		_AP_Init();
		Attachment = attachment;
    }

    public virtual System.Object GetAttachment( )
    {
	return Attachment;
    }

    public virtual bool IsCoveredBy( BrileRix.AgentSec.MsgSec.NodeAndAttachmentCoverer nc )
    {
	return ( nc.Covers( this ) );

    }
	private void _AP_Init() {
		Attachment = null;
	}
}
}
