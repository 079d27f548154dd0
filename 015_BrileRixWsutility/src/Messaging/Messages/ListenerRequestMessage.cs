using Microsoft.Web.Services;
using BrileRix.Protocol.Mime;
using BrileRix.Protocol;

namespace BrileRix.Wsutility.Messaging.Messages
{
	/// <exclude>Internal; not part of the public API, may be removed from future releases.
	/// Do not use.</exclude>
	public interface ListenerRequestMessage : RequestMessage {
	  
		/// <exclude>Internal; not part of the public API, may be removed from future releases.
		/// Do not use.</exclude>
	  BrileRix.Wsutility.Messaging.Service.MessageListener GetMessageListener();
	}
}
