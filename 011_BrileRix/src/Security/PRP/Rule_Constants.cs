/*
 * Two rule condition values: necessary is 0 and sufficient is 100.
 */
namespace BrileRix.Security.PRP
{
	public abstract class Rule_Constants
	{
		public const int COND_NECESSARY = 0;
		public const int COND_SUFFICIENT = 100;
	}
}
