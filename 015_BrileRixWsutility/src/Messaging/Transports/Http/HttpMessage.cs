using Microsoft.Web.Services;
using BrileRix.Wsutility.Messaging.Packagings.Mime;
using BrileRix.Wsutility.Messaging.Messages;

namespace BrileRix.Wsutility.Messaging.Transports.Http
{
  /// <exclude>Internal; not part of the public API, may be removed from future releases.
  /// Do not use.</exclude>
  public interface HttpMessage : MimeMessage, TransportMessage {

  	/// <exclude>Internal; not part of the public API, may be removed from future releases.
  	/// Do not use.</exclude>
    int GetContentLength();
  }
}
