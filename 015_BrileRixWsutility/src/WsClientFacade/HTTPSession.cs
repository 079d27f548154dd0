using System ;
using BrileRix.Protocol ;
using BrileRix.Wsutility.Wsclient ;
using BrileRix.Xmlaccess ;
namespace BrileRix.Wsutility.WsClientFacade 
{

    /// <summary>
    ///
    /// @internal
    ///
    /// Here is the class that is returned from the HTTPConnection object
    /// so that we can use the connection object after we create the session
    /// also allows for setting a throwable in the HTTPConnection.
    ///
    /// </summary>
    /// 
    public class HTTPSession : Session
    {
	internal WSSession M_session ;
	internal WSSender M_lastSender ;
	internal Exception M_throwable ;
	internal Login M_login ;
	internal int M_timeout ;
	
	/// <summary>
	///   Creates the HTTPSession. Necessary for the Facade since only 
	///   static methods have access to it.
	/// </summary>
	public HTTPSession ()
	{
	    MInitMembers();
	}
	
	// from Session
	
	public  virtual WSSender GetSender( WSEndpoint dest )
	{
	    // Each call creates a new sender, and only the most recent one is kept in M_lastSender.
	    WSSender sender = dest.CreateSender( M_session );
	    
	    if ( M_login != null ) 
	    {
		// Credentials are applied when a sender is created, so calling Login later does not affect
		// senders already made.
		sender.SetCredentials( M_login );
	    }
	    
	    // The timeout is always set, even if SetNetworkTimeout was never called, in which case it
	    // is the int default of 0.
	    sender.SetTimeout( M_timeout );
	    
	    M_lastSender = sender;
	    
	    return sender;
	}

	public virtual void SetRealSession( WSSession session )
	{
	    M_session = session ;
	}
	
	public virtual WSSession GetRealSession(){
	    return M_session ;
	}
	
	public virtual void Login( Login info ){
	    M_login = info ;
	}
	
	public virtual void SetNetworkTimeout( int millis ){
	    M_timeout = millis ;
	}
	
	public virtual int GetNetworkTimeout(){
	    return M_timeout ;
	}
	
	public virtual void SetThrowable( Exception t ) {
	    M_throwable = t ;
	}  
	    
	public virtual Exception GetThrowable() {
	    return M_throwable ;
	}
	
	private void MInitMembers () {
	    // A new underlying session is created with each HTTPSession; SetRealSession can replace
	    // it.
	    M_session = WSClient.CreateSession () ;
	}
    }
}
