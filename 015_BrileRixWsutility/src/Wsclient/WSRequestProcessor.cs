namespace BrileRix.Wsutility.Wsclient
{
	/// <exclude>Internal; not part of the public API, may be removed from future releases.
	/// Do not use.</exclude>
	public interface WSRequestProcessor {
		/// <exclude>Internal; not part of the public API, may be removed from future releases.
		/// Do not use.</exclude>
		void ProcessRequest(WSExchange exchange) ;
	}
}
