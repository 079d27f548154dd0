/*
 * Supplies the package name and the shared message texts that the user-information module and its
 * configurator use for logging.
 */
namespace BrileRix.Security.PIP.Default
{
	using BrileRix.Util.Text;

	/// <summary>Package-wide name and message texts.</summary>
	public class Package
	{
		public const string NAME = "com.brilerix.security.pip.j2ee";

		public static readonly TextManager Errors
			= TextManager.GetTextManager(NAME, "Error", BrileRix.Security.PIP.Package.Errors, typeof(Package));
	}
}
