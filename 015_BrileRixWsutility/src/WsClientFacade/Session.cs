using System;
using BrileRix.Wsutility.Wsclient;

namespace BrileRix.Wsutility.WsClientFacade
{
	/// <exclude>Internal; not part of the public API, may be removed from future releases.
	/// Do not use.</exclude>
	public interface Session {
		/// <exclude>Internal; not part of the public API, may be removed from future releases.
		/// Do not use.</exclude>
		WSSender GetSender(WSEndpoint dest) ;

    /// <exclude>Internal; not part of the public API, may be removed from future releases.
    /// Do not use.</exclude>
    void SetThrowable(Exception t);

    /// <exclude>Internal; not part of the public API, may be removed from future releases.
    /// Do not use.</exclude>
    Exception GetThrowable();
}
}
