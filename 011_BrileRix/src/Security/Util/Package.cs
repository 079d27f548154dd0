/*
 * Supplies this namespace's name and its error TextManager, chained to Security.Package.Errors.
 */
namespace BrileRix.Security.Util
{
	using BrileRix.Util.Text;

	public class Package
	{
		public Package()
		{
		}
		public const string NAME = "com.brilerix.security.util";
		public static readonly TextManager Errors = TextManager.GetTextManager(NAME, "Error", Security.Package.Errors, typeof(Package));
	}
}
