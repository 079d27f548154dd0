/*
 * Exercises `ScheduleDef` built by `XMLScheduleParser` from `ap:schedule` XML. It covers next and
 * previous alerts around an inquiry time, listing start times within a window, start and stop
 * limits, round-tripping through `ToXML`, error reporting, and compound unions. Every expected
 * instant is built with `At` and compared through `GetTime`, so time zones cannot change the
 * comparison. Most schedules are wrapped by `Schedule`, which adds a description and a fixed start
 * time.
 */
using BrileRix.Framework.Util;
using BrileRix.Timerutil;
using Xunit;
using Assert = Xunit.Assert;

namespace BrileRix.Tests.Timerutil
{
    public class ScheduleTests
    {
        /// <summary>
        /// Namespace declaration for the `ap` prefix. `DurationTests` also uses it to build its
        /// schedule XML.
        /// </summary>
        internal const string AP = "xmlns:ap='http://namespace.brilerix.com/amf'";

        private static readonly JTimeZone Utc = JTimeZone.GetTimeZone("GMT");

        /// <summary>
        /// Parses an xsd:dateTime into a GMT `ScheduleDate`. The other test classes also use it to
        /// build the instants they compare.
        /// </summary>
        internal static ScheduleDate At(string xsdDateTime)
        {
            return new XMLDateTimeFormat().Parse(xsdDateTime, new ScheduleDate(0L, Utc));
        }

        /// <summary>
        /// The start time here is later swapped out with `string.Replace`, so that text must match
        /// exactly.
        /// </summary>
        private static string Schedule(string patterns)
        {
            return "<ap:schedule " + AP + "><ap:description>standup</ap:description>" + patterns +
                   "<ap:startTime>2026-01-05T00:00:00Z</ap:startTime></ap:schedule>";
        }

        [Fact]
        public void ScheduleXmlGivesTheNextAndPreviousAlerts()
        {
            JArrayList errors = new JArrayList();
            // The space after the comma in `0, 30` is accepted, as the error count of zero shows.
            ScheduleDef halfHourly = XMLScheduleParser.GetSchedule(errors, Schedule("<ap:minute>0, 30</ap:minute>"));
            Assert.Equal(0, errors.Size());
            Assert.True(halfHourly.IsValid());
            Assert.Equal("standup", halfHourly.GetDescription());

            ScheduleDate inquiry = At("2026-01-06T09:10:00Z");
            // An inquiry at 09:10 falls between the :00 and :30 marks. Next is 09:30 and previous
            // is 09:00.
            Assert.Equal(At("2026-01-06T09:30:00Z").GetTime(), halfHourly.GetNextAlert(inquiry).GetTime());
            Assert.Equal(At("2026-01-06T09:00:00Z").GetTime(), halfHourly.GetPreviousAlert(inquiry).GetTime());

            ScheduleDef daily = XMLScheduleParser.GetSchedule(errors, Schedule("<ap:minute>45</ap:minute><ap:hour>10</ap:hour>"));
            // With both minute and hour fixed, the schedule fires once a day. From 09:10 the alert
            // at 10:45 on the same day is next.
            Assert.Equal(At("2026-01-06T10:45:00Z").GetTime(), daily.GetNextAlert(inquiry).GetTime());
            // After the day's alert, the next is on the following day.
            Assert.Equal(At("2026-01-07T10:45:00Z").GetTime(), daily.GetNextAlert(At("2026-01-06T11:00:00Z")).GetTime());
            // Before the start time there is no previous alert.
            Assert.Null(daily.GetPreviousAlert(At("2026-01-04T12:00:00Z")));

            // Several values in two patterns are a shape the engine does not compute.
            ScheduleDef irregular = XMLScheduleParser.GetSchedule(errors, Schedule("<ap:minute>0,30</ap:minute><ap:hour>9-10</ap:hour>"));
            // The failure is raised by `GetNextAlert`, not by the parser. The check is the message
            // id `schedule-enoimp`.
            Assert.Equal("schedule-enoimp", Assert.Throws<AgentTimerException>(() => irregular.GetNextAlert(inquiry)).GetMessageId());
            // A single day of the month with two hours is refused in the same way as the minute
            // and hour lists above.
            ScheduleDef monthlyTwice = XMLScheduleParser.GetSchedule(errors, Schedule("<ap:dayOfMonth>1</ap:dayOfMonth><ap:hour>8,12</ap:hour><ap:minute>0</ap:minute>"));
            Assert.Equal("schedule-enoimp", Assert.Throws<AgentTimerException>(() => monthlyTwice.GetNextAlert(inquiry)).GetMessageId());

            // Two times found, both after the inquiry: the first is the next alert and there is no previous one.
            ScheduleDef twiceDaily = XMLScheduleParser.GetSchedule(errors, Schedule("<ap:minute>0</ap:minute><ap:hour>8,12</ap:hour>")
                .Replace("2026-01-05T00:00:00Z", "2026-01-06T10:00:00Z"));
            // From 10:17:30 the next alert is 12:00 on the same day. With 08:00 excluded by the
            // start, no previous alert exists.
            Assert.Equal(At("2026-01-06T12:00:00Z").GetTime(), twiceDaily.GetNextAlert(At("2026-01-06T10:17:30Z")).GetTime());
            Assert.Null(twiceDaily.GetPreviousAlert(At("2026-01-06T10:17:30Z")));
        }

