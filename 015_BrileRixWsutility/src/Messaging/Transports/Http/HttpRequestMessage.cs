using System;
using Microsoft.Web.Services;
using BrileRix.Wsutility.Messaging.Messages;

namespace BrileRix.Wsutility.Messaging.Transports.Http
{
	/// <exclude>Internal; not part of the public API, may be removed from future releases.
	/// Do not use.</exclude>
	public interface HttpRequestMessage : HttpMessage, RequestMessage {
	  
		/// <exclude>Internal; not part of the public API, may be removed from future releases.
		/// Do not use.</exclude>
		String GetQueryString();
	  
		/// <exclude>Internal; not part of the public API, may be removed from future releases.
		/// Do not use.</exclude>
	  void SetQueryString(String q) ;
	}
}
