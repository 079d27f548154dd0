using System;
using System.Xml;
using BrileRix.AgentNS;
using BrileRix.DOM;
using BrileRix.Framework;
using BrileRix.Framework.Lang;
using BrileRix.Framework.Net;
using BrileRix.Framework.Text;
using BrileRix.Framework.Util;
using BrileRix.Instruments;
using BrileRix.Logging;
using BrileRix.Timerutil;
using BrileRix.Util.Text;
using BrileRix.Xmlaccess.Digester;
using BrileRix.Xmlaccess.Utils;
using BrileRix.Xmlaccess.Xml;

namespace BrileRix.Timers {
/// <summary>
/// A facility used to execute AMF actions when specific times or periods in time
/// pass on the Agent's clock.
/// 
/// <para>This class acts as a facility extension and performs configuration management
/// for timed actions.</para>
/// </summary>
public class TimedActionsFacility : Facility {
    /// <summary>
    /// Used by ACF configure to figure Ext-processor </summary>
    public const String FACILITY_NAME = "com.brilerix.timedActions";

    /// <summary>
    /// Used by facility configure to provide name that appears in Backplane's facility list </summary>
    public const String FACILITY_DESC = "Actions triggered by times or periodic time intervals";

    /// <summary>
    /// version to give backplane in configure metricInstruments </summary>
    public const String FACILITY_VER = "1.0";

    private const String CLASS_LOCAL = "TimedActionsFacility";

    // NOTE: The namespace has been left as it was to avoid changing the whole config.
    public const String TIMER_FACILITY_TAG = "timerFacility", TIMER_FACILITY_NS = "urn:com.brilerix.amf.settings.timers";

    
    /// <summary>
    /// XML ns-prefix used to define instrument configuration elements  </summary>
    private const String SinstrPrefix = "ap";

    /// <summary>
    /// XML ns prefix URI used to define instrument configuration elmts  </summary>
    private const String SinstrURI = "http://namespace.brilerix.com/amf";

    /// <summary>
    /// XML tag name used in instr facil cnfg file to define total alert count metric  </summary>
    private const String SAlertCount = "TotalAlertCount";

    /// <summary>
    /// Used to give total alert count to backplane </summary>
    private const String SAlertCountDesc = "Total number of alerts";

    /// <summary>
    /// Shared agent timer </summary>
    private static AgentTimer SAgentTimer;

    private static Object SAgentTimerLock = new Object();

    /// <summary>
    /// The fully qualified name of this class. </summary>
    private static readonly String CLASS_NAME = "com.brilerix.agent.timers" + "." + CLASS_LOCAL;

    /// <summary>
    /// The text manager for this Agent package. </summary>
    private static TextManager SErrors = Package.Errors;

    /// <summary>
    /// Shared logger instance. 
    /// </summary>
    private static Logger SLogger = Logger.GetLogger(CLASS_NAME);

    /// <summary>
    /// Used to get at underlying DOM element </summary>
    private static String TIMEDACTIONS_XPATH = ".//" + SinstrPrefix + ":timedActions";

    private static String TIMERSERVICE_XPATH = ".//" + SinstrPrefix + ":timerService";

    private static String TIMERVCLOCK_XPATH = ".//" + SinstrPrefix + ":timerVirtualClock";


    /// <summary>
    /// total count of all alerts </summary>
    private Counter MAlertCount;

    private FacilityAlertMgr MAlertMgr;

    private InternalTimerMgr MInternalTimerMgr;

    /// <summary>
    /// Creates the timed actions facility.
    /// </summary>
    public TimedActionsFacility() : base(FACILITY_NAME, FACILITY_DESC, FACILITY_VER) {
        _AP_Init();
    }

    /// <summary>
    /// Initializes the timer factory, the service watcher, the alert counter and the
    /// internal timer manager.
    /// </summary>
    public override void Initialize(Backplane bp) {
        bool isLoggable;
        isLoggable = SLogger.IsLoggable(Level.FINE);
        if (isLoggable)
            SLogger.Fine("initializing timed actions facility");

        AgentTimerFactory.Initialize(bp.GetMessagingSystem());
        ServiceWatcher.Initialize(bp.GetMessagingSystem(), this);

        // The alert counter exists only when the monitoring facility is present; otherwise
        // MAlertCount stays null and is passed on that way to each ACFTimer.
        Facility ourFacility = bp.GetFacility("com.brilerix.monitoring");
        if (ourFacility != null) {
            MAlertCount = new Counter(Support.ToString(SinstrPrefix) + ":" + Support.ToString(SAlertCount), SAlertCountDesc);
            InstrumentHolder metrics = (InstrumentHolder)ourFacility;
            metrics.AddInstrument(MAlertCount, SinstrURI, true);
        }

        MAlertMgr = new FacilityAlertMgr();

        bp.RegisterConfigurationNode(SinstrURI, TIMER_FACILITY_TAG, TIMER_FACILITY_NS);
        MInternalTimerMgr = new InternalTimerMgr();
    }

    public override void InitializationComplete() {
    }

    public override ExtensionConfig GetConfigurator() {
        return new Configurer(this);
    }

