using System ;
using System.Xml ;
using System.Text ;
using BrileRix.Util ;
using BrileRix.Xmlaccess ;
using BrileRix.Framework ;
using BrileRix.Framework.Util ; 
using BrileRix.Framework.Security ;
using BrileRix.Framework.Lang ;
using BrileRix.Framework.IO;
using BrileRix.Wsutility.Wsclient ;
using BrileRix.Protocol ;
using BrileRix.Xmlaccess.Xml ;
using BrileRix.System_Mappings;
using String = System.String;
using XmlDocumentMapping = BrileRix.System_Mappings.Xml_Mappings.XmlDocument;
using XmlElementMapping = BrileRix.System_Mappings.Xml_Mappings.XmlElement;
using XmlNodeMapping = BrileRix.System_Mappings.Xml_Mappings.XmlNode;

namespace BrileRix.Wsutility.Wsclient
{
    using DOM = BrileRix.Xmlaccess.Xml.DOM;
    /// <summary>
    /// A class for representing WS-SecurityPolicy UsernameTokens.
    /// This client-only class can send and receive WS-SecurityPolicy UsernameTokens.  This class is useful for creating
    /// tokens to lift into a given envelope or reading tokens from a a given envelope.  
    /// </summary>
    public class WSSecUsernameToken : BrileRix.Protocol.UserCredentials
    {
	/*********************  Static Settings ***********************/

	private static readonly string NL = JSystem.GetProperty("line.separator");
	// Password types
	private const int PWD_TEXT = 1 ;     // Is a text password
	private const int PWD_DIGEST = 2 ;   // Is a password digest

	// default password type 
	private const int PWD_DEFAULT_TYPE = PWD_TEXT ;
	
	/*******  Public settings  *********/
	public const string OPT_USE_DIGEST = "usePasswordDigest" ;
	public const string OPT_INC_NONCE = "includeNonce" ;
	public const string OPT_INC_TIME = "includeTime" ;
	
	private const int NONCE_SIZE = 32 ;
	
	// Identifies UsernameTokens which might be lifted from a SOAP Envelope.
	private const string WS_USR_TOKEN_TAG = "UsernameToken" ;

	// Each UsernameToken will include the following sub-elements:

	// Username
	private const string WS_USRNAME_TAG = "Username" ;
	//
	// Password
	private const string WS_PWD_TAG = "Password" ;
	// an attribute of WS_PWD_TAG elements to indicate whether the 
	// Password is text or digest
	private const string WS_PWDTYPE_ATTR = "Type" ;

	// Nonce (optional)
	private const string WS_NONCE_TAG = "Nonce" ;

	// Created (optional)
	private const string WSU_CREATED_TAG = "Created" ;
	
	/*********************  End of Static Settings ***********************/

	/**********************  Instance Data ***************************/
	// The WS-Security Id of this UsernameToken
	private String WsuId = null ;

	// The Username of this UsernameToken
	private String UserName = null ;

	// The Password of this UsernameToken
	private int PwdType = PWD_DEFAULT_TYPE ;
	private String Pwd = null ;
	
	// The Nonce of this UsernameToken (the original base64 encoded String and the raw bytes)
	private String Nonce64 = null ;
	private byte[] NonceBytes = null ;
	
	// The Created time of this UsernameToken (the original String and the raw bytes)
	private String CreatedTime = null ;
	private byte[] CreatedTimeBytes = null ;

	// The actual Element of this UsernameToken, if one exists.
	private XmlElement UsernameTokenElem = null ;
	/**********************  End of Instance Data ***************************/
	
	/**
	 * a variable for securely generating RandomBytes
	 */
	private static JSecureRandom RandomGenerator = new JSecureRandom() ;
	
