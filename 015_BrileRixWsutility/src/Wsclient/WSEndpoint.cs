using System;
using BrileRix.Framework.Net;

namespace BrileRix.Wsutility.Wsclient
{
	/// <exclude>Internal; not part of the public API, may be removed from future releases.
	/// Do not use.</exclude>
	public interface WSEndpoint {
		/// <exclude>Internal; not part of the public API, may be removed from future releases.
		/// Do not use.</exclude>
		int GetOpType() ;
		
		/// <exclude>Internal; not part of the public API, may be removed from future releases.
		/// Do not use.</exclude>
		JUri GetLocationURI() ;
		
		/// <exclude>Internal; not part of the public API, may be removed from future releases.
		/// Do not use.</exclude>
		String GetLocation() ;
		
		/// <exclude>Internal; not part of the public API, may be removed from future releases.
		/// Do not use.</exclude>
		String GetSOAPAction() ;
		
		/// <exclude>Internal; not part of the public API, may be removed from future releases.
		/// Do not use.</exclude>
		WSSender CreateSender(WSSession session) ;

		/// <exclude>Internal; not part of the public API, may be removed from future releases.
		/// Do not use.</exclude>
		WSListener CreateListener(WSRequestProcessor processor) ;
	}
}
