using BrileRix.Framework.Util;
using BrileRix.Util;
using BrileRix.Util.Text;

namespace BrileRix.Modman.Model
{
  /**
   * The <code>BrileRix.Modman.Model</code> package.  These classes model two interrelated things:
   * <p>
   * <ul>
   * <li><p>
   * A <code>{@link ModuleDesc ModuleDesc}</code> is a description of a module, how it
   * relates to other modules.  This is used in a server or as a
   * development tool when distributing software.  Essentially, this
   * encapsulates a description of capabilities and dependencies of
   * a module and is thus crucial to adapting to version changes and
   * distribution problems that may occur between different "pieces"
   * of software in the enterprise.</p>
   * </li>
   * <li><p>
   * A <code>{@link SystemModel SystemModel}</code> is the overall system of modules,
   * the "filler" for a <code>{@link ModuleDesc ModuleDesc}</code> if you will.
   * This is generally encapsulated in an "Adapter" that is a
   * "smart facade" to the overall mechanism for resolving
   * dependencies for a server or development deployment.
   * </li></ul></p>
   *
   * @see ModuleDesc
   * @see SystemModel
   */
  public class Package
  {
    /// <summary>
    /// Must match the name used to build the logger name in ModuleDesc, which appends ".ModuleDesc"
    /// to this same string.
    /// </summary>
    public const string NAME = "com.brilerix.modman.model";

    /// <summary>
    /// Error text for this package, falling back to the top-level package's texts; typeof(Package)
    /// identifies the assembly that holds the resources.
    /// </summary>
    public static readonly TextManager Errors = TextManager.GetTextManager(NAME, "Error", BrileRix.Util.TopLevel.Package.Errors, typeof(Package));
  }

}
