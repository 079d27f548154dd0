/*
 * Names the package and, in the static constructor, sets up the text manager for its error
 * messages.
 */
using BrileRix.Util.Text;

namespace BrileRix.Common.MsgSec
{
public class Package
{
  public const string       NAME = "com.brilerix.common.msgsec";
  public static readonly TextManager Errors;

  static Package()
  {
    Errors = TextManager.GetTextManager
               (NAME,
                "Error",
                BrileRix.Common.Package.Errors,
                typeof(Package));
  }
}
}
