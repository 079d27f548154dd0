/*
 * Adapts a DelayedCallback to timer alerts. An alert only stores the context it arrived with, and
 * a later Run hands that context to the callback. GenerateId numbers ids from one static counter
 * shared by all instances.
 */
using System;

using BrileRix.AgentNS;
using BrileRix.Framework;
using BrileRix.Framework.Lang;
using BrileRix.Framework.Util;
using BrileRix.Logging;

namespace BrileRix.Timers
{
public class DelayedCallbackHelper: Object, ContextTimerAlert, TimerAlert, IRunnable
{
  private static Logger
  SLogger = Logger.GetLogger("com.brilerix.agent.timers.DelayedCallbackHelper");

  private DelayedCallback MCallbackObj;
  private BrileRix.AgentNS.Context MContext;

  private static int SGeneratedCount = 0;
  private static Object SGeneratedLock = new Object();

  internal DelayedCallbackHelper(DelayedCallback dcb)
  {
    MCallbackObj = dcb;
    MContext = null;
  }

  public static String GenerateId()
  {
    int count;
    // The lock keeps concurrent callers from receiving the same count.
    lock (SGeneratedLock)
    {
      count = SGeneratedCount++;
    }

    return "delayedCallback" + JInteger.ToString(count);
  }

  public virtual int TimerAlert(String timerId, JDate scheduledTime)
  {
    return (TimerAlert(timerId, scheduledTime, null));
  }

  public virtual int TimerAlert(String timerId,
                                JDate scheduledTime,
                                BrileRix.AgentNS.Context ctx)
  {
    bool fineLoggable = SLogger.IsLoggable(Level.FINER);

    if (fineLoggable)
    {
      SLogger.Finer(timerId + " delayed callback timer alert");
    }

    // The two-argument overload passes null here, so the next Run calls back with a null context.
    MContext = ctx;

    return 1;
  }

  public virtual void Run()
  {
    MCallbackObj.Call(MContext);
  }
}
}
