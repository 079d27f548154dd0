using System;
using Microsoft.Web.Services;

namespace BrileRix.Wsutility.Messaging.Messages
{
	/// <exclude>Internal; not part of the public API, may be removed from future releases.
	/// Do not use.</exclude>
	public interface RequestIdentity {
    
		/// <exclude>Internal; not part of the public API, may be removed from future releases.
		/// Do not use.</exclude>
    String GetUserName();
    
		/// <exclude>Internal; not part of the public API, may be removed from future releases.
		/// Do not use.</exclude>
    bool IsUserInRole(String role);
	}
}
