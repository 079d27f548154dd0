using BrileRix.Framework.Util;
using BrileRix.Util.Text;

namespace BrileRix.Util.TopLevel
{
  // Must be PUBLIC for code that references these messages.

  public class	Package
  {
    /// <summary>
    /// Root name passed to the text manager that loads the Error messages.
    /// </summary>
    public  const string    NAME    = "com.brilerix";

    public  static readonly TextManager Errors = TextManager.GetRootTextManager( NAME, "Error",    typeof( Package ) );
    
  }
}
