using System;
using Microsoft.Web.Services;
using Microsoft.Web.Services.Dime;

namespace BrileRix.Wsutility.Messaging.Messages
{
  /// <exclude>Internal; not part of the public API, may be removed from future releases.
  /// Do not use.</exclude>
  public interface MessagePart : Message {

  	/// <exclude>Internal; not part of the public API, may be removed from future releases.
  	/// Do not use.</exclude>
  	String GetContentId();
  	
  	/// <exclude>Internal; not part of the public API, may be removed from future releases.
  	/// Do not use.</exclude>
  	void SetContentId(String contentId);
  }
}