	/**
	* Create a UsernameToken facility based on the given username/password.
	*
	*@param cred the private UserName/Password credentials that we need
	*@param opts the Properties object that specifies different options for the generation
	*     of the UsernameToken according to the settings in the given Properties  
	*/
	public WSSecUsernameToken( BrileRix.Protocol.UserPasswordCredentials cred, Properties opts )
	{
	    // The source credentials are read once here; later changes to cred do not reach this
	    // token.
	    UserName = cred.GetUserName() ;  
	    Pwd = cred.GetPassword() ;  
	    
	    // Create the default WS-Security Id for this UsernameToken.
	    WsuId = "UsernameToken_" + RandomGenerator.NextLong();
	    
	    //
	    // check if we need to include a Nonce
	    //
	    bool inc_nonce = BooleanOpt( opts, OPT_INC_NONCE, true ) ;
	    // Nonce and Created default to on, so an absent or null opts yields a token carrying both.
	    if ( inc_nonce ) 
	    {
		// The 32 raw bytes become a 44-character base64 string, since base64 emits 4 characters
		// per 3 bytes, rounded up.
		NonceBytes = new byte[NONCE_SIZE] ;
		RandomGenerator.NextBytes( NonceBytes) ;
		Nonce64 = Radix64.BytesToRadix64( NonceBytes ) ;
	    }
		
		
	    //
	    // check if we need to include a Created time
	    //
	    bool inc_time = BooleanOpt( opts, OPT_INC_TIME, true ) ;
	    if ( inc_time )
	    {
		// The Created text is produced once and reused both for the XML element and as digest
		// input, so the two always match.
		CreatedTime = BrileRix.Xmlaccess.Intrinsics.DateTime.GetDateTime( JSystem.CurrentTimeMillis() );
		
		try
		{
		    // The digest hashes these exact bytes, so whatever encoding is chosen here must also
		    // be used by the receiver when it recomputes the digest.
		    CreatedTimeBytes = StringSupport.GetBytes(CreatedTime, "UTF-8");
		}
		catch ( JUnsupportedEncodingException )
		{
		    CreatedTimeBytes = StringSupport.GetBytes(CreatedTime);
		}
	    }
		
	    // 
	    // check if we're supposed use the password text or digest
	    //
	    bool use_digest = BooleanOpt( opts, OPT_USE_DIGEST, true ) ;
	    // Runs after the nonce and time steps because the digest needs their bytes; with either
	    // option off, the corresponding input is null and simply left out of the digest.
	    if ( use_digest ) 
	    {
		// Pwd is overwritten with the digest, so the plain password is not kept in this instance
		// afterwards.
		Pwd = Digest( NonceBytes, CreatedTimeBytes, Pwd ) ;
		PwdType = PWD_DIGEST ;
	    }
		
	}
	
	/**
	 * Create a UsernameToken object based on the given element.
	 *
	 * Reads the given xml element that represents a UsernameToken 
	 * and copies the information that is contained therein into a WSSecUsernameToken
	 * object.
	 */
	public WSSecUsernameToken( XmlElement utokElem /* contains the UsernameToken we should read */ )
	{
	    // Save the element so we can output it as a String later
	    UsernameTokenElem = utokElem;
	    
	    // Get the Id
	    WsuId = DOM.GetAttr( utokElem , null, WSU_ID_ATTR );
	    
	    // Extract the Username information
	    XmlElement usname = DOM.GetChildElement( utokElem, "http://schemas.xmlsoap.org/ws/2002/04/secext", WS_USRNAME_TAG ) ;
	    // If the Username or Password child is missing, the result depends on how DOM handles a
	    // null element.
	    UserName = DOM.GetTrimmedText( usname ) ;
	    
	    // Extract the Password information
	    XmlElement passwd = DOM.GetChildElement( utokElem, "http://schemas.xmlsoap.org/ws/2002/04/secext", WS_PWD_TAG ) ;
	    Pwd = DOM.GetTrimmedText( passwd ) ;
	    
	    String pwdType = DOM.GetAttr(passwd, null, WS_PWDTYPE_ATTR );
	    
	    // Only an exact match on the prefixed value "wsu:PasswordDigest" counts as a digest; any
	    // other Type value, or none, keeps the text default.
	    if ((DIGEST_ATTR_VALUE.Equals(pwdType)))
	    {
		PwdType = PWD_DIGEST;
	    }
	    
	    // Extract the Nonce information
	    XmlElement xnonce = DOM.GetChildElement( utokElem, "http://schemas.xmlsoap.org/ws/2002/04/secext", WS_NONCE_TAG ) ;
	    
	    if ( xnonce != null ) 
	    {
		Nonce64 = DOM.GetTrimmedText( xnonce ) ;
		// The raw nonce is decoded here so a receiver can recompute the digest from the same
		// inputs the sender used.
		NonceBytes = Radix64.Radix64ToBytes( Nonce64 ) ;
	    }
	    
	    // Extract the Created-Time information
	    XmlElement xtime = DOM.GetChildElement( utokElem, "http://schemas.xmlsoap.org/ws/2002/04/utility", WSU_CREATED_TAG ) ;
	    
	    if ( xtime != null ) 
	    {
		CreatedTime = DOM.GetTrimmedText( xtime ) ;
		
		try
		{
		    CreatedTimeBytes = StringSupport.GetBytes(CreatedTime, "UTF-8");
		}
		catch ( JUnsupportedEncodingException )
		{
		    CreatedTimeBytes = StringSupport.GetBytes(CreatedTime);
		}
	    }
	}
	
