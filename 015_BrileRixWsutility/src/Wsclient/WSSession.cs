namespace BrileRix.Wsutility.Wsclient
{
	/// <exclude>Internal; not part of the public API, may be removed from future releases.
	/// Do not use.</exclude>
	public interface WSSession {
		/// <exclude>Internal; not part of the public API, may be removed from future releases.
		/// Do not use.</exclude>
		object GetTransportSession(string protocol) ;

		/// <exclude>Internal; not part of the public API, may be removed from future releases.
		/// Do not use.</exclude>
		void SetTransportSession(string protocol, object session) ;
	}
}
