using System;
using System.Threading;

using BrileRix.AgentNS;
using BrileRix.Framework.Lang;
using BrileRix.Framework.Util;
using BrileRix.Logging;
using BrileRix.Timerutil;

namespace BrileRix.Timers
{
/// <summary>
/// Watches the timer service that the configured timers use. After each configuration the timed
/// actions facility hands it the timers of the new configuration (Reconfig). While they use a
/// timer service reached over SOAP, a background thread asks that service every WATCH_PERIOD_MS
/// whether it still holds the requests of each active timer (ACFTimer.CheckRequests); when it has
/// lost any, e.g. after a restart, the requests of the configuration are set again from the current
/// time (Configurer.ResetTimerRequests). The local timer keeps its requests in this process and is
/// not watched.
/// </summary>
public class ServiceWatcher : IRunnable
{
  private const long WATCH_PERIOD_MS = 60000L;

  private static Logger
  SLogger = Logger.GetLogger("com.brilerix.agent.timers.ServiceWatcher");

  private static ServiceWatcher SInstance = null;
  private static Object SInstanceLock = new Object();

  private Object MWatchLock = new Object();
  private TimedActionsFacility.Configurer MConfigurer = null;
  private IJList MTimers = null;
  private Thread MThread = null;

  public static void Initialize(MessagingSystem messSys, TimedActionsFacility facility)
  {
    lock (SInstanceLock)
    {
      if (null == SInstance)
      {
        SInstance = new ServiceWatcher();
      }
    }
  }

  public static ServiceWatcher GetInstance()
  {
    lock (SInstanceLock)
    {
      return SInstance;
    }
  }

  /// <summary>
  /// Watches the given timers of the new configuration from now on, or nothing when the
  /// configuration uses the local timer.
  /// </summary>
  public virtual void Reconfig(AgentConfig newConf, IJList timers)
  {
    TimedActionsFacility.Configurer configurer = (TimedActionsFacility.Configurer)
      newConf.GetFacilityConfig(TimedActionsFacility.FACILITY_NAME);
    bool remote = (null != configurer && null != configurer.GetTimerSvcURL());
    lock (MWatchLock)
    {
      MConfigurer = remote ? configurer : null;
      MTimers = remote ? timers : null;
      if (remote && null == MThread)
      {
        MThread = ThreadSupport.newRunnableThread(this, "timer service watcher");
        MThread.IsBackground = true;
        MThread.Start();
      }
    }
  }

  public virtual void Run()
  {
    while (true)
    {
      TimedActionsFacility.Configurer configurer;
      IJList timers;
      lock (MWatchLock)
      {
        BrileRix.System_Mappings.Object.wait(MWatchLock, WATCH_PERIOD_MS);
        configurer = MConfigurer;
        timers = MTimers;
      }
      if (null != configurer && LostRequests(timers))
      {
        SLogger.Log(Level.WARNING, "timer service {0} lost timer requests, setting them again",
                    configurer.GetTimerSvcURL());
        try
        {
          configurer.ResetTimerRequests();
        }
        catch (AgentTimerException e)
        {
          // A configuration being retired refuses the reset; the next one is watched instead.
          SLogger.Log(Level.FINE, "timer requests not reset: {0}", e.Message);
        }
      }
    }
  }

  /// <summary>
  /// True when the timer service answers that it does not hold a request of an active timer; an
  /// unreachable service is asked again in the next round.
  /// </summary>
  private bool LostRequests(IJList timers)
  {
    try
    {
      for (IJIterator iter = timers.Iterator(); iter.HasNext(); )
      {
        ACFTimer timer = (ACFTimer) iter.Next();
        if (!timer.IsCancelled() && timer.IsActive() && !timer.CheckRequests())
        {
          return true;
        }
      }
    }
    catch (AgentTimerException e)
    {
      SLogger.Log(Level.FINE, "timer service not reachable: {0}", e.Message);
    }
    return false;
  }
}
}
