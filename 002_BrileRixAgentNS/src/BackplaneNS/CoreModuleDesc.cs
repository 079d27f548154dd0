/*
 * Lets the module manager's description of this module handle subphases elements in the amf
 * namespace by passing them to the backplane's ReadSubphases; every other element goes to the base
 * class.
 */
using BrileRix.Logging;
using BrileRix.Modman;
using BrileRix.Modman.Model;
using BrileRix.Util.Text;
using BrileRix.Xmlaccess.Utils;

namespace BrileRix.AgentNS.BackplaneNS
{
public class CoreModuleDesc : ModuleDesc
{
   private static readonly string CLASS_NAME    = "com.brilerix.agent.backplane" + ".CoreModuleDesc";
   private static readonly Logger Logger        = Logger.GetLogger(CLASS_NAME);
   private static readonly TextManager TxtMgr   = Package.Errors;


   // Public instance methods.

protected internal override bool HandleElement(System.Xml.XmlElement el, ErrorList errs)
{
   if (BrileRix.Xmlaccess.Xml.DOM.IsNodeNamed(el, "http://namespace.brilerix.com/amf", "subphases"))
   {
      ModmanBackplane bp = GetLoader().GetBackplane();
      // A subphases element still counts as handled when the backplane is not a StandardBackplane;
      // it is then dropped, not passed to the base class.
      if (bp is StandardBackplane)
         ((StandardBackplane)bp).ReadSubphases(el, errs, this);
      return true;
   }
   else
      return base.HandleElement(el, errs);
}
}
}
