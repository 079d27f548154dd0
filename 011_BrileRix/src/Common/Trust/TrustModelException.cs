namespace BrileRix.Common.Trust
{
	/// <summary>
	/// Marks the exceptions raised by a trust model.
	/// </summary>
	public interface TrustModelException
	{
	}
}
