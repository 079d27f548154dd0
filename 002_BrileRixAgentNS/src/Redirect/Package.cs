using System;
using BrileRix.Util;
using BrileRix.Util.Text;

namespace BrileRix.AgentNS.Redirect
{
 /**
  * Package information for redirect-specific classes that form the
  * Web Services Redirection Facility.
  *
  * @version $Date: 2003-11-03 13:23:36 -0800 (Mon, 03 Nov 2003) $, $Revision: 47010 $
 */
 public class Package
 {
  /// <summary>
  /// This name is also the lookup key for this package's error text, so changing it changes which
  /// resources are found.
  /// </summary>
  public const String NAME =
   "com.brilerix.agent.redirect";
  /// <summary>
  /// Messages not found under this package fall back to the agent package's error text.
  /// </summary>
  public static TextManager Errors =
   TextManager.GetTextManager(NAME,
                              "Error",
                              AgentNS.Package.Errors,
                              typeof (Package));
 }
}
