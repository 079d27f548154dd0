using Microsoft.Web.Services;
using Microsoft.Web.Services.Dime;
using BrileRix.Wsutility.Messaging.Messages;

namespace BrileRix.Wsutility.Messaging.Packagings.Dime
{
  /// <exclude>Internal; not part of the public API, may be removed from future releases.
  /// Do not use.</exclude>
  public interface DimeMessagePart : DimeMessage, MessagePart {

  	/// <exclude>Internal; not part of the public API, may be removed from future releases.
  	/// Do not use.</exclude>
  	int GetContentLength();
  }
}
