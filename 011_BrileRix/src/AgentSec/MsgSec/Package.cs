using BrileRix.Util.Text;
namespace BrileRix.AgentSec.MsgSec
{
  /// <summary>
  /// Reprsents the MsgSec package.  This class has become necessary
  /// because a bug in the current version of the brilerix.util.text package.
  /// This class will become obsolete once the brilerix.util.text package
  /// is updated
  /// </summary>
  public class Package
  {
    /// <summary>
    /// Name of the package.
    /// </summary>
    public const string NAME = "com.brilerix.agent.msgsec";

    /// <summary>
    /// Error texts for this package, falling back to the agent package's texts.
    /// </summary>
    public static readonly TextManager Errors = null;

      static Package()
      {
	Errors = TextManager.GetTextManager(NAME, "Error",BrileRix.AgentNS.Package.Errors, typeof(Package));
      }
  }
}