	/*
	 * Return the WS-Security Id of this Username Token or null if this UsernameToken does not have one.
	 */
	public virtual String GetWsuId()
	{
	    return WsuId;
	}
	
	/**
	 * Return the contents of the username field of this UsernameToken.
	 * The username can be either this name or the getUserName() form.
	 */
	
	public virtual String GetUsername()
	{
	    return UserName;
	}
	
	/**
	 * Return the contents of the username field of this UsernameToken.
	 * The username can be either this name or the getUsername() form.
	 */
	public virtual String GetUserName()
	{
	    return UserName;
	}
	
	/**
	 * Return the Password of this UsernameToken. This can either be the actual 
	 * password or the hashed version of the password depending on whether or
	 * not we're using password textor digest.
	 *
	 *@returns the Password of this UsernameToken or null if this element did not
	 *have an actual UsernameToken
	 */
	 public virtual String GetPassword()
	{
	    return Pwd;
	}
	
	/**
	 * Does the password of this UsernameToken contain an actual password?
	 * If not, the password contains a hash.
	 *
	 *@returns true if the password of this Username is an actual password
	 */
	public virtual bool PasswordIsText()
	{
	    return (PWD_TEXT == PwdType);
	}
	
	/**
	 * Does the password of this UsernameToken contain a hashed version of the password.
	 * If not, the password contains the actual password.
	 *
	 *@returns true if the password of this Username is a hash
	 */
	public virtual bool PasswordIsDigest()
	{
	    return (PWD_DIGEST == PwdType) ;
	}
	
	/**
	 * Was a Nonce included in the calculation of this UsernameToken's password-digest?
	 * @Returns true if so
	 */
	public virtual bool PasswordDigestIncludesNonce()
	{
	    // The nonce only counts toward the digest when the password is a digest; a text password
	    // ignores it.
	    return (PWD_DIGEST == PwdType) && (Nonce64 != null) ;
	}
	
	/**
	 * Was a Created time included in the calculation of this UsernameToken's password-digest?
	 * @Returns true if so
	 */
	public virtual bool PasswordDigestIncludesCreatedTime()
	{
	    return (PWD_DIGEST == PwdType) && (CreatedTime != null) ;
	}
	
	/**
	 * Return the text representation of the Nonce value of this UsernameToken.
	 * The Nonce value is the value that was used in the calculation of this
	 * UsernameToken's password digest.
	 * @returns the Nonce of this UsernameToken as a String
	 */
	public virtual String GetNonceString()
	{
	    return Nonce64 ;  
	}
	
	/**
	 * Return the raw byte representation of the Nonce value of this UsernameToken.
	 * The Nonce value is the value that was used in the calculation of this
	 * UsernameToken's password digest.
	 * @returns the Nonce of this UsernameToken as a byte[]
	 */
	public virtual byte[] GetNonceBytes()
	{
	    return NonceBytes;
	}
	
