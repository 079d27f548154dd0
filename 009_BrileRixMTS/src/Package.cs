using BrileRix.Util.Text;

namespace BrileRix.MTS {
/**
 * The <code>BrileRix mts</code> package.
 */
public class Package {
    /** The name of this package. */
    public const string NAME = "com.brilerix.agent.mts";

    /** Provides localized Strings for error messages.
     */
    public static readonly TextManager Errors =
	TextManager.GetTextManager(NAME,
				   "Error",
				   BrileRix.AgentNS.Package.Errors,
				   typeof(Package));
}
}
