using BrileRix.Security.PIP;
using BrileRix.Util.Text;

namespace BrileRix.Security.PIP.AP4Test
{
    /// <summary>Documentation for the class <code>Package</code>. This class collects
    /// all BrileRix.Security.PIP.AP4Test names under one class so that they
    /// may be inherited by other classes.
    /// 
    /// @version   2.7
    ///
    /// </summary>
    public class Package
    {
        public const string NAME = "com.brilerix.security.pip.ap4test";

        /// <summary>
        /// The parent is PIP.Package.Errors, so this package's texts are tried first and the PIP
        /// texts next.
        /// </summary>
        public static readonly TextManager Errors = TextManager.GetTextManager(NAME, "Error", PIP.Package.Errors, typeof(Package));
    }
}
