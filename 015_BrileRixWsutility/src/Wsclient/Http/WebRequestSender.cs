/*
 * Sends a web-service message over HTTP with HttpWebRequest and turns the HTTP reply into a
 * response message. Send runs update, write and read in that order: update builds or reuses the
 * request and sets the timeout, the credentials and, for SOAP, the SOAPAction header. write sends
 * the payload as DIME attachments, as a text/xml body, or as an HTTP binding's form or query, then
 * fetches the response. read copies the body, parses its Content-Type and throws on 401 or non-XML
 * replies. The request and response live in instance fields shared by these steps, and read clears
 * both once a response exists, so the next Send starts with a new request.
 */
using System;
using System.IO;
using System.Text;
using System.Net;
using System.Web;
using System.Security.Cryptography.X509Certificates;

using BrileRix.Wsutility.Wsclient;


namespace BrileRix.Wsutility.Wsclient.Http
{
  using System;

  using BrileRix.Protocol;
  using BrileRix.Protocol.Mime;
  using BrileRix.Framework.IO;
  using BrileRix.Framework.Lang;
  using BrileRix.Framework.Net;
  using BrileRix.Wsutility.Wsdl;
  using BrileRix.Wsutility.Wsdl.Converters;
  using BrileRix.Wsutility.Messaging.Messages;
  using BrileRix.Wsutility.Messaging.Transports.Http;

  /// <summary>
  /// One instance holds a single pending request and response in its fields, so concurrent Send
  /// calls on it would share them.
  /// </summary>
  public class WebRequestSender : AbstractSender 
  {
    /************************************************************************/
    
    // static (class) members

    // Whether we should attempt to flag keepalive in the HTTP Connection header.
    public static bool KeepAlive = true;

    // some SOAP headers 
    private string SOAP_ACTION             = "SOAPAction";
    
    /// <summary>
    /// Constant that default the MIME content type to "text" 
    /// when the current message has not yet set it to anything 
    /// else.
    /// </summary>
    private string DEFAULT_MIME_TYPE    = "text";
    /// <summary>
    /// Together with the "text" type, this gives the default outgoing content type text/xml, with
    /// the message encoding as its charset.
    /// </summary>
    private string DEFAULT_MIME_SUBTYPE = "xml";
    
    /// <summary>Timeout, in milliseconds</summary>
    private int m_timeout               = -1;
    /// <summary>
    /// Created by update, and set to null after each response is read or after a failed write, so
    /// every Send uses a new HttpWebRequest.
    /// </summary>
    protected System.Net.HttpWebRequest m_httpWebRequest;
    /// <summary>
    /// Set by write, either from GetResponse or from the response carried by a WebException, so
    /// error replies such as 401 are still read and interpreted.
    /// </summary>
    protected System.Net.HttpWebResponse m_httpWebResponse;
    /// <summary>
    /// Response body filled by read; interpretResult stores it on the response and uses it for
    /// error text.
    /// </summary>
    private byte[] m_bytes;
    /// <summary>
    /// Credentials from SetCredentials; when null, update falls back to the default credentials.
    /// </summary>
    protected UserPasswordCredentials m_userPass;
    /// <summary>
    /// Used in both directions: setDefaultContent fills it for the outgoing Content-Type, and
    /// readContentType clears it and reparses it from the response.
    /// </summary>
    private MimeType m_mime;
    /// <summary>
    /// Whether the last response's content type counted as XML according to isXMLType.
    /// </summary>
    private bool m_isXML;
    // The concrete request of an HTTP binding (null for SOAP): its path, query and form body.
    private BasicHttpRequestMessage m_http;
    
    /// <summary>
    /// Makes sure the session has an "http" transport session, registering a new WebRequestSession
    /// if none exists; update later throws if that entry is missing.
    /// </summary>
    public WebRequestSender(WSSession session, WSEndpoint dest) : base (session, dest)
    {
      WebRequestSession hws = (WebRequestSession) 
        M_session.GetTransportSession("http");
      
      if (hws == null) 
      {
        hws = new WebRequestSession();
        M_session.SetTransportSession("http", hws);
      }
      
      m_mime = new MimeType(DEFAULT_MIME_TYPE, DEFAULT_MIME_SUBTYPE);
    }
    
