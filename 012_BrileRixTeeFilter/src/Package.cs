/*
 * Holds the package name and its error text manager, chained to the top-level package's errors.
 */
using System;
using BrileRix.Util.Text;

namespace BrileRix.TeeFilter {
  public class Package {
    public const String NAME = "com.brilerix.teefilter";
    public static readonly TextManager Errors =
      TextManager.GetTextManager(NAME,"Error", 
				 BrileRix.Util.TopLevel.Package.Errors,
				 typeof(Package));
  }
}
