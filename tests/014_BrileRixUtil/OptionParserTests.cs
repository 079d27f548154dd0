/*
 * Checks that OptionParser separates options, their values and operands.
 */
using BrileRix.Util.CommandLine;
using Xunit;

namespace BrileRix.Tests.Util
{
    public class OptionParserTests
    {
        [Fact]
        public void OptionsValuesAndOperandsAreSeparated()
        {
            OptionParser parser = new OptionParser(new OptionDesc[] {
                new OptionDesc('v', "verbose", false),
                new OptionDesc('o', "out", true) });
            // -v takes no value, and --out=x.txt gives o with x.txt. The unknown -q comes back as
            // option '?' with "-q" as its long name. Options stop at the operand file1, so the
            // trailing -o is read as an operand.
            OptionIterator it = parser.Parse(new string[] { "-v", "--out=x.txt", "-q", "file1", "-o" });

            Option option = it.NextOption();
            Assert.Equal('v', option.GetShortName());
            Assert.Null(option.GetValue());
            option = it.NextOption();
            Assert.Equal('o', option.GetShortName());
            Assert.Equal("x.txt", option.GetValue());
            option = it.NextOption();
            Assert.Equal('?', option.GetShortName());
            Assert.Equal("-q", option.GetLongName());
            Assert.False(it.HasNextOption());
            Assert.Equal("file1", it.NextArgument());
            Assert.Equal("-o", it.NextArgument());
            Assert.False(it.HasNextArgument());
        }
    }
}