    /// <summary>
    /// Checks the endpoint's location URI with a raw TCP connect instead of the base class's HTTP
    /// connection.
    /// </summary>
    public override bool IsPortAvailable () 
    {
      return IsPortAvailable (M_dest.GetLocationURI ());
    }
    
    /// <summary>
    /// Resolves the host and tries each address in turn, stopping at the first that accepts a TCP
    /// connection; a host that resolves to two addresses where only the second one listens still
    /// yields true.
    /// </summary>
    public static bool IsPortAvailable (JUri location) 
    {
      string host  = location.Host;
      int port     = location.Port;
      bool retval  = false;
      try
      {
        IPHostEntry  entries     = System.Net.Dns.Resolve(host);
        IPAddress [] ipAddresses = entries.AddressList;
        for (int i = 0; i < ipAddresses.Length; i++) 
        {
          IPAddress ip = ipAddresses [i];
          if (IsPortAvailable (ip, port))          
          {
            retval   =true;
            break;
          }
        }
      }
      catch (Exception e)
      {
        // nop
      }
      // A failed resolution, or any other exception, leaves the result false.
      return retval;
    }
    
    /// <summary>
    /// Availability means a TCP connect to the address and port succeeds; the socket is shut down
    /// and closed at once, and no data is sent.
    /// </summary>
    private static bool IsPortAvailable (IPAddress addr, int port) 
    {
      bool retval = false;
      System.Net.Sockets.Socket soc = null;
      
      try 
      {
        IPEndPoint remoteEP = new IPEndPoint (addr, port);
        soc = new System.Net.Sockets.Socket(addr.AddressFamily, System.Net.Sockets.SocketType.Stream, System.Net.Sockets.ProtocolType.Tcp);
        soc.Connect (remoteEP);
        soc.Shutdown (System.Net.Sockets.SocketShutdown.Both);
        retval = true;

      }
      catch (Exception e)
      {
        retval = false;
      }
      finally
      {
        // Close runs whether or not the connect succeeded, and its own failure is ignored, so it
        // cannot change the result.
        if (soc != null)
          try 
          {
            soc.Close();
          }
        catch (Exception e2) 
        {
        }
      }
      return retval;
    }
    
    /// <seealso cref="WSSender.SetCredentials"></seealso>
    public override void SetCredentials(UserPasswordCredentials creds)
    {
      m_userPass = creds;
    }
    
    /// <seealso cref="WSSender.GetTimeout"></seealso>
    public override int GetTimeout()
    {
      return m_timeout;
    }
    
    /// <seealso cref="WSSender.SetTimeout"></seealso>
    public override void SetTimeout(int millis)
    {
      // Zero or negative values are ignored and the previous timeout is kept; the initial -1 is
      // passed by update to HttpWebRequest.Timeout, where it means no timeout.
      if (millis > 0)
        m_timeout = millis;
    }
        
    /// <seealso cref="WSSender.CreateMessage"></seealso>
    public override WSMessage CreateMessage()
    {
      return new ByteMessage(this);
    }
    
    
   
    /// <seealso cref="WSSender.Send"></seealso>
    public  override WSMessage Send(WSMessage reqMessage)
    {
      
      // The response is created first, so request-side errors and caught MessageExceptions are
      // recorded on it and returned instead of thrown.
      WSMessage retval = CreateMessage();

      try 
      {
        update(reqMessage);
        write(reqMessage);
        
        // write reports a missing payload or a content error by setting an error on the request
        // instead of throwing; that error is copied to the response and read is skipped.
        if (reqMessage.GetError() != null) 
        {
          retval.SetError(reqMessage.GetError());
          
        } 
        else 
        {
          read(retval);
        }
        
      } 
      catch (MessageException me) 
      {
        // A MessageException, such as the one write raises for a failed connection, becomes the
        // returned message's error instead of propagating.
        retval.SetError(me);
      }
      
      return retval;
    }

    /// <summary>
    /// Changes the static flag for every instance; it is read only when update creates a new
    /// request.
    /// </summary>
    public static void SetKeepAlive (bool value)
    {
      KeepAlive = value;
    }
    
    /************************************************************************/
    // These methods deal with the sending of an
    // HTTP request and receipt of the response
    //
    
