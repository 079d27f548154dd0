/*
 * Copies data both ways between a Context and request or response messages, with one method for
 * each direction and message kind.
 */
using BrileRix.Wsutility.Messaging.Messages;

namespace BrileRix.AgentNS.BackplaneNS
{
	public interface MessageConverter
	{
		void RequestToContext (RequestMessage req, Context ctx);
		void ContextToRequest (Context ctx, RequestMessage req);
		void ResponseToContext (ResponseMessage resp, Context ctx);
		void ContextToResponse (Context ctx, ResponseMessage resp);
	}
}
