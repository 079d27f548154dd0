/*
 * Turns one timer's configuration into scheduled requests on an AgentTimer and runs the configured
 * actions when those requests fire. The constructor reads the actions from the config XML, keyed
 * by config version. It then builds one of three request sets: a single one-time alert, one
 * request per regular repeat, or one cron request that is replaced after each alert. An
 * AlertTimesTracker follows the expected alert times. Alerts come in through TimerAlert, which
 * checks the context's config version and then either runs the actions at once or queues them in
 * time order for Run. A newer timer with matching requests can hand its actions to an older one
 * through UpgradeExisting, and the request list, action map, alert queue and diagnostics use their
 * own objects as locks.
 */
using System;
using System.Xml;
using System.Text;
using BrileRix.Logging;
using BrileRix.Framework.Lang;
using BrileRix.Timerutil;
using BrileRix.Framework.Net;
using BrileRix.Framework.Util;
using Text = BrileRix.Framework.Support;
using BrileRix.AgentNS;
using static BrileRix.Timers.TimedActionsFacility.Configurer;
using BrileRix.Xmlaccess;
using BrileRix.Xmlaccess.Soap;
using BrileRix.Util.Text;
using BrileRix.Xmlaccess.Xml;

namespace BrileRix.Timers
{
    /// <summary>
    /// Implements both alert interfaces and IRunnable: TimerAlert decides whether an alert runs now
    /// or is queued, and Run processes the earliest queued one.
    /// </summary>
    public class ACFTimer : ContextTimerAlert, TimerAlert, IRunnable
    {
        private const string CLASS_LOCAL = "ACFTimer";
        private const string ACTIONS_TAG = "actions";
        private const string ACTIONLIST_TAG = "actionList";

        /// <summary>
        /// Schedule kinds set by GenRequests. NO_SCHED remains when a one-time alert lies before
        /// the clock, and AdjustRequests then builds no replacement for any request.
        /// </summary>
        private const int NO_SCHED = 0;
        private const int CRON_SCHED = 1;
        private const int INTERVAL_SCHED = 2;
        private const int ONE_ALERT_SCHED = 3;

        /// <summary>
        /// Statuses of an alert, compared as plain ints. 0 serves both NO_GEN_ALERT and
        /// ALERT_INVALID_VERS_OOR, and 2 serves both ALERT_INVALID_VERS_UKWN and
        /// ALERT_INVALID_CONF_KEY, so a caller sees only the number.
        /// </summary>
        private const int NO_GEN_ALERT = 0;
        private const int ALERT_INVALID_VERS_OOR = 0;
        private const int ALERT_VALID = 1;
        private const int ALERT_INVALID_VERS_UKWN = 2;
        private const int ALERT_INVALID_CONF_KEY = 2;

        /// <summary>
        /// Base passed to ScheduleUtil.CalcOffset when a cron schedule's pattern offset is
        /// computed.
        /// </summary>
        private const int ABSOLUTE_BASE = 2;
        /// <summary>
        /// Time the code treats as "no further alert": no cron request is built for it, and
        /// IsActive reports false when it is the next expected time.
        /// </summary>
        private const long INFINITY_MS = 253402243200000L;

        /// <summary>
        /// Logger name: a package prefix joined to CLASS_LOCAL with a dot.
        /// </summary>
        private static readonly string CLASS_NAME = Text.ToString("com.brilerix.agent.timers")
            + "." + Text.ToString(CLASS_LOCAL);
        private static Logger SLogger = Logger.GetLogger(CLASS_NAME);
        private static TextManager SErrors = Package.Errors;

        private QName MName;
        private String MDesc;
        /// <summary>
        /// Base id for this timer's AgentTimer requests. Interval requests append a space and an
        /// index; one-time and cron requests use it bare.
        /// </summary>
        private String MAlertId;
        private TimedActionsFacility.Configurer.ScheduleConfig MSched = null;
        /// <summary>
        /// Pattern offset set by DoCronSchedule. It stays 0 for other schedule kinds but is still
        /// passed to CalcNextAlertTime.
        /// </summary>
        private long MSchedOffs = 0;
        private int MSchedType = NO_SCHED;
        private ScheduleDate MOneAlertTime;
        /// <summary>
        /// Requests registered with the AgentTimer. For a cron schedule, index 0 holds the single
        /// current request that ProcessAlert replaces.
        /// </summary>
        private JArrayList MTimerReqs = new JArrayList();
        /// <summary>
        /// Virtual clock minus configuration time, in ms, handed to every request; e.g. a clock of
        /// 1600 and a config time of 1000 give 600.
        /// </summary>
        private long MVirtOffs;
        private bool MCancelled = false;

        private MessagingSystem MMess;
        /// <summary>
        /// Version of the config that built this timer; alerts from older contexts are out of
        /// range.
        /// </summary>
        private long M1stConfigVers;
        /// <summary>
        /// Latest version whose actions this timer holds. UpgradeActions sets it and
        /// VerifyAlertValid reads it, both under the MActionConfigMap lock.
        /// </summary>
        private long MCurConfigVers;
        /// <summary>
        /// Maps a config version (JLong) to its action list. Compile adds the first entry and
        /// UpgradeActions adds later ones.
        /// </summary>
        private JHashMap MActionConfigMap = new JHashMap();
        private bool MDisableUpgrade = false;
        /// <summary>
        /// Alerts waiting for Run, kept in ascending scheduled time by EnqueueAlert.
        /// </summary>
        private JLinkedList MAlerts = new JLinkedList();