    /// <summary>
    /// Assigns the new <seealso cref="AgentTimer"/> instance. 
    /// </summary>
    /// <param name="agentTimer"> the new agent timer instance </param>
    /// <returns> the old instance </returns>
    protected internal virtual AgentTimer AssignNewAgentTimer(AgentTimer agentTimer) {
        AgentTimer retVal = null;
        // Swapping under the lock gives callers of RequestDelayedCallback either the whole old or
        // the whole new timer.
        lock (SAgentTimerLock) {
            retVal = SAgentTimer;
            SAgentTimer = agentTimer;
        }
        return retVal;
    }

    /// <summary>
    /// Allows an AMF action to request a callback after some seconds. This is used by the
    /// loopDelayed action processor.
    /// </summary>
    public virtual void RequestDelayedCallback(int maxDelay, DelayedCallback callback) {
        bool isLoggable;
        isLoggable = SLogger.IsLoggable(Level.FINER);
        if (isLoggable)
            SLogger.Finer("delayed callback requested, delay: " + Support.ToString(JInteger.ToString(maxDelay)));

        AgentTimer ti = null;

        lock (SAgentTimerLock) {
            // Delayed callbacks need a configuration to have completed; until then there is no
            // shared agent timer and this throws.
            if (null == SAgentTimer) {
                throw new AgentTimerException("timer-svc-not-configed", (object[])null);
            }
            ti = SAgentTimer;
        }

        DelayedCallbackHelper alert = new DelayedCallbackHelper(callback);
        JDate now = new JDate(JSystem.CurrentTimeMillis());

        // The request is set for the current time with a zero value in the last argument.
        TimerRequest request = new TimerRequest(DelayedCallbackHelper.GenerateId(), now, alert, 0L);
        ti.SetTimer(request);
    }

    public virtual void CreateInternalTimer(QName timerName, ScheduleDef sched, InternalCallback callback) {
        sched.SetTimerName(timerName);
        MInternalTimerMgr.CreateTimer(sched, callback);
    }

    public virtual void CreateInternalTimer(ScheduleDef sched, InternalCallback callback) {
        MInternalTimerMgr.CreateTimer(sched, callback);
    }

    public virtual void DeleteInternalTimer(QName timerName) {
        MInternalTimerMgr.DeleteTimer(timerName);
    }

    public virtual JArrayList ListInternalTimers() {
        return MInternalTimerMgr.ListTimers();
    }

    public virtual void SetInternalTimerVC(QName timerName, ScheduleDate clockTime) {
        MInternalTimerMgr.SetVirtualClock(timerName, clockTime);
    }

    public override void Destroy(Backplane bp) {
        AgentConfig conf = bp.GetConfig();
        bool isLoggable = SLogger.IsLoggable(Level.FINEST);
        // Without a configuration or a configurer for this facility there are no configured timers
        // to cancel.
        if (null == conf)
            return;
        TimedActionsFacility.Configurer oldFacConf = (TimedActionsFacility.Configurer)conf.GetFacilityConfig(FACILITY_NAME);
        if (null == oldFacConf)
            return;
        if (isLoggable)
            SLogger.Log(Level.FINEST, "destroy: cancelling configured timers");
        // Cancel the configured timers
        oldFacConf.CancelAllTimers(oldFacConf.GetACFTimers());
        IJIterator upIter = oldFacConf.GetUpgradedTimers().Iterator();
        while (upIter.HasNext()) {
            ACFTimer upTimer = (ACFTimer)upIter.Next();
            upTimer.CancelRequests();
            MAlertMgr.RemoveTimer(upTimer);
        }

        // Destroy all Internal Timers
        if (null != MInternalTimerMgr) {
            if (isLoggable)
                SLogger.Log(Level.FINEST, "destroy: cancelling all internal timers");
            MInternalTimerMgr.CancelAllTimers();
        }
    }

    private void _AP_Init() {
        MAlertCount = null;
        MAlertMgr = null;
        MInternalTimerMgr = null;
    }

    /// <summary>
    /// Internally managed Configuration processor
    /// </summary>
    internal class Configurer : ExtensionConfig {
        public Configurer(TimedActionsFacility _AP_this) {
            this._AP_this = _AP_this;
        }

        public virtual String GetName() {
            return TimedActionsFacility.FACILITY_NAME;
        }

        public virtual string GetVersion() {
            return TimedActionsFacility.FACILITY_VER;
        }

        /// <summary>
        /// Specifies the URL from a wsdl with soap binding to the locally hosted
        /// timer service. If no url is specified the local agent timer is loaded.
        /// </summary>
        public virtual JUrl GetTimerSvcURL() {
            return MTimerSvcURL;
        }

        public virtual IJMap GetACFTimers() {
            return MACFTimers;
        }

        public virtual IJList GetUpgradedTimers() {
            return MUpgradedTimers;
        }

        /// <summary>
        /// Return the union of normal ACF timers and upgraded timers from new config
        /// </summary>
        public virtual IJList GetAllTimers() {
            return GetAllTimers(this);
        }

