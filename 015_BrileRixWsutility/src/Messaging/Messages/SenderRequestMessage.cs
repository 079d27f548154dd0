using Microsoft.Web.Services;
using BrileRix.Wsutility.Messaging.Transports;

namespace BrileRix.Wsutility.Messaging.Messages
{
  /// <exclude>Internal; not part of the public API, may be removed from future releases.
  /// Do not use.</exclude>
  public interface SenderRequestMessage : RequestMessage {

  	/// <exclude>Internal; not part of the public API, may be removed from future releases.
  	/// Do not use.</exclude>
    Endpoint GetEndpoint();
    
  	/// <exclude>Internal; not part of the public API, may be removed from future releases.
  	/// Do not use.</exclude>
    void SetEndpoint(Endpoint ep); 
  }
}
