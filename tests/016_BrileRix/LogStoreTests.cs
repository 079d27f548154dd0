using System.IO;
using BrileRix.Framework.Util;
using BrileRix.Util.Logging;
using Xunit;
using Assert = Xunit.Assert;

namespace BrileRix.Tests.Xmlaccess
{
    public class LogStoreTests
    {
        [Fact]
        public void EntriesAreWrittenAndReadBackByIdTimeAndType()
        {
            string dir = Path.Combine(Path.GetTempPath(), "brilerix-log-" + System.Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            try
            {
                LogBundle bundle = LogBundleFactory.Create("history", dir, "traffic", new LoggingLimits(100, LoggingLimits.NO_LIMIT, LoggingLimits.NO_LIMIT),
                    2, 0, null, null, null, null);
                IJMap props = new JHashMap();
                props.Put("op", "ping");
                LogEntryId first = bundle.Log(1, System.Text.Encoding.UTF8.GetBytes("<request/>"), props);
                LogEntryId second = bundle.Log(2, System.Text.Encoding.UTF8.GetBytes("<response/>"), null);
                Assert.True(bundle.Sync());

                LogEntry entry = bundle.GetLogEntry(first.ToString());
                Assert.Equal("<request/>", System.Text.Encoding.UTF8.GetString(entry.GetData()));
                Assert.Equal("ping", entry.GetProperty("op"));
                Assert.Equal(2, bundle.GetNewestEntry(null).getType());
                Assert.Equal(1, bundle.GetOldestEntry(new int[] { 1 }).getType());
                IJList following = bundle.GetFollowingEntries(entry, 5, null);
                Assert.Equal(1, following.Size());
                Assert.Equal(second.ToString(), ((LogEntry) following.Get(0)).GetId().ToString());
                bundle.Close();

                LogBundleReader reader = LogBundleFactory.CreateReader("history", dir, "traffic");
                Assert.Equal("<response/>", System.Text.Encoding.UTF8.GetString(reader.GetLogEntry(second).GetData()));
                Assert.Equal(1, reader.GetPrecedingEntries(reader.GetLogEntry(second), 5, null).Size());
                reader.Close();
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void FullTablesRotateAndTheOldestAreRemoved()
        {
            string dir = Path.Combine(Path.GetTempPath(), "brilerix-log-" + System.Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            try
            {
                // Four entries over two tables: a table holds two, and older tables go once four are newer.
                LogBundle bundle = LogBundleFactory.Create("history", dir, "traffic", new LoggingLimits(4, LoggingLimits.NO_LIMIT, LoggingLimits.NO_LIMIT),
                    2, 0, null, null, null, null);
                IJList ids = new JArrayList();
                for (int i = 0; i < 7; i++)
                {
                    ids.Add(bundle.Log(1, new byte[] { (byte) i }, null));
                    System.Threading.Thread.Sleep(5);
                }
                Assert.Null(bundle.GetLogEntry(ids.Get(0).ToString()));
                Assert.Equal(6, bundle.GetNewestEntry(null).GetData()[0]);
                LogEntry oldest = bundle.GetOldestEntry(null);
                Assert.True(oldest.GetData()[0] >= 2);
                Assert.Equal(6 - oldest.GetData()[0], bundle.GetFollowingEntries(oldest, 10, null).Size());
                Assert.Equal(3, Directory.GetFiles(Path.Combine(dir, "traffic"), "*.idx1").Length);
                bundle.DeleteAll();
                Assert.Empty(Directory.GetFiles(Path.Combine(dir, "traffic"), "*.idx1"));
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }
    }
}