        public virtual IJList GetAllTimers(TimedActionsFacility.Configurer configer) {
            IJMap origTimers = configer.GetACFTimers();
            IJList upgradedTimers = configer.GetUpgradedTimers();
            JArrayList allTimers = new JArrayList(origTimers.Size() + upgradedTimers.Size());
            allTimers.AddAll(upgradedTimers);
            IJSet entrSet = origTimers.EntrySet();
            IJIterator iter = entrSet.Iterator();
            while (iter.HasNext()) {
                IJMap_Entry ajmEnt = (IJMap_Entry)iter.Next();
                allTimers.Add(ajmEnt.GetValue());
            }
            return allTimers;
        }

        public virtual AgentTimer GetAgentTimer() {
            return MAgentTimer;
        }

        public virtual JDate GetConfigTime() {
            return MConfTime;
        }

        /// <summary>
        /// Prevents any later call of ResetTimerRequests on this configurer. </summary>
        public virtual void DisableRequestReset() {
            lock (MResetLock) {
                MResetDisabled = true;
            }
        }

        public virtual void ResetTimerRequests() {
            IJList allTimers = GetAllTimers();
            long curTimeMs = JSystem.CurrentTimeMillis();
            // The reset flag is checked under the lock, so a reset running while
            // DisableRequestReset is called either finishes first or throws.
            lock (MResetLock) {
                if (MResetDisabled) {
                    throw new AgentTimerException("reset-requests", (object[])null);
                }
                IJIterator iter = allTimers.Iterator();
                while (iter.HasNext()) {
                    ACFTimer aTimer = (ACFTimer)iter.Next();
                    ScheduleDate oldStartTime = aTimer.GetSchedStart();
                    // Each timer restarts at the current time while keeping its own time zone and
                    // virtual offset.
                    ScheduleDate newStartTime = new ScheduleDate(curTimeMs, oldStartTime.GetTimeZone());
                    aTimer.AdjustRequests(newStartTime, aTimer.GetVirtualOffs());
                }
            }
        }

        public virtual void StartConfigSteps(AgentConfig newConf) {
            if (null != newConf.GetActiveConfiguration()) {
                MOldConfig = (TimedActionsFacility.Configurer)newConf.GetActiveConfiguration().GetFacilityConfig(GetName());
                if (null != MOldConfig) {
                    MOldTimers = GetOldACFTimers(MOldConfig);
                }
            }
        }

        public virtual void EndConfigSteps(AgentConfig newConf) {
        }

        public virtual void ConfigReadStep(AgentConfig newConf, XmlNode configDoc, ConfigStep step) {
            bool isLoggable = SLogger.IsLoggable(Level.FINE);
            if (isLoggable)
                SLogger.Fine("re/configuring timed actions");
            NodeIterator iter = newConf.GetNodeIterator(configDoc, TIMEDACTIONS_XPATH);
            XmlElement topElm = (null != iter) ? (XmlElement)iter.NextNode() : null;
            if (null != topElm) {
                // timerService and timerVirtualClock are rejected inside timedActions; they are
                // read further down, and only when the current namespace is the timer facility
                // namespace.
                XmlElement timerSvcElm = (XmlElement)XMLUtil.GetChild(topElm, SinstrURI, "timerService");
                if (null != timerSvcElm) {
                    newConf.ReportError(AgentConfig_Constants.ERROR, timerSvcElm, null, SErrors, "illegal-timer-element", timerSvcElm.Name, newConf.GetCurrentNS(), TIMER_FACILITY_NS);
                }
                XmlElement timerClockElm = (XmlElement)XMLUtil.GetChild(topElm, SinstrURI, "timerVirtualClock");
                if (null != timerClockElm) {
                    newConf.ReportError(AgentConfig_Constants.ERROR, timerClockElm, null, SErrors, "illegal-timer-element", timerClockElm.Name, newConf.GetCurrentNS(), TIMER_FACILITY_NS);
                }
                XmlNodeList timerNl = topElm.GetElementsByTagName("timer", SinstrURI);
                if (isLoggable) {
                    SLogger.Log(Level.FINE, "configuring {0} timers", JInteger.ToString(timerNl.Count));
                }

                for (int index = 0; index < timerNl.Count; index++) {
                    XmlElement timerElm = (XmlElement)timerNl.Item(index);
                    TimerConfig timer = new TimerConfig(this, newConf, timerElm, MOldTimers);
                    // A timer with any error is left out of the configuration instead of failing
                    // the whole read.
                    if (!timer.FoundErrs()) {
                        MTimerConfigs.Add(timer);
                    }
                }
            } else {
                if (isLoggable) {
                    SLogger.Fine("no timed actions are configured");
                }
            }

            // get timer service url if present
            iter = newConf.GetNodeIterator(configDoc, TIMERSERVICE_XPATH);
            XmlElement tmrSvcElm = (null != iter) ? (XmlElement)iter.NextNode() : null;
            if (null != tmrSvcElm) {
                if (!TIMER_FACILITY_NS.Equals(newConf.GetCurrentNS())) {
                    newConf.ReportError(AgentConfig_Constants.ERROR, tmrSvcElm, null, SErrors, "tmrsvc-wrong-config", tmrSvcElm.Name, newConf.GetCurrentNS(), TIMER_FACILITY_NS);
                } else {
                    String url = null;
                    try {
                        // The url attribute wins; wsdl is read only when url is missing, and an
                        // empty value leaves the local timer in use.
                        url = XMLUtil.GetAttr(tmrSvcElm, null, "url");
                        if (null == url) {
                            url = XMLUtil.GetAttr(tmrSvcElm, null, "wsdl");
                        }
                        if ((null != url) && url.Length > 0) {
                            MTimerSvcURL = new JUrl(url);
                            if (isLoggable) {
                                SLogger.Fine("use timer service at: " + Support.ToString(url));
                            }
                        }
                    } catch (System.UriFormatException) {
                        String urlStr = (null == url) ? StringSupport.CreateString("null") : url;
                        newConf.ReportError(AgentConfig_Constants.ERROR, tmrSvcElm, null, SErrors, "malformed-tmrsvc-url", urlStr);
                    }
                }
            }

            // get virtual clock if present
            iter = newConf.GetNodeIterator(configDoc, TIMERVCLOCK_XPATH);
            XmlElement tmrVClkElm = (null != iter) ? (XmlElement)iter.NextNode() : null;
            if (null != tmrVClkElm) {
                if (!TIMER_FACILITY_NS.Equals(newConf.GetCurrentNS())) {
                    newConf.ReportError(AgentConfig_Constants.ERROR, tmrVClkElm, null, SErrors, "tmrsvc-wrong-config", tmrVClkElm.Name, newConf.GetCurrentNS(), TIMER_FACILITY_NS);
                } else {
                    // The clock is parsed from the element's parent, which finds the
                    // timerVirtualClock element again by tag name.
                    ProcessDateTime((XmlElement)tmrVClkElm.ParentNode, newConf, new QName(null, "all"), "timerVirtualClock", MVirtClock);
                    if (isLoggable && SLogger.IsLoggable(Level.FINER)) {
                        SLogger.Log(Level.FINER, "virtual clock set to {0}", (MVirtClock).ToString());
                    }
                }
            }
        }

