namespace BrileRix.AgentSec.MsgSec
{
	/// <summary>
	/// Common interface over NodeHolder and AttachmentHolder. Implementers of
	/// NodeHolderCoverage or AttachmentHolderCoverage should have at least one method
	/// returning true for each type of object.
	/// </summary>
	public interface NodeAndAttachmentCoverer
	{
		/// <summary>
		/// Can this object cover (or contain) the destination NodeHolder?
		/// </summary>
		bool Covers(NodeHolder nh);

		/// <summary>
		/// Can this object cover (or contain) the destination AttachmentHolder?
		/// </summary>
		bool Covers(AttachmentHolder ah);
	}
}
