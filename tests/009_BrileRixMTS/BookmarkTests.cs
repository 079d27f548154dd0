/*
 * Writes two request entries to a new message log, wraps each read entry in an exchange tied to a
 * listener whose bookmarks file sits in the same temporary directory, and checks what a newly
 * configured listener reads back as the bookmark. The bookmarks are set out of order, and the
 * stored one still ends at the later exchange. A listener configured to start at the beginning
 * overwrites it.
 */
using System;
using System.IO;
using System.Xml;
using BrileRix.Framework.IO;
using BrileRix.Framework.Util;
using BrileRix.MsgLog;
using BrileRix.MTS;
using Xunit;

namespace BrileRix.Tests.MTS {
	public class BookmarkTests {
		/// <summary>
		/// Each call builds a new listener over the same bookmarks file, so a later call sees what
		/// an earlier listener stored.
		/// </summary>
		private static MessageLogListener Listener(string dir, string startAt = "bookmark") {
			XmlElement rdrElem = new XmlDocument().CreateElement("ap", "mtsLogReader", "http://namespace.brilerix.com/amf");
			rdrElem.SetAttribute("startReadingAt", startAt);
			MessageLogListener l = new MessageLogListener();
			l.Config(null, new JFile(Path.Combine(dir, "bookmarks")), new MessageLogListener.Configuration(rdrElem, new JFile(dir)));
			l.PrepareToBeStarted();
			return l;
		}

		[Fact]
		public void ExchangesEndingOutOfOrderLeaveTheBookmarkAtTheFurthestSoARestartReplaysNothingTwice() {
			string dir = Path.Combine(Path.GetTempPath(), "mts-bookmark-" + Guid.NewGuid().ToString("N"));
			MessageLogWriter w = MessageLogWriterFactory.Create(new MessageLogWriterConfig("DefaultLog", Path.Combine(dir, "MessageLogs"), null));
			w.Start();
			IJMap props = new JHashMap();
			props.Put("ap:requestURL", "http://127.0.0.1/app/Calc.asmx");
			w.AddEntry("REQUEST", props, new byte[0]);
			w.AddEntry("REQUEST", props, new byte[0]);
			w.FlushAndSync();

			MessageLogListener listener = Listener(dir);
			MessageLogReader r = MessageLogReaderFactory.Create(new MessageLogReaderConfig("DefaultLog", Path.Combine(dir, "MessageLogs"), null));
			r.Start();
			MessageLogExchange first = new MessageLogExchange(listener, null, r.ReadNextEntry(0));
			MessageLogExchange second = new MessageLogExchange(listener, null, r.ReadNextEntry(0));
			second.SetListenerBookmark();
			first.SetListenerBookmark();

			string bookmark = Listener(dir).GetCurrentLogBookmark();
			Assert.Equal(second.GetExchangeId(), bookmark);
			// Positioning at the bookmark and then reading nothing shows that the stored position
			// is the second and last entry written.
			r.Position(bookmark);
			Assert.Null(r.ReadNextEntry(0));

			// A start that is not at the bookmark forgets it, as a new log of the same name starts at 1.1 again.
			r.PositionBeforeFirstEntry();
			new MessageLogExchange(Listener(dir, "beginning"), null, r.ReadNextEntry(0)).SetListenerBookmark();
			Assert.Equal(first.GetExchangeId(), Listener(dir).GetCurrentLogBookmark());
		}
	}
}