        public virtual void ConfigProcessStep(AgentConfig conf, ConfigStep step) {
            bool isLoggable = SLogger.IsLoggable(Level.FINER);
            // With errors from the read step no agent timer is built and no requests are set, so
            // ConfigurationAbort finds no agent timer and cancels nothing from this configurer.
            if (conf.HasErrors()) {
                if (isLoggable) {
                    SLogger.Finer("early out from compile on errant config");
                }
                return;
            }

            MConfTime = new ScheduleDate(JSystem.CurrentTimeMillis(), null);
            // A virtual clock time of zero means no timerVirtualClock element was parsed; the
            // clock then starts at the configuration time.
            if (MVirtClock.GetTime() == 0) {
                MVirtClock = MConfTime;
            }

            if (isLoggable) {
                SLogger.Log(Level.FINER, "configuration compile, setting timers, mConfTime {0}", MConfTime);
            }

            // The agent timer is made before the timers are built because every ACFTimer below is
            // bound to it; a null service URL yields the local agent timer.
            MAgentTimer = AgentTimerFactory.GetInstance(conf, MTimerSvcURL);

            try {
                MAgentTimer.CheckTimer("sanity");
            } catch (Exception e) {
                conf.ReportError(AgentConfig_Constants.ERROR, null, e, SErrors.GetFormatted("configured-timer-not-well"));
            }

            IJIterator tconfs = MTimerConfigs.Iterator();
            for (; tconfs.HasNext(); ) {
                /*
                 * Create an ACFTimer generator for each TimerConfig.
                 */
                TimerConfig tconf = (TimerConfig)tconfs.Next();
                // The shared configuration time takes each timer's zone just before that timer is
                // built, so every ACFTimer sees the configuration instant in its own zone; moving
                // this after the constructor would give a timer the previous timer's zone.
                MConfTime.SetTimeZone(tconf.GetTimeZone());
                ACFTimer tGen = new ACFTimer(conf, tconf, MAgentTimer, _AP_this.MAlertMgr, MConfTime, MVirtClock, _AP_this.MAlertCount);

                if (tGen.IsActive()) {
                    /*
                     * An existing timer is carried over into the new config if (a) timers have already been
                     * set up in this config or no timer service is configured, and (b) the existing timer
                     * can be upgraded.
                     */
                    bool testConnect = (MACFTimers.Size() != 0 || null == MTimerSvcURL);
                    if (testConnect && tGen.UpgradeExisting(tconf.GetExisting(), MConfTime)) {
                        // Removing the carried-over timer from the old set keeps
                        // ConfigurationComplete from cancelling it along with the rest of the old
                        // configuration.
                        MOldTimers.Remove(tGen.GetName());
                        MUpgradedTimers.Add(tconf.GetExisting());
                        if (isLoggable) {
                            SLogger.Log(Level.FINER, "upgraded timer {0} to new config vers", tGen.GetName());
                        }
                    } else {
                        // A second timer with a name already placed is reported as an error, yet
                        // it is still registered and replaces the earlier entry in the map; the
                        // earlier timer is cancelled first.
                        ACFTimer prevTimer = (ACFTimer)MACFTimers.Get(tGen.GetName());
                        if (prevTimer != null) {
                            conf.ReportError(AgentConfig_Constants.ERROR, tconf.GetRootNode(), null, SErrors.GetString("dup-timer-name"), tGen.GetName());
                            prevTimer.CancelRequests();
                            _AP_this.MAlertMgr.RemoveTimer(prevTimer);
                        }
                        _AP_this.MAlertMgr.AddNewTimer(tGen);
                        MACFTimers.Put(tGen.GetName(), tGen);
                        try {
                            tGen.SetRequests();
                        } catch (AgentTimerException e) {
                            // A failing request is reported as a partial error, so the other
                            // timers of the configuration keep their requests.
                            conf.ReportPartialConfigError(AgentConfig_Constants.ERROR, null, null, SErrors, e.GetMessageId(), e.GetMessageParams());
                        }
                    }
                } else {
                    if (isLoggable) {
                        SLogger.Log(Level.FINER, "timer {0} generated ZERO requests, dropping it", tGen.GetName());
                    }
                }
            }
        }

