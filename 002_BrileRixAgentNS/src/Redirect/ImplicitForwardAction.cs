using System;

using BrileRix.Util;
using BrileRix.Framework;
using BrileRix.Logging;

using BrileRix.Util.Text;
using BrileRix.Xmlaccess.Utils;
using BrileRix.Xmlaccess.Xml;
using BrileRix.DOM;

using BrileRix.Wsutility.Wsdl;
using BrileRix.Wsutility.WsClientFacade;

using System.Xml.Xsl;

using BrileRix.AgentNS.Transform;

namespace BrileRix.AgentNS.Redirect
{
 /**
  * A higher level implementation slant on RedirectAction.
  * <p>Ideally this would not exist. Unfortunately, there is
  * one thing that RedirectAction does that we need to avoid for
  * an implicit redirect -- it looks to the configuration for setting or resolving
  * forward-related objects (e.g., the target, any
  * authentication credentials, or a session object). An implicit
  * redirect, however, needs to use the forward object
  * we construct that is 'virtually preconfigured' according
  * to the WSDL document it understands.</p>
  *
  * @version $Date: 2003-11-06 12:09:04 -0800 (Thu, 06 Nov 2003) $, $Revision: 47187 $
  */

 public class ImplicitForwardAction : RedirectAction
 {
  private static readonly string CLASS_NAME = "com.brilerix.agent.redirect" + (".ImplicitForwardAction");
  private static Logger Logger = Logger.GetLogger(CLASS_NAME);

  /**
   * Constructor.
   * <p> Since our target is created in a preconfigured state,
   * we signal the WebServiceTarget
   * that we're done with the configure steps.</p>
   *
   * @param newConf the configuration being processed.
   * @param name this action's name.
   * @param service the service to which we'll redirect.
   * @param opExt the operation to call on the service, or null.
   * @param alwaysRun See Action.Action.
   * @see WebServiceTarget#ConfigureImplicitForward
   */

  public ImplicitForwardAction(AgentConfig newConf,
                               String name,
                               WebService service,
                               OperationExtension opExt,
                               bool alwaysRun) : base(newConf, name, alwaysRun)
   {
    // The target is built here rather than read from configuration, so none of the base class's
    // target, credential or session lookup applies to it.
    M_target = new WebServiceTarget();
    M_target.ConfigureImplicitForward(newConf, service, opExt);
    // The configuration is fully specified: force the synthetic
    // target to resolve completely.
    M_target.WsComplete(newConf);

    // A null node gives the default attachment handling, since an implicit forward has no
    // attachments element to read.
    AttachmentControl = new AttachmentControl(newConf, null);

    // The check skips building the argument list when finest logging is off.
    if(Logger.IsLoggable(Level.FINEST)) {
     Logger.Log(Level.FINEST,
                "new implicit redirect to service ''{0}'', operation ''{1}''",
                service.GetName(),
                opExt == null ? "(unspecified)" :
                opExt.GetOperation().GetName() );
    }
   }

  /**
   * Report a processing fault if we don't have a session.
   *
   * <p>We report a fault because if we know we're trying to
   * handle an implicit send, we <b>must</b> call a service
   * that supports it.</p>
   *
   * @param ctx the context for this action
   * @param action the action this method might add a fault to.
   * @return the session object.
   */

  protected internal override HTTPSession GetSessionOrFault(Context ctx,
                                                            Action action)
   {
    HTTPSession session;
    try {

     // A WebServiceTargetException thrown here leaves session null and reports the fault below
     // instead of escaping.
     session = M_target.GetSession(ctx, action);

     // A fault is added only for a legacy target; otherwise a null session is simply returned and
     // the caller decides.
     if((session == null) && M_target.IsLegacy() ) {
      // create a fault
      String synopsis = action == null ?
       "action" : (action.GetSynopsis());
      String text = ("No Session found for non target-based " +
                     Support.ToString(synopsis) + ".");
      // The fault code is passed exactly as written; callers that match on it depend on this
      // spelling.
      ctx.SetProcessingFault(action, "Server.IlegalState",
                             null, text, null);
     }
    } catch(WebServiceTarget.WebServiceTargetException ex) {
     // this will mark the context as bad too.
     if(ctx != null && action != null) {
      // The fault can only be reported when both context and action exist; otherwise the exception
      // is dropped and null returned.
      ex.ReportAsFault(ctx, action);
     }
     session = null;
    }

    return session;
   }

 }
}