        /// <summary>
        /// Stays null until GenRequests creates at least one request; the alert-time getters throw
        /// while it is null.
        /// </summary>
        private AlertTimesTracker MTracker = null;
        private AgentTimer MAgentTimer;
        private readonly BrileRix.Instruments.Counter MAlertCounter;
        /// <summary>
        /// Counters handed out as a copy by GetDiags; every update locks the object itself.
        /// </summary>
        private Diags MDiags = new Diags();
        /// <summary>
        /// When set, a valid alert runs its actions inside TimerAlert instead of being queued for
        /// Run.
        /// </summary>
        private bool MFastTrack = false;

        internal ACFTimer(
                AgentConfig agentConfig,
                TimerConfig timerConf,
                AgentTimer agentTimer,
                TimerAlert handler,
                ScheduleDate confTime,
                ScheduleDate vClock,
                BrileRix.Instruments.Counter alertCounter)
        {
            bool debug = SLogger.IsLoggable(Level.FINE);
            MMess = agentConfig.GetBackplane().GetMessagingSystem();
            M1stConfigVers = agentConfig.GetVersion();
            MCurConfigVers = M1stConfigVers;
            MName = timerConf.GetTimerName();
            // Must be set before GenRequests, which uses it for every request id.
            MAlertId = UniqueID(MName.ToString(), agentConfig);
            MDesc = timerConf.GetTimerDesc();
            MSched = timerConf.GetSchedule();
            MOneAlertTime = timerConf.GetOneAlertTime();
            MAgentTimer = agentTimer;
            // Both the stored offset and the requests use the gap between the virtual clock and
            // the configuration time; e.g. config 1000 and clock 1600 give 600.
            MVirtOffs = vClock.GetTime() - confTime.GetTime();
            MAlertCounter = alertCounter;
            MFastTrack = timerConf.GetFastTrack();
            // Actions are stored under this config's version, the key UpgradeExisting later reads
            // from this timer.
            Compile(agentConfig, timerConf.GetRootNode());
            // The virtual clock, not the configuration time, is the time base here, so a one-time
            // alert earlier than that clock gets no request.
            GenRequests(vClock, handler, vClock.GetTime() - confTime.GetTime());
            if (debug)
                SLogger.Log(Level.FINE, "creation of timer {0} complete ", MName);

        }

        public virtual void SetAgentTimer(AgentTimer agentTimer)
        {
            MAgentTimer = agentTimer;
        }

        public virtual QName GetName()
        {
            return MName;
        }

        public override String ToString()
        {
            return(Text.ToString(MName.ToString()) + ':' + Text.ToString(base.ToString()));
        }

        public virtual long Get1stConfigVers() 
        {
            return M1stConfigVers;
        }

        /// <summary>
        /// With no schedule, the one-time alert time stands in as the start.
        /// </summary>
        public virtual ScheduleDate GetSchedStart()
        {
            return (MSched == null ? MOneAlertTime : MSched.Start());
        }

        public virtual AgentTimer GetAgentTimer() 
        {
            return MAgentTimer;
        }

        public virtual bool IsActive()
        {
            // False before any request exists, or when the next expected time is INFINITY_MS. The
            // && keeps GetNextAlertTime from throwing on a null tracker.
            return (MTracker != null) && 
                        (GetNextAlertTime().GetTime() != INFINITY_MS);
        }

        public virtual bool IsCancelled()
        {
            // Locks on this, the same lock CancelRequests holds while it sets the flag and
            // cancels.
            lock (this) {
            return MCancelled;
            }
        }

        public virtual long GetVirtualOffs() 
        {
            return MVirtOffs;
        }

        protected internal virtual long GetSchedOffs() 
        {
            return MSchedOffs;
        }
        /**
         * If the timer is active, returns the time the last alert was actually received.
         * @throws InvalidOperationException if timer isn't initialized yet.
         **/
        public virtual long GetLastAlertTimeMs()
        {
            if (MTracker == null)
                throw new InvalidOperationException("acf timer not initialized");
            return MTracker.GetLastAlertTimeMs();
        }

        /**
         * If the timer in question is active, this method returns the time of the
         * next alert expected to be delivered. Else it throws an
         * InvalidOperationException.
         **/
        public virtual JDate GetNextAlertTime()
        {
            if (MTracker == null)
                throw new InvalidOperationException("acf timer not initialized");
            return MTracker.GetExpectedTime();
        }

        public virtual long GetAlertInterval()
        {
            if (MTracker == null)
                throw new InvalidOperationException("acf timer not initialized");
            return MTracker.GetExpectedIntrvl();
        }

        public virtual long GetLastAlertRealTime()
        {
            if (MTracker == null)
                throw new InvalidOperationException("acf timer not initialized");
            return MTracker.GetLastAlertRealTime();
        }

        internal virtual Diags GetDiags()
        {
            lock (MDiags) {
                // Returns a copy made under the lock, so callers get one consistent set of
                // counters.
                return (Diags) MDiags.Clone();
            }
        }

        protected internal virtual void DisableUpgrade()
        {
            bool debug = SLogger.IsLoggable(Level.FINEST);
            if (debug)
                SLogger.Log(Level.FINEST, "disabling upgrade for {0}",
                    MName);
            // UpgradeExisting checks this flag on the existing timer; once it is set, that timer
            // takes no actions from a newer timer.
            MDisableUpgrade = true;
        }

        protected internal virtual bool IsNextUpgradeDisabled()
        {
            return MDisableUpgrade;
        }

