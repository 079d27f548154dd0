/*
 * Status codes for PRP results: OK is 1 and ERROR is 2.
 */
using BrileRix.Xmlaccess.Xml;

namespace BrileRix.Security.PRP
{
	public abstract class PRPStatus_Constants
	{
		public const int OK = 1;
		public const int ERROR = OK + 1;
	}
}
