using BrileRix.Util.Text;
using BrileRix.Util.TopLevel;

namespace BrileRix.Security
{
    /// <summary>Documentation for the class <c>BrileRix.Security.Package</c>. This class collects
    /// all BrileRix.Security names under one class so that they
    /// may be inherited by other classes.
    /// 
    /// <version>   2.2 </version>
    ///
    /// </summary>
    public class Package
    {
        public const string NAME = "com.brilerix.security";

        /// <summary>
        /// Text lookups that miss in this package fall back to the top-level Package.Errors passed
        /// as parent.
        /// </summary>
        public static readonly TextManager Errors = TextManager.GetTextManager(NAME, "Error", BrileRix.Util.TopLevel.Package.Errors, typeof(Package));
    }
}