    /// <summary>
    /// Sets up common attributes prior to a message write
    /// </summary>
    private void update(WSMessage reqMessage) 
    {
      WebRequestSession hws = (WebRequestSession) 
        M_session.GetTransportSession("http");
      
      if (hws == null) 
      {
        throw new System.InvalidOperationException("Session is not bound");
      }

      // open the HttpURLConnection if it's not open yet
      if (m_httpWebRequest == null) 
      {
        // The request is created once and reused until read discards it; HttpWebRequest cannot be
        // sent twice, so read clears it after every response.
        // An HTTP binding's converter turns the message's parts into a GET query or a POST form;
        // SOAP endpoints POST the message as it is.
        WSDLDestination httpDest = ((BasicHTTPEndpoint) M_dest).GetHTTPDestination ();
        m_http = null;
        if (httpDest != null)
        {
          m_http = new BasicHttpRequestMessage ();
          m_http.SetMessageContent (new BytesMessageContentCache ());
          new HTTPConverter (httpDest.GetPort ().GetReader (), httpDest.GetPort ()).ToConcrete (httpDest.GetOperation ().GetInput (), reqMessage.GetContentDocument (), m_http);
        }
        m_httpWebRequest = (System.Net.HttpWebRequest) WebRequest.Create (m_http == null ? M_dest.GetLocation () : new Uri (new Uri (M_dest.GetLocation ()), m_http.GetRequestPath ()).ToString ());
        // The verb comes from the endpoint cast to BasicHTTPEndpoint, so M_dest must be of that
        // type.
        m_httpWebRequest.Method = ((BasicHTTPEndpoint) M_dest).GetVerb ();
        m_httpWebRequest.KeepAlive = KeepAlive;
      }
      // The timeout is applied on every call, including when an existing request is reused.
      m_httpWebRequest.Timeout = m_timeout;

      // set the "Authorization" and "Proxy-Authorization" headers
      if (m_userPass != null) 
      {
        string domain = null;
        string name   = m_userPass.GetUserName ();
        string passw  = m_userPass.GetPassword();
        int ndx       = name.IndexOf ('\\');
        if (ndx >= 0) 
        {
          domain  = name.Substring (0, ndx);
          name    = name.Substring(ndx+1);
        }
        m_httpWebRequest.Credentials = new System.Net.NetworkCredential (name, passw, domain);
      }
      else
      {
        m_httpWebRequest.Credentials = System.Net.CredentialCache.DefaultCredentials;
      }

      // set the SOAPAction header
      string soapAction = M_dest.GetSOAPAction();
      // A null action is normalised to empty, so the header is sent as two quote characters.
      if ((soapAction == null) || soapAction.Length == 0)
        soapAction = "";

      WebHeaderCollection webHeaders = m_httpWebRequest.Headers;
      // A SOAP request's SOAPAction value is always quoted; an absent action becomes the empty
      // quoted string "". An HTTP binding's request has none.
      if (m_http == null)
        webHeaders.Add (SOAP_ACTION, "\"" + soapAction + "\"");
      m_httpWebRequest.Headers = webHeaders;
    }



