/*
 * Defines the package name and the error text manager, built with the parent PIP package's
 * manager.
 */
using BrileRix.Util.Text;

namespace BrileRix.Security.PIP.HttpInfo
{
	public class Package
	{
		public const string NAME = "com.brilerix.security.pip.httpinfo";

		public static readonly TextManager Errors =
			TextManager.GetTextManager(
				NAME,
				"Error",
				Security.PIP.Package.Errors,
				typeof(Package));		
	}
}
