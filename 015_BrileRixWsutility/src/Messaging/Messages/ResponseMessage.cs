using System;
using Microsoft.Web.Services;
using BrileRix.Logging;

namespace BrileRix.Wsutility.Messaging.Messages
{
  /// <exclude>Internal; not part of the public API, may be removed from future releases.
  /// Do not use.</exclude>
  public interface ResponseMessage : TransportMessage {

  	/// <exclude>Internal; not part of the public API, may be removed from future releases.
  	/// Do not use.</exclude>
    String GetCorrelationId();
    
  	/// <exclude>Internal; not part of the public API, may be removed from future releases.
  	/// Do not use.</exclude>
    long GetEndTimeMillis();
  }
}