        /// <summary>
        /// Builds an id of the form host:port_vVERSION_name; e.g. host h, port 80, version 3 and
        /// timer t give "h:80_v3_t". Without a management URL the id starts at 'v'. A URL that
        /// throws while parsed is logged as severe.
        /// </summary>
        private String UniqueID(String timerName, AgentConfig agentConfig)
        {
            StringBuilder id = new StringBuilder();
            
            if (agentConfig.GetManagementURL() != null) {
                try {
                    JUrl url = new JUrl(agentConfig.GetManagementURL());
                    id.Append(url.GetHost());
                    id.Append(':');
                    id.Append(JInteger.ToString(url.GetPort()));
                    id.Append('_');
                }
                catch (Exception mue) {
                    SLogger.Severe("agent management URL is malformed?" 
                                + agentConfig.GetManagementURL());
                }
            }

            id.Append('v');
            id.Append(JLong.ToString(agentConfig.GetVersion()));
            id.Append('_');
            id.Append(timerName);
            return id.ToString();    
        
        }
        
        /// <summary>
        /// Here confTime is the virtual clock passed in by the constructor.
        /// </summary>
        private void GenRequests(ScheduleDate confTime, TimerAlert handler, long virtOffs)
        {
            bool debug = SLogger.IsLoggable(Level.FINER);         
            if (MOneAlertTime != null) {                                                      
                // The alert is kept only if it is at or after the clock. Otherwise no request is
                // made, MSchedType stays NO_SCHED and MTracker stays null.
                if (MOneAlertTime.CompareTo(confTime) >= 0) {
                    MTimerReqs.Add(new TimerRequest (MAlertId, MOneAlertTime, handler, virtOffs));
                    MSchedType = ONE_ALERT_SCHED;
                }
                else {
                    if (debug)
                    SLogger.Log(Level.FINER, "not setting one-alert timer {0} alert time is before config time {1}", MName, confTime.ToString());
                }
            }
            else {
                // Requests begin at the later of the clock and the schedule start.
                ScheduleDate start = confTime.CompareTo(MSched.Start()) < 0 ? MSched.Start() : confTime;

                JArrayList reqs = new JArrayList();
                // Regular repeats become one request each, with ids "MAlertId 0", "MAlertId 1" and
                // so on: a timer name holds no white space, so timers such as w and w1 never share
                // an id. An irregular schedule falls back to a single cron request computed one
                // alert at a time.
                bool isRegular = MSched.FindRegularRepeat(reqs, start, MSched.Stop(), virtOffs);

                for (int i = 0; i < reqs.Size(); i++) {
                    ScheduledTimeRequest timeR = (ScheduledTimeRequest) reqs.Get(i);
                    TimerRequest atimeR = new TimerRequest(MAlertId + ' ' + i, timeR, handler);
                    MTimerReqs.Add(atimeR);
                }
                if (!isRegular) {
                    MSchedType = CRON_SCHED;
                    // DoCronSchedule can throw AgentTimerException, which ends construction.
                    DoCronSchedule(MTimerReqs, start, handler, virtOffs);
                }
                else
                    MSchedType = INTERVAL_SCHED;

            }
            if (debug)
                SLogger.Log(Level.FINER, "Timer {0} # of AgentTimer requests:{1}",
                    MName, JInteger.ToString(MTimerReqs.Size()));
            // With no request, MTracker stays null, so IsActive is false and the alert-time
            // getters throw.
            if (MTimerReqs.Size() > 0) {
                JDate firstAlert = null;
                // The tracker's second argument depends on the kind: 0 for a one-time alert, 1 for
                // cron and null for interval. AdjustRequests later passes 0 for interval.
                switch (MSchedType) {
                    case ONE_ALERT_SCHED:
                        firstAlert = new JDate(0);
                        break;
                    case CRON_SCHED:
                        firstAlert = new JDate(1);
                        break;
                }
                MTracker = new AlertTimesTracker(MTimerReqs, firstAlert);
                lock (MDiags) {
                    MDiags.MNextAlert = MTracker.GetExpectedTime();
                }
            }

        }

        /// <summary>
        /// True only when the AgentTimer knows every request id, meaning CheckTimer does not return
        /// -1. An empty list gives true, and every id is checked even after a miss.
        /// </summary>
        protected internal virtual bool CheckRequests() {
            bool check = true;
            lock (MTimerReqs) {
            for (IJIterator requests = ((JArrayList) MTimerReqs).Iterator (); requests.HasNext(); )  {
                TimerRequest request = (TimerRequest) requests.Next();
                if (MAgentTimer.CheckTimer(request.TimerId()) == -1)
                    check = false;
                }
            }
            return check;
        }

        /// <summary>
        /// Registers each request with the AgentTimer under the list lock. AdjustRequests calls
        /// this after rebuilding the list.
        /// </summary>
        protected internal virtual void SetRequests()
        {
            lock (MTimerReqs) {
            for (IJIterator requests = ((JArrayList) MTimerReqs).Iterator (); requests.HasNext(); )  {
                TimerRequest request = (TimerRequest) requests.Next();
                MAgentTimer.SetTimer(request);
                }
            }
        }

        protected internal virtual void CancelRequests()
        {
            // The flag is set under the lock IsCancelled reads, and then every request is
            // cancelled. An AgentTimerException for one id is logged and the loop goes on to the
            // rest.
            lock (this) {
            MCancelled = true;
            lock (MTimerReqs) {
                for (IJIterator iter = ((JArrayList) MTimerReqs).Iterator ();
                            iter.HasNext(); )  {
                    TimerRequest request = (TimerRequest) iter.Next();
                    try {
                        MAgentTimer.CancelTimer(request.TimerId());
                    }
                    catch (AgentTimerException ate) {   // don't worry if timer missing
                        SLogger.Log(Level.FINER, "squelched exception on cancel of timer {0}", MName);
                    }
                }
            }
            }
        }

