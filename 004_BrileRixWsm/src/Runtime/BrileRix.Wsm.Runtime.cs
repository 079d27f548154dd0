/*
 * Declares runtime callbacks: one reports an expression's boolean result and handler, and one
 * fetches a service message.
 */
using BrileRix.Xmlaccess;

namespace BrileRix.Wsm.Runtime
{
	public interface ExceptionHooker {
		void ExceptionHook(string expression, bool value, string handler);
	}

	public interface MessageFetcher {
		DocumentInstance FetchWsMsg(string service, string address);
	}
}//end namespace BrileRix.Wsm.Runtime
