/*
 * Checks that Extension.GetProperty reads a key from the component's .properties file in the
 * directory set as PROPERTY_FILE_DIR, and returns the given default when that key is absent.
 */
using System.IO;
using BrileRix.Util;
using Xunit;
using Assert = Xunit.Assert;

namespace BrileRix.Tests.Util
{
    public class ExtensionTests
    {
        [Fact]
        public void PropertyComesFromTheComponentFileElseTheDefault()
        {
            string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(dir);
            File.WriteAllText(Path.Combine(dir, "test-component.properties"), "color=blue\n");
            Extension.SetProperty(Extension.PROPERTY_FILE_DIR, dir);
            try
            {
                Assert.Equal("blue", Extension.GetProperty("test-component", "color", "red", typeof(Extension)));
                Assert.Equal("red", Extension.GetProperty("test-component", "size", "red", typeof(Extension)));
            }
            finally
            {
                // The directory setting is global, so it is cleared again before the temporary
                // directory is deleted, and other tests do not read this file.
                Extension.SetProperty(Extension.PROPERTY_FILE_DIR, null);
                Directory.Delete(dir, true);
            }
        }
    }
}
