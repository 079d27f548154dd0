/*
 * Checks that SPrintf fills its conversions with the Arg values in order.
 */
using BrileRix.Util.Stdio;
using Xunit;

namespace BrileRix.Tests.Util
{
    public class PrintfTests
    {
        [Fact]
        public void ConversionsAreFormattedInOrder()
        {
            // %5d right-aligns 42 in five columns, and %-4s left-aligns ab in four. %x writes 255
            // as ff and %o writes 8 as 10.
            string text = new SPrintf("[%5d|%-4s|%x|%o]").Arg(42).Arg("ab").Arg(255).Arg(8).End().ToString();
            Assert.Equal("[   42|ab  |ff|10]", text);
        }

        [Fact]
        public void WidthPadsTheFieldAfterAStringOrAPercent()
        {
            Assert.Equal("[ab |   7]", new SPrintf("[%-3s|%4d]").Arg("ab").Arg(7).End().ToString());
            // %% writes one percent sign, and the %3d after it still pads 9 to three columns.
            Assert.Equal("[5%|  9]", new SPrintf("[%d%%|%3d]").Arg(5).Arg(9).End().ToString());
        }
    }
}
