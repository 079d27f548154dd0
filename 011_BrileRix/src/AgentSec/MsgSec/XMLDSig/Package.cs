/*
 * Holds the package name used for logger names, and an error-text manager for this package that is
 * built on the parent message-security package's texts.
 */
using TextManager = BrileRix.Util.Text.TextManager;
using AgentMsgSecPackage = BrileRix.AgentSec.MsgSec.Package;

namespace BrileRix.AgentSec.MsgSec.XMLDSig
{
    public class Package
    {
        public const string NAME = "com.brilerix.agent.msgsec.xmldsig"; // package name
        
        public static readonly TextManager Errors;

        static Package()
        {
            Errors = TextManager.GetTextManager(NAME, "Error", AgentMsgSecPackage.Errors, typeof(Package));
        }
    }//end class Package
}
