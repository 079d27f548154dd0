using Microsoft.Web.Services;
using BrileRix.Logging;

namespace BrileRix.Wsutility.Messaging.Messages
{
	/// <exclude>Internal; not part of the public API, may be removed from future releases.
	/// Do not use.</exclude>
	public interface ListenerResponseMessage : ResponseMessage {
    /// <summary>
    /// Marks the response as one-way.
    /// </summary>
    void SetOneWay();
	}
}
