/*
 * Checks resource lookup by slash-separated path. An existing embedded resource opens as a
 * readable stream, and a missing one gives null from both lookups. GetResources still finds the
 * resource when the assemblies to search come from a list file holding a comment line and a blank
 * line.
 */
using System;
using System.IO;
using System.Reflection;
using BrileRix.Framework.IO;
using BrileRix.Framework.Util;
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
            // Reading a byte other than -1 shows the stream is not empty.
            Assert.NotEqual(-1, input.Read());
            input.Close();
        }

        [Fact]
        public void MissingResourceGivesNull()
        {
            Assert.Null(Resources.GetResourceAsStream("com/brilerix/util/no-such.resources", typeof(Resources)));
            Assert.Null(Resources.GetResource("com/brilerix/util/no-such.resources", typeof(Resources)));
        }

        [Fact]
        public void AssemblyListWithABlankLineIsRead()
        {
            string list = Path.GetTempFileName();
            File.WriteAllText(list, "# searched for resources\nBrileRix\n\n");
            // The list is read once and kept; it is read again here and dropped afterwards.
            FieldInfo kept = typeof(Resources).GetField("assemblyList", BindingFlags.NonPublic | BindingFlags.Static);
            // The list file's path is handed over through this AppDomain data slot. Clearing the
            // cached static field makes the next lookup read this file.
            AppDomain.CurrentDomain.SetData("BrileRix.SystemProperties.ASSEMBLY_LIST", list);
            kept.SetValue(null, null);
            try
            {
                IJEnumerator found = Resources.GetResources("com/brilerix/util/Error.resources", typeof(Resources));
                Assert.True(found.HasMoreElements());
            }
            finally
            {
                // The slot and the cache are both reset, so later lookups do not use this list.
                AppDomain.CurrentDomain.SetData("BrileRix.SystemProperties.ASSEMBLY_LIST", null);
                kept.SetValue(null, null);
                File.Delete(list);
            }
        }
    }
}
