using System;
using Microsoft.Web.Services;
using Microsoft.Web.Services.Dime;
using BrileRix.Wsutility.Messaging.Packagings;

namespace BrileRix.Wsutility.Messaging.Messages
{
  /// <exclude>Internal; not part of the public API, may be removed from future releases.
  /// Do not use.</exclude>
  public interface MessagePartList {

  	/// <exclude>Internal; not part of the public API, may be removed from future releases.
  	/// Do not use.</exclude>
  	MessagePartListOwner GetParent();
    
  	/// <exclude>Internal; not part of the public API, may be removed from future releases.
  	/// Do not use.</exclude>
  	void SetParent(MessagePartListOwner parent);
    
  	/// <exclude>Internal; not part of the public API, may be removed from future releases.
  	/// Do not use.</exclude>
  	void FlushChanges();
  	
  	/// <exclude>Internal; not part of the public API, may be removed from future releases.
  	/// Do not use.</exclude>
  	int Size();
  	
  	/// <exclude>Internal; not part of the public API, may be removed from future releases.
  	/// Do not use.</exclude>
  	MessagePart GetPart(int partNumber);
  	
  	/// <exclude>Internal; not part of the public API, may be removed from future releases.
  	/// Do not use.</exclude>
  	MessagePart GetPartByContentId(String contentId);
  	
  	/// <exclude>Internal; not part of the public API, may be removed from future releases.
  	/// Do not use.</exclude>
  	MessagePart CreatePart();
  	
  	/// <exclude>Internal; not part of the public API, may be removed from future releases.
  	/// Do not use.</exclude>
    void AddPart(MessagePart part);
  
  	/// <exclude>Internal; not part of the public API, may be removed from future releases.
  	/// Do not use.</exclude>
    void InsertPart(int partNumber, MessagePart part);
  
  	/// <exclude>Internal; not part of the public API, may be removed from future releases.
  	/// Do not use.</exclude>
    void SetPart(int partNumber, MessagePart part);
 
  	/// <exclude>Internal; not part of the public API, may be removed from future releases.
  	/// Do not use.</exclude>
    void RemovePart(int partNumber);
  	
  	/// <exclude>Internal; not part of the public API, may be removed from future releases.
  	/// Do not use.</exclude>
    void DumpParts(MessageFormatter fmt);
    
  	/// <exclude>Internal; not part of the public API, may be removed from future releases.
  	/// Do not use.</exclude>
    byte[] GetBytes();
    
  	/// <exclude>Internal; not part of the public API, may be removed from future releases.
  	/// Do not use.</exclude>
    PackagingProtocol GetPackagingProtocol();
  }
}
