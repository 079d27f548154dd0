/*
 * Holds counts and timestamps for alerts, action faults and missed alerts. Clone copies each field
 * into a new instance.
 */
using System;

using BrileRix.Framework;
using BrileRix.Framework.Util;

namespace BrileRix.Timers
{
class Diags: ICloneable
{
  public int MNumAlerts;
  public JDate MLastAlert;
  public JDate MNextAlert;

  public int MNumActionFaults;
  public JDate MLastFaultTime;

  public int MNumMissedAlerts;
  public long MLastMissedAlert;

  public virtual Object Clone()
  {
    Diags cloned = new Diags();
    cloned.MNumAlerts = MNumAlerts;
    cloned.MLastAlert = MLastAlert;
    cloned.MNumActionFaults = MNumActionFaults;
    cloned.MLastFaultTime = MLastFaultTime;
    cloned.MNumMissedAlerts = MNumMissedAlerts;
    cloned.MLastMissedAlert = MLastMissedAlert;
    cloned.MNextAlert = MNextAlert;
    return cloned;
  }

  public Diags()
  {
    _AP_Init();
  }

  /// <summary>
  /// Only the counters are set here, each to zero. The date fields keep their defaults.
  /// </summary>
  private void _AP_Init()
  {
    MNumAlerts = 0;
    MNumActionFaults = 0;
    MNumMissedAlerts = 0;
  }
}
}
