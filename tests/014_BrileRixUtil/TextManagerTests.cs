/*
 * Checks error texts built from the package's message bundle.
 */
using System.IO;
using BrileRix.Framework.IO;
using BrileRix.Framework.Util;
using BrileRix.Util;
using Xunit;
using Assert = Xunit.Assert;

namespace BrileRix.Tests.Util
{
    public class TextManagerTests
    {
        [Fact]
        public void FailedTempDirIsReportedWithTheBundleText()
        {
            // A file stands where a directory is expected, so MakeTempDir fails every try; the
            // message names that path and the 1000 tries.
            string notADirectory = Path.GetTempFileName();
            try
            {
                IOException e = Assert.Throws<IOException>(() => FileUtil.MakeTempDir("t", null, new JFile(notADirectory)));
                Assert.Equal("Could not create a temporary directory in " + notADirectory + " after 1000 tries", e.Message);
            }
            finally
            {
                File.Delete(notADirectory);
            }
        }

        [Fact]
        public void UnknownKeyIsFormattedLenientlyAndRefusedStrictly()
        {
            // An unknown key is used as the format pattern itself, so {0} and {1} are filled with
            // a and b; the strict form throws JMissingResourceException instead.
            Assert.Equal("no-such-key a b", BrileRix.Util.Package.Errors.GetText("no-such-key {0} {1}", "a", "b"));
            Assert.Throws<JMissingResourceException>(() => BrileRix.Util.Package.Errors.GetTextStrict("no-such-key"));
        }
    }
}