        /// <summary>
        /// Rebuilds every request from the new start and offset. Requests with no future time are
        /// dropped from the list, so the list may shrink or become empty; each replacement keeps
        /// its id. The alert tracker is rebuilt from the new requests and the timer is filed again
        /// with its alert manager before the requests are registered with the AgentTimer, so a
        /// request already due finds the timer there.
        /// </summary>
        protected internal virtual  void AdjustRequests(ScheduleDate start, long newOffs)
        {
            bool debug = SLogger.IsLoggable(Level.FINEST);
            // The manager comes from the first request's handler. With no requests, or a handler
            // of another type, the timer is neither removed from nor re-added to any manager.
            FacilityAlertMgr alertMgr = (MTimerReqs.Size() > 0) ?
                ((TimerRequest) MTimerReqs.Get(0)).AlertHandler() as FacilityAlertMgr : null;
            if (alertMgr != null)
                alertMgr.RemoveTimer(this);
            lock (MTimerReqs) {
            for (IJListIterator iter = ((JArrayList) MTimerReqs).ListIterator ();
                                            iter.HasNext(); ) {
                TimerRequest oldReq = (TimerRequest) iter.Next();
                TimerRequest newReq = null;
                switch (MSchedType) {
                    case CRON_SCHED:
                        // Recomputed from the new start with the stored pattern offset; the result
                        // is null when the schedule has no time left.
                        newReq = GenNextCronRequest(oldReq.TimerId(), start, 
                            MSched.Stop(), false, MSchedOffs,
                            oldReq.AlertHandler(), newOffs);
                        break;
                    case INTERVAL_SCHED:
                        // Each request keeps its own place in the interval (e.g. second 7 of
                        // each minute): its offset is how far its start lies before the grid.
                        long offs = oldReq.StartTime().GetTime() - ScheduleUtil.AdjustStart(MSched,
                            new ScheduleDate(oldReq.StartTime(), start.GetTimeZone()),
                            oldReq.Interval(), oldReq.Multiple(), 0).GetTime();
                        // GenOneRequest realigns on the same offset and returns null when the
                        // aligned start passes the stop time.
                        newReq = GenOneRequest (start, MSched.Stop(),
                            oldReq.Interval(), oldReq.Multiple(), 
                            offs, oldReq.TimerId(),
                            oldReq.AlertHandler(), newOffs);
                        break;
                    case ONE_ALERT_SCHED:
                        // A one-time alert survives only if the new start is strictly before it;
                        // an alert at exactly the start time is dropped.
                        if (start.CompareTo(oldReq.StartTime()) < 0)
                            newReq = new TimerRequest(oldReq.TimerId(),
                                oldReq.StartTime(),
                                oldReq.AlertHandler(), newOffs);
                        break;
                    // NO_SCHED builds no replacement, so its requests are removed.
                    default:
                        break;
                }
                if (newReq != null) {
                    if (debug)
                        SLogger.Log(Level.FINEST, "timer {0} new request {1}", MName,
                                                                newReq.ToString());
                    // Set and Remove go through the list iterator, so the list can change while it
                    // is walked.
                    iter.Set(newReq);
                }
                else {
                    iter.Remove();
                    if (debug) {
                        SLogger.Log(Level.FINER, "timer {0}:one request has no new request after adjustment", MName);
                    }
                }
            }
            }
            // The new offset is stored even when every request was dropped.
            MVirtOffs = newOffs;
            // When no request remains, the tracker and diagnostics are left as they were, nothing
            // is registered, and the timer stays out of its alert manager.
            if (MTimerReqs.Size() > 0) {
                AlertTimesTracker oldTracker = MTracker;
                MTracker = new AlertTimesTracker(MTimerReqs, new JDate(MSchedType == CRON_SCHED ? 1 : 0));
                // The times the old tracker still expected before the first new one were skipped
                // and, as in SynchToAlert, count as missed once an alert ran; a clock set back
                // skips none.
                int numSkipped = 0;
                // Each step records an arrival on the old tracker, moves it to the next scheduled
                // time and counts one skip. E.g. old expected times of 10:00, 10:05 and 10:10,
                // with 10:10 as the new first time, count two.
                for (JDate expected; (expected = oldTracker.GetExpectedTime()).CompareTo(
                        MTracker.GetExpectedTime()) < 0; numSkipped++)
                    oldTracker.AlertArrival(expected, ScheduleUtil.CalcNextAlertTime(MSched,
                        MSchedType, MSchedOffs, (TimerRequest) MTimerReqs.Get(0), expected));
                lock (MDiags) {
                    MDiags.MNextAlert = MTracker.GetExpectedTime();
                    // Skipped times count as missed only after at least one alert has run.
                    if (MDiags.MNumAlerts > 0 && numSkipped > 0) {
                        MDiags.MNumMissedAlerts += numSkipped;
                        MDiags.MLastMissedAlert = oldTracker.GetLastAlertTimeMs();
                    }
                }
                if (alertMgr != null)
                    alertMgr.AddNewTimer(this);
                SetRequests();
            }
        }