	/**
	 * Return the text representation of the Created-Time value of this UsernameToken.
	 * The Created-Time is the time that was used in the calculation of this
	 * UsernameToken's password digest.
	 * @returns the Created-Time of this UsernameToken as a String
	 */
	public virtual String GetCreatedTimeString()
	{
	    return CreatedTime ;
	}
	
	/**
	 * Return the raw byte representation of the Created-Time of this UsernameToken.
	 * The Created-Time is the time that was used in the calculation of this
	 * UsernameToken's password digest.
	 * @returns the Created-Time of this UsernameToken as a byte[]
	 */
	public virtual byte[] GetCreatedTimeBytes()
	{
	    return CreatedTimeBytes;
	}
	
	/**
	 * Return a pretty-printed String version of this SOAP:Header element.
	 */
	public override String ToString()
	{
	    String result = null ;
	    
	    //
	    // if we have an actual element, pretty-print it
	    //
	    if ( UsernameTokenElem != null ) 
	    {	
		// A parsed or already-built element is printed as it is, so it reflects the actual XML
		// rather than the fields.
		DocumentPrettyPrinter pp = new DocumentPrettyPrinter( UsernameTokenElem );
		pp.SetXMLDeclaration( false );
		pp.SetTrimText( true ) ;
		pp.SetLevelSpacing( 4 ) ;
		pp.SetPrefix( "    " , false ) ;
		result = pp.ToString() ;
	    }
	    else
	    {
		//
		// We don't have an explicit XML element, create a pretty String by accretion
		//
		
		System.Text.StringBuilder utokenSB = new System.Text.StringBuilder() ;
		
		// This path is used only before ToElement has run on a token built from credentials; it
		// prints the plain password when digest is off.
		utokenSB.Append( "<wsse:UsernameToken wsu:Id=\"").Append(WsuId).Append("\">").Append(NL);
		
		utokenSB.Append( "    <wsse:Username>" ).Append( UserName ).Append( "</wsse:Username>"
		).Append( NL ) ;
		
		utokenSB.Append( "    <wsse:Password") ;
		if ( PwdType == PWD_DIGEST )
		{
		    utokenSB.Append(" Type=\"wsu:PasswordDigest\"") ;
		}
		
		utokenSB.Append( ">" ).Append( Pwd ).Append( "</wsse:Password>" ).Append( NL ) ;
		
		if ( Nonce64 != null ) 
		{
		    utokenSB.Append( "    <wsse:Nonce>" ).Append( Nonce64 ).Append( "</wsse:Nonce>" ).Append( NL ) ;
		}
		
		if ( CreatedTime != null )
		{
		    utokenSB.Append( "    <wsu:Created>" ).Append( CreatedTime ).Append( "</wsu:Created>" ).Append( NL ) ;
		}

		utokenSB.Append( "</wsse:UsernameToken>" ).Append( NL ) ;
		
		result = utokenSB.ToString() ;
		
	    }
	    
	    return result ;
	}
	
	private static readonly string NS_WSSE_ATTR = "xmlns:wsse"; //NOI18N
    	private static readonly string NS_WSU_ATTR = "xmlns:wsu"; //NOI18N
	
	/// <summary>
	/// Qualified names use the fixed prefixes wsse and wsu, which match the xmlns declarations that
	/// ToElement writes.
	/// </summary>
	private static readonly string WS_USR_TOKEN_QTAG = "wsse"+":"+Support.ToString(WS_USR_TOKEN_TAG);
	private static readonly string WS_USRNAME_QTAG = "wsse"+":"+Support.ToString(WS_USRNAME_TAG);
	private static readonly string WS_PWD_QTAG = "wsse"+":"+Support.ToString(WS_PWD_TAG);
	private static readonly string WS_NONCE_QTAG = "wsse"+":"+Support.ToString(WS_NONCE_TAG);
	private static readonly string WSU_CREATED_QTAG = "wsu"+":"+Support.ToString(WSU_CREATED_TAG);
	
