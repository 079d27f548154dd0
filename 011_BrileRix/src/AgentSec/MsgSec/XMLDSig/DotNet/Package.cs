/*
 * Names this package and builds its error-text manager, passing the parent XML signature package's
 * Errors and this type to GetTextManager.
 */
namespace BrileRix.AgentSec.MsgSec.XMLDSig.DotNet {
    using BrileRix = global::BrileRix;
    public class Package {
        public const string NAME = "com.brilerix.agent.msgsec.xmldsig.dotnet";
        public static readonly BrileRix.Util.Text.TextManager Errors = BrileRix.Util.Text.TextManager.GetTextManager(NAME, "Error", BrileRix.AgentSec.MsgSec.XMLDSig.Package.Errors, typeof(BrileRix.AgentSec.MsgSec.XMLDSig.DotNet.Package));
    }
}
