/*
 * Checks that ObjectUtil builds an instance from a full type name and that StringUtil.MakeArray
 * drops the whitespace-only item between two separators.
 */
using BrileRix.Util;
using Xunit;
using Assert = Xunit.Assert;

namespace BrileRix.Tests.Util
{
    public class ObjectUtilTests
    {
        [Fact]
        public void InstantiateCreatesTheNamedClass()
        {
            Assert.IsType<ByteBuffer>(ObjectUtil.Instantiate("BrileRix.Util.ByteBuffer"));
            Assert.True(ObjectUtil.IsDotNet());
        }

        [Fact]
        public void MakeArrayDropsBlankItems()
        {
            Assert.Equal(new[] { "a", "b" }, StringUtil.MakeArray("a, ,b", ","));
        }
    }
}
