/*
 * Declares an internal class whose constructor takes no arguments and does nothing.
 */
using BrileRix.Xmlaccess;
namespace BrileRix.AgentNS.BackplaneNS
{
	internal class PatternWebService
	{
		internal PatternWebService()
		{
		}
	}
}