        /// <summary>
        /// set virtual clock to adjust timers </summary>
        /// <param name="qname"> null for all timers </param>
        /// <param name="clockTime"> new clock time </param>
        protected internal virtual void SetVirtualClock(QName qname, ScheduleDate clockTime) {
            bool isFine = SLogger.IsLoggable(Level.FINE);

            IJList allTimers = GetAllTimers();
            // The offset is the virtual clock minus real time, e.g. a clock time 60000 ms ahead of
            // now gives an offset of 60000.
            long timeOffset = clockTime.GetTime() - JSystem.CurrentTimeMillis();
            IJList timerList = new JArrayList();

            /*
             * Adjust the virtual clocks for the appropriate timers.
             */
            IJIterator tmrIter = allTimers.Iterator();
            while (tmrIter.HasNext()) {
                ACFTimer ati = (ACFTimer)tmrIter.Next();
                // Names are QNames and match exactly, namespace and local name.
                if (null == qname || qname.Equals(ati.GetName())) {
                    // A clock time at or before a timer's last alert time stops the whole call by
                    // throwing; because matching timers are only collected in this loop, no timer
                    // has been adjusted yet when that happens.
                    if (!(clockTime.GetTime() > ati.GetLastAlertTimeMs())) {
                        throw new AgentTimerException("bad-virtual-alert-time", new Object[] { ati.GetName() });
                    }
                    if (!ati.IsActive()) {
                        SLogger.Log(Level.WARNING, "setVirtualClock: timer {0} has received all expected alerts", ati.GetName());
                    } else {
                        timerList.Add(ati);
                        if (isFine) {
                            SLogger.Log(Level.FINER, "setting virtual clock for timer {0} with time {1}", ati.GetName(), (clockTime).ToString());
                        }
                    }
                }
            }
            // Adjusting in a second pass keeps the change all-or-nothing across the matching
            // timers.
            tmrIter = timerList.Iterator();
            while (tmrIter.HasNext()) {
                ACFTimer ati = (ACFTimer)tmrIter.Next();
                ati.AdjustRequests(clockTime, timeOffset);
            }
        }

        public virtual void ConfigurationComplete(AgentConfig newConf) {
            bool isLoggable = SLogger.IsLoggable(Level.FINE);
            if (isLoggable) {
                SLogger.Log(Level.FINE, "new config complete, cancelling prev config timers");
            }

            // (1) Become the shared AgentTimer instance
            _AP_this.AssignNewAgentTimer(MAgentTimer);

            // (2) Cancel the requests of the timers of the old config (their AgentTimer instance is gone and thus more
            // or less rightfully regarded dead already - by the way, with a timer not being restartable, ACFTimer.
            // cancelalways works).
            if (null != MOldTimers) {
                // Blocking request resets on the old configurer before cancelling keeps a late
                // ResetTimerRequests from restarting timers that belong to a configuration being
                // retired.
                MOldConfig.DisableRequestReset();
                CancelAllTimers(MOldTimers);
            }

            // We drop transferred actions from the transferred timers also in this
            // case. Therefore they don't hold on to old TimerFacility configuration
            // objects.
            IJIterator iter = MUpgradedTimers.Iterator();
            while (iter.HasNext()) {
                ACFTimer tTimer = (ACFTimer)iter.Next();
                // Carried-over timers drop the actions of the previous configuration version, one
                // below the new version.
                tTimer.RemoveActions(new JLong(newConf.GetVersion() - 1L));
            }

            // Configuration request functional extension
            try {
                ServiceWatcher watcher = ServiceWatcher.GetInstance();
                // A failing service watcher only yields a warning; the new configuration still
                // completes.
                watcher.Reconfig(newConf, GetAllTimers());
            } catch (SystemException e) {
                newConf.ReportError(AgentConfig_Constants.WARNING, null, e, SErrors.GetFormatted("svc-watcher-failed"));
            }

            // Dropping the old timers, the old configurer and the timer configs lets the retired
            // configuration be collected.
            EndOfConfig();
        }

        /// <summary>
        /// Release state objects since we're done.
        /// </summary>
        private void EndOfConfig() {
            // EndOfConfig runs after both completion and abort, so nothing carried between
            // configurations outlives the switch.
            MOldConfig = null;
            if (null != MOldTimers) {
                MOldTimers.Clear();
                MOldTimers = null;
            }
            MTimerConfigs = null;
        }

