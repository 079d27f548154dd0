using System;
using BrileRix.Util;
using BrileRix.Xmlaccess.Utils;

namespace BrileRix.AgentNS.Redirect
{
 /**
  * SyntheticForwardAction represents an action which always 'fails',
  * in the sense that whenever it is executed, it will mark
  * the current message being processed as 'Faulted'.
  *
  * <p>SyntheticForwardAction is most useful as a side effect
  * of ImplicitForwardAction processing -- when we are trying
  * to redirect an implicit send, but we can't figure out how,
  * we need to stop processing the forward and return a fault
  * instead.</p>
  *
  * @version $Date: 2003-11-06 12:09:04 -0800 (Thu, 06 Nov 2003) $, $Revision: 47187 $
  */
 public class SyntheticForwardAction :Action
 {

  /// <summary>
  /// This holds the fault message text given at construction; it is never null.
  /// </summary>
  private String ProcessingFault;

  /**
   * Constructor.
   *
   * @param newConf the configuration being processed.
   * @param name a name for this action
   * @param faultToThrow the fault message to report when this
   * action is notified.
   * @param alwaysRun See Action.Action.
   * @exception ArgumentException if faultToThrow is null.
   */
  public SyntheticForwardAction(AgentConfig newConf,
                                String name,
                                String faultToThrow,
                                bool alwaysRun)
      : base(name, alwaysRun)
   {
    // The configuration is accepted only to keep the constructor shape of the other actions.
    Assert.UnusedArg(newConf);
    if(faultToThrow == null)
     {
      // Rejecting null here ensures every notification reports a fault that carries a message.
      throw (new ArgumentException("Synthetic forward action must not have " +
                                   "a null message"));
     }
    ProcessingFault = faultToThrow;
   }
  public override Action.Result Notify(Context ctx)
   {
    // Every notification adds this fault, whatever the context holds.
    return ctx.SetProcessingFault(this,
                                  "Client.InvalidDocument",
                                  ProcessingFault,
                                  null,
                                  null);
   }
  public override String GetSynopsis()
   {
    // This fixed text does not include the fault message.
    return ("create processing fault");
   }
 }
}
