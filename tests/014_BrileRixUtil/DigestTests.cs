/*
 * Checks that DigestHelper gives a fixed Base64 SHA-1 digest, that it digests a string array as
 * its items each followed by a null character, and that Radix64 round-trips bytes.
 */
using BrileRix.Util;
using Xunit;
using Assert = Xunit.Assert;

namespace BrileRix.Tests.Util
{
    public class DigestTests
    {
        [Fact]
        public void DigestIsBase64OfSha1AndArraysAreNullTerminated()
        {
            Assert.Equal("qZk+NkcGgWq6PiVxeFDCbJzQ2J0=", DigestHelper.Digest("abc"));
            Assert.Equal(DigestHelper.Digest("a\0b\0"), DigestHelper.Digest(new string[] { "a", "b" }));
        }

        [Fact]
        public void Radix64RoundTrips()
        {
            byte[] data = { 0, 1, 2, 250, 251, 255, 7 };
            string text = Radix64.BytesToRadix64(data);
            // Seven bytes are two full 3-byte groups plus one leftover byte, so the text ends with
            // two '=' pad characters.
            Assert.Equal("AAEC+vv/Bw==", text);
            Assert.Equal(data, Radix64.Radix64ToBytes(text));
        }
    }
}