        public virtual void ConfigurationAbort(AgentConfig newConf) {
            bool isLoggable = SLogger.IsLoggable(Level.FINE);
            if (isLoggable) {
                SLogger.Log(Level.FINE, "new config failed, cancelling its timers");
            }
            if (null != MAgentTimer && null != MACFTimers) {
                CancelAllTimers(MACFTimers);
            }
            IJIterator iter = MUpgradedTimers.Iterator();
            while (iter.HasNext()) {
                ACFTimer tTimer = (ACFTimer)iter.Next();
                // On abort the carried-over timers drop the actions added under the failed
                // version, leaving those of the still-active configuration.
                tTimer.RemoveActions(new JLong(newConf.GetVersion()));
            }

            EndOfConfig();
        }

        /// <summary>
        /// cancel all timers in table </summary>
        protected internal virtual void CancelAllTimers(IJMap allTimers) {
            IJSet entrSet = allTimers.EntrySet();
            IJIterator iter = entrSet.Iterator();
            while (iter.HasNext()) {
                IJMap_Entry ajmEnt = (IJMap_Entry)iter.Next();
                ACFTimer aTimer = (ACFTimer)ajmEnt.GetValue();
                aTimer.CancelRequests();
                _AP_this.MAlertMgr.RemoveTimer(aTimer);
            }
        }

        private IJMap GetOldACFTimers(TimedActionsFacility.Configurer oldFacConf) {
            IJMap oldTimers = null;

            /*
             * Clone the old timers, since it's going to be side-effected.
             */
            oldTimers = new JHashMap(oldFacConf.GetACFTimers());

            /*
             * Also clone all upgraded timers.
             */
            IJList upgradedTimers = oldFacConf.GetUpgradedTimers();
            IJIterator iter = upgradedTimers.Iterator();
            while (iter.HasNext()) {
                ACFTimer aTimer = (ACFTimer)iter.Next();
                // Timers the old configuration itself had carried over are added too, so a timer
                // can be carried over again across several reloads.
                oldTimers.Put(aTimer.GetName(), aTimer);
            }

            return oldTimers;
        }

        /// <summary>
        /// Parses a date/time element into the given field. </summary>
        /// <param name="top"> element to find the date/time element under </param>
        /// <param name="timerName"> to qualify error messages </param>
        /// <returns> number of errors found </returns>
        public virtual int ProcessDateTime(XmlElement top, AgentConfig conf, QName timerName, String elmName, ScheduleDate timeField) {
            int errs = 0;
            XmlNodeList nl = top.GetElementsByTagName(elmName, SinstrURI);
            JParsePosition pp = new JParsePosition(0);
            // No matching element is not an error and leaves the target time unchanged; more than
            // one is reported and the first is still parsed.
            if (nl.Count == 0) {
                return errs;
            }
            if (nl.Count > 1) {
                conf.ReportError(AgentConfig_Constants.ERROR, top, null, SErrors.GetString("multiple-tags"), elmName, timerName);
                errs++;
            }
            String time = XMLUtils.GetNodeString(nl.Item(0));
            if (null == MXmlDTF.Parse(time, pp, timeField)) {
                // The error index from the parse position points at where the date text stopped
                // parsing.
                conf.ReportError(AgentConfig_Constants.ERROR, top, null, SErrors.GetString("date-parse-error"), elmName, timerName, new JInteger(pp.GetErrorIndex()));
                errs++;
            }
            return errs;
        }

        private TimedActionsFacility _AP_this;

        /// <summary>
        /// Name of timer service to use (optional, else work local) </summary>
        private JUrl MTimerSvcURL;

        /// <summary>
        /// The virtual clock time </summary>
        private ScheduleDate MVirtClock = new ScheduleDate();

        /// <summary>
        /// to highlight problems with errant clocks </summary>
        private ScheduleDate MConfTime;

        /// <summary>
        /// The timer instance to load into ACFTimers </summary>
        private AgentTimer MAgentTimer;

        /// <summary>
        /// this keeps anybody from ever resetting requests after Configurer of this shall be disabled </summary>
        private Object MResetLock = new Object();
        private bool MResetDisabled = false;

        /// <summary>
        /// The accumulated timer config objects
        /// </summary>
        private IJList MTimerConfigs = new JArrayList();

        /// <summary>
        /// The timers that have successfully compiled an a new config.
        /// <P>key: QName timer name; value: ACFTimer
        /// </summary>
        private JHashMap MACFTimers = new JHashMap();

        /// <summary>
        /// The timers of the old configuration, keyed by timer name.
        /// </summary>
        private IJMap MOldTimers = null;

        /// <summary>
        /// The Configurer of the old AMF configuration
        /// </summary>
        private TimedActionsFacility.Configurer MOldConfig = null;

        /// <summary>
        /// The timers of the old configuration that were upgraded into this one.
        /// </summary>
        private JArrayList MUpgradedTimers = new JArrayList();

        /// <summary>
        /// Parse time format used internally (not in AMF conf) </summary>
        private XMLDateTimeFormat MXmlDTF = new XMLDateTimeFormat();

        /// <summary>
        /// A timer as configured. </summary>
        internal class TimerConfig {
            /// <summary>
            /// Creates a config holding object containing information
            /// about a given timer to be configured.
            /// </summary>
            internal TimerConfig(TimedActionsFacility.Configurer _AP_this, AgentConfig newConf, XmlElement top, IJMap oldTimers) {
                this._AP_this = _AP_this;
                _AP_Init();
                MTop = top;
                ProcessTimer(newConf, oldTimers);
            }

