using BrileRix.Framework.IO;
using BrileRix.Util;
using Xunit;
using Assert = Xunit.Assert;

namespace BrileRix.Tests.Util
{
    public class ResourcesTests
    {
        [Fact]
        public void EmbeddedResourceIsFoundByPath()
        {
            JInputStream input = Resources.GetResourceAsStream("com/brilerix/util/Error.resources", typeof(Resources));
            Assert.NotNull(input);
            Assert.NotEqual(-1, input.Read());
            input.Close();
        }

        [Fact]
        public void MissingResourceGivesNull()
        {
            Assert.Null(Resources.GetResourceAsStream("com/brilerix/util/no-such.resources", typeof(Resources)));
            Assert.Null(Resources.GetResource("com/brilerix/util/no-such.resources", typeof(Resources)));
        }
    }
}