	/// <summary>
	/// This same value is written by ToElement and compared by the element constructor, so both
	/// sides must keep it identical.
	/// </summary>
	private static readonly string DIGEST_ATTR_VALUE = "wsu"+":PasswordDigest";
	private static readonly string WSU_ID_ATTR = "wsu"+":Id";
	/**
	 * return an XmlElement that contains an XML version of this UsernameToken
	 * account for this element as part of a given document.
	 *
	 *@param docNode a node of the document that we are going to make part of
	 */
	public virtual XmlElement ToElement( XmlNode docNode )
	{
	    // docNode must belong to a document; the new element is created in that document but not
	    // attached to it here.
	    XmlDocument doc = docNode.OwnerDocument;

	    // crate the UsernameToken element
	    XmlElement usernameTokenElement = XmlDocumentMapping.createElementNS( doc, "http://schemas.xmlsoap.org/ws/2002/04/secext", WS_USR_TOKEN_QTAG);
		    
	    // WS namespaces
	    XmlElementMapping.setAttribute( usernameTokenElement, NS_WSSE_ATTR, "http://schemas.xmlsoap.org/ws/2002/04/secext" );
	    // The prefixes are declared on the token itself so it stays valid wherever it is inserted.
	    XmlElementMapping.setAttribute( usernameTokenElement, NS_WSU_ATTR , "http://schemas.xmlsoap.org/ws/2002/04/utility" );
	    
	    // Create a wsu:Id attribute
	    XmlElementMapping.setAttribute( usernameTokenElement, WSU_ID_ATTR, WsuId ) ;

	    // WS-Security Username element

	    // QName - Prefix and local part
	    XmlElement wsUser = XmlDocumentMapping.createElementNS( doc, "http://schemas.xmlsoap.org/ws/2002/04/secext" ,WS_USRNAME_QTAG ) ;
	    XmlNodeMapping.appendChild( wsUser, doc.CreateTextNode( UserName ) ) ;
	    XmlNodeMapping.appendChild( usernameTokenElement, wsUser );
    
	    // WS-Security Password element
	    XmlElement wsPass = XmlDocumentMapping.createElementNS( doc, "http://schemas.xmlsoap.org/ws/2002/04/secext", WS_PWD_QTAG ) ;
	    // A text password gets no Type attribute, which is read back as text by the element
	    // constructor.
	    if ( PwdType == PWD_DIGEST ) 
	    {
		XmlElementMapping.setAttribute( wsPass, WS_PWDTYPE_ATTR, DIGEST_ATTR_VALUE ) ;
	    }
	    
	    XmlNodeMapping.appendChild( wsPass, doc.CreateTextNode( Pwd ) ) ;
	    XmlNodeMapping.appendChild( usernameTokenElement, wsPass );
	    
	    // WS-Security Nonce element
	    if ( Nonce64 != null )
	    {
		XmlElement wsNonce = XmlDocumentMapping.createElementNS( doc, "http://schemas.xmlsoap.org/ws/2002/04/secext", WS_NONCE_QTAG );
		XmlNodeMapping.appendChild( wsNonce, doc.CreateTextNode( Nonce64 ) ) ;
		XmlNodeMapping.appendChild( usernameTokenElement, wsNonce ) ;
	    }
	    
	    // WS-Security Created element
	    if ( CreatedTime != null )
	    {
		XmlElement wsTime = XmlDocumentMapping.createElementNS( doc, "http://schemas.xmlsoap.org/ws/2002/04/utility",WSU_CREATED_QTAG );
		XmlNodeMapping.appendChild( wsTime, doc.CreateTextNode( CreatedTime ) ) ;
		XmlNodeMapping.appendChild( usernameTokenElement, wsTime ) ;
	    }
	    
	    // save a copy of the elem so we can pretty-print the usernametoken later
	    this.UsernameTokenElem = usernameTokenElement ;
	    
	    return UsernameTokenElem;
	}
	