        private void DoCronSchedule(IJList timerReqs, ScheduleDate start,
                                            TimerAlert handler, long virtOffs)
        {
            bool debug = SLogger.IsLoggable(Level.FINER);     
            // Throws before any offset or request is set when ScheduleUtil cannot handle this
            // schedule as cron.
            if (!ScheduleUtil.CronScheduleImpl(MSched)) {
                throw new AgentTimerException("schedule-enoimp", new object[] {MName});
            }
            // The pattern offset is kept for every later cron calculation: adjustment, the next
            // alert time and SynchToAlert.
            MSchedOffs = ScheduleUtil.CalcOffset(ABSOLUTE_BASE, MSched.Patterns(), MName);

            // The first cron request uses MAlertId without a suffix. No request is added if the
            // schedule has no time left.
            TimerRequest nextReq = GenNextCronRequest(MAlertId, start, 
                MSched.Stop(), false, MSchedOffs, handler, virtOffs);
            if (nextReq != null) {
                if (debug)
                    SLogger.Log(Level.FINER, "sched has no regular interval, first request: {0}", nextReq.ToString());
                timerReqs.Add(nextReq);
            }
        }

        /// <summary>
        /// Linear search for an exact id match under the list lock; returns null when no request
        /// matches.
        /// </summary>
        public virtual TimerRequest FindTimerRequest(String id)
        {
            TimerRequest ret = null;
            lock (MTimerReqs) {
            for (IJIterator iter = ((JArrayList) MTimerReqs).Iterator ();
                                iter.HasNext(); ) {
                    TimerRequest request = (TimerRequest) iter.Next();
                    if (id.Equals(request.TimerId())) {
                        ret = request;
                        break;
                    }
            }
            }
            return ret;
        }
        /// <summary>
        /// Aligns start to the interval grid through AdjustStart and builds a repeating request.
        /// Returns null when the aligned start is after stop; a start equal to stop still gets a
        /// request.
        /// </summary>
        private TimerRequest GenOneRequest(ScheduleDate start, ScheduleDate stop,
            int interval, int multiple, long schedOffs, String id, TimerAlert handler,
            long virtOffs)
        {
            bool debug = SLogger.IsLoggable(Level.FINER);     
            ScheduleDate cstart = ScheduleUtil.AdjustStart(MSched, start, interval,
                                                            multiple, schedOffs );
            TimerRequest timerObj = null;
            if (cstart.CompareTo(stop) <= 0) {
                timerObj = new TimerRequest (id, cstart, stop,
                    interval, multiple, handler, virtOffs);
                if (debug)
                    SLogger.Log(Level.FINER, "Timer {0} creates request: {1}", MName, timerObj.ToString());
            }
            else {
                if (debug)           
                    SLogger.Log(Level.FINER, "adjusted start time for timer is beyond the stop time");
            }
            return timerObj;
        }

        /// <summary>
        /// Scans only the direct children of root. Each element inside an "actions" child is read
        /// as its own action, while an "actionList" child is read whole as one action. Several such
        /// children add to one list, and actions that ReadAction returns as null are dropped.
        /// </summary>
        private void Compile(AgentConfig config, XmlNode root) {
            bool debug = SLogger.IsLoggable(Level.FINER);
            JArrayList acts = new JArrayList();

            for (XmlNode child = root.FirstChild; child != null; child = child.NextSibling) {
                if (BrileRix.Xmlaccess.Xml.Namespace.IsNodeNamed(child, "http://namespace.brilerix.com/amf", ACTIONS_TAG)) {
                    // grab actions under 'actions'
                    for (XmlNode actionNode = child.FirstChild; actionNode != null;
                                        actionNode = actionNode.NextSibling) {
                        // Text, comments and other non-element nodes under "actions" are skipped.
                        if (actionNode.NodeType == XmlNodeType.Element)  {
                            BrileRix.AgentNS.Action newAction = BrileRix.AgentNS.Action.ReadAction(config, actionNode);
                            if (newAction != null)
                                acts.Add(newAction);
                        }
                    }
                }
                else if (BrileRix.Xmlaccess.Xml.Namespace.IsNodeNamed(child, "http://namespace.brilerix.com/amf", ACTIONLIST_TAG))  {
                    // action list doesn't want ot know about other acts in list
                    BrileRix.AgentNS.Action newAction = BrileRix.AgentNS.Action.ReadAction(config, child);
                    if (newAction != null)
                        acts.Add(newAction);
                }
                
            }
            // The list is stored even when empty and replaces any earlier entry for the same
            // version.
            MActionConfigMap.Put(new JLong(config.GetVersion()), acts);
            if (debug)
                SLogger.Log(Level.FINER, "{0} # of compile actions: {1}", MName,
                    JInteger.ToString(acts.Size()));
        }

        /// <summary>
        /// Succeeds only when existing is non-null and accepts upgrades, and it also needs the same
        /// virtual offset, schedule starts that agree, the same AgentTimer and equivalent requests.
        /// On success, this timer's actions are added to existing under this timer's first version,
        /// and existing's current version is set to that version. This timer itself is not changed.
        /// </summary>
        public virtual bool UpgradeExisting(ACFTimer existing, JDate configTime)
        {
            bool debug = SLogger.IsLoggable(Level.FINEST);         
            bool upgraded = false;
            if (existing != null && 
                    ! existing.IsNextUpgradeDisabled() &&
                    MVirtOffs == existing.MVirtOffs &&
                    SchedStartsInSync(existing, configTime) &&
                    MAgentTimer.Equals(existing.GetAgentTimer()) &&
                    ReqsSameAsExisting(existing)) {
                upgraded = true;
                // The key is this timer's first config version, the one Compile stored its actions
                // under.
                JLong val = new JLong(M1stConfigVers);

                IJList actions = null;
                lock (MActionConfigMap) {
                    actions = (IJList) MActionConfigMap.Get(val);
                }

                existing.UpgradeActions(val, actions);
                if (debug)
                    SLogger.Log(Level.FINEST, "acf {0} upgrading actions to vers: {1}",
                            MName, val);
            }
            if (debug)
                SLogger.Log(Level.FINEST, "{0} is {1} upgradable, disabled: {2}",
                            MName, (upgraded ? "" : "NOT"), (MDisableUpgrade ? "true" : "false"));
            return upgraded;
        }

