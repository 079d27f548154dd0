namespace BrileRix.Wsutility.Wsclient
{
	/// <exclude>Internal; not part of the public API, may be removed from future releases.
	/// Do not use.</exclude>
	public interface WSListener {
		/// <exclude>Internal; not part of the public API, may be removed from future releases.
		/// Do not use.</exclude>
		WSEndpoint GetEndpoint() ;
		
		/// <exclude>Internal; not part of the public API, may be removed from future releases.
		/// Do not use.</exclude>
		void Init() ;
		
		/// <exclude>Internal; not part of the public API, may be removed from future releases.
		/// Do not use.</exclude>
		void Start() ;
		
		/// <exclude>Internal; not part of the public API, may be removed from future releases.
		/// Do not use.</exclude>
		void Stop() ;
		
		/// <exclude>Internal; not part of the public API, may be removed from future releases.
		/// Do not use.</exclude>
		void Dispose() ;
	}
}
