/*
 * Holds the package name and an error-text manager built from it together with the security
 * package's error texts.
 */
using BrileRix.Util.Text;
namespace BrileRix.Security.PRP
{
	public class Package
	{
		public const string NAME = "com.brilerix.security.prp";
		public static readonly TextManager Errors;

		static Package()
		{
			Errors = TextManager.GetTextManager(NAME, "Error", BrileRix.Security.Package.Errors, typeof(Package));
		}
	}
}
