/*
 * Holds the package name and the error TextManager built from it and from the parent backplane
 * package's Errors.
 */
using BrileRix.AgentNS.BackplaneNS;
using BrileRix.Util.Text;

namespace BrileRix.AgentNS.BackplaneNS.Messaging
{
    public class Package
    {
        public const string NAME = "com.brilerix.agent.backplane.messaging";

        public static TextManager Errors = TextManager.GetTextManager(NAME, 
            "Error", BrileRix.AgentNS.BackplaneNS.Package.Errors, 
            typeof(Package));
    }
}
