/*
 * Holds the package name used as a logger prefix and the package's error TextManager.
 */
using BrileRix.Util.Text;
namespace BrileRix.Modman
{
	public class Package
	{
		public const string NAME = "com.brilerix.modman";
        
        	public static readonly TextManager Errors = TextManager.GetTextManager(NAME, "Error", BrileRix.Util.TopLevel.Package.Errors, typeof(Package));
        
	}
}
