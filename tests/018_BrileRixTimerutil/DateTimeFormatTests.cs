/*
 * Checks `XMLDateTimeFormat` on xsd:dateTime text. It parses a value with an offset into an
 * instant, formats that instant in GMT, and parses the output back. It also checks how bad input
 * is reported.
 */
using BrileRix.Framework.Text;
using BrileRix.Framework.Util;
using BrileRix.Timerutil;
using Xunit;
using Assert = Xunit.Assert;

namespace BrileRix.Tests.Timerutil
{
    public class DateTimeFormatTests
    {
        [Fact]
        public void XsdDateTimesAreParsedWithTheirZoneAndFormattedBack()
        {
            XMLDateTimeFormat format = new XMLDateTimeFormat();
            ScheduleDate date = format.Parse("2026-01-05T09:30:15+02:00", new ScheduleDate(0L, JTimeZone.GetTimeZone("GMT")));
            // The `+02:00` offset is subtracted, so 09:30:15 local becomes 07:30:15Z.
            Assert.Equal(ScheduleTests.At("2026-01-05T07:30:15Z").GetTime(), date.GetTime());

            ScheduleDate utc = new ScheduleDate(date.GetTime(), JTimeZone.GetTimeZone("GMT"));
            // Formatting always writes milliseconds and writes GMT as `+00:00`, not `Z`.
            Assert.Equal("2026-01-05T07:30:15.000+00:00", format.SimpleFormat(utc));
            Assert.Equal(utc.GetTime(), format.Parse(format.SimpleFormat(utc), new ScheduleDate()).GetTime());

            JParsePosition position = new JParsePosition(0);
            // Bad text is not thrown as an error: the result is null and the position's error
            // index is set.
            Assert.Null(format.Parse("not a date", position));
            Assert.True(position.GetErrorIndex() >= 0);
        }
    }
}
