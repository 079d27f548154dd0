using System;
using Microsoft.Web.Services;

namespace BrileRix.Wsutility.Messaging.Messages
{
	/// <exclude>Internal; not part of the public API, may be removed from future releases.
	/// Do not use.</exclude>
	public interface MessageHeaderIterator {

		/// <exclude>Internal; not part of the public API, may be removed from future releases.
		/// Do not use.</exclude>
	  bool Next();
	  
		/// <exclude>Internal; not part of the public API, may be removed from future releases.
		/// Do not use.</exclude>
	  String Name();
	  
		/// <exclude>Internal; not part of the public API, may be removed from future releases.
		/// Do not use.</exclude>
	  String Value();	  
	}
}