        // test case:
        // set two timers in the past, with the new timer having
        // an interval start a week later. Make sure this one is not
        // upgradeable.
        private bool SchedStartsInSync(ACFTimer existing, JDate configTime)
        {
            bool retVal = true;
            // One-time timers always pass. For schedules, two starts that differ fail when either
            // lies after configTime, while starts both at or before configTime may differ. E.g.
            // with configTime on day 10, starts on day 17 and day 3 fail, but starts on day 3 and
            // day 5 pass.
            if (MOneAlertTime == null) {
                long thisTIME = MSched.Start().GetTime();
                long exTIME = existing.GetSchedStart().GetTime();
                if (thisTIME > configTime.GetTime() && thisTIME != exTIME) {
                    retVal = false;
                }
                else if (exTIME > configTime.GetTime() && thisTIME != exTIME) {
                    retVal = false;
                }
            }
            return retVal;
        }

        /// <summary>
        /// Stores the actions and sets MCurConfigVers in one locked step, so VerifyAlertValid and
        /// the lookup in TimerAlert see both together.
        /// </summary>
        private void UpgradeActions(JLong version, IJList actions)
        {
            lock (MActionConfigMap) {
                MActionConfigMap.Put(version, actions);
                MCurConfigVers = version.LongValue();
            }
        }

        /// <summary>
        /// Drops one version's actions. An alert from that version then falls through to the next
        /// higher stored version in TimerAlert.
        /// </summary>
        protected internal virtual void RemoveActions(JLong version)
        {
            lock (MActionConfigMap) {
                MActionConfigMap.Remove(version);
            }
        }

        private bool ReqsSameAsExisting(ACFTimer existing)
        {
            bool retVal = true;
            IJList existReqs = existing.MTimerReqs;

            // Cron timers never match, because their one request moves after each alert. Otherwise
            // the sizes must be equal and each request here needs an IsEquivalent partner in
            // existing. Partners are not paired off, so one existing request can match several
            // here.
            if (MSchedType == CRON_SCHED || 
                            (MTimerReqs.Size() != existReqs.Size())) {
                retVal = false;
            }   
            else { 
                    
                for (IJIterator iter = MTimerReqs.Iterator(); iter.HasNext(); ) {
                    TimerRequest thisReq = (TimerRequest) iter.Next();
                    IJIterator exIter = existReqs.Iterator();
                    bool foundEquiv = false;
                    while (exIter.HasNext()) {
                        TimerRequest exReq = (TimerRequest) exIter.Next();
                        if (thisReq.IsEquivalent(exReq)) {
                            foundEquiv = true;
                            break;
                        }
                    }
                    if (! foundEquiv) {
                        retVal = false;
                        break;
                    }
                }
            }
            return retVal;
        }

        private TimerRequest GenNextCronRequest(String id, JDate schedTime,
                                JDate stopTime, bool after, long schedOffs,
                                TimerAlert handler, long virtOffs) {
            // Asks ScheduleUtil for the next cron time between schedTime and stopTime using
            // schedOffs. Returns null when it gives INFINITY_MS.
            JDate cronTime = ScheduleUtil.GetCronSchedTime(MSched, 
                                schedTime, stopTime, after, schedOffs);
            return (cronTime.GetTime() == INFINITY_MS ? null :
                                new TimerRequest(id, cronTime, handler, virtOffs));

        }

        // In the general case, we don't know how to synch unless the
        // schedule is exactly the same.
        public virtual void SynchToAlert(String alertId, JDate schedTime)
        {
            bool debug = SLogger.IsLoggable(Level.FINER);     
            if (debug)
                SLogger.Log(Level.FINER, "synching timer {0} to alert time {1}", MName, schedTime.ToString());
            // Throws ArgumentException when no request has this id.
            TimerRequest req = FindTimerRequest(alertId);
            if (req == null)
                throw new ArgumentException
                    ("synchToAlert: no timer request for given alertId");
            JDate expected = GetNextAlertTime();
            int numSkipped = 0;
            // Walks the tracker forward and records each earlier expected time as arrived. E.g.
            // expected 10:00 on a 5-minute schedule with schedTime 10:10 records 10:00 and 10:05
            // and counts 2.
            while (expected.CompareTo(schedTime) < 0) {
                JDate actual = ScheduleUtil.CalcNextAlertTime(MSched,
                    MSchedType, MSchedOffs, req, expected);
                MTracker.AlertArrival(expected, actual);
                expected = actual;
                numSkipped++;
            }
            // A schedTime that falls between scheduled times throws here, after the tracker has
            // already been moved past the earlier times.
            if (expected.CompareTo(schedTime) != 0)
                throw new ArgumentException
                    ("synchToAlert: alert time is not on timer schedule");
            lock (MDiags) {
                // Skips count as missed only once an alert has run; the last missed time is taken
                // from the tracker.
                if (MDiags.MNumAlerts > 0) {
                    MDiags.MNumMissedAlerts += numSkipped;
                    MDiags.MLastMissedAlert = MTracker.GetLastAlertTimeMs();
                }
            }
        }

