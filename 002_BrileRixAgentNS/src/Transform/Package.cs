/*
 * Holds this package's name and a shared TextManager for its error messages, built once with the
 * agent-level Package.Errors passed in.
 */
using BrileRix.Util.Text;

namespace BrileRix.AgentNS.Transform {

    public class Package {
        public const string NAME = "com.brilerix.agent.transform";
        public static readonly TextManager Errors;

        static Package () {
            Errors = TextManager.GetTextManager  (NAME, "Error", BrileRix.AgentNS.Package.Errors, typeof (Package));
        }
    }
}
