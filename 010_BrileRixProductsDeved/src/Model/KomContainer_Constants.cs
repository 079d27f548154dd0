/*
 * Bit flags for choosing which model levels to dump; DUMP_ALL is 2 | 4 | 8 = 14.
 */
namespace BrileRix.Products.Deved.Model
{
    public  abstract class KomContainer_Constants
	{		
		public const int DUMP_DEPLOYMENTS = 2;
		public const int DUMP_WEB_SERVICES = 4;
		public const int DUMP_OPERATIONS = 8;
		public const int DUMP_ALL = DUMP_DEPLOYMENTS | DUMP_WEB_SERVICES | DUMP_OPERATIONS;
	}
}
