using System;

using BrileRix.Framework;
using BrileRix.Framework.Lang;
using BrileRix.Framework.Util;
using BrileRix.Logging;

namespace BrileRix.Timers
{
/// <summary>
/// Keeps the ascending list of expected alert times for one virtual clock, plus the scheduled and
/// real time of the latest alert; MOrderedTimes also serves as the lock.
/// </summary>
public class AlertTimesTracker
{
  private const String PACKAGE_NAME = "com.brilerix.agent.timers";
  private const String CLASS_LOCAL = "AlertTimesTracker";
  private static readonly String CLASS_NAME = PACKAGE_NAME + "." + CLASS_LOCAL;
  private static Logger SLogger = Logger.GetLogger(CLASS_NAME);

  private JDate MLastAlertTime = new JDate(0);
  private JDate MLastAlertRealTime = new JDate(0);

  private JLinkedList MOrderedTimes = new JLinkedList();

  public AlertTimesTracker(IJList requests, JDate prevAlertTime)
  {
    // prevAlertTime = Time at which alert happened for whichever
    //    timer called it, which has this virtual clock.  May
    //    or may not be the same as what it should be as the
    //    latest on any of the timers for this virtual clock,
    //    so we need to check against what the expected value is.
    bool fineLoggable = SLogger.IsLoggable(Level.FINER);

    // Offset of the request whose last scheduled time is latest; it converts that virtual time to
    // real time below.
    long virtOffs = 0;
    IJIterator iter =
      ((IJCollection) requests).Iterator();
    while (iter.HasNext())
    {
      TimerRequest req = (TimerRequest) iter.Next();
      JDate time = req.StartTime();

      AddOneTime(time, null);

      long lastSchedTime = 0;
      long offs = 0;
      // An interval of -1 marks a one-shot request, whose last alert is taken as the caller's
      // prevAlertTime.
      if (req.Interval() != -1)
      {
        lastSchedTime = req.CalcPrevSchedTime(time.GetTime());
        offs = req.GetVirtOffs();
      }
      else
      {
        lastSchedTime = prevAlertTime.GetTime();
      }

      if (lastSchedTime > MLastAlertTime.GetTime())
      {
        MLastAlertTime.SetTime(lastSchedTime);
        virtOffs = offs;
      }
    }

    // Example: last scheduled time 10000 with offset 3000 gives a real time of 7000.
    MLastAlertRealTime.SetTime(MLastAlertTime.GetTime() - virtOffs);

    if (fineLoggable)
    {
      // GetFirst assumes at least one request was supplied.
      SLogger.Log(Level.FINER, "tracker create last alert: {0} next alert: {1}",
                  new Object[] { MLastAlertTime.ToString(),
                                 MOrderedTimes.GetFirst().ToString() });
      SLogger.Log(Level.FINER, "tracker last alert real time {0}",
                  MLastAlertRealTime.ToString());
    }
  }

  /// <summary>
  /// Inserts newTime in ascending order; equal times go after existing ones. useIter lets the
  /// caller resume from an iterator already positioned in the list.
  /// </summary>
  private void AddOneTime(JDate newTime, IJListIterator useIter)
  {
    // This is better done by a mapping from JDate->JLong which
    //   won't hold add'l references to the JDate objects and
    //   then can be sorted, but java1.1 doesn't have such a
    //   mapping, except with the use of seemingly-deprecated
    //   functions (the latter ones in the Hashtable class).
    // A caller's iterator would be spoilt by this append; the fallback below appends instead.
    if (useIter == null && (MOrderedTimes.Size() == 0 ||
        ((JDate) MOrderedTimes.GetLast()).CompareTo(newTime) < 0))
    {
      MOrderedTimes.AddLast(newTime);
      return;
    }

    IJListIterator iter = (useIter == null) ? MOrderedTimes.ListIterator()
                          : useIter;
    while (iter.HasNext())
    {
      JDate oldTime = (JDate) MOrderedTimes.Get(iter.NextIndex());
      if (newTime.CompareTo(oldTime) < 0)
      {
        // insert here
        iter.Add(newTime);
        break;
      }
      iter.Next();
    }

    // Falls back to appending when the scan did not insert newTime, checked by reference.
    if (!iter.HasPrevious() ||
        (iter.Previous() != (Object) newTime))
    {
      MOrderedTimes.AddLast(newTime);
    }

  }

  /// <summary>
  /// calculate interval between expected time for next scheduled timer.
  /// </summary>
  /// <returns>
  /// next scheduled time minus the actual time of the most recent alert for
  ///   this virtual clock or an "infinity" value if no timers
  ///   are still registered for this virtual clock.
  /// </returns>
  public virtual long GetExpectedIntrvl()
  {
    // Placeholder "infinity" value, overwritten whenever the list has a first entry.
    long intrvl = BrileRix.Timerutil.TimerConsts.NEVER_MILLIS;
    lock (MOrderedTimes)
    {
      JDate exp = (JDate) MOrderedTimes.GetFirst();
      // Example: next expected 5000, last alert 4200 gives 800.
      intrvl = exp.GetTime() - MLastAlertTime.GetTime();
    }

    return intrvl;
  }

  public virtual long GetLastAlertTimeMs()
  {
    lock (MOrderedTimes)
    {
      return MLastAlertTime.GetTime();
    }
  }

  public virtual JDate GetExpectedTime()
  {
    JDate exp = null;
    lock (MOrderedTimes)
    {
      exp = (JDate) MOrderedTimes.GetFirst();
    }

    return exp;
  }

  public virtual long GetLastAlertRealTime()
  {
    long lart;
    lock (MOrderedTimes)
    {
      lart = MLastAlertRealTime.GetTime();
    }

    return lart;
  }

  /// <summary>
  /// Records an alert scheduled at schedTime and replaces that time with nextTime in the ordered
  /// list.
  /// </summary>
  public virtual void AlertArrival(JDate schedTime, JDate nextTime)
  {
    bool fineLoggable = SLogger.IsLoggable(Level.FINER);
    long nowreal = JSystem.CurrentTimeMillis();

    // Remove and update next occurrence for given sched time
    //   update track of when last occurred

    //   If expected time not there, that is major problem,
    //     we expected to have called this method then
    // note: this action is going to delay the return of the
    //   jtimer thread
    if (fineLoggable)
    {
      SLogger.Log(Level.FINER, "tracker alert arrival, sched: {0} next: {1}",
                  new Object[] { schedTime.ToString(), nextTime.ToString() });
    }
    
    bool ok = true;
    lock (MOrderedTimes)
    {
      MLastAlertTime.SetTime(schedTime.GetTime());
      MLastAlertRealTime.SetTime(nowreal);
      // With a single timer its slot is simply overwritten, whatever schedTime is.
      if (MOrderedTimes.Size() == 1)
      {
        MOrderedTimes.Set(0, nextTime);
      }
      else if (((JDate) MOrderedTimes.GetFirst()).CompareTo(schedTime) == 0)
      {
        MOrderedTimes.RemoveFirst();
        AddOneTime(nextTime, null);
      }
      else
      {
        ok = false;
        SLogger.Severe("alert times arriving out of order");
        // Out-of-order arrival: searches for the matching entry and reinserts from that position.
        IJListIterator iter =
          MOrderedTimes.ListIterator();
        while (iter.HasNext())
        {
          JDate time = (JDate) iter.Next();
          if (time.CompareTo(schedTime) == 0)
          {
            iter.Remove();
            AddOneTime(nextTime, iter);
            ok = true;
            break;
          }
        }
      }
    }

    if (!ok)
    {
      SLogger.Severe("alert time not found in alert time tracker");
    }
  }
}
}