        [Fact]
        public void CalendarScheduleSkipsMonthsWithoutItsDayAndIncludesItsStart()
        {
            // A null error list is accepted here.
            ScheduleDef last = XMLScheduleParser.GetSchedule(null, Schedule("<ap:dayOfMonth>31</ap:dayOfMonth><ap:hour>0</ap:hour><ap:minute>0</ap:minute>"));
            // Day 31 exists in neither April nor February, so looking back from mid-May passes
            // over April and lands on March 31.
            Assert.Equal(At("2026-03-31T00:00:00Z").GetTime(), last.GetPreviousAlert(At("2026-05-15T00:00:00Z")).GetTime());
            JArrayList starts = new JArrayList();
            // The window runs from April 1 to September 1. Only May, July and August have a 31st,
            // which gives three start times, with July's at index 1.
            last.GetScheduledTimes(At("2026-04-01T00:00:00Z"), At("2026-09-01T00:00:00Z"), starts, new JArrayList());
            Assert.Equal(3, starts.Size());
            Assert.Equal(At("2026-07-31T00:00:00Z").GetTime(), ((ScheduleDate)starts.Get(1)).GetTime());

            // An alert on the start time is the first one, with or without a fixed month.
            foreach (string month in new string[] { "4", null })
            {
                // The start time sits exactly on an alert time: 09:00 on the 1st.
                ScheduleDef first = XMLScheduleParser.GetSchedule(null, "<ap:schedule " + AP + ">" + (month == null ? "" : "<ap:month>" + month + "</ap:month>")
                    + "<ap:dayOfMonth>1</ap:dayOfMonth><ap:hour>9</ap:hour><ap:minute>0</ap:minute><ap:startTime>2030-04-01T09:00:00Z</ap:startTime></ap:schedule>");
                Assert.Equal(At("2030-04-01T09:00:00Z").GetTime(), first.GetNextAlert(At("2030-03-15T00:00:00Z")).GetTime());
                // The first request's start time is that same alert, so the start bound is
                // inclusive.
                Assert.Equal(At("2030-04-01T09:00:00Z").GetTime(), ((ScheduledTimeRequest)first.GetRequest().Get(0)).StartTime().GetTime());
            }
        }

        [Fact]
        public void PreviousCalendarAlertIsTheLastListedDayBeforeTheInquiry()
        {
            ScheduleDef twiceMonthly = XMLScheduleParser.GetSchedule(null, Schedule("<ap:dayOfMonth>1,15</ap:dayOfMonth><ap:hour>9</ap:hour><ap:minute>30</ap:minute>"));
            // On the 5th, the 1st at 09:30 is the most recent listed day.
            Assert.Equal(At("2026-03-01T09:30:00Z").GetTime(), twiceMonthly.GetPreviousAlert(At("2026-03-05T12:00:00Z")).GetTime());
            // On a listed day, its own alert is the previous one only once its time has passed.
            Assert.Equal(At("2026-02-15T09:30:00Z").GetTime(), twiceMonthly.GetPreviousAlert(At("2026-03-01T08:00:00Z")).GetTime());
            // At 12:00 on the 15th, that day's 09:30 alert has already passed, so it counts as
            // previous.
            Assert.Equal(At("2026-03-15T09:30:00Z").GetTime(), twiceMonthly.GetPreviousAlert(At("2026-03-15T12:00:00Z")).GetTime());
        }