        public virtual int TimerAlert(String timerId, JDate schedTime)
        {   
            SLogger.Severe("non-contexted timer alert called!?");
            return TimerAlert (timerId, schedTime, null);
        }

        /// <summary>
        /// Computes the next time and records the arrival on the tracker for every alert, valid or
        /// not; the context's config version is checked only afterwards. Returns NO_GEN_ALERT after
        /// a fast-track run, ALERT_VALID when an alert was queued, and otherwise the check's
        /// status.
        /// </summary>
        public virtual int TimerAlert(String timerId, JDate schedTime, BrileRix.AgentNS.Context cxt)
        {
            bool debug = SLogger.IsLoggable(Level.FINE);     
            if (debug)
                SLogger.Log(Level.FINE, "alert for timer w/alert id: {0} at {1}",
                                timerId, schedTime.ToString());
            TimerRequest thisReq = FindTimerRequest(timerId);
            JDate futureCalcAlert = null;
            TimerRequest newCalcReq = null;
            futureCalcAlert = ScheduleUtil.CalcNextAlertTime(this.MSched,
                this.MSchedType, this.MSchedOffs, thisReq,
                schedTime);
            // A cron timer gets a replacement request for the next time, which ProcessAlert
            // installs. When no time is left the request list is emptied, so FindTimerRequest
            // finds nothing for later alerts.
            if (this.MSchedType == CRON_SCHED) {
                newCalcReq = futureCalcAlert.GetTime() == INFINITY_MS ? null :
                                    new TimerRequest(timerId, futureCalcAlert, thisReq.AlertHandler(),
                                    thisReq.GetVirtOffs());
                if (newCalcReq == null) {
                    lock (MTimerReqs) {
                        MTimerReqs.Clear();
                    }
                }
            }

            MTracker.AlertArrival(schedTime, futureCalcAlert);
            /*
                This code depends on the fact that the context schedule code
                has kept actions in memory for a timer when at least one usage
                existed. The function getConfig will thus return the best config,
                so we must know whether this alert corresponds to the best
                version or must be explicitly mapped to an older version.
            */
            long cxtCfgVers = cxt.GetConfig().GetVersion();
            int actStat = VerifyAlertValid(cxtCfgVers);
            IJList actions = null;
            if (actStat == ALERT_VALID) {
                JLong vers = new JLong(cxtCfgVers);
                lock(MActionConfigMap) {
                    // Searches from the context's version up to MCurConfigVers for the first
                    // stored action list. E.g. with first version 5 upgraded to 7, context version
                    // 6 finds no key 6 and uses the actions under 7.
                    do {
                        actions = (IJList) MActionConfigMap.Get(vers);
                        if (actions == null) {
                            cxtCfgVers++;
                            vers = new JLong (cxtCfgVers);
                        }
                    }
                    while (actions == null &&
                           cxtCfgVers <= this.MCurConfigVers);   
                
                }
                // No version in range had actions, so the alert is reported as a bad config key
                // and is neither run nor queued.
                if (actions == null) {
                    SLogger.Log(Level.SEVERE, 
                        "Cannot find configured actions in timer alert for timer {0} context config vers {1}",
                        timerId, vers);
                    actStat = ALERT_INVALID_CONF_KEY;
                }
            }
            // Fast track runs the alert on the caller's thread, including installing any new cron
            // request.
            if (actStat == ALERT_VALID && MFastTrack) {
                Alert newAlert = new Alert(timerId, schedTime, cxt, actions, actStat, newCalcReq);
                ProcessAlert(newAlert);
                actStat = NO_GEN_ALERT;
            }
            // a valid alert is queued to fire; an alert from an older
            // config version is still queued when it carries a new
            // request, so that the schedule goes on.
            else if (actStat == ALERT_VALID ||
                (actStat == ALERT_INVALID_VERS_OOR && 
                 newCalcReq != null)) {
                // An out-of-range alert is queued with null actions and its own status, so
                // ProcessAlert skips the actions but still installs the new request. The caller
                // sees ALERT_VALID in both cases.
                Alert newAlert = new Alert(timerId, schedTime, cxt, actions, actStat, newCalcReq);
                EnqueueAlert(newAlert);
                actStat = ALERT_VALID;
            }
            // An unknown-version alert, or an out-of-range one with no new request, is neither run
            // nor queued.
            return actStat;
        }

