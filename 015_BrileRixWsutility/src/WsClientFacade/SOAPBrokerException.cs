using System ;
using System.Xml ;

using BrileRix.Xmlaccess;
using BrileRix.Xmlaccess.Xml;
using BrileRix.Xmlaccess.Soap;
using BrileRix.Framework.Misc ;
using BrileRix.Util ;
using BrileRix.Framework.Lang;
using BrileRix.Framework.IO;

namespace BrileRix.Wsutility.WsClientFacade
{
    /// <summary>
    /// @internal
    /// Describes an exception encountered during an SOAP exchange.
    /// Base class of all SOAPBrokerExceptions.
    /// </summary>
    [Serializable]
    public class SOAPBrokerException : ExceptionWithCause, FaultConvertable, JThrowableWithCauseIntf {

	
	// Exception Reasons
	public const int REQUEST_DOCUMENT_ERROR = 0 ;
	/// <summary>
	/// Each reason code is used as an index into both Reasons and FaultCodes, so all three lists
	/// must stay in the same order.
	/// </summary>
	public const int REPLY_DOCUMENT_ERROR = 1 ;
	public const int REQUEST_SEND_FAILED = 2 ;
	public const int EMPTY_REPLY = 3 ;
	public const int FAILED_READING_REPLY = 4 ;
	public const int UNAUTHORIZED = 5 ;
	public const int CANNOT_CONNECT = 6 ;
	public const int CONNECTION_RESET = 7 ;
	public const int HTTP_ERROR = 8 ;
	
	private static readonly String[] Reasons = {
	    "failed to convert the String request document into a DOM tree" ,
		"failed to convert the String reply document into a DOM tree" ,
		"failed sending the request" ,
		"received an empty reply" ,
		"failed reading the reply" ,
		"failed to authenticate using the session credentials" ,
		"cannot establish a connection", 
		"connection reset by peer" ,
		"received an HTTP error code" } ;
	
	// SOAP 1.1 Fault Codes
	public const String FAULTCODE_REQUEST_DOCUMENT_ERROR = "RequestDocumentError";
	public const String FAULTCODE_REPLY_DOCUMENT_ERROR = "ReplyDocumentError";
	public const String FAULTCODE_REQUEST_SEND_FAILED = "SendFailed";
	public const String FAULTCODE_EMPTY_REPLY = "EmptyReply";
	public const String FAULTCODE_FAILED_READING_REPLY = "FailedReadingReply";
	public const String FAULTCODE_UNAUTHORIZED = "Unauthorized";
	public const String FAULTCODE_CANNOT_CONNECT = "CannotConnect";
	public const String FAULTCODE_CONNECTION_RESET = "ConnectionReset";
	public const String FAULTCODE_HTTP_ERROR = "HTTPError";
	
	private static readonly String[] FaultCodes = {
	    FAULTCODE_REQUEST_DOCUMENT_ERROR ,
	    FAULTCODE_REPLY_DOCUMENT_ERROR ,
	    FAULTCODE_REQUEST_SEND_FAILED ,
	    FAULTCODE_EMPTY_REPLY ,
	    FAULTCODE_FAILED_READING_REPLY ,
	    FAULTCODE_UNAUTHORIZED ,
	    FAULTCODE_CANNOT_CONNECT ,
	    FAULTCODE_CONNECTION_RESET ,
	    FAULTCODE_HTTP_ERROR } ;
	
	
	private int Reason ;
	
	
	// Creates the SOAPBrokerException
	// @param the int identifier of the reason we encountered the exception
	// @param the Throwable object that was at the root of this problem (may
	// be null).
	public SOAPBrokerException(int reason)
	    : this(null, reason) {}
      
        public SOAPBrokerException(Exception e, int reason) : base("",e){
	    Reason = reason ;
	}

	/*
	 * Returns the reason code for the exception
	 * @returns the int identifier of the reason we encountered the exception
	 */
	public virtual int GetReason()
	{
	    return Reason ;
	}

	/*
	 * Return a String that represents an integer reason.
	 * @param reason the int identifier of a reason we encountered the exception
	 * @returns a  String version of reason
	 */
	public virtual String ReasonToString(int reason)
	{
	    // Out-of-range codes produce a fallback text, so an unknown reason never throws.
	    if ( (reason >=0) && (reason < Reasons.Length))
	    {
		return ( Reasons[reason] );
	    }
	    else
	    {
		return "reason=" + reason;
	    }
	}
	
	/**
	 * Return a String that represents this exception.
	 * You should override this method in the derrived classes.
	 *
	 * @returns the String representing this exception.
	 */
	public override string Message {
	    get{
	    // The message is derived from the reason alone; the empty string given to the base
	    // constructor is never shown.
	    return ReasonToString( Reason );
	    }
	}
	
	private String ErrorInfo = null ;
	
	/**
	 * 
	 * Set the contents of the <details> element in the SOAP fault.
	 * Details should generally include server level information about the error.  For example
	 * in the case of a TIBCO AE transaction that failed, the details would include the 
	 * HTTP status line and the response document.
	 *
	 * @param input a String representing the contents to go in the <details> element of the SOAP fault
	 */
	public virtual void SetErrorInformation( String input )
	{
	    ErrorInfo = input ;
	}
	
	/**
	 * Return the contents of the <details> element in the SOAP fault.
	 * Details should generally include server level information about the error.  For example
	 * in the case of a TIBCO AE transaction that failed, the details would include the 
	 * HTTP status line and the response document.
	 *
	 * @returns a String representing the contents to go in the <details> element of the SOAP fault
	 */
	public virtual String GetErrorInformation()
	{
	    return ErrorInfo ;
	}
	
