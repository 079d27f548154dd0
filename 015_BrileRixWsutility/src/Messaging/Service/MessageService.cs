using System;
using Microsoft.Web.Services;

namespace BrileRix.Wsutility.Messaging.Service
{
  /// <exclude>Internal; not part of the public API, may be removed from future releases.
  /// Do not use.</exclude>
  public interface MessageService {

  	/// <exclude>Internal; not part of the public API, may be removed from future releases.
  	/// Do not use.</exclude>
    MessageProcessor StartRequest(MessageListener listener, String path);
  }
}