            /// <summary>
            /// The name of this timer.
            /// </summary>
            public virtual QName GetTimerName() {
                return MTimerName;
            }

            /// <summary>
            /// Denotes whether the timer will execute really fast or not.
            /// </summary>
            public virtual bool GetFastTrack() {
                return MFastTrack;
            }

            /// <summary>
            /// The description of the timer.
            /// </summary>
            public virtual String GetTimerDesc() {
                return MDescription;
            }

            /// <summary>
            /// Denotes whether the schedule of firing alerts is schedule driven
            /// or happends at exaclty one point in time.
            /// </summary>
            public virtual TimedActionsFacility.Configurer.ScheduleConfig GetSchedule() {
                return MSchedule;
            }

            /// <summary>
            /// returns an ACFTimer if this TimerConfig describes an existing one, null in
            /// case of a new one.
            /// </summary>
            public virtual ACFTimer GetExisting() {
                return MExisting;
            }

            /// <summary>
            /// Whether new configuration contained errors.
            /// </summary>
            public virtual bool FoundErrs() {
                return MErrors > 0;
            }

            /// <summary>
            /// Returns the Schedule's one alert time if the schedule has been nonnull configured and has one.
            /// </summary>
            public virtual ScheduleDate GetOneAlertTime() {
                // Zero means no oneAlert time was parsed, and null is returned then.
                return MOneAlertTime.GetTime() == 0L ? null : MOneAlertTime;
            }

            /// <summary>
            /// The time zone chosen to interpret dates (from schedule or oneAlertTime)?
            /// </summary>
            public virtual JTimeZone GetTimeZone() {
                JTimeZone tzone = null;
                // The schedule's start zone wins; without a schedule the oneAlert time's zone is
                // used, possibly that of an unset time.
                if (null != MSchedule) {
                    tzone = MSchedule.Start().GetTimeZone();
                } else {
                    tzone = MOneAlertTime.GetTimeZone();
                }
                return tzone;
            }

            /// <summary>
            /// The DOM root for this TimerConfig.
            /// </summary>
            public virtual XmlNode GetRootNode() {
                return MTop;
            }

            private void ProcessTimer(AgentConfig conf, IJMap oldTimers) {

                /*
                 * The top level element of the timer to be processed.
                 */
                bool isFinest = SLogger.IsLoggable(Level.FINEST);

                MErrors += ParseTimerName(conf);
                MErrors += ParseFast(conf);

                if (isFinest) {
                    SLogger.Log(Level.FINEST, "parsing timer {0} in ACF", MErrors == 0 ? MTimerName.ToString() : "unknown_name");
                }

                MErrors += ParseDescription();
                MErrors += ProcessSchedule(conf);
                MErrors += ProcessOneAlert(conf, MTimerName, "oneAlert");

                MErrors += ParseActions(conf, MTimerName);
                // now compare with existing timers if in an upgrade
                if (null != oldTimers) {
                    // A timer of the old configuration with the same name becomes the candidate to
                    // carry over.
                    MExisting = (ACFTimer)oldTimers.Get(MTimerName);
                }
            }

            private int ProcessOneAlert(AgentConfig conf, QName tmrName, String elmName) {
                bool isFinest = SLogger.IsLoggable(Level.FINEST);
                int errs = 0;
                TimedActionsFacility.Configurer facConf = _AP_this;
                XmlNodeList nl = MTop.GetElementsByTagName(elmName, SinstrURI);
                if (nl.Count == 0) {
                    return errs;
                }
                if (nl.Count > 1) {
                    conf.ReportError(AgentConfig_Constants.ERROR, MTop, null, SErrors.GetString("multiple-tags"), elmName, tmrName);
                    errs++;
                }
                if (isFinest) {
                    SLogger.Finest("Found oneAlert time in " + Support.ToString(tmrName));
                }
                errs += facConf.ProcessDateTime(MTop, conf, tmrName, "alertTime", MOneAlertTime);
                return errs;
            }

            private int ParseActions(AgentConfig conf, QName tmrName) {
                int errs = 0;
                XmlNodeList actionsNl = MTop.GetElementsByTagName("actions", SinstrURI);
                XmlNodeList saListNl = MTop.GetElementsByTagName("actionList", SinstrURI);
                int actionsCount = actionsNl.Count + saListNl.Count;
                if (actionsCount == 0) {
                    // A timer without actions only gets a warning and adds no error, so it is
                    // still configured.
                    conf.ReportError(AgentConfig_Constants.WARNING, MTop, null, SErrors.GetString("timer-missing-actions"), tmrName);
                }
                return errs;
            }