	// from FaultConvertable
	
	public virtual QName AsFaultCode()
	{
	    return GetFaultCode() ;
	}
	
	public virtual QName GetFaultCode()
	{
	    // Every code is placed under "Client.", so for example reason 8 becomes
	    // "Client.HTTPError".
	    String part = "Client."; 
	    
	    if ( (Reason >=0) && (Reason < FaultCodes.Length))
	    {
		part = part + FaultCodes[ Reason ] ;
	    }
	    else
	    {
		part = part + "Invalid";
	    }
	    
	    return new QName( "http://schemas.xmlsoap.org/soap/envelope/" , part );
	}
	
	public virtual String AsFaultReason()
	{
	    return GetFaultString();
	}
	
	public virtual String GetFaultString()
	{
	    return ReasonToString( Reason );
	}
	
	public virtual String AsFaultDetail()
	{
	    String result = null ;
	    
	    if ( ErrorInfo != null )
	    {
		result = ErrorInfo ;
	    } 

	    // The inner exception's stack trace is added after any ErrorInfo, separated by a newline.
	    if ( InnerException != null ) 
	    {
	 	JCharArrayWriter charArrayWriter;
		charArrayWriter = 
		 new JCharArrayWriter();
		ThrowableSupport.printStackTraceToWriter(
		 InnerException, new JPrintWriter(charArrayWriter));

		if ( result == null )
		{
		    result = charArrayWriter.ToString() ;
		}
		else
		{
		    result = result + "\n" + charArrayWriter.ToString();
		}
	    }
	    
	    return result ;
	}
	
	/**
	 * Return a String representing a SOAP Fault.
	 * Converts the information from this exception into a SOAP fault suitable to
	 * send back to a SOAP requestor.
	 * 
	 * @returns a String with soapenv:Body and soapenv:Fault as required by SOAP
	 */
	public virtual String ToSoapFaultString(){
	    // Unlike ToSoapFaultDocumentInstance, this does not fall back to simpler faults if the
	    // detail text is malformed.
	    return AsSoapFault(SOAPBrokerException.FAULT_DETAIL).GetBuffer().ToString();
	}
	
	/// <summary>
	/// Each attempt drops more content, so text that cannot be parsed in the detail or reason still
	/// leaves a usable fault.
	/// </summary>
	public virtual DocumentInstance ToSoapFaultDocumentInstance()
	{
	    // first try fault with detail
		DocumentInstance result = ToSoapFaultDocumentInstance( SOAPBrokerException.FAULT_DETAIL ) ;
	    
	    // if detail isn't parsable, try fault reason
		if ( result == null ) 
	    {
			result = ToSoapFaultDocumentInstance( SOAPBrokerException.FAULT_REASON);                
	    }
	    
	    // if reason and detail aren't valid, try fault with code
	    if ( result == null ) 
	    {
			result = ToSoapFaultDocumentInstance(
		SOAPBrokerException.FAULT_CODE);  
	    }
	    
	    // If that doesn't work, use empty fault
	    if ( result == null ) {
			result = ToSoapFaultDocumentInstance( SOAPBrokerException.FAULT_EMPTY ); 
	    }

	    return result ;
	}
	
	private  DocumentInstance ToSoapFaultDocumentInstance( int detail )
	{
	    try 
	    {
		String soapString = AsSoapFault(detail).GetBuffer().ToString();
		return DocumentInstanceFactory.Create( soapString, false );
	    }
	    catch (Exception){ }

	    return null;
	}

	private const int FAULT_DETAIL = 1;
	private const int FAULT_REASON = 2;
	private const int FAULT_CODE = 3;
	private const int FAULT_EMPTY = 4;

	// create a SOAPCreator that represents our fault according
	// to specification level
	private SOAPCreator AsSoapFault( int level )
	{
	    String detail = null ;
	    String reason = null ;
	    QName code = null ;
	    
	    switch ( level ) 
	    {
		case FAULT_DETAIL: 
		    detail = AsFaultDetail();
		    reason = GetFaultString();
		    code = GetFaultCode();
		    break;
		    
		case FAULT_REASON:
		    reason = GetFaultString();
		    code = GetFaultCode();
		    break;
		    
		case FAULT_CODE:
		    code = GetFaultCode();
		    break;
		    
		case FAULT_EMPTY:
		    // this fault should be the simplest we can imagine, so
		    // we'll always use 'Client' as the faultcode
		    code = new QName( "http://schemas.xmlsoap.org/soap/envelope/" , "Client") ;
		    break;
	    }

	    if ( detail != null ) 
	    {
		return SOAPCreator.CreateFaultDetail( code, reason, detail );
	    }

	    // When detail is null, reason may also be null at the code and empty levels; CreateFault
	    // receives it as it is.
	    return SOAPCreator.CreateFault( code, reason) ;
	}

	/**
	 * Subclasses can override this method to append to the error message with important
	 * details based on the exception.  
	 *
	 * @param creator the SOAPCreator that should contain any customized response we should give as
	 * part of this exception.  SOAPCreator will necessarily be in the context of a SOAP Fault
	 * element.  Calls made to this creator object will be made inside a <SOAP:Detail> element.
	 */
	public virtual void AddFaultDetailInfo( SOAPCreator creator ) 
	{
	}

	/**
	 *
	 * Subclasses can override this method to add anything they want the exception to contain
	 * as part of the details of a SOAP fault.
	 *
	 * 
	 **/
	public virtual void AddFaultDetailInfo( XmlNode n )
	{
	}
    }
}
