/*
 * Checks the logging package: level filtering at the logger and at the handler, parameter
 * formatting, delegation to parent handlers in the logger tree, level parsing, and file handlers
 * that append or rotate. Each test uses its own logger names and turns off parent handlers, so
 * records reach only the handler it reads.
 */
using System;
using System.IO;
using System.Text;
using BrileRix.Logging;
using Xunit;

namespace BrileRix.Tests.Logging {
	public class LoggerTests {
		/// <summary>
		/// Decodes as UTF-8 everything written to the stream so far.
		/// </summary>
		private static string Text(MemoryStream stream) {
			return Encoding.UTF8.GetString(stream.ToArray());
		}

		[Fact]
		public void LevelsFilterAndParametersAreFormattedIntoTheMessage() {
			Logger logger = Logger.GetLogger("tests.logging.filter");
			logger.SetUseParentHandlers(false);
			// The logger at FINE lets FINE and above through, and the handler at ALL adds no
			// filter yet.
			logger.SetLevel(Level.FINE);
			MemoryStream output = new MemoryStream();
			StreamHandler handler = new StreamHandler(output, new SimpleFormatter());
			handler.SetLevel(Level.ALL);
			logger.AddHandler(handler);

			Assert.True(logger.IsLoggable(Level.FINE));
			Assert.False(logger.IsLoggable(Level.FINER));
			// FINER is below FINE, so this record is dropped at the logger.
			logger.Log(Level.FINER, "dropped {0}", "by the logger");
			// The placeholders {0} and {1} take 7 and "x".
			logger.Log(Level.FINE, "value {0} of {1}", 7, "x");
			// With the handler raised to WARNING, it drops the INFO record that the logger still
			// passes on.
			handler.SetLevel(Level.WARNING);
			logger.Info("dropped by the handler");
			// The exception is written after the message, with its type name and message.
			logger.Log(Level.SEVERE, "failed", new InvalidOperationException("cause"));
			// Flush before reading, so all buffered output is in the stream.
			handler.Flush();

			string text = Text(output);
			Assert.Contains("FINE: value 7 of x", text);
			Assert.Contains("SEVERE: failed", text);
			Assert.Contains("InvalidOperationException: cause", text);
			Assert.DoesNotContain("dropped", text);
		}

		[Fact]
		public void ChildRecordsReachTheParentsHandlerAndUseItsLevel() {
			// The child is created before its parent, yet GetParent resolves to the logger made
			// afterwards for the prefix name.
			Logger child = Logger.GetLogger("tests.logging.tree.a.b");
			Logger parent = Logger.GetLogger("tests.logging.tree.a");
			Assert.Same(parent, child.GetParent());
			parent.SetUseParentHandlers(false);
			parent.SetLevel(Level.WARNING);
			MemoryStream output = new MemoryStream();
			StreamHandler handler = new StreamHandler(output, new SimpleFormatter());
			parent.AddHandler(handler);

			// The child has no level of its own, so it uses the parent's WARNING and drops INFO.
			child.Info("below the parent's level");
			child.Warning("from the child");
			// With parent handlers off and none of its own, the child's SEVERE record goes
			// nowhere.
			child.SetUseParentHandlers(false);
			child.Severe("kept by the child");
			handler.Flush();

			string text = Text(output);
			Assert.Contains("WARNING: from the child", text);
			Assert.DoesNotContain("below", text);
			Assert.DoesNotContain("kept", text);
			bool listed = false;
			// The child's full name must appear among all registered logger names.
			for (var names = LogManager.GetLogManager().GetLoggerNames(); names.HasMoreElements(); )
				listed |= "tests.logging.tree.a.b".Equals(names.NextElement());
			Assert.True(listed);
		}

		[Fact]
		public void LevelParseTakesNamesAndNumbersAndRejectsOthers() {
			Assert.Same(Level.FINEST, Level.Parse("FINEST"));
			// 900 matches WARNING, so the shared constant comes back; 650 matches no named level
			// and yields a level with that value.
			Assert.Same(Level.WARNING, Level.Parse("900"));
			Assert.Equal(650, Level.Parse("650").IntValue());
			Assert.Throws<ArgumentException>(() => Level.Parse("LOUD"));
		}

		[Fact]
		public void FileHandlerAppendsToTheFile() {
			string file = Path.GetTempFileName();
			try {
				Logger logger = Logger.GetLogger("tests.logging.file");
				logger.SetUseParentHandlers(false);
				for (int i = 1; i <= 2; i++) {
					// In append mode, the second handler adds to the same file instead of
					// truncating it; each handler is closed and removed before the next one opens.
					FileHandler handler = new FileHandler(file, true);
					handler.SetFormatter(new SimpleFormatter());
					logger.AddHandler(handler);
					logger.Info("record " + i);
					handler.Close();
					logger.RemoveHandler(handler);
				}
				string text = File.ReadAllText(file);
				Assert.Contains("INFO: record 1", text);
				Assert.Contains("INFO: record 2", text);
			} finally {
				File.Delete(file);
			}
		}

		[Fact]
		public void FileHandlerRotatesAtTheLimitAndDropsTheOldestFile() {
			string dir = Path.Combine(Path.GetTempPath(), "brilerix-log-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(dir);
			try {
				Logger logger = Logger.GetLogger("tests.logging.rotate");
				logger.SetUseParentHandlers(false);
				// With a 10-byte limit and a count of 2, the %g pattern gives the files app0.log
				// and app1.log.
				FileHandler handler = new FileHandler(dir + "/app%g.log", 10, 2);
				handler.SetFormatter(new SimpleFormatter());
				logger.AddHandler(handler);
				logger.Info("first record");
				// Each record is longer than the limit, and the asserts show a rotation after each
				// write: the file holding the first record is dropped, the second record ends up
				// in app1.log, and app0.log is left new and empty.
				logger.Info("second record");
				handler.Close();
				logger.RemoveHandler(handler);

				string previous = File.ReadAllText(Path.Combine(dir, "app1.log"));
				Assert.Contains("INFO: second record", previous);
				Assert.DoesNotContain("first record", previous);
				Assert.Equal("", File.ReadAllText(Path.Combine(dir, "app0.log")));
			} finally {
				Directory.Delete(dir, true);
			}
		}
	}
}
