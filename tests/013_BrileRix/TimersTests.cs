/*
 * Tests the timer facility in two ways: end to end through a running agent, and through direct
 * calls on the timer classes. The end-to-end tests put a timer facility configuration with
 * putConfigurationIgnoreVersion, then poll getTimers, instruments or the message history. They
 * also move timers with the virtual-clock operation, and a second agent serves as a remote timer
 * service. The direct tests drive InternalTimerMgr, AlertTimesTracker, ACFTimer (through
 * reflection) and MessagedAgentTimer (over RealProxy stubs). Most schedules are built from the
 * current wall-clock second, and results are awaited with WaitFor or fixed sleeps. Outcomes
 * therefore depend on real time passing while the test runs.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Runtime.Serialization;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using BrileRix.Framework.Net;
using BrileRix.Framework.Util;
using BrileRix.Tests.AgentNS;
using BrileRix.Timers;
using BrileRix.Timerutil;
using Xunit;

namespace BrileRix.Tests.Timers
{
    /// <summary>The agent's web application on its own ports, for the timer tests.</summary>
    public class TimerHostFixture : IDisposable
    {
        /// <summary>
        /// Agent under test, on its own HTTP and FastCGI ports so it does not collide with other
        /// fixtures.
        /// </summary>
        public readonly AgentHost Agent = new AgentHost("inServer", "8113", "9113");
        // A second agent whose ExternalTimer serves the first one as its timer service.
        public readonly AgentHost TimerService = new AgentHost("inServer", "8114", "9114");

        public void Dispose()
        {
            Agent.Dispose();
            TimerService.Dispose();
        }
    }

    /// <summary>
    /// The timed actions facility and the ExternalTimer module, loaded from the module list into the
    /// running agent and driven through its management operations.
    /// </summary>
    public class TimersTests : IClassFixture<TimerHostFixture>
    {
        /// <summary>
        /// Namespace of the agent's management messages.
        /// </summary>
        private const string AMF = AgentHost.AMF;
        /// <summary>
        /// Target namespace of the timer facility's configuration; timers and instruments defined
        /// there are named t: in the requests below.
        /// </summary>
        private const string TIMERS_NS = "urn:com.brilerix.amf.settings.timers";
        private readonly AgentHost Host;
        private readonly AgentHost TimerService;

        public TimersTests(TimerHostFixture host)
        {
            Host = host.Agent;
            TimerService = host.TimerService;
        }

        /// <summary>
        /// Puts the configuration on the agent under test.
        /// </summary>
        private string PutTimerFacility(string content)
        {
            return PutTimerFacility(Host, content);
        }

        /// <summary>
        /// Wraps content in a version 1 timerFacility element in TIMERS_NS, inside
        /// putConfigurationIgnoreVersion, and binds the prefix t to TIMERS_NS for the content.
        /// Returns the raw management response, which callers check for configurationOkay or an
        /// error text.
        /// </summary>
        private static string PutTimerFacility(AgentHost agent, string content)
        {
            return agent.Management("<ap:putConfigurationIgnoreVersion xmlns:ap=\"" + AMF + "\"><ap:timerFacility targetNamespace=\"" + TIMERS_NS
                + "\" version=\"1\" xmlns:t=\"" + TIMERS_NS + "\">" + content + "</ap:timerFacility></ap:putConfigurationIgnoreVersion>");
        }

        /// <summary>
        /// Formats the time as-is with a literal Z, so callers must pass a UTC time; a local time
        /// would be printed unchanged and still marked Z.
        /// </summary>
        private static string XsdTime(DateTime utc)
        {
            return utc.ToString("yyyy-MM-dd'T'HH:mm:ss'Z'");
        }

        /// <summary>
        /// Polls up to 30 times, one second apart, and returns the first response that matches.
        /// After a timeout it returns the last response, so the caller's assertion fails with that
        /// response in view.
        /// </summary>
        private static string WaitFor(Func<string> poll, string expected)
        {
            string last = null;
            for (int i = 0; i < 30; i++)
            {
                last = poll();
                if (Regex.IsMatch(last, expected))
                {
                    return last;
                }
                Thread.Sleep(1000);
            }
            return last;
        }

        [Fact]
        public void ConfiguredTimerRunsItsActionsOnItsSchedule()
        {
            // The log destination stands in a configuration of its own, imported by the timer facility's.
            Assert.Contains("configurationOkay", Host.Management("<ap:putConfigurationIgnoreVersion xmlns:ap=\"" + AMF + "\">"
                + "<ap:definitionConfiguration targetNamespace=\"urn:test:tickdefs\" version=\"1\"><ap:logDestination name=\"ticks\">"
                + "<ap:messageHistoryLog><ap:name>tickHistory</ap:name><ap:numTables>2</ap:numTables><ap:expiration><ap:messages>100</ap:messages>"
                + "</ap:expiration></ap:messageHistoryLog></ap:logDestination></ap:definitionConfiguration></ap:putConfigurationIgnoreVersion>"));
            // Wall-clock milliseconds since the Unix epoch, taken before the timer exists; the
            // history check later allows one second of slack before it.
            long configured = (long) (DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalMilliseconds;
            string put = PutTimerFacility("<ap:import targetNamespace=\"urn:test:tickdefs\"/>"
                + "<ap:timedActions><ap:timer name=\"tick\"><ap:description>every second</ap:description>"
                + "<ap:schedule><ap:second>0-59</ap:second></ap:schedule>"
                + "<ap:actions><ap:log><ap:input><ap:request/></ap:input><ap:logDestination ref=\"d:ticks\" xmlns:d=\"urn:test:tickdefs\"/></ap:log></ap:actions>"
                + "</ap:timer></ap:timedActions>");
            Assert.Contains("configurationOkay", put);

            // Waits for a nonzero alert count for tick; an alert count of 0 never matches [1-9].
            string timers = WaitFor(() => Host.Management("<ap:getTimers xmlns:ap=\"" + AMF + "\"/>"), "tick\">\\s*<numberOfAlerts>[1-9]");
            Assert.Matches("tick\">\\s*<numberOfAlerts>[1-9]", timers);
            Assert.Contains("nextExpectedAlert", timers);

            // The log action of each alert wrote the timer's alert message to the history.
            string history = Host.Management("<ap:readFromMessageHistory xmlns:ap=\"" + AMF + "\"><ap:trafficLogName>tickHistory</ap:trafficLogName>"
                + "<ap:search><ap:direction>backward</ap:direction></ap:search></ap:readFromMessageHistory>");
            // Time of the newest message in the tickHistory log, read backward from the most
            // recent entry.
            Match last = Regex.Match(history, "lastMessageTime=\"([0-9]+)\"");
            Assert.True(last.Success, history);
            // The logged message must be no older than the configuration, minus 1000 ms to allow
            // for clock rounding between the test and the agent.
            Assert.True(long.Parse(last.Groups[1].Value) >= configured - 1000, history);
        }

        [Fact]
        public void ConfiguredTimerRunsThroughATimerServiceOverSoap()
        {
            // The other agent's ExternalTimer serves once a configuration has chosen its local timer.
            Assert.Contains("configurationOkay", PutTimerFacility(TimerService, "<ap:timedActions/>"));
            // The other agent's management URL serves as this agent's timer service, so
            // remoteTick's alerts come over SOAP.
            string put = PutTimerFacility("<ap:timerService url=\"" + TimerService.ManagementUrl + "\"/>"
                + "<ap:timedActions><ap:timer name=\"remoteTick\"><ap:schedule><ap:second>0-59</ap:second></ap:schedule>"
                + "<ap:actions/></ap:timer></ap:timedActions>");
            Assert.Contains("configurationOkay", put);

            // A nonzero alert count shows that alerts arrived through the remote service.
            string timers = WaitFor(() => Host.Management("<ap:getTimers xmlns:ap=\"" + AMF + "\"/>"), "remoteTick\">\\s*<numberOfAlerts>[1-9]");
            Assert.Matches("remoteTick\">\\s*<numberOfAlerts>[1-9]", timers);

            // A timer service that does not answer fails the configuration.
            string deaf = PutTimerFacility("<ap:timerService url=\"http://127.0.0.1:1/timers\"/><ap:timedActions/>");
            // The unanswered URL makes the whole put fail with this message.
            Assert.Contains("The configured timer service does not answer", deaf);
        }

        [Fact]
        public void VirtualClockMovesTheTimersAhead()
        {
            // Two timers whose names differ only in case, both alerting every second.
            Assert.Contains("configurationOkay", PutTimerFacility("<ap:timedActions><ap:timer name=\"clocked\"><ap:schedule><ap:second>0-59</ap:second>"
                + "</ap:schedule><ap:actions/></ap:timer><ap:timer name=\"Clocked\"><ap:schedule><ap:second>0-59</ap:second>"
                + "</ap:schedule><ap:actions/></ap:timer></ap:timedActions>"));
            // Waits until the timers are running, so that they have a last alert the clock can be
            // set past.
            WaitFor(() => Host.Management("<ap:getTimers xmlns:ap=\"" + AMF + "\"/>"), "clocked\">\\s*<numberOfAlerts>[1-9]");

            DateTime ahead = DateTime.UtcNow.AddHours(1);
            // A timer named in the set moves alone; a name differing only in case is another timer.
            Host.Management("<ap:timerVirtualClockSet xmlns:ap=\"" + AMF + "\" xmlns:t=\"" + TIMERS_NS + "\"><ap:timerName>t:clocked</ap:timerName>"
                + "<ap:timerVirtualClock>" + XsdTime(ahead.AddMinutes(-30)) + "</ap:timerVirtualClock></ap:timerVirtualClockSet>");
            string named = Host.Management("<ap:getTimers xmlns:ap=\"" + AMF + "\"/>");
            // The lazy match runs up to the first closing timer tag, so it isolates one timer's
            // element; only clocked carries a virtual time.
            Assert.Contains("virtualTime", Regex.Match(named, ":clocked\">[\\s\\S]*?</timer>").Value);
            Assert.DoesNotContain("virtualTime", Regex.Match(named, ":Clocked\">[\\s\\S]*?</timer>").Value);
            // No timer name is given here, and the response is expected to show a virtual time
            // about an hour ahead.
            string set = Host.Management("<ap:timerVirtualClockSet xmlns:ap=\"" + AMF + "\"><ap:timerVirtualClock>" + XsdTime(ahead)
                + "</ap:timerVirtualClock></ap:timerVirtualClockSet>");
            Assert.Contains("timerVirtualClockSetResponse", set);
            string timers = Host.Management("<ap:getTimers xmlns:ap=\"" + AMF + "\"/>");
            Match virtualTime = Regex.Match(timers, "<virtualTime>([^<]+)<");
            Assert.True(virtualTime.Success, timers);
            // The first virtualTime in the response must be within one minute of the time set.
            Assert.InRange(DateTimeOffset.Parse(virtualTime.Groups[1].Value).UtcDateTime, ahead.AddMinutes(-1), ahead.AddMinutes(1));

            // A clock at or before a timer's last alert is refused, and so is a set without a clock.
            Assert.Contains("Client.InvalidDocument", Host.Management("<ap:timerVirtualClockSet xmlns:ap=\"" + AMF + "\">"
                + "<ap:timerVirtualClock>2020-01-01T00:00:00Z</ap:timerVirtualClock></ap:timerVirtualClockSet>"));
            Assert.Contains("Client.InvalidDocument", Host.Management("<ap:timerVirtualClockSet xmlns:ap=\"" + AMF + "\"/>"));
        }

        /// <summary>The given seconds from now, as a schedule's second list.</summary>
        private static string SecondsFromNow(params int[] offsets)
        {
            // Seconds wrap at 60 and are sorted. Example: at second 57, offsets 5 and 6 give 62 %
            // 60 = 2 and 63 % 60 = 3, so the list is "2,3".
            int now = DateTime.UtcNow.Second;
            return string.Join(",", offsets.Select(o => (now + o) % 60).OrderBy(s => s));
        }

        [Fact]
        public void TimersWhoseNamesDifferByADigitKeepAllTheirRequests()
        {
            // w's eleventh request once had the id of w1's first, which then took its place.
            Assert.Contains("configurationOkay", PutTimerFacility("<ap:timedActions><ap:timer name=\"w\"><ap:schedule><ap:second>"
                + SecondsFromNow(5, 6, 7, 8, 9, 10, 11, 12, 13, 14, 15) + "</ap:second></ap:schedule><ap:actions/></ap:timer>"
                + "<ap:timer name=\"w1\"><ap:schedule><ap:second>" + SecondsFromNow(40) + "</ap:second></ap:schedule><ap:actions/></ap:timer></ap:timedActions>"));
            // w's schedule lists eleven seconds, so it must reach exactly 11 alerts; w1's single
            // alert is 40 seconds away.
            Assert.Matches("w\">\\s*<numberOfAlerts>11<", WaitFor(() => Host.Management("<ap:getTimers xmlns:ap=\"" + AMF + "\"/>"), "w\">\\s*<numberOfAlerts>11<"));
        }

        private class Calls : InternalCallback
        {
            /// <summary>
            /// Incremented with Interlocked because the timer manager's threads make the calls
            /// while the test thread reads the count.
            /// </summary>
            public int Count;

            public void Call(BrileRix.Xmlaccess.Xml.QName timerName, JDate alertTime)
            {
                Interlocked.Increment(ref Count);
            }
        }

        /// <summary>
        /// Parses a schedule with only a second list and names it in TIMERS_NS, as the agent names
        /// configured timers.
        /// </summary>
        private static ScheduleDef Schedule(string name, string seconds)
        {
            ScheduleDef sched = XMLScheduleParser.GetSchedule("<ap:schedule xmlns:ap=\"" + AMF + "\"><ap:second>"
                + seconds + "</ap:second></ap:schedule>");
            sched.SetTimerName(new BrileRix.Xmlaccess.Xml.QName(TIMERS_NS, name));
            return sched;
        }

        [Fact]
        public void InternalTimersWhoseNamesDifferByADigitKeepAllTheirRequests()
        {
            InternalTimerMgr timers = new InternalTimerMgr();
            Calls t = new Calls();
            // Eleven alerts, 3 to 13 seconds from now, fall within the 15-second sleep; t1's alert
            // 40 seconds out comes after the timers are cancelled.
            timers.CreateTimer(Schedule("t", SecondsFromNow(3, 4, 5, 6, 7, 8, 9, 10, 11, 12, 13)), t);
            timers.CreateTimer(Schedule("t1", SecondsFromNow(40)), new Calls());
            Thread.Sleep(15000);
            timers.CancelAllTimers();
            Assert.Equal(11, t.Count);
        }

        [Fact]
        public void InternalTimerWithNoTimeLeftAfterItsClockIsSetStopsAlerting()
        {
            // The stop time is five minutes away, so the timer keeps alerting until its clock is
            // moved.
            InternalTimerMgr timers = new InternalTimerMgr();
            Calls calls = new Calls();
            DateTime stop = DateTime.UtcNow.AddMinutes(5);
            ScheduleDef sched = XMLScheduleParser.GetSchedule("<ap:schedule xmlns:ap=\"" + AMF + "\"><ap:second>0-59</ap:second>"
                + "<ap:stopTime>" + XsdTime(stop) + "</ap:stopTime></ap:schedule>");
            sched.SetTimerName(new BrileRix.Xmlaccess.Xml.QName(TIMERS_NS, "stopping"));
            timers.CreateTimer(sched, calls);
            // 2.5 seconds of a schedule for every second gives at least one alert.
            Thread.Sleep(2500);
            Assert.True(calls.Count > 0);
            // A clock past the stop time leaves no further time: the timer's requests end.
            timers.SetVirtualClock(sched.GetTimerName(), new ScheduleDate(BrileRix.Framework.Lang.JSystem.CurrentTimeMillis() + 3600000L, (JTimeZone) null));
            // Half a second lets an alert already under way finish before the count is taken.
            Thread.Sleep(500);
            int count = calls.Count;
            Thread.Sleep(3000);
            timers.CancelAllTimers();
            // No alert may come during the three seconds after the snapshot.
            Assert.Equal(count, calls.Count);
        }

        [Fact]
        public void AnAlertOutOfOrderTakesItsNextTimeInTheTracker()
        {
            // Two requests, due at 1000 ms and 2000 ms.
            JArrayList requests = new JArrayList();
            foreach (long time in new[] { 1000L, 2000L })
                requests.Add(new TimerRequest("r" + time, new JDate(time), new FacilityAlertMgr(), 0));
            AlertTimesTracker tracker = new AlertTimesTracker(requests, new JDate(0));
            // The 2000 alert arrives first, with 3000 as its next time. The request due at 1000 is
            // still outstanding, so 1000 stays the expected time.
            tracker.AlertArrival(new JDate(2000), new JDate(3000));
            Assert.Equal(1000, tracker.GetExpectedTime().GetTime());
            // Once 1000 arrives with 4000 as its next time, the earliest outstanding time is 3000.
            tracker.AlertArrival(new JDate(1000), new JDate(4000));
            Assert.Equal(3000, tracker.GetExpectedTime().GetTime());
        }

        [Fact]
        public void ALateAlertIsQueuedBeforeTheLaterOnes()
        {
            // The constructor is skipped, so only MAlerts is set, which is all that EnqueueAlert
            // needs here.
            ACFTimer timer = (ACFTimer) FormatterServices.GetUninitializedObject(typeof(ACFTimer));
            FieldInfo alerts = typeof(ACFTimer).GetField("MAlerts", BindingFlags.NonPublic | BindingFlags.Instance);
            alerts.SetValue(timer, new JLinkedList());
            MethodInfo enqueue = typeof(ACFTimer).GetMethod("EnqueueAlert", BindingFlags.NonPublic | BindingFlags.Instance);
            // Alerts are queued for 1000, 3000 and then 2000; the late 2000 must land between the
            // other two.
            foreach (long time in new[] { 1000L, 3000L, 2000L })
                enqueue.Invoke(timer, new object[] { new ACFTimer.Alert("a", new JDate(time), null, null, 1, null) });
            JLinkedList queued = (JLinkedList) alerts.GetValue(timer);
            Assert.Equal(new[] { 1000L, 2000L, 3000L }, Enumerable.Range(0, 3).Select(i => ((ACFTimer.Alert) queued.Get(i)).SchedTimeMills()));
        }

        /// <summary>An interface whose every call does nothing and returns null.</summary>
        private class AnyCall : System.Runtime.Remoting.Proxies.RealProxy
        {
            /// <summary>
            /// Proxy for the given interface type; the transparent proxy can be cast to that
            /// interface.
            /// </summary>
            public AnyCall(Type type) : base(type) { }

            /// <summary>
            /// Answers every call with a null return value and no out arguments.
            /// </summary>
            public override System.Runtime.Remoting.Messaging.IMessage Invoke(System.Runtime.Remoting.Messaging.IMessage msg)
            {
                return new System.Runtime.Remoting.Messaging.ReturnMessage(null, null, 0, null, (System.Runtime.Remoting.Messaging.IMethodCallMessage) msg);
            }
        }

        private class Messaged : MessagedAgentTimer
        {
            /// <summary>
            /// Gives the base constructor a stub messaging system, so the timer can be built
            /// without a running agent.
            /// </summary>
            public Messaged() : base((BrileRix.AgentNS.MessagingSystem) new AnyCall(typeof(BrileRix.AgentNS.MessagingSystem)).GetTransparentProxy()) { }
        }

        [Fact]
        public void MessagedTimerForAnotherServiceLeavesTheFirstTimersAgentUrl()
        {
            // Stub configuration: every member returns null.
            BrileRix.AgentNS.AgentConfig conf = (BrileRix.AgentNS.AgentConfig) new AnyCall(typeof(BrileRix.AgentNS.AgentConfig)).GetTransparentProxy();
            MessagedAgentTimer first = new Messaged();
            first.Configure(conf, new JUrl("http://127.0.0.1:8001/timers"), new JUrl("http://127.0.0.1:8002/management"));
            // Configuring an already configured timer for another service returns a new timer and
            // leaves the first one's agent URL alone.
            MessagedAgentTimer second = first.Configure(conf, new JUrl("http://127.0.0.1:8003/timers"), new JUrl("http://127.0.0.1:8004/management"));
            // MAgentURL is private, so it is read through reflection on both instances.
            FieldInfo agentUrl = typeof(MessagedAgentTimer).GetField("MAgentURL", BindingFlags.NonPublic | BindingFlags.Instance);
            Assert.NotSame(first, second);
            Assert.Equal("http://127.0.0.1:8002/management", agentUrl.GetValue(first).ToString());
            Assert.Equal("http://127.0.0.1:8004/management", agentUrl.GetValue(second).ToString());
        }

        [Fact]
        public void VirtualClockMovesEachRequestOfATimerAheadAndACronTimerBack()
        {
            string showSeen = "<ap:showInstruments xmlns:ap=\"" + AMF + "\" xmlns:t=\"" + TIMERS_NS + "\"><ap:instrument name=\"t:seen\"/></ap:showInstruments>";
            string seen = "<ap:instruments><ap:instrument instrumentName=\"seen\" type=\"text\"/></ap:instruments>";
            // Each alert sets the text instrument t:seen to the alertTime found in its request.
            string actions = "<ap:actions><ap:updateInstrument instrumentName=\"t:seen\"><ap:methodCall methodName=\"set\"><ap:methodParameter>"
                + "<ap:xpath pattern=\"!request//ap:alertTime\"/></ap:methodParameter></ap:methodCall></ap:updateInstrument></ap:actions>";
            // Three alerts, 6, 8 and 10 seconds from now.
            Assert.Contains("configurationOkay", PutTimerFacility(seen + "<ap:timedActions><ap:timer name=\"thrice\"><ap:schedule><ap:second>"
                + SecondsFromNow(6, 8, 10) + "</ap:second></ap:schedule>" + actions + "</ap:timer></ap:timedActions>"));
            DateTime ahead = DateTime.UtcNow.AddHours(1);
            // With no timer named, the clock of every timer moves an hour ahead.
            Assert.Contains("<Okay>", Host.Management("<ap:timerVirtualClockSet xmlns:ap=\"" + AMF + "\"><ap:timerVirtualClock>" + XsdTime(ahead)
                + "</ap:timerVirtualClock></ap:timerVirtualClockSet>"));
            // All three requests must still fire after the clock moved.
            Assert.Matches("thrice\">\\s*<numberOfAlerts>3<", WaitFor(() => Host.Management("<ap:getTimers xmlns:ap=\"" + AMF + "\"/>"), "thrice\">\\s*<numberOfAlerts>3<"));
            Func<DateTime> lastSeen = () => DateTimeOffset.Parse(Regex.Match(Host.Management(showSeen), "<text>([^<]+)<").Groups[1].Value).UtcDateTime;
            // The last alert time follows the virtual clock: at or after ahead, and within 12
            // seconds of it, covering the 10-second offset.
            Assert.InRange(lastSeen(), ahead, ahead.AddSeconds(12));

            // A monthly timer due yesterday at this time, in a few seconds, alerts once the clock is a day back.
            DateTime due = DateTime.Now.AddSeconds(6).AddDays(-1);
            // The schedule's fields come from local time (DateTime.Now), and the final check
            // converts due to UTC before comparing.
            Assert.Contains("configurationOkay", PutTimerFacility(seen + "<ap:timedActions><ap:timer name=\"monthly\"><ap:schedule><ap:second>" + due.Second
                + "</ap:second><ap:minute>" + due.Minute + "</ap:minute><ap:hour>" + due.Hour + "</ap:hour><ap:dayOfMonth>" + due.Day
                + "</ap:dayOfMonth></ap:schedule>" + actions + "</ap:timer></ap:timedActions>"));
            // The clock is set a day back, which puts the monthly timer about six seconds before
            // its due time.
            Assert.Contains("<Okay>", Host.Management("<ap:timerVirtualClockSet xmlns:ap=\"" + AMF + "\"><ap:timerVirtualClock>"
                + XsdTime(DateTime.UtcNow.AddDays(-1)) + "</ap:timerVirtualClock></ap:timerVirtualClockSet>"));
            Assert.Matches("monthly\">\\s*<numberOfAlerts>1<", WaitFor(() => Host.Management("<ap:getTimers xmlns:ap=\"" + AMF + "\"/>"), "monthly\">\\s*<numberOfAlerts>1<"));
            // Compared to the second in the sortable "s" format, so the UTC time of due must equal
            // the alert time the instrument saw.
            Assert.Equal(due.ToUniversalTime().ToString("s"), lastSeen().ToString("s"));
        }

        [Fact]
        public void TimersWhoseClockIsSetWithARequestDueAtOnceKeepAlerting()
        {
            // A request for every second but one: the one for the clock's own second is due at once,
            // and once fired before its timer was filed again, it was cancelled for good. Each timer
            // is set twice, as a first set finds the agent's code cold and seldom lost that race.
            int skip = (DateTime.UtcNow.Second + 30) % 60;
            string seconds = string.Join(",", Enumerable.Range(0, 60).Where(s => s != skip));
            string[] names = { "m1", "m2", "m3" };
            Assert.Contains("configurationOkay", PutTimerFacility("<ap:timedActions>" + string.Concat(names.Select(n => "<ap:timer name=\"" + n
                + "\"><ap:schedule><ap:second>" + seconds + "</ap:second></ap:schedule><ap:actions/></ap:timer>")) + "</ap:timedActions>"));
            WaitFor(() => Host.Management("<ap:getTimers xmlns:ap=\"" + AMF + "\"/>"), "m3\">\\s*<numberOfAlerts>[1-9]");
            DateTime ahead = DateTime.UtcNow;
            // Each timer is set twice, an hour and then two hours ahead; ahead ends at the second
            // time.
            for (int hours = 1; hours <= 2; hours++)
            {
                ahead = DateTime.UtcNow.AddHours(hours);
                foreach (string name in names)
                    Assert.Contains("<Okay>", Host.Management("<ap:timerVirtualClockSet xmlns:ap=\"" + AMF + "\" xmlns:t=\"" + TIMERS_NS + "\"><ap:timerName>t:"
                        + name + "</ap:timerName><ap:timerVirtualClock>" + XsdTime(ahead) + "</ap:timerVirtualClock></ap:timerVirtualClockSet>"));
            }
            // Six seconds give each timer time to file its next request after the second set.
            Thread.Sleep(6000);
            string timers = Host.Management("<ap:getTimers xmlns:ap=\"" + AMF + "\"/>");
            // Each timer's next expected alert must lie 3 to 30 seconds past the last clock set;
            // this shows the timer is still scheduled.
            foreach (string name in names)
                Assert.InRange(DateTimeOffset.Parse(Regex.Match(timers, name + "\">[\\s\\S]*?<nextExpectedAlert>([^<]+)<").Groups[1].Value).UtcDateTime,
                    ahead.AddSeconds(3), ahead.AddSeconds(30));
        }

        [Fact]
        public void AlertsSkippedByAClockSetAheadCountAsMissed()
        {
            // A timer for every second, so an hour's jump skips about 3600 alerts.
            Assert.Contains("configurationOkay", PutTimerFacility("<ap:timedActions><ap:timer name=\"skipper\"><ap:schedule><ap:second>0-59</ap:second>"
                + "</ap:schedule><ap:actions/></ap:timer></ap:timedActions>"));
            // The timer must have alerted once before the jump.
            WaitFor(() => Host.Management("<ap:getTimers xmlns:ap=\"" + AMF + "\"/>"), "skipper\">\\s*<numberOfAlerts>[1-9]");
            DateTime ahead = DateTime.UtcNow.AddHours(1);
            Assert.Contains("<Okay>", Host.Management("<ap:timerVirtualClockSet xmlns:ap=\"" + AMF + "\"><ap:timerVirtualClock>" + XsdTime(ahead)
                + "</ap:timerVirtualClock></ap:timerVirtualClockSet>"));
            string timers = Host.Management("<ap:getTimers xmlns:ap=\"" + AMF + "\"/>");
            // One alert for each second of the skipped hour; the range allows the few seconds that
            // pass between the jump and the count.
            Assert.InRange(int.Parse(Regex.Match(timers, "<numberOfMissedAlerts>([0-9]+)<").Groups[1].Value), 3595, 3600);
            // The newest missed alert is the last skipped second, just before the new clock time.
            Assert.InRange(DateTimeOffset.Parse(Regex.Match(timers, "<mostRecentMissedAlert>([^<]+)<").Groups[1].Value).UtcDateTime,
                ahead.AddSeconds(-5), ahead);
        }

        [Fact]
        public void GetTimersFiltersByTheTimerQName()
        {
            // Both timers alert only at minute 0, so none need fire during the test.
            Assert.Contains("configurationOkay", PutTimerFacility("<ap:timedActions><ap:timer name=\"first\"><ap:schedule><ap:minute>0</ap:minute>"
                + "</ap:schedule><ap:actions/></ap:timer><ap:timer name=\"second\"><ap:schedule><ap:minute>0</ap:minute></ap:schedule>"
                + "<ap:actions/></ap:timer></ap:timedActions>"));
            // The filter names second in TIMERS_NS through the prefix t.
            string timers = Host.Management("<ap:getTimers xmlns:ap=\"" + AMF + "\" xmlns:t=\"" + TIMERS_NS + "\"><ap:timerName>t:second</ap:timerName></ap:getTimers>");
            Assert.Contains(":second\"", timers);
            Assert.DoesNotContain(":first\"", timers);
        }

        [Fact]
        public void LocalTimerAlertCarriesItsTimeInTheAmfNamespace()
        {
            Assert.Contains("configurationOkay", PutTimerFacility("<ap:instruments><ap:instrument instrumentName=\"seen\" type=\"text\"/></ap:instruments>"
                + "<ap:timedActions><ap:timer name=\"stamped\"><ap:schedule><ap:second>0-59</ap:second></ap:schedule><ap:actions>"
                + "<ap:updateInstrument instrumentName=\"t:seen\"><ap:methodCall methodName=\"set\"><ap:methodParameter>"
                + "<ap:xpath pattern=\"!request//ap:alertTime\"/></ap:methodParameter></ap:methodCall></ap:updateInstrument>"
                + "</ap:actions></ap:timer></ap:timedActions>"));
            // The time set in the instrument must be a date-time in the amf namespace's alertTime,
            // which the xpath selects.
            string seen = WaitFor(() => Host.Management("<ap:showInstruments xmlns:ap=\"" + AMF + "\" xmlns:t=\"" + TIMERS_NS + "\">"
                + "<ap:instrument name=\"t:seen\"/></ap:showInstruments>"), "<text>20[0-9-]+T");
            Assert.Matches("<text>20[0-9-]+T", seen);
        }

        [Fact]
        public void BadTimerConfigurationsAreReported()
        {
            // A timer name with a space is refused.
            string spaced = PutTimerFacility("<ap:timedActions><ap:timer name=\"two words\"><ap:oneAlert><ap:alertTime>"
                + XsdTime(DateTime.UtcNow.AddHours(1)) + "</ap:alertTime></ap:oneAlert><ap:actions/></ap:timer></ap:timedActions>");
            Assert.Contains("contains white space", spaced);

            // An alert time that is not an xsd date-time is refused.
            string badTime = PutTimerFacility("<ap:timedActions><ap:timer name=\"late\"><ap:oneAlert><ap:alertTime>tomorrow</ap:alertTime>"
                + "</ap:oneAlert><ap:actions/></ap:timer></ap:timedActions>");
            Assert.Contains("is not a date and time", badTime);

            // A timer may hold only one schedule.
            string twoSchedules = PutTimerFacility("<ap:timedActions><ap:timer name=\"twice\"><ap:schedule><ap:minute>5</ap:minute></ap:schedule>"
                + "<ap:schedule><ap:minute>6</ap:minute></ap:schedule><ap:actions/></ap:timer></ap:timedActions>");
            Assert.Contains("more than one schedule", twoSchedules);

            // The timer service is set only in the timer facility's own configuration.
            string misplaced = Host.Management("<ap:putConfiguration xmlns:ap=\"" + AMF + "\"><ap:definitionConfiguration targetNamespace=\"urn:test:timerdefs\" version=\"1\">"
                + "<ap:timerService url=\"http://127.0.0.1:1/timers\"/></ap:definitionConfiguration></ap:putConfiguration>");
            // A timerService element in any other configuration is refused.
            Assert.Contains("is allowed only in configuration " + TIMERS_NS, misplaced);
        }

        /// <summary>
        /// Builds a timerRequest whose alert envelope always carries timerId ext1 and an empty
        /// alertTime. The attributes are passed in raw, so tests can leave out or spoil the start
        /// time.
        /// </summary>
        private string TimerRequest(string attributes, string destination)
        {
            return Host.Management("<ap:timerRequest xmlns:ap=\"" + AMF + "\" " + attributes + "><ap:timerAlertRequest destination=\"" + destination + "\">"
                + "<soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\"><soap:Body><ap:timerAlert>"
                + "<ap:timerId>ext1</ap:timerId><ap:alertTime/></ap:timerAlert></soap:Body></soap:Envelope>"
                + "</ap:timerAlertRequest></ap:timerRequest>");
        }

        [Fact]
        public void ExternalTimerSetsAlertsChecksAndCancelsTimers()
        {
            // The module serves timers once a configuration has chosen the local timer.
            Assert.Contains("configurationOkay", PutTimerFacility("<ap:timedActions/>"));

            // Local listener that receives the alert the module posts to the destination URL.
            HttpListener listener = new HttpListener();
            int port = 8413;
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/alerts/");
            listener.Start();
            try
            {
                // The context is awaited before the timer is set, so an alert that comes quickly
                // is not missed.
                IAsyncResult pending = listener.BeginGetContext(null, null);
                // Starts two seconds from now, alerting every second.
                string start = XsdTime(DateTime.UtcNow.AddSeconds(2));
                string set = TimerRequest("id=\"ext1\" timeStart=\"" + start + "\" interval=\"second\" multiple=\"1\"",
                                          "http://127.0.0.1:" + port + "/alerts/");
                Assert.Contains("timerRequestResponse", set);
                Assert.Contains("id=\"ext1\"", set);

                // Waits up to 30 seconds for the first alert.
                Assert.True(pending.AsyncWaitHandle.WaitOne(30000), "no alert came");
                HttpListenerContext alert = listener.EndGetContext(pending);
                string alertBody = new StreamReader(alert.Request.InputStream).ReadToEnd();
                // Answers the alert with a plain SOAP envelope, so the module sees the alert
                // delivered.
                byte[] ok = Encoding.UTF8.GetBytes("<soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\"><soap:Body><ok/></soap:Body></soap:Envelope>");
                alert.Response.ContentType = "text/xml";
                alert.Response.OutputStream.Write(ok, 0, ok.Length);
                alert.Response.Close();
                Assert.Contains("ext1</ap:timerId>", alertBody);
                Assert.Matches("alertTime>20[0-9-]+T[0-9:]+", alertBody);

                string status = Host.Management("<ap:timerStatus xmlns:ap=\"" + AMF + "\" id=\"ext1\"/>");
                Assert.Contains("timerStatusResponse", status);
                // After an alert, the status shows a positive last alert time.
                Assert.Matches("lastAlertTime>[1-9][0-9]+<", status);

                Assert.Contains("timerCancelResponse", Host.Management("<ap:timerCancel xmlns:ap=\"" + AMF + "\" id=\"ext1\"/>"));
                // After cancelling, the status reports -1 as the last alert time.
                Assert.Contains("lastAlertTime>-1<", Host.Management("<ap:timerStatus xmlns:ap=\"" + AMF + "\" id=\"ext1\"/>"));
            }
            finally
            {
                // Closing the listener also releases the prefix when an assertion fails.
                listener.Close();
            }
        }

        [Fact]
        public void ExternalTimerFaultsBadRequests()
        {
            Assert.Contains("configurationOkay", PutTimerFacility("<ap:timedActions/>"));
            // Without timeStart, the request faults on the start time.
            string noStart = TimerRequest("id=\"ext2\"", "http://127.0.0.1:8413/alerts/");
            Assert.Contains("malformed start time", noStart);
            // An invalid destination faults as a malformed URL.
            string badUrl = TimerRequest("id=\"ext3\" timeStart=\"" + XsdTime(DateTime.UtcNow.AddHours(1)) + "\"", "not a url");
            Assert.Contains("malformed URL", badUrl);
            // A cancel without an id faults.
            string noId = Host.Management("<ap:timerCancel xmlns:ap=\"" + AMF + "\"/>");
            Assert.Contains("timerCancel failed with", noId);
        }
    }
}
