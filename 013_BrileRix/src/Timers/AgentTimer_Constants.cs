/*
 * String names for the timer operations: request, alert, virtual clock set, listing, cancel and
 * status.
 */
using System;

namespace BrileRix.Timers
{
public abstract class AgentTimer_Constants

{
  public const String TIMER_REQUEST_OPERATION = "timerRequest";
  public const String TIMER_ALERT_OPERATION = "timerAlert";
  public const String TIMER_CLOCKSET_OPERATION = "timerVirtualClockSet";
  public const String TIMER_GET_OPERATION = "getTimers";
  public const String TIMER_CANCEL_OPERATION = "timerCancel";
  public const String TIMER_STATUS_OPERATION = "timerStatus";
}
}