        [Fact]
        public void WeekdayScheduleKeepsEachListedDayAndAnEmptyPatternIsIgnored()
        {
            // Sunday, Tuesday, Thursday and Saturday: after Friday the 9th comes Saturday the 10th.
            ScheduleDef weekdays = XMLScheduleParser.GetSchedule(null, Schedule("<ap:dayOfWeek>0,2,4,6</ap:dayOfWeek><ap:hour>9</ap:hour><ap:minute>0</ap:minute>"));
            // Day numbers count from 0 for Sunday, so 6 is Saturday.
            Assert.Equal(At("2026-01-10T09:00:00Z").GetTime(), weekdays.GetNextAlert(At("2026-01-09T10:00:00Z")).GetTime());
            // An empty `hour` element adds no restriction. The schedule then fires at minute 15 of
            // every hour, so from 10:00 the next alert is 10:15.
            ScheduleDef emptyHour = XMLScheduleParser.GetSchedule(null, Schedule("<ap:minute>15</ap:minute><ap:hour></ap:hour>"));
            Assert.Equal(At("2026-01-09T10:15:00Z").GetTime(), emptyHour.GetNextAlert(At("2026-01-09T10:00:00Z")).GetTime());
        }

        [Fact]
        public void NoAlertComesAfterTheScheduleStopTime()
        {
            ScheduleDef daily = XMLScheduleParser.GetSchedule(null, Schedule("<ap:minute>0</ap:minute><ap:hour>9</ap:hour>"
                + "<ap:stopTime>2026-01-06T23:00:00Z</ap:stopTime>"));
            JArrayList starts = new JArrayList();
            // The window covers five days, but the stop time at 23:00 on the second day leaves
            // only two 09:00 starts.
            daily.GetScheduledTimes(At("2026-01-05T00:00:00Z"), At("2026-01-10T00:00:00Z"), starts, new JArrayList());
            Assert.Equal(2, starts.Size());
            Assert.Equal(At("2026-01-06T09:00:00Z").GetTime(), ((ScheduleDate)starts.Get(1)).GetTime());
            // Once the last 09:00 before the stop time has passed, there is no next alert.
            Assert.Null(daily.GetNextAlert(At("2026-01-06T10:00:00Z")));
            Assert.Equal(At("2026-01-06T09:00:00Z").GetTime(), daily.GetPreviousAlert(At("2026-01-06T10:00:00Z")).GetTime());
            // Past the stop time the previous alert is the last one before it, and there is no next.
            Assert.Equal(At("2026-01-06T09:00:00Z").GetTime(), daily.GetPreviousAlert(At("2026-01-09T12:00:00Z")).GetTime());
            Assert.Null(daily.GetNextAlert(At("2026-01-09T12:00:00Z")));
            ScheduleDef twice = XMLScheduleParser.GetSchedule(null, Schedule("<ap:minute>0</ap:minute><ap:hour>8,12</ap:hour>"
                + "<ap:stopTime>2026-01-06T23:00:00Z</ap:stopTime>"));
            // With alerts at 08:00 and 12:00, the last one before the stop is 12:00 on the stop
            // day.
            Assert.Equal(At("2026-01-06T12:00:00Z").GetTime(), twice.GetPreviousAlert(At("2026-01-09T12:00:00Z")).GetTime());
            Assert.Null(twice.GetNextAlert(At("2026-01-09T12:00:00Z")));
        }

        [Fact]
        public void ScheduleXmlParsesBackToTheSameSchedule()
        {
            JArrayList errors = new JArrayList();
            // The description holds escaped `&`, `<` and `>`. The round trip below checks that
            // `ToXML` escapes them again.
            ScheduleDef stopped = XMLScheduleParser.GetSchedule(errors, Schedule("<ap:minute>15</ap:minute><ap:stopTime>2026-02-01T00:00:00Z</ap:stopTime>")
                .Replace("standup", "R&amp;D &lt;review&gt;"));
            // This schedule has no description, start time or stop time, so the round trip is also
            // checked for those absent fields.
            ScheduleDef unstarted = XMLScheduleParser.GetSchedule(errors, "<ap:schedule " + AP + "><ap:minute>15</ap:minute></ap:schedule>");
            foreach (ScheduleDef schedule in new ScheduleDef[] { stopped, unstarted })
            {
                ScheduleDef back = XMLScheduleParser.GetSchedule(errors, schedule.ToXML(true));
                Assert.Equal(0, errors.Size());
                // Comparing the XML of both schedules checks that writing and reparsing loses
                // nothing `ToXML(true)` emits.
                Assert.Equal(schedule.ToXML(true), back.ToXML(true));
                Assert.Equal(schedule.GetDescription(), back.GetDescription());
                // Both schedules must also give the same next alert, so the reparsed copy behaves
                // like the original and does not just print the same.
                Assert.Equal(schedule.GetNextAlert(At("2026-01-06T09:20:00Z")).GetTime(), back.GetNextAlert(At("2026-01-06T09:20:00Z")).GetTime());
            }
        }

