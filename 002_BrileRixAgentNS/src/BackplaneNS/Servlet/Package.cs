/*
 * Supplies the error text manager for this namespace, built from NAME, the "Error" bundle and the
 * parent namespace's error texts.
 */
using BrileRix.Util.Text;

namespace BrileRix.AgentNS.BackplaneNS.Servlet {

    public class Package {
        public const string NAME = "com.brilerix.agent.backplane.servlet";

        public static readonly TextManager Errors;

        static Package()
        {
          Errors = TextManager.GetTextManager (Package.NAME, "Error", BrileRix.AgentNS.BackplaneNS.Package.Errors, typeof(
            Package));
        }
    }

}