    private void write(WSMessage reqMessage) 
    {
      string encoding  = reqMessage.GetContentEncoding ();
      // SOAP sends the message bytes in the message's own encoding. An HTTP binding sends the
      // converted form content as UTF-8, except for GET, where the payload stays null because the
      // parameters are already in the URL.
      byte[] payload   = m_http == null ? reqMessage.GetContentBytes (encoding)
        : "GET".Equals (m_httpWebRequest.Method) ? null : Encoding.UTF8.GetBytes (m_http.GetMessageContent ().GetStringContent ());
      
      
      // Content extraction may have recorded an error on the message; if so, nothing is sent and
      // Send copies that error.
      if (reqMessage.GetError() != null)
        return;
      
      // A GET has its parameters in the URL and no body.
      if (payload == null && !"GET".Equals (m_httpWebRequest.Method)) 
      {
        reqMessage.SetError(
          new MessageException(10,
          0x10000000,
          "No request data is available for sending"));
        
        return;
      }
      
      try 
      {
        // With attachments, the payload replaces the DIME root part and the whole collection is
        // written into the request stream as application/dime.
        Attachments atts = reqMessage.GetAttachments();
        if (atts != null) 
        {
          m_httpWebRequest.ContentType = atts.GetContentType();
          atts.SetRootPart (payload, encoding);
          atts.WriteTo (new NativeOutputStream (m_httpWebRequest.GetRequestStream()));
        } 
        else if (payload != null)
        {
          // setDefaultContent sets text/xml with the encoding as charset; an HTTP binding then
          // overrides this with the converter's media type.
          setDefaultContent(encoding);
          if (m_http != null)
            m_httpWebRequest.ContentType = m_http.GetMediaType ().ToString ();
          m_httpWebRequest.GetRequestStream ().Write (payload, 0, payload.GetLength(0));
        }

        // Send the request, read the reply and get out
        if (payload != null)
          m_httpWebRequest.GetRequestStream ().Close ();
        // GetResponse sends the request and waits for the reply, within the timeout set in update.
        m_httpWebResponse = (System.Net.HttpWebResponse) m_httpWebRequest.GetResponse ();
      } 
      catch (WebException webEx)
      {
        // A WebException that carries an HTTP response, such as an error status, keeps that
        // response so read can inspect it. Without a response, the request is discarded and a
        // MessageException is raised.
        if (webEx.Response as System.Net.HttpWebResponse != null)
          m_httpWebResponse = (System.Net.HttpWebResponse) webEx.Response;
        else
        {
          m_httpWebRequest = null;
          throw new MessageException (1, 0x10000000, webEx.Message, webEx);
        }
      }
      catch (Exception e)
      {
        // Other failures also discard the request, so the next Send builds a new one.
        m_httpWebRequest = null;
        throw new MessageException (1, 0x10000000, e.Message, e);
      }
    }

    private void read(WSMessage resp) 
    {
      try 
      {
        // A Content-Type starting with application/dime selects DIME parsing; anything else is
        // read as a single body.
        bool isAttachments = Attachments.IsMultipart (m_httpWebResponse.ContentType);
        
        // Read the response
        if (isAttachments)
          m_bytes = readMultipart (resp);
        else
          m_bytes = readRootPart();
        
        // interpret the XML response
        interpretResult(resp);
        
      } 
      finally 
      {
        // Runs even if parsing throws, closing the response to release the connection and clearing
        // both fields for the next Send.
        if (m_httpWebResponse != null) 
        {
          m_httpWebResponse.Close();
          m_httpWebResponse = null;
          m_httpWebRequest = null;
        }
      }
    }

    private byte[] readMultipart (WSMessage resp) 
    {
      try 
      {
        // The response stream is parsed as DIME, the attachments are stored on the response, and
        // the root part's bytes become the body.
        Attachments atts = new Attachments (null, m_httpWebResponse.GetResponseStream()); 
        resp.SetAttachments(atts);
        return atts.GetRootPartBytes();
      }
      catch (Exception e)
      {
        // Any failure while reading the attachments is wrapped as a TransportException.
        throw new TransportException (3,
                                      0x20000000,
                                      "Failed to create attachments from response message", e);
      }
    }

    private byte[] readRootPart()
    {
      // ContentLength is -1 when the response has no Content-Length header, which selects the
      // chunked loop below.
      long  contentLength = m_httpWebResponse.ContentLength;
      byte [] retval;
      if (contentLength > 0) 
      {
        byte[] temp    = new byte [contentLength];
        int    togo    = (int) contentLength;
        int    offset  = 0;
        Stream stre    = m_httpWebResponse.GetResponseStream ();
        
        // Reads until the declared length is filled or the stream ends; a shorter stream leaves
        // the rest of the array as zeros.
        while (togo > 0) 
        {
          int read = stre.Read (temp, offset, togo);
          if (read == 0)
            break;
          offset += read;
          togo   -= read;
        }
        stre.Close ();
        retval  = temp;
      } 
      else 
      {
        Stream        stre = m_httpWebResponse.GetResponseStream ();
        MemoryStream  mstr = new MemoryStream ();
        byte[]        buffer = new byte [512];
        int           read;
        // With an unknown length, the body is copied in 512-byte chunks until Read returns 0; for
        // example, 1300 bytes may arrive as reads of 512, 512 and 276.
        while ((read = stre.Read (buffer, 0, 512)) != 0)
        {
          mstr.Write (buffer, 0, read);
        }
        retval = mstr.ToArray ();
        stre.Close ();
        mstr.Close ();
      }
      
      return retval;
    }

