/*
 * Writes message log entries into a fresh temporary directory and reads them back. Writer creates
 * a started writer for the log "TestLog" whose configuration sets the maximum number of entries
 * per file, and Reader creates a started reader over the same directory. Entries come back in the
 * order they were written, across file rotation and writer restarts. An entry id also serves as a
 * bookmark for positioning the reader.
 */
using System;
using System.IO;
using System.Reflection;
using System.Text;
using BrileRix.Framework.Util;
using BrileRix.MsgLog;
using Xunit;

namespace BrileRix.Tests.MsgLog {
	public class MessageLogTests {
		private static string NewDir() {
			string dir = Path.Combine(Path.GetTempPath(), "msglog-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(dir);
			return dir;
		}

		/// <summary>
		/// Keys and values alternate in kv, so its length must be even; Props() gives an empty map.
		/// </summary>
		private static IJMap Props(params string[] kv) {
			IJMap m = new JHashMap();
			for (int i = 0; i < kv.Length; i += 2) m.Put(kv[i], kv[i + 1]);
			return m;
		}

		/// <summary>
		/// Start is called before the writer is returned; a writer that is not started cannot add
		/// entries, as the last test shows.
		/// </summary>
		private static MessageLogWriter Writer(string dir, int maxEntriesPerFile) {
			MessageLogWriter w = MessageLogWriterFactory.Create(new MessageLogWriterConfig("TestLog", dir,
				Props(MessageLogConstants_Constants.MAX_ENTRIES_PER_FILE_PROP, maxEntriesPerFile.ToString())));
			w.Start();
			return w;
		}

		private static MessageLogReader Reader(string dir) {
			MessageLogReader r = MessageLogReaderFactory.Create(new MessageLogReaderConfig("TestLog", dir, null));
			r.Start();
			return r;
		}

		[Fact]
		public void EntriesWrittenAreReadBackWithTheirPropertiesDataAndExchange() {
			string dir = NewDir();
			MessageLogWriter w = Writer(dir, 100);
			byte[] body = Encoding.UTF8.GetBytes("<a>\n\tb</a>");
			// AddEntry returns the new entry's id. The response names it in ap:requestID, and that
			// is why its exchange id equals the request's.
			string reqId = w.AddEntry("REQUEST", Props("ap:method", "POST", "httpHeader:X-Odd", "tab\there\nand\\line"), body);
			w.AddEntry("RESPONSE", Props("ap:requestID", reqId), null);
			// The entries are flushed before the reader is created and starts reading.
			w.FlushAndSync();

			MessageLogReader r = Reader(dir);
			MessageLogEntry req = r.ReadNextEntry(0);
			Assert.Equal(reqId, req.GetId());
			Assert.True(req.IsRequest());
			Assert.Equal(reqId, req.GetExchangeId());
			Assert.Equal("POST", req.GetProp("ap:method"));
			Assert.Equal("tab\there\nand\\line", req.GetProp("httpHeader:X-Odd"));
			// A property the entry does not carry gives the default passed as the second argument.
			Assert.Equal("text/xml", req.GetProp("ap:mediaType", "text/xml"));
			Assert.Equal(body, req.GetData());
			MessageLogEntry resp = r.ReadNextEntry(0);
			Assert.True(resp.IsResponse());
			Assert.Equal(reqId, resp.GetExchangeId());
			Assert.Null(resp.GetData());
			Assert.Null(r.ReadNextEntry(0));

			// The reader follows the writer as it goes on.
			string later = w.AddEntry("REQUEST", Props(), new byte[0]);
			// The wait of 1000 rather than 0 gives the reader time to find the entry written after
			// it reached the end.
			Assert.Equal(later, r.ReadNextEntry(1000).GetId());
			w.End();
		}

		[Fact]
		public void TheLogRotatesAndTheReaderFollowsItAcrossFilesAndWriterRestarts() {
			string dir = NewDir();
			MessageLogWriter w = Writer(dir, 2);
			for (int i = 0; i < 5; i++) w.AddEntry("REQUEST", Props("n", "" + i), null);
			w.End();
			// Two entries per file means 5 entries fill files of 2, 2 and 1 entries, so 3 files.
			Assert.Equal(3, Directory.GetFiles(dir, "TestLog.*.msglog").Length);
			// A restarted writer begins a new file after the last one.
			w = Writer(dir, 2);
			w.AddEntry("REQUEST", Props("n", "5"), null);
			w.End();
			// The restarted writer starts a fourth file instead of filling the last one, which
			// held only one entry.
			Assert.Equal(4, Directory.GetFiles(dir, "TestLog.*.msglog").Length);

			MessageLogReader r = Reader(dir);
			for (int i = 0; i < 6; i++) Assert.Equal("" + i, r.ReadNextEntry(0).GetProp("n"));
			Assert.Null(r.ReadNextEntry(0));
		}

		[Fact]
		public void PositioningResumesAfterABookmarkOrAtTheEnd() {
			string dir = NewDir();
			MessageLogWriter w = Writer(dir, 2);
			string[] ids = new string[4];
			for (int i = 0; i < 4; i++) ids[i] = w.AddEntry("REQUEST", Props("n", "" + i), null);

			MessageLogReader r = Reader(dir);
			Assert.True(r.IsWellFormedId(ids[1]));
			Assert.False(r.IsWellFormedId("bookmark"));
			// Positioning on ids[1] makes the next read return the entry after it, ids[2].
			r.Position(ids[1]);
			Assert.Equal(ids[2], r.ReadNextEntry(0).GetId());

			// Skips every entry written so far, so only entries added afterwards are returned.
			r.PositionAfterLastEntry();
			Assert.Null(r.ReadNextEntry(0));
			string next = w.AddEntry("REQUEST", Props(), null);
			Assert.Equal(next, r.ReadNextEntry(0).GetId());

			Assert.Throws<MessageLogRuntimeException>(() => r.Position("not-an-id"));
			w.End();
		}

		[Fact]
		public void AnUnknownImplementationClassIsReportedAsAMissingClass() {
			MessageLogReaderConfig cfg = new MessageLogReaderConfig("TestLog", NewDir(), null);
			// The reader class is named in the configuration; an unknown name fails in Create with
			// a MessageLogRuntimeException that wraps a ReflectionTypeLoadException.
			cfg.SetImplClass("BrileRix.MsgLog.NoSuchReader");
			MessageLogRuntimeException e = Assert.Throws<MessageLogRuntimeException>(() => MessageLogReaderFactory.Create(cfg));
			Assert.IsType<ReflectionTypeLoadException>(e.InnerException);

			// This writer is never started, and AddEntry on it throws an IOException.
			MessageLogWriter w = MessageLogWriterFactory.Create(new MessageLogWriterConfig("TestLog", NewDir(), null));
			Assert.Throws<IOException>(() => w.AddEntry("REQUEST", Props(), null));
		}
	}
}
