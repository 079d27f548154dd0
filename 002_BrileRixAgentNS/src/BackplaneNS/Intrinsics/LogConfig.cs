/*
 * Log extension configuration: supplies the context-snapshot LogDestination, a new LogRecord per
 * creator name, and a Publisher.
 */
using BrileRix.AgentNS.Subscribe;
using BrileRix.Framework.Net;

namespace BrileRix.AgentNS.BackplaneNS.Intrinsics
{
	public interface LogConfig : ExtensionConfig {
		LogDestination GetContextSnapshotDest();
        LogRecord NewRecord(string creator);
		Publisher GetPublisher();
	}
}
