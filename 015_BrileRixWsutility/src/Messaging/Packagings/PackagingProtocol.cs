using System;
using Microsoft.Web.Services;
using BrileRix.Wsutility.Messaging.Messages;
using BrileRix.Protocol.Mime;

namespace BrileRix.Wsutility.Messaging.Packagings
{
  /// <exclude>Internal; not part of the public API, may be removed from future releases.
  /// Do not use.</exclude>
  public interface PackagingProtocol {

  	/// <exclude>Internal; not part of the public API, may be removed from future releases.
  	/// Do not use.</exclude>
    String GetName();
    
  	/// <exclude>Internal; not part of the public API, may be removed from future releases.
  	/// Do not use.</exclude>
    PackagingProtocol Match(Message message);
    
  	/// <exclude>Internal; not part of the public API, may be removed from future releases.
  	/// Do not use.</exclude>
    PackagingProtocol Match(MimeType type);
    
  	/// <exclude>Internal; not part of the public API, may be removed from future releases.
  	/// Do not use.</exclude>
    MessagePartList Unpack(Message message);
  }
}
