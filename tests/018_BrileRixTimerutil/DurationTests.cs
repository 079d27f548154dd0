/*
 * Checks that a schedule's `duration` element becomes a `DurationDef` and how that converts to
 * milliseconds. Fixed units convert directly. A month depends on the date it is counted from,
 * forward or backward. An unknown unit makes the parser return no schedule and add an error
 * message.
 */
using BrileRix.Framework.Util;
using BrileRix.Timerutil;
using Xunit;
using Assert = Xunit.Assert;

namespace BrileRix.Tests.Timerutil
{
    public class DurationTests
    {
        [Fact]
        public void ScheduleDurationIsParsedAndAppliedFromADate()
        {
            JArrayList errors = new JArrayList();
            ScheduleDef schedule = XMLScheduleParser.GetSchedule(errors,
                "<ap:schedule " + ScheduleTests.AP + "><ap:hour>9</ap:hour><ap:minute>0</ap:minute>" +
                "<ap:duration><ap:days>1</ap:days><ap:hours>2</ap:hours></ap:duration></ap:schedule>");
            Assert.Equal(0, errors.Size());
            DurationDef duration = schedule.GetDuration();
            Assert.Equal(2, duration.GetValue(DurationDef.DURATION_HOURS));
            // One day plus two hours is 26 hours, which is 26 × 3,600,000 ms.
            Assert.Equal(26L * 3600000L, duration.GetDurationInMillis());

            // A month counts from the start date: 28 days from February 1st, 31 from March 1st.
            DurationDef month = new DurationDef();
            month.SetValue(DurationDef.DURATION_MONTHS, 1);
            Assert.Equal(28L * 86400000L, month.GetDurationInMillis(ScheduleTests.At("2026-02-01T00:00:00Z")));
            Assert.Equal(31L * 86400000L, month.GetDurationInMillis(ScheduleTests.At("2026-03-01T00:00:00Z")));
            // The reverse duration counts back from the date. One month back from March 1st spans
            // February, so it is 28 days, not March's 31.
            Assert.Equal(28L * 86400000L, month.GetReverseDurationInMillis(ScheduleTests.At("2026-03-01T00:00:00Z")));
            Assert.Contains("<ap:months>1</ap:months>", month.ToXML());

            // The same `errors` list is reused here. It is still empty, so the message about
            // `weeks` lands at index 0.
            Assert.Null(XMLScheduleParser.GetSchedule(errors,
                "<ap:schedule " + ScheduleTests.AP + "><ap:hour>9</ap:hour><ap:duration><ap:weeks>1</ap:weeks></ap:duration></ap:schedule>"));
            Assert.Contains("weeks", (string)errors.Get(0));
        }
    }
}
