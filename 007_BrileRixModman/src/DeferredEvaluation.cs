/*
 * Declares one Evaluate step that receives an ErrorList.
 */
using BrileRix.Xmlaccess.Utils;
namespace BrileRix.Modman
{
	public interface DeferredEvaluation
	{
        
        
		void Evaluate( ErrorList errs);
        
        
	}
}
