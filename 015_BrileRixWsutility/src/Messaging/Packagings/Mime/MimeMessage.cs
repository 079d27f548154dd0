using System;
using Microsoft.Web.Services;
using BrileRix.Wsutility.Messaging.Messages;

namespace BrileRix.Wsutility.Messaging.Packagings.Mime
{
  /// <exclude>Internal; not part of the public API, may be removed from future releases.
  /// Do not use.</exclude>
  public interface MimeMessage : Message {

  	/// <exclude>Internal; not part of the public API, may be removed from future releases.
  	/// Do not use.</exclude>
  	void AddMimeHeader(String name, String value);
  	
  	/// <exclude>Internal; not part of the public API, may be removed from future releases.
  	/// Do not use.</exclude>
  	void SetMimeHeader(String name, String value);
  	
  	/// <exclude>Internal; not part of the public API, may be removed from future releases.
  	/// Do not use.</exclude>
  	String GetMimeHeader(String name);
  	
  	/// <exclude>Internal; not part of the public API, may be removed from future releases.
  	/// Do not use.</exclude>
  	MessageHeaderIterator GetMimeHeaders();
  }
}
