/*
 * Supplies the keyed message texts, such as starting-phase and unsupported-alg, that the XmlEnc
 * classes read through Package.Errors. The static constructor builds them once, before first use.
 */
using BrileRix.Util.Text;
using BrileRix.Common.MsgSec;

namespace BrileRix.Common.MsgSec.XmlEnc
{
/// <summary>
/// Error texts for this package, chained to BrileRix.Common.MsgSec.Package.Errors.
/// </summary>
public class Package
{
  public const string       NAME = "com.brilerix.common.msgsec.xmlenc";
  public static readonly TextManager Errors;

  static Package()
  {
    Errors = TextManager.GetTextManager
               (NAME,
                "Error",
                BrileRix.Common.MsgSec.Package.Errors,
                typeof(Package));
  }
}
}
