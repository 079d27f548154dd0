using System ;

namespace BrileRix.Wsutility.WsClientFacade 
{
    /// <summary>
    ///
    /// @internal
    ///
    /// Describes an exception encountered during a SOAP exchange. Used internally by the javaClient,
    /// since its SOAP interface does not have a throws declaration..
    ///
    /// </summary>
    /// 
    [Serializable]
    public class SimpleLoginException : SOAPBrokerException 
    {
	/// <summary>
	/// Always uses the UNAUTHORIZED reason, whatever the cause was.
	/// </summary>
	public SimpleLoginException( Exception cause ): base( cause , SimpleLoginException.UNAUTHORIZED ) {}
    }
}
