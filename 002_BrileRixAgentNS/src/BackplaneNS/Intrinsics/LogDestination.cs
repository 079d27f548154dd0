/*
 * Referenceable log target with a published name; Log records a LogRecord for a given Context and
 * Action.
 */
using BrileRix.AgentNS.Ref;
using BrileRix.Xmlaccess.Xml;

namespace BrileRix.AgentNS.BackplaneNS.Intrinsics
{
	public interface LogDestination : Referenceable {
		QName GetPublishedName();
		void Log(Context ctx, Action action, LogRecord rec);
		string GetSynopsis();
		void WsComplete(AgentConfig conf);
	}
}
