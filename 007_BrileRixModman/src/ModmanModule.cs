/*
 * Declares module lifecycle callbacks, each receiving the backplane: initialize, complete,
 * destroy.
 */
namespace BrileRix.Modman
{
	public interface ModmanModule
	{
		void Initialize( ModmanBackplane bp);
		void InitializationComplete( ModmanBackplane bp);
		void Destroy( ModmanBackplane bp);
	}
}