            private int ParseTimerName(AgentConfig conf) {
                int errs = 0;
                String tmrName = conf.GetRequiredAttr(MTop, null, "name", "timer name");
                if (null == tmrName) {
                    // A placeholder name keeps later steps and messages working when the name
                    // attribute is missing.
                    MTimerName = new QName(null, "%none%");
                    errs++;
                } else {
                    if (null != tmrName) {
                        JStringCharacterIterator iter = new JStringCharacterIterator(tmrName);
                        // Any whitespace in the name is one error, counted once because the loop
                        // stops at the first one.
                        for (char ch = iter.First(); ch != IJCharacterIterator_Constants.DONE; ch = iter.Next())
                            if (System.Char.IsWhiteSpace(ch)) {
                                conf.ReportError(AgentConfig_Constants.ERROR, MTop, null, SErrors.GetString("timer-name-spaces"), tmrName);
                                errs += 1;
                                break;
                            }
                    }
                    MTimerName = conf.BuildDefinitionQName(tmrName);
                }
                return errs;
            }

            private int ParseFast(AgentConfig conf) {
                int errs = 0;
                JBoolean fastTrack = conf.GetBooleanAttr(MTop, null, "fast", false);
                // A missing fast attribute means false.
                MFastTrack = (null != fastTrack) ? fastTrack.BooleanValue() : false;
                return errs;
            }

            private int ParseDescription() {
                XmlNodeList descList = MTop.GetElementsByTagName("description", SinstrURI);
                MDescription = descList.Count > 0 ? XMLUtils.GetNodeString(descList.Item(0)) : "";
                return 0;
            }

            private int ProcessSchedule(AgentConfig conf) {
                int errs = 0;
                XmlNodeList nl = MTop.GetElementsByTagName("schedule", SinstrURI);
                if (nl.Count == 0) {
                    return errs;
                }
                if (nl.Count > 1) {
                    conf.ReportError(AgentConfig_Constants.ERROR, MTop, null, SErrors.GetString("multiple-scheds"), MTimerName);
                    errs++;
                }
                XmlElement schedElm = (XmlElement)nl.Item(0);
                MSchedule = new TimedActionsFacility.Configurer.ScheduleConfig(_AP_this);
                errs += MSchedule.ProcessSchedule(conf, schedElm, MTimerName);
                return errs;
            }

            private void _AP_Init() {
                MTop = null;
                MTimerName = null;
                MDescription = null;
                MSchedule = null;
                MOneAlertTime = new ScheduleDate();
                MExisting = null;
                MErrors = 0;
                MFastTrack = false;
            }

            private TimedActionsFacility.Configurer _AP_this;
            /// <summary>
            /// The DOM root for this TimerConfig.
            /// </summary>
            private XmlElement MTop;

            /// <summary>
            /// The name of this timer.
            /// </summary>
            private QName MTimerName;

            /// <summary>
            /// The description of the timer.
            /// </summary>
            private String MDescription;

            /// <summary>
            /// Denotes whether the schedule of firing alerts is schedule driven
            /// or happends at exaclty one point in time.
            /// </summary>
            private TimedActionsFacility.Configurer.ScheduleConfig MSchedule;

            /// <summary>
            /// Denotes the one alert time. If set to greater than 0 then no schedule must be configured.
            /// </summary>
            private ScheduleDate MOneAlertTime;

            /// <summary>
            /// Denotes an existing timer we consider upgradable to teh new config which we construct when this is not null.
            /// </summary>
            private ACFTimer MExisting;

            /// <summary>
            /// How many errors did we find while processing.
            /// </summary>
            private int MErrors;

            /// <summary>
            /// Denotes whether the timer will execute really fast or not.
            /// </summary>
            private bool MFastTrack;
        }

        /// <summary>
        /// Schedule as configured, based on ScheduleDef.
        /// </summary>
        public class ScheduleConfig : ScheduleDef {
            internal ScheduleConfig(TimedActionsFacility.Configurer _AP_this) {
                this._AP_this = _AP_this;
            }

            /// <summary>
            /// expose @link#getStartTime so the ACF package can see it. </summary>
            public virtual ScheduleDate Start() {
                return GetStartTime();
            }

            /// <summary>
            /// expose @link#getStopTime so the ACF package can see it. </summary>
            public virtual ScheduleDate Stop() {
                return GetStopTime();
            }

            /// <summary>
            /// expose @link#getSchedulePatterns so the ACF package can see it. </summary>
            public virtual SchedulePattern[] Patterns() {
                return GetSchedulePatterns();
            }

            /// <summary>
            /// </summary>
            /// <param name="conf"> AgentConfig in progress, receives the parse errors </param>
            /// <param name="schedElm"> the timer/schedule element </param>
            /// <returns> the number of errors found; when zero this object has become a valid schedule </returns>
            public virtual int ProcessSchedule(AgentConfig conf, XmlElement schedElm, QName tmrName) {
                int errs = 0;

                /*
                 * Collects the error messages of the schedule parser.
                 */
                JArrayList tzones = new JArrayList();

                // The list receives the parser's error messages, one report each when any error is
                // counted.
                errs = XMLScheduleParser.ParseSchedule(tzones, this, schedElm, tmrName);
                if (errs > 0) {
                    for (int i = 0; i < tzones.Size(); i++) {
                        conf.ReportError(AgentConfig_Constants.ERROR, schedElm, null, (String)tzones.Get(i));
                    }
                } else {
                    // Only a schedule parsed without errors is marked valid and gets its type set.
                    SetValid(true);
                    SetType();
                }
                return errs;
            }

            private TimedActionsFacility.Configurer _AP_this;
        }
    }

}
}
