/*
 * Holds DEFAULT_LEASE, a shared default lease value of zero.
 */
namespace BrileRix.Security.PRP
{
    public abstract class AccessManager_Constants
    {
        public const int DEFAULT_LEASE = 0;

        protected AccessManager_Constants()
        {
        }
    }
}
