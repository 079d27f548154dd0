/*
 * A MessageProcessor whose MessageConverter, which moves data between messages and a Context, can
 * be set and read.
 */
using BrileRix.Wsutility.Messaging.Messages;
using BrileRix.Wsutility.Messaging.Service;

namespace BrileRix.AgentNS.BackplaneNS
{
	public interface AgentMessageProcessor :  MessageProcessor
	{
		void SetMessageConverter (MessageConverter converter);
		MessageConverter GetMessageConverter();
    }
}
