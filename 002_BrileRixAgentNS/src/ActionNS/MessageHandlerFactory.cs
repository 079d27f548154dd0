/*
 * Factory contract: NewInstance builds a MessageHandler from a Context and a parent
 * MessageHandlerAction.
 */
namespace BrileRix.AgentNS.ActionNS
{
	public interface MessageHandlerFactory {
		MessageHandler NewInstance(Context ctx, MessageHandlerAction parent);
	}
}