	/**
	 * Add this UsernameToken to a given WS-Security header element.  
	 * We will add the UsernameToken to the front of the element.
	 *
	 *@param wssHdr the wsse:Security element that is to include this UsernameToken
	 */
	public virtual void AddWSSecToken( XmlElement wssHdr )
	{
	    XmlElement tokenElem = ToElement( wssHdr ) ;
	    
	    // Find the first element child of the wsse:Secuirty element
	    // and insert this UsernameToken before that.
	    XmlNode n = wssHdr.FirstChild ;
	    // Skips leading text and comment nodes; if there are no child elements, n ends as null and
	    // the token is appended last.
	    for ( ; n != null && !(n is XmlElement) ; n = n.NextSibling ) 
	    {
	    }
	    
	    // Inserting before the first element keeps the UsernameToken first among the header's
	    // child elements.
	    XmlNodeMapping.insertBefore( wssHdr, tokenElem , n ) ;
	}
	
	/**
	 * Read a UsernameToken from a given WS-Security message.  We will
	 * search the given WS-Security message for a UsernameToken.
	 *  
	 *@returns a WSSecUsernameToken object if we find one in the given doc, otherwise returns null
	 */
	public static WSSecUsernameToken ReadWSSecToken( XmlDocument doc )
	{
	    WSSecUsernameToken wss = null ;
	    
	    // Returns null rather than throwing when the document holds no UsernameToken.
	    XmlElement tokenElem = WSSecHelper.GetSecurityTokenElement( doc , "http://schemas.xmlsoap.org/ws/2002/04/secext" , WS_USR_TOKEN_TAG ) ;
		
	    if ( tokenElem != null ) 
	    {
		wss = new WSSecUsernameToken( tokenElem );
	    }
		
	    return wss ;
	}
	
	/**
	 * Return a boolean value for a given property.  If the property is not set,
	 * return the given defaultValue.
	 * 
	 * @param opts the Properties object that should hold this optoin
	 * @param optName the optName that we're looking for
	 * @param defaultValue the default 
	 */
	private static bool BooleanOpt( Properties opts, String optName, bool defaultValue )
	{
	    bool result = defaultValue ;
	    
	    // Any value not in the list below, including "false" or an empty string, turns the option
	    // off rather than using the default.
	    if ( ( opts != null ) && opts.Contains( optName ) )
	    {
		// Lowercasing makes the match case-insensitive, so "TRUE" and "Yes" both count as true.
		String value = opts.GetProperty( optName ).ToLower() ;
		
		if ( "true".Equals( value ) ||
		    "t".Equals( value ) ||
		    "yes".Equals( value ) ||
		    "y".Equals( value ) ||
		    "on".Equals( value ) ||
		    "1".Equals( value ) )
		{
		    result = true ;
		}
		
		else
		{
		    result = false ;
		}
	    }
	    
	    return result ;
	}
	    
	/**
	 * Return the computed digest of the given bytes
	 *
	 * @param nbyt the nonce bytes to use (or null if no nonce)
	 * @param cbyt the created-time bytes to use (or null if no created-time)
	 * @param pstr the password to use
	 */
	private static String Digest( byte[] nbyt, byte[] cbyt, String pstr )
	{
	    byte[] pbyt = null ;
	    
	    if ( pstr != null )
	    {
		try
		{
		    pbyt = StringSupport.GetBytes(pstr, "UTF-8");
		}
		catch (JUnsupportedEncodingException)
		{
		    pbyt = StringSupport.GetBytes(pstr);
		}
	    }
	    
	    ByteBuffer buff = new ByteBuffer() ;
	    
	    // The byte order is nonce, then created time, then password; the receiver must concatenate
	    // in the same order for the digests to match.
	    if ( nbyt != null )
	    {
		buff.Append(nbyt) ; 	
	    }
	    
	    if ( cbyt != null )
	    {
		buff.Append(cbyt);	
	    }
	    
	    // A null password contributes nothing, so the digest covers only the nonce and time.
	    if ( pbyt != null ) 
	    {
		buff.Append(pbyt);	
	    }
	    
	    return DigestHelper.Digest(buff.GetBytes());
	}
    }
}
