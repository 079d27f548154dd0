using BrileRix.Util.Text;

namespace BrileRix.Xmlaccess
{
    /// <summary>
    /// The package class for this package
    /// </summary>
    public class Package
    {
        /// <summary>
        /// The package name
        /// </summary>
        public const string NAME = "com.brilerix.util.xmlaccess";

        /// <summary>
        /// The Errors text manager
        /// </summary>
        public static readonly BrileRix.Util.Text.TextManager Errors =
            BrileRix.Util.Text.TextManager.GetTextManager(NAME, "Error",
                                                       BrileRix.Util.Package.Errors,
                                                       typeof(Package));
    }
}
