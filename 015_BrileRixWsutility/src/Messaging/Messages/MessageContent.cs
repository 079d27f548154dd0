using System;
using Microsoft.Web.Services;
using BrileRix.Xmlaccess;

namespace BrileRix.Wsutility.Messaging.Messages
{
	/// <exclude>Internal; not part of the public API, may be removed from future releases.
	/// Do not use.</exclude>
	public interface MessageContent {

		/// <exclude>Internal; not part of the public API, may be removed from future releases.
		/// Do not use.</exclude>
	  bool HasContent();
	  
		/// <exclude>Internal; not part of the public API, may be removed from future releases.
		/// Do not use.</exclude>
	  bool HasFacet(MessageContentFacet facet);

		/// <exclude>Internal; not part of the public API, may be removed from future releases.
		/// Do not use.</exclude>
	  byte[] GetBytesContent();
	  
		/// <exclude>Internal; not part of the public API, may be removed from future releases.
		/// Do not use.</exclude>
	  int GetBytesSize();
	  
		/// <exclude>Internal; not part of the public API, may be removed from future releases.
		/// Do not use.</exclude>
	  void SetBytesContent(byte[] content);
	  
		/// <exclude>Internal; not part of the public API, may be removed from future releases.
		/// Do not use.</exclude>
	  String GetStringContent();
	  
		/// <exclude>Internal; not part of the public API, may be removed from future releases.
		/// Do not use.</exclude>
	  void SetStringContent(String content);
	  
		/// <exclude>Internal; not part of the public API, may be removed from future releases.
		/// Do not use.</exclude>
	  DocumentInstance GetDocumentContent();
	  
		/// <exclude>Internal; not part of the public API, may be removed from future releases.
		/// Do not use.</exclude>
	  void SetDocumentContent(DocumentInstance content);
    
		/// <exclude>Internal; not part of the public API, may be removed from future releases.
		/// Do not use.</exclude>
    void SetInvalid();
	}
}
