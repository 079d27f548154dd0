/*
 * Exercises the log bundle store against real files, each test in a fresh temporary directory.
 * Entries written through LogBundleFactory.Create are read back by id, age, time and type, and
 * again through a separate reader after the bundle is closed. Further tests cover table rotation
 * and removal by entry count, by size and with the default table count, logging from many threads,
 * and a close that races the first write. A separately compiled program run under mono shows
 * whether unclosed bundles and rotation during sync leave its process alive. Each test deletes its
 * directory recursively in a finally block, so a failed assertion still cleans up.
 */
using System.CodeDom.Compiler;
using System.Diagnostics;
using System.IO;
using Microsoft.CSharp;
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
            // A new GUID per run keeps tests and repeated runs from sharing index files.
            string dir = Path.Combine(Path.GetTempPath(), "brilerix-log-" + System.Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            try
            {
                // The third name is the subdirectory that holds this bundle's index files, and 2
                // is the table count.
                LogBundle bundle = LogBundleFactory.Create("history", dir, "traffic", new LoggingLimits(100, LoggingLimits.NO_LIMIT, LoggingLimits.NO_LIMIT),
                    2, 0, null, null, null, null);
                IJMap props = new JHashMap();
                props.Put("op", "ping");
                LogEntryId first = bundle.Log(1, System.Text.Encoding.UTF8.GetBytes("<request/>"), props);
                LogEntryId second = bundle.Log(2, System.Text.Encoding.UTF8.GetBytes("<response/>"), null);
                // Sync is expected to report success once both entries are written.
                Assert.True(bundle.Sync());

                // The id's string form is enough to find the entry again.
                LogEntry entry = bundle.GetLogEntry(first.ToString());
                Assert.Equal("<request/>", System.Text.Encoding.UTF8.GetString(entry.GetData()));
                Assert.Equal("ping", entry.GetProperty("op"));
                // A null type filter accepts every type, so the newest entry is the type-2
                // response.
                Assert.Equal(2, bundle.GetNewestEntry(null).getType());
                // Filtering to type 1 finds the request.
                Assert.Equal(1, bundle.GetOldestEntry(new int[] { 1 }).getType());
                // The count is an upper bound: only the response follows the request, so one of
                // the five comes back.
                IJList following = bundle.GetFollowingEntries(entry, 5, null);
                Assert.Equal(1, following.Size());
                Assert.Equal(second.ToString(), ((LogEntry) following.Get(0)).GetId().ToString());
                bundle.Close();

                // A reader opened on the same names after Close still finds what the bundle wrote.
                LogBundleReader reader = LogBundleFactory.CreateReader("history", dir, "traffic");
                Assert.Equal("<response/>", System.Text.Encoding.UTF8.GetString(reader.GetLogEntry(second).GetData()));
                // Only the request precedes the response.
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
                // The returned ids are kept so that the first can be looked up after its table is
                // gone.
                IJList ids = new JArrayList();
                for (int i = 0; i < 7; i++)
                {
                    ids.Add(bundle.Log(1, new byte[] { (byte) i }, null));
                    // The pause keeps consecutive entries from sharing one millisecond.
                    System.Threading.Thread.Sleep(5);
                }
                // Tracing the comment above: seven entries fill tables [0,1], [2,3], [4,5] and
                // [6]. The first table has five newer entries, which is more than four, so it is
                // removed and entry 0 is no longer found.
                Assert.Null(bundle.GetLogEntry(ids.Get(0).ToString()));
                Assert.Equal(6, bundle.GetNewestEntry(null).GetData()[0]);
                LogEntry oldest = bundle.GetOldestEntry(null);
                // The table [2,3] has only three newer entries, so it survives and the oldest
                // remaining byte is at least 2.
                Assert.True(oldest.GetData()[0] >= 2);
                // Every entry from the oldest up to 6 follows it, so with an oldest of 2 four
                // entries follow.
                Assert.Equal(6 - oldest.GetData()[0], bundle.GetFollowingEntries(oldest, 10, null).Size());
                // Three tables remain, [2,3], [4,5] and [6], each with one index file.
                Assert.Equal(3, Directory.GetFiles(Path.Combine(dir, "traffic"), "*.idx1").Length);
                // DeleteAll removes every table file of the bundle.
                bundle.DeleteAll();
                Assert.Empty(Directory.GetFiles(Path.Combine(dir, "traffic"), "*.idx1"));

                // A size limit is in kilobytes: 10k over 5 tables keeps eight entries of 1,400 bytes.
                bundle = LogBundleFactory.Create("history", dir, "sized", new LoggingLimits(LoggingLimits.NO_LIMIT, 10, LoggingLimits.NO_LIMIT),
                    5, 0, null, null, null, null);
                for (int i = 0; i < 8; i++)
                {
                    bundle.Log(2, new byte[1400], null);
                    System.Threading.Thread.Sleep(5);
                }
                // The oldest entry plus seven following means all eight entries logged are still
                // present.
                Assert.Equal(7, bundle.GetFollowingEntries(bundle.GetOldestEntry(null), 10, null).Size());

                // A table count of 0 (the agent's when its configuration names none) takes the default
                // of ten tables: a limit of 20 entries starts a new table every two.
                bundle = LogBundleFactory.Create("history", dir, "default", new LoggingLimits(20, LoggingLimits.NO_LIMIT, LoggingLimits.NO_LIMIT),
                    0, 0, null, null, null, null);
                for (int i = 0; i < 3; i++)
                {
                    bundle.Log(1, new byte[] { (byte) i }, null);
                    System.Threading.Thread.Sleep(5);
                }
                // Twenty entries over ten tables gives two per table, so three entries fill one
                // table and start a second, which gives two index files.
                Assert.Equal(2, Directory.GetFiles(Path.Combine(dir, "default"), "*.idx1").Length);
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void ReadsFindEntriesLoggedByManyThreadsAndTheWantedTypeFromATime()
        {
            string dir = Path.Combine(Path.GetTempPath(), "brilerix-log-" + System.Guid.NewGuid().ToString("N"));
            // The directory is not created here, so the finally's Directory.Delete throws unless
            // creating the bundle made it.
            try
            {
                // A limit of 1000 over two tables holds 500 per table, so 800 entries use two
                // tables and none are removed.
                LogBundle bundle = LogBundleFactory.Create("history", dir, "traffic", new LoggingLimits(1000, LoggingLimits.NO_LIMIT, LoggingLimits.NO_LIMIT),
                    2, -1, null, null, null, null);
                // All eight threads wait on this event, so their writes start together and
                // interleave.
                System.Threading.ManualResetEvent go = new System.Threading.ManualResetEvent(false);
                System.Threading.Thread[] threads = new System.Threading.Thread[8];
                for (int t = 0; t < threads.Length; t++)
                {
                    threads[t] = new System.Threading.Thread(() => { go.WaitOne(); for (int i = 0; i < 100; i++) bundle.Log(1, new byte[] { 1 }, null); });
                    threads[t].Start();
                }
                go.Set();
                foreach (System.Threading.Thread thread in threads)
                {
                    thread.Join();
                }
                // Each step searches the index for the entry before it, which needs entries in id order.
                int read = 0;
                for (LogEntry entry = bundle.GetOldestEntry(null); entry != null; read++)
                {
                    IJList next = bundle.GetFollowingEntries(entry, 1, null);
                    entry = next.Size() == 0 ? null : (LogEntry) next.Get(0);
                }
                // Eight threads writing 100 entries each make 800 entries in all.
                Assert.Equal(800, read);

                // A search from a time passes over entries of other types: the request after the
                // time is skipped for the response after it.
                bundle.Log(2, new byte[] { 2 }, null);
                // The pauses on both sides of the timestamp keep it strictly between the first
                // response and the later request.
                System.Threading.Thread.Sleep(5);
                long time = BrileRix.Framework.Lang.JSystem.CurrentTimeMillis();
                System.Threading.Thread.Sleep(5);
                bundle.Log(1, new byte[] { 3 }, null);
                LogEntryId response = bundle.Log(2, new byte[] { 4 }, null);
                // The filter also lists type 3, which no entry uses, so only the type-2 entry
                // logged after the time can match.
                Assert.Equal(response.ToString(), bundle.GetLogEntryNear(time, new int[] { 2, 3 }).GetId().ToString());
                bundle.Close();
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void ACloseDuringTheFirstWriteLetsBothEnd()
        {
            // The first write takes the table's lock for the file headers while the close holds it.
            string dir = Path.Combine(Path.GetTempPath(), "brilerix-log-" + System.Guid.NewGuid().ToString("N"));
            try
            {
                // Each round uses its own subdirectory, so every write is the first one on a new
                // table.
                for (int i = 0; i < 5; i++)
                {
                    LogBundle bundle = LogBundleFactory.Create("history", dir, "traffic" + i, new LoggingLimits(100, LoggingLimits.NO_LIMIT, LoggingLimits.NO_LIMIT),
                        2, -1, null, null, null, null);
                    // An exception from a write that loses the race to Close is swallowed, because
                    // only the ending of both threads is tested.
                    System.Threading.Thread log = new System.Threading.Thread(() => { try { bundle.Log(1, new byte[] { 1 }, null); } catch (System.Exception) { } });
                    System.Threading.Thread close = new System.Threading.Thread(() => bundle.Close());
                    // As background threads, a deadlocked pair cannot keep the test process from
                    // exiting.
                    log.IsBackground = close.IsBackground = true;
                    log.Start();
                    close.Start();
                    // Because of &&, log is waited for only after close has ended within five
                    // seconds. A timeout on either join means the pair did not finish.
                    Assert.True(close.Join(5000) && log.Join(5000));
                }
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void BundlesDroppedWithoutCloseOrRotatedWhileSyncingDoNotKillTheProcess()
        {
            // The agent drops a message history bundle unclosed when a new configuration no longer
            // holds it; its file streams are finalized with it in any order. A table rotated away
            // interrupts its sync thread wherever that is. An exception on the finalizer or sync
            // thread ends the process, which only a process of its own shows.
            string dir = Path.Combine(Path.GetTempPath(), "brilerix-log-" + System.Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            try
            {
                // The executable is written into the test directory, so the finally removes it
                // too.
                CompilerParameters parameters = new CompilerParameters(new string[] { typeof(LogBundle).Assembly.Location }, Path.Combine(dir, "drop.exe"));
                parameters.GenerateExecutable = true;
                // The program opens twenty bundles, logs once to each and drops them unclosed,
                // then forces a collection and waits for finalizers. It then logs 300 entries with
                // a limit of 10 over ten tables, one entry per table, so tables rotate throughout
                // its run.
                CompilerResults compiled = new CSharpCodeProvider().CompileAssemblyFromSource(parameters,
                    "using BrileRix.Util.Logging; class Drop { static void Main(string[] args) { Open(args[0]);"
                    + " System.GC.Collect(); System.GC.WaitForPendingFinalizers(); Rotate(args[0]); }"
                    + " static void Rotate(string dir) { LogBundle b = LogBundleFactory.Create(\"history\", dir, \"synced\", new LoggingLimits(10, LoggingLimits.NO_LIMIT, LoggingLimits.NO_LIMIT), 10, 1, null, null, null, null);"
                    + " for (int i = 0; i < 300; i++) { b.Log(1, new byte[] { 1 }, null); System.Threading.Thread.Sleep(1); } b.Close(); }"
                    + " static void Open(string dir) { for (int i = 0; i < 20; i++) LogBundleFactory.Create(\"history\", dir, \"traffic\" + i,"
                    + " new LoggingLimits(100, LoggingLimits.NO_LIMIT, LoggingLimits.NO_LIMIT), 2, -1, null, null, null, null).Log(1, new byte[] { 1, 2, 3 }, null); } }");
                Assert.False(compiled.Errors.HasErrors);
                // The compiled program receives the directory as its only argument.
                ProcessStartInfo start = new ProcessStartInfo("mono", "\"" + compiled.PathToAssembly + "\" \"" + dir + "\"");
                start.UseShellExecute = false;
                start.RedirectStandardError = true;
                // MONO_PATH lets the child process load the logging assembly from the directory it
                // was loaded from here.
                start.EnvironmentVariables["MONO_PATH"] = Path.GetDirectoryName(typeof(LogBundle).Assembly.Location);
                using (Process drop = Process.Start(start))
                {
                    // Standard error is read to its end before WaitForExit, so a full pipe cannot
                    // block the child while the parent waits.
                    string errors = drop.StandardError.ReadToEnd();
                    drop.WaitForExit();
                    // A nonzero exit code means the child process ended abnormally, and its error
                    // output becomes the failure message.
                    Assert.True(drop.ExitCode == 0, errors);
                }
                // Twenty directories come from the dropped bundles traffic0 to traffic19 and one
                // from the rotated bundle synced.
                Assert.Equal(21, Directory.GetDirectories(dir).Length);
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }
    }
}