        private void EnqueueAlert(Alert newAlert)
        {
            // Keeps the queue in ascending scheduled time. A time at or after the last is
            // appended; an earlier one goes before the first strictly later alert, so equal times
            // keep arrival order. E.g. a queue of 10, 20, 30 with a new 15 becomes 10, 15, 20, 30.
            lock(MAlerts) {
                if (MAlerts.Size() == 0 || 
                        newAlert.SchedTimeMills() >= ((Alert) MAlerts.GetLast()).SchedTimeMills()) {
                    MAlerts.AddLast(newAlert);
                }
                else {
                    for (IJListIterator iter = MAlerts.ListIterator(); iter.HasNext(); ) {
                        Alert oneAlert = (Alert) iter.Next();
                        if (newAlert.SchedTimeMills() < oneAlert.SchedTimeMills()) {
                            // Add inserts after the alert Next returned, so step back before it.
                            iter.Previous();
                            iter.Add(newAlert);
                            break;
                        }
                    }
                }
            }       
        }
        private int VerifyAlertValid(long cxtCfgVers)   
        {
            bool debug = SLogger.IsLoggable(Level.FINER);     
            // Valid when the context version lies between the first and the current version, both
            // inclusive. Below that range the status is ALERT_INVALID_VERS_OOR; above it the
            // status is ALERT_INVALID_VERS_UKWN.
            int actStat = ALERT_VALID;
            long cfgVers;
            lock(MActionConfigMap) {
                // Read under the action-map lock because UpgradeActions sets it there.
                cfgVers = MCurConfigVers;
            }
            if (cxtCfgVers < M1stConfigVers || cxtCfgVers > cfgVers) {
                if (debug)
                    SLogger.Log(Level.FINER, "alert not valid, active {0}, 1st {1}, cur {2}",
                            new JLong(cxtCfgVers), new JLong(M1stConfigVers), new JLong(cfgVers));
                if (cxtCfgVers < M1stConfigVers) {
                    // This should never happen! If we've installed a new config, the
                    // timer should have been canceled as the old config was upgraded.
                    actStat = ALERT_INVALID_VERS_OOR;
                }
                else if (cxtCfgVers > cfgVers) {
                    actStat = ALERT_INVALID_VERS_UKWN;   
                }
            }
            
            return actStat;
        }

        public virtual void ProcessAlert (Alert a)
        {
            bool debug = SLogger.IsLoggable(Level.FINE);     
            // Only a valid status counts the alert, runs the actions through the messaging system
            // with the alert's context, updates the diagnostics and checks for a SOAP fault. Any
            // status still installs a carried cron request.
            if (a.GetStatus() == ALERT_VALID) {
                if (debug)  
                    SLogger.Log(Level.FINE, "execute actions for timer {0}", MName);
                if (MAlertCounter != null) {
                    if (debug)
                        SLogger.Log(Level.FINEST, "{0}: incrementing total alert count for {1}",
                            a.Id(), a.SchedTime().ToString());
                    MAlertCounter.Increment();
                }
                if (SLogger.IsLoggable(Level.FINEST))
                    SLogger.Log(Level.FINEST, "running actions w/context {0}",
                        JInteger.ToString(JSystem.IdentityHashCode(a.Context())));

                MMess.ProcessActions(a.Context(), a.GetActions(), null);
                   
                lock (MDiags) {
                    MDiags.MNumAlerts++;
                    MDiags.MLastAlert = a.SchedTime();
                    // Read after the actions have run, from the tracker that TimerAlert already
                    // advanced.
                    MDiags.MNextAlert = MTracker.GetExpectedTime();
                }
                // A "response" document in the context that is a SOAP fault is logged as a warning
                // and counted as an action fault; the alert still counts as run.
                DocumentInstance cxtRespVar = a.Context().Get("response");
                if (cxtRespVar != null &&
                    SOAPFaultGrok.IsSOAPFault((XmlNode) cxtRespVar.GetDOM())) {
                    SLogger.Log(Level.WARNING, SErrors.GetString("action-fault"), 
                        MName, a.SchedTime().ToString());
                    lock (MDiags) {
                        MDiags.MNumActionFaults++;
                        MDiags.MLastFaultTime = a.SchedTime();
                    }

                }
            }
            TimerRequest newTimerReq = a.GetNewTimerReq();
            if (newTimerReq != null) {
                lock (MTimerReqs) {
                    // Index 0 holds the single cron request, so the replacement overwrites it and
                    // is then registered with the AgentTimer.
                    MTimerReqs.Set(0, newTimerReq);
                }
                MAgentTimer.SetTimer(newTimerReq);
            }
        }

        public virtual void Run()
        {
            bool debug = SLogger.IsLoggable(Level.FINE);
            Alert a = null;
            // Takes the earliest queued alert under the queue lock and processes it outside the
            // lock, so TimerAlert can queue more meanwhile. Each call handles at most one alert.
            lock (MAlerts) {
                if (MAlerts.Size() > 0) {
                    a = (Alert) MAlerts.RemoveFirst();
                }
                else  {
                    SLogger.Log(Level.SEVERE, "acf timer {0} run: no alert queued", MName);
                    return;
                }

            }
            ProcessAlert(a);
        }
        /// <summary>
        /// Holds what TimerAlert decided for one alert: its id, scheduled time, context, action
        /// list, status and an optional replacement request. Only the constructor sets the fields.
        /// </summary>
        public class Alert
        {
            private String MId;
            private JDate MTime;
            private BrileRix.AgentNS.Context MCxt;
            /// <summary>
            /// Null for an out-of-range alert that is queued only to carry a new request.
            /// </summary>
            private IJList MActions;
            private int MStatus;
            /// <summary>
            /// The next cron request to install after processing, or null.
            /// </summary>
            private TimerRequest MNewRequest;
            public Alert(String id, JDate schedTime, BrileRix.AgentNS.Context cxt,
                    IJList actions, int status, TimerRequest newReq)
            {
                MId = id;
                MTime = schedTime;
                MCxt = cxt;
                MActions = actions;
                MStatus = status;
                MNewRequest = newReq;
            }
            public virtual JDate SchedTime()
            {
                return MTime;
            }
            public virtual long SchedTimeMills()
            {
                return MTime.GetTime();
            }
            public virtual String Id()
            {
                return MId;
            }
            public virtual BrileRix.AgentNS.Context Context()
            {
                return MCxt;
            }
            public virtual IJList GetActions()
            {
                return MActions;
            }
            public virtual int GetStatus()
            {
                return MStatus;
            }
            public virtual TimerRequest GetNewTimerReq()
            {
                return MNewRequest;
            }
        }
    }
}