    private void interpretResult(WSMessage resp) 
    {
      // we have a valid response and we have a valid body
      HttpStatusCode status = m_httpWebResponse.StatusCode;

      readContentType (m_httpWebResponse.ContentType);
      
      m_isXML = isXMLType(m_mime.GetMimeType(), m_mime.GetSubType());

      // The body is stored on the response before any status check, so even a 401 or a non-XML
      // reply leaves its bytes on resp.
      resp.SetContentBytes(m_bytes, readEncoding());
      resp.SetHasXMLContent(m_isXML);
      
      switch (status) 
      {
        // A 401 throws AuthException; if the body is non-empty and not XML, a note about the
        // content type is appended to the message.
        case HttpStatusCode.Unauthorized:
        {
          StringBuilder message = new StringBuilder("More error text here");
          if (!m_isXML && m_bytes.Length > 0) 
          {
            message.Append("; additionally, ");
            addInvalidTypeMessage(message);
          }
          
          throw new AuthException("WWW", "Basic", message.ToString(), null, 
                                  StringSupport.CreateString(m_bytes));
        }


      }
      
      // Any other status passes only if the content type is XML, so XML replies with error
      // statuses reach the caller as content.
      if (!m_isXML) 
      {
        StringBuilder message = new StringBuilder("More error text here");
        message.Append("; additionally, ");
        addInvalidTypeMessage(message);
        
        throw new TransportException(3,
          0x20000000, message.ToString(), null,
          StringSupport.CreateString(m_bytes));
      }
    }

    private string readEncoding() 
    {
      // Without a charset parameter, the body is decoded as UTF-8.
      string retval = m_mime.GetParam("charset");
      if (retval == null)
        retval = "UTF-8";

      return retval;
    }

    /// <summary>
    /// Parses the content type field for the current response.  Handles 
    /// HTTP RFC compliant values such as text/plain;charset=us-ascii.
    /// </summary>
    private void readContentType(string source) 
    {
      // Clearing first means a missing or malformed header leaves the type null, which isXMLType
      // treats as non-XML and addInvalidTypeMessage reports as missing or invalid.
      m_mime.Clear();
      
      try 
      {
        if (source != null)
          m_mime.SetFromSpec(source);
      } 
      catch (MimeTypeFormatException mtfe) 
      {
        m_mime.Clear();
      }
    }

    private void setDefaultContent(string encoding) 
    {
      m_mime.Clear();
      m_mime.SetType(DEFAULT_MIME_TYPE);
      m_mime.SetSubType(DEFAULT_MIME_SUBTYPE);
      m_mime.SetParam ("charset", encoding);
      // The outgoing Content-Type becomes text/xml with the message encoding as its charset
      // parameter.
      m_httpWebRequest.ContentType = m_mime.ToString();
    }

    private void addInvalidTypeMessage(StringBuilder msg) 
    {
      msg.Append ("the response message was not XML ");
      if (m_mime.GetMimeType () == null) 
      {
        msg.Append ("(Content-Type header was missing or invalid)");
      } 
      else 
      {
        msg.Append ("(Content-Type header was '");
        msg.Append (m_mime.ToString());
        msg.Append ("' but expected 'text/xml' or similar)");
      }
    }
    
    private static bool isXMLType (string type, string subType) 
    {
      // Accepts text or application with an xml, soap, dime or xml-external-parsed-entity subtype,
      // or any subtype ending in +xml whatever the main type; for example, application/soap+xml
      // matches through the suffix, while text/html does not.
      return (typeEquals (type, "text") || typeEquals (type, "application")) && 
        (typeEquals (subType, "xml") || typeEquals (subType, "soap") || 
         typeEquals (subType, "dime")|| typeEquals (subType, "xml-external-parsed-entity")) ||
        typeMatchesEnd (subType, "+xml");
    }
    
    private static bool typeEquals (string type, string what) 
    {
      // Compares without regard to letter case; a null type never matches.
      return type != null && type.ToLower().Equals (what.ToLower());
    }

    private static bool typeMatchesEnd (string type, string what) 
    {
      // Compares the last what.Length characters of the type with what, ignoring case; for
      // "atom+xml" and "+xml" the comparison starts at offset 4.
      return type != null && StringSupport.RegionMatches (type, true, type.Length - what.Length, what, 0, what.Length);
    }
  }
}
