/*
 * Creates once, in the static constructor, the shared Error text manager for the
 * com.brilerix.common name, which other code reaches through Package.Errors.
 */
using BrileRix.Util.Text;

namespace BrileRix.Common
{
/// <summary>
/// Error texts for BrileRix.Common, chained to BrileRix.Util.TopLevel.Package.Errors.
/// </summary>
public class Package
{
  public const string       NAME = "com.brilerix.common";
  public static readonly TextManager Errors;

  static Package()
  {
    Errors = TextManager.GetTextManager
               ("com.brilerix.common",
                "Error",
                BrileRix.Util.TopLevel.Package.Errors,
                typeof(Package));
  }
}
}
