/*
 * Drives a TraceClient against a live agent started by AgentHost and exercises its logger
 * management: listing loggers, changing a level, and adding and removing a file handler. Find
 * scans a returned list for a logger with exactly the given name and returns null when none
 * matches.
 */
using System;
using System.IO;
using BrileRix.Framework.Util;
using BrileRix.Logging;
using BrileRix.Tests.AgentNS;
using BrileRix.Wsutility.Trace;
using Xunit;

namespace BrileRix.Tests.Wsutility {
	/// <summary>The trace client against a running agent's traceLogger management operation.</summary>
	public class TraceClientTests {
		private const string AGENT_LOGGER = "com.brilerix.agent";

		private static TraceClient.TraceLogger Find(IJList loggers, string name) {
			for (int i = 0; i < loggers.Size(); i++) {
				TraceClient.TraceLogger logger = (TraceClient.TraceLogger) loggers.Get(i);
				if (logger.GetName() == name) {
					return logger;
				}
			}
			return null;
		}

		[Fact]
		public void SetsLevelsAndAddsAndRemovesAFileHandlerOnTheAgent() {
			// A fresh directory per run keeps the handler's log file apart, and the finally
			// deletes it even if an assertion fails.
			string dir = Path.Combine(Path.GetTempPath(), "trace-client-" + Guid.NewGuid());
			Directory.CreateDirectory(dir);
			try {
				using (AgentHost agent = new AgentHost("inServer", "8157", "9157")) {
					TraceClient client = new TraceClient(agent.ManagementUrl);
					Assert.Equal("The agent", Find(client.GetLoggers(), AGENT_LOGGER).GetDescription());

					client.SetLogger(new TraceClient.TraceLogger(AGENT_LOGGER, Level.FINE));
					Assert.Equal("FINE", Find(client.GetKnownLoggers(), AGENT_LOGGER).GetLevel().GetName());

					// With %g in the pattern the first file is trace-0.log, the name read back
					// after removal.
					TraceClient.TraceFileHandler handler = client.AddFileHandler(AGENT_LOGGER, Path.Combine(dir, "trace-%g.log"));
					IJList handlers = client.GetActiveHandlers(AGENT_LOGGER);
					Assert.Equal(1, handlers.Size());
					Assert.Equal(handler.GetId(), ((TraceClient.TraceHandler) handlers.Get(0)).GetId());

					// After removal the file holds at least one FINE record. A second removal
					// returns false, and removing from an unknown logger throws with that logger's
					// name in the message.
					Assert.True(client.RemoveHandler(AGENT_LOGGER, handler));
					Assert.Contains("FINE: ", File.ReadAllText(Path.Combine(dir, "trace-0.log")));
					Assert.False(client.RemoveHandler(AGENT_LOGGER, handler));
					Assert.Equal(0, client.GetActiveHandlers(AGENT_LOGGER).Size());
					TraceClientException unknown = Assert.Throws<TraceClientException>(() => client.RemoveHandler("com.brilerix.none", handler));
					Assert.Contains("com.brilerix.none", unknown.Message);
				}
			} finally {
				Directory.Delete(dir, true);
			}
		}
	}
}