        [Fact]
        public void BadPatternValuesAreReportedAndGiveNoSchedule()
        {
            JArrayList errors = new JArrayList();
            // Three messages follow, in order: minute 61 is out of range, the hour range `5-3`
            // runs backwards, and no valid pattern is left to build a schedule from.
            Assert.Null(XMLScheduleParser.GetSchedule(errors, Schedule("<ap:minute>61</ap:minute><ap:hour>5-3</ap:hour>")));
            Assert.Equal(3, errors.Size());
            Assert.Contains("out of range", (string)errors.Get(0));
            Assert.Contains("5-3", (string)errors.Get(1));
            Assert.Contains("no schedule pattern", (string)errors.Get(2));
            // `ParseSchedule` returns a number, not a schedule. An empty item in `1,,2` gives 2,
            // while a schedule with no pattern and an element outside the `ap` namespace both give
            // 1.
            Assert.Equal(2, XMLScheduleParser.ParseSchedule(null, Schedule("<ap:minute>1,,2</ap:minute>")));
            Assert.Equal(1, XMLScheduleParser.ParseSchedule(null, "<ap:schedule " + AP + "><ap:startTime>2026-01-05T00:00:00Z</ap:startTime></ap:schedule>"));
            Assert.Equal(1, XMLScheduleParser.ParseSchedule(null, "<schedule/>"));
        }

        [Fact]
        public void UnionTakesTheEarliestAlertAndIntersectionIsRefused()
        {
            string morning = Schedule("<ap:minute>0</ap:minute><ap:hour>8</ap:hour>");
            string evening = Schedule("<ap:minute>15</ap:minute><ap:hour>18</ap:hour>");
            // A union contains its two member schedules, as the count of 2 below shows.
            CompoundScheduleDef union = XMLScheduleParser.GetCompoundSchedule(
                "<ap:period " + AP + "><ap:union>" + morning + evening + "</ap:union></ap:period>");
            Assert.Equal(2, union.GetScheduleCount());
            // From 09:00 the morning alert at 08:00 has passed, so the evening alert at 18:15 on
            // the same day is the earliest.
            Assert.Equal(At("2026-01-06T18:15:00Z").GetTime(), union.GetNextAlert(At("2026-01-06T09:00:00Z")).GetTime());
            // After 19:00 both of the day's alerts are gone, so the union moves to the next day's
            // 08:00.
            Assert.Equal(At("2026-01-07T08:00:00Z").GetTime(), union.GetNextAlert(At("2026-01-06T19:00:00Z")).GetTime());
            Assert.Equal(At("2026-01-06T08:00:00Z").GetTime(), union.GetPreviousAlert(At("2026-01-06T09:00:00Z")).GetTime());

            // An intersection parses without error. It is refused only when an alert is requested.
            CompoundScheduleDef intersection = XMLScheduleParser.GetCompoundSchedule(
                "<ap:period " + AP + "><ap:intersect>" + morning + evening + "</ap:intersect></ap:period>");
            // The exception carries the message id `comp-op-notimp`, and its message names the
            // operation.
            AgentTimerException e = Assert.Throws<AgentTimerException>(() => intersection.GetNextAlert(At("2026-01-06T09:00:00Z")));
            Assert.Equal("comp-op-notimp", e.GetMessageId());
            Assert.Contains("intersect", e.Message);
            // An intersect or subtract nested in a union is refused the same way.
            foreach (string nested in new string[] { "intersect", "subtract" })
            {
                CompoundScheduleDef inUnion = XMLScheduleParser.GetCompoundSchedule("<ap:period " + AP + "><ap:union>" + Schedule("<ap:minute>0</ap:minute><ap:hour>12</ap:hour>")
                    + "<ap:" + nested + ">" + morning + evening + "</ap:" + nested + "></ap:union></ap:period>");
                Assert.Contains(nested, Assert.Throws<AgentTimerException>(() => inUnion.GetNextAlert(At("2026-01-06T09:00:00Z"))).Message);
            }

            JArrayList errors = new JArrayList();
            // This overload takes an error list and returns null instead of a compound schedule,
            // recording exactly one error.
            Assert.Null(XMLScheduleParser.GetCompoundSchedule(errors,
                "<ap:event " + AP + "><ap:subtract>" + morning + "</ap:subtract></ap:event>"));
            Assert.Equal(1, errors.Size());
        }
    }
}
