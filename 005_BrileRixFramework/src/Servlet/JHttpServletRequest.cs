using System;
using System.Text;
using System.Collections;
using System.Collections.Specialized;
using System.IO;
using System.Security.Principal;
using System.Web;
using BrileRix.Framework.Util;
using BrileRix.Framework.IO;
using static BrileRix.Framework.Util.Utils;
using BrileRix.Framework.Lang;
using BrileRix.Framework.Text;

namespace BrileRix.Framework.Servlet {

  /// <summary>
  /// Adapts one ASP.NET HttpRequest to the servlet-style request interface. Attributes, the session
  /// and the reader live in this object, so they last only as long as this instance.
  /// </summary>
  public class JHttpServletRequest : IJHttpServletRequest {

    public JHttpServletRequest(HttpRequest req, HttpApplication app) {
      m_request = req;
      m_application = app;
      m_attributes = new Hashtable();
    }
    /// <summary>
    /// When a raw stream is given, it replaces HttpRequest.InputStream as the body source for
    /// GetInputStream and GetReader.
    /// </summary>
    public JHttpServletRequest(HttpRequest req, HttpApplication app, Stream rawStream) : this(req, app) {
      m_rawStream = rawStream;
    }

    public int GetContentLength() {
      return m_request.ContentLength;
    }

    /// <summary>
    /// Each call wraps the same underlying stream in a new JServletInputStream, so bytes read
    /// through one wrapper are gone for the next.
    /// </summary>
    public JServletInputStream GetInputStream() {
      if( m_rawStream != null ) {
        return new JServletInputStream(m_rawStream);
      } else {
        return new JServletInputStream(m_request.InputStream);
      }
    }

    /// <summary>
    /// The reader is created once and cached, so every call shares one read position over the body.
    /// </summary>
    public JBufferedReader GetReader() {
      if( m_reader == null ) {
        m_reader = new JBufferedReader(new JInputStreamReader(GetInputStream()));
      }
      return m_reader;
    }

    public object GetAttribute(string name) {
      return m_attributes[name];
    }

    public void SetAttribute(string name, object o) {
      m_attributes[name] = o;
    }

    public IJEnumerator GetAttributeNames() {
      return new HashtableKeyEnumerator(m_attributes.GetEnumerator());
    }

    public void RemoveAttribute(string name) {
      m_attributes.Remove(name);
    }

    public string GetContentType() {
      return m_request.ContentType;
    }

    public string GetContextPath() {
      return m_request.ApplicationPath;
    }

    public System.Web.HttpCookieCollection GetCookies() {
      return m_request.Cookies;
    }

    /// <summary>
    /// Returns null, not an empty array, when the request has no cookies.
    /// </summary>
    public JCookie[] GetCookiesAsArray() {
      int num = m_request.Cookies.Count;
      if( num == 0 ) {
        return null;
      }
      JCookie[] cookies = new JCookie[num];
      System.Web.HttpCookie[] netCookies = new System.Web.HttpCookie[num];
      m_request.Cookies.CopyTo(netCookies, 0);
      for( int i = 0 ; i < num ; i++ ) {
        cookies[i] = new JCookie(netCookies[i]);
      }
      return cookies;
    }

    /// <summary>
    /// Returns -1 when the header is absent. A value that does not parse throws ArgumentException,
    /// not the parse exception.
    /// </summary>
    public long GetDateHeader(string name) {
      string strval = GetHeader(name);
      if( strval == null ) {
        return -1;
      }
      JDate date;
      try {
        date = JDateFormat.GetDateTimeInstance().Parse(strval);
      } catch(JParseException pe) {
        throw new ArgumentException("Error converting header to date : " + pe);
      }
      return date.GetTime();
    }

    public string GetHeader(string name) {
      NameValueCollection headers = m_request.Headers;
      return headers.Get(name);
    }

    public IJEnumerator GetHeaders(string name) {
      NameValueCollection headers = m_request.Headers;
      string[] values = headers.GetValues(name);
      if( values == null ) {
        return new StringArrayEnumerator(null);
      } else {
        return new EnumeratorWrapper(values.GetEnumerator());
      }
    }

    public IJEnumerator GetHeaderNames() {
      NameValueCollection headers = m_request.Headers;
      return new EnumeratorWrapper(headers.GetEnumerator());
    }

    /// <summary>
    /// No null check is made, so a missing header goes straight to JInteger.ParseInt.
    /// </summary>
    public int GetIntHeader(string name) {
      string header = GetHeader(name);
      return JInteger.ParseInt(header);
    }

    /// <summary>
    /// The query as sent, without its "?" ("" when there is none); "?wsdl&amp;QA" gives "wsdl&amp;QA".
    /// </summary>
    public string GetQueryString() {
      return m_request.ServerVariables["QUERY_STRING"];
    }

    public string GetMethod() {
      return m_request.RequestType;
    }

    /// <summary>
    /// Only GET and POST are handled, and any other method yields null. The query string is checked
    /// first, so for POST a query value hides a form value of the same name. Only the first value
    /// is returned.
    /// </summary>
    public string GetParameter(string name) {

      // modified to only handle get/post at the moment.
      string val = null;
      if( m_request.HttpMethod.Equals("GET") || m_request.HttpMethod.Equals("POST") ) { 
        string[] values = m_request.QueryString.GetValues(name);
        if( values != null && values.Length > 0 ) {
          val = values[0];
        }
        if( val == null && m_request.HttpMethod.Equals("POST") ) { 
          values = m_request.Form.GetValues(name);
          if( values != null && values.Length > 0 ) {
            val = values[0];
          }
        }
      }
      return val;
    }

    /// <summary>
    /// NameValueCollection.Add merges keys, so a name present in both query and form is listed
    /// once.
    /// </summary>
    public IJEnumerator GetParameterNames() {
      NameValueCollection values = new NameValueCollection();
      if( m_request.HttpMethod.Equals("GET") || m_request.HttpMethod.Equals("POST") ) {
        values.Add(m_request.QueryString);
        if( m_request.HttpMethod.Equals("POST") ) {
          values.Add(m_request.Form);
        }
      } else {
        values = new NameValueCollection();
      }
      return new EnumeratorWrapper(values.AllKeys.GetEnumerator());
    }

    /// <summary>
    /// Query values come before form values in the result. Returns null rather than an empty array
    /// when nothing matches.
    /// </summary>
    public string[] GetParameterValues(string name) {

      // modified to only handle get/post at the moment.
      ArrayList values = new ArrayList();
      if( m_request.HttpMethod.Equals("GET") || m_request.HttpMethod.Equals("POST") ) { 
        string[] vals = m_request.QueryString.GetValues(name);
        if( vals != null ) {
          foreach( string val in vals ) {
            values.Add(val);
          }
        }
        if( m_request.HttpMethod.Equals("POST") ) { 
          vals = m_request.Form.GetValues(name);
          if( vals != null ) {
            foreach( string val in vals ) {
              values.Add(val);
            }
          }
        }

      }
      if( values.Count == 0 ) { return null; }
      string[] retVal = new String[values.Count];
      values.CopyTo(retVal);
      return retVal;
    }

    public IJMap GetParameterMap() {
      throw new InvalidOperationException("GetParameterMap not supported in JHttpServletRequest.");
    }

    /// <summary>
    /// Strips the application path, matched case-insensitively, and then a leading "/protected"
    /// segment. For an application path of "/app" and a path of "/app/protected/x", the result is
    /// "/x". Returns null when nothing is left.
    /// </summary>
    public string GetPathInfo() {
      string appPath = m_request.ApplicationPath;
      // The root application's path "/" is kept as the first character of the path info.
      if( appPath.EndsWith("/") ) { appPath = appPath.Substring(0, appPath.Length - 1); }
      string reqPath = m_request.Path;
      // IndexOf returns -1 when appPath is not found, so the cut point falls back to
      // appPath.Length - 1.
      int indexOfPath = reqPath.ToLower().IndexOf(appPath.ToLower()) + appPath.Length;
      string retVal = reqPath.Substring(indexOfPath);
      if( (retVal + "/").StartsWith(PROTECTED_PATH + "/") ) { retVal = retVal.Substring(PROTECTED_PATH.Length); }
      return retVal.Length == 0 ? null : retVal;
    }

    public JHttpSession GetSession() {
      return GetSession(true);
    }

    /// <summary>
    /// The session is a new JHttpSession created here on demand. It is not taken from the ASP.NET
    /// session, and with create false it stays null until some call creates it.
    /// </summary>
    public JHttpSession GetSession(bool create) {
      if( m_session == null ) {
        if( create ) {
          m_session = new JHttpSession();
        }
      }
      return m_session;
    }

    public string GetPathTranslated() {
      return m_request.PhysicalPath;
    }

    public string GetRemoteUser() {
      if( !m_request.IsAuthenticated ) { return null; }
      return m_application.User.Identity.Name;
    }

    public string GetRequestURI() {
      return m_request.Path;
    }

    public StringBuilder GetRequestURL() {
      return new StringBuilder(m_request.Url.ToString());
    }

    public bool IsUserInRole(string role) {
      if( !m_request.IsAuthenticated ) { return false; }
      bool inRole = m_application.User.IsInRole(role);
      if( !inRole && role.IndexOf('\\') == - 1 ) {
        // Is the machine name attached?
        string machineName = System.Environment.MachineName;
        string fullRole = machineName + "\\" + role;
        inRole = m_application.User.IsInRole(fullRole);
        if( !inRole ) {
          // Try with the current user's NT domain prefix, if any.
          string username = m_application.User.Identity.Name;
          if( username != null ) {
            int index = username.IndexOf('\\');
            if( index != -1 ) {
              string ntdomain = username.Substring(0, index);
              fullRole = ntdomain + "\\" + role;
              inRole = m_application.User.IsInRole(fullRole);
            }
          }
        }
      }
      return inRole;
    }

    public IPrincipal GetUserPrincipal() {
      if( !m_request.IsAuthenticated ) { return null; }
      return m_application.User;
    }

    public string GetRequestedSessionId() {
      // this won't work, need to bring session to app, and app to session for all apps.
      return m_application.Session.SessionID;
    }

    /// <summary>
    /// Always empty, so all of the path after the context appears in GetPathInfo.
    /// </summary>
    public string GetServletPath() {
      return "";
    }

    // Shouldn't really need this, since .NET does authentication.
    public string GetAuthType() {
      if( !m_request.IsAuthenticated ) { return null; }
      return m_application.User.Identity.AuthenticationType;
    }

    // Unlike get java serlvet, this does not create a session.
    // A seperate access can be used to get the session.
    public bool IsRequestedSessionIdValid() {
      // True only once GetSession has created a session on this object.
      return !( m_session == null );
    }

    public bool IsRequestedSessionIdFromCookie() {
      if( m_session != null ) {
        return m_session.IsRequestedSessionIdFromCookie();
      }
      return false;
    }

    public bool IsRequestedSessionIdFromURL() {
      if( m_session != null ) {
        return m_session.IsRequestedSessionIdFromURL();
      }
      return false;
    }

    /// <summary>
    /// A URL that does not already start with the context path gets a leading "/" if needed and
    /// then the context path in front. For a context of "/app", "page.aspx" becomes
    /// "/app/page.aspx".
    /// </summary>
    public IJRequestDispatcher GetRequestDispatcher(string url) {
      // The context path is matched as whole segments, so a URL such as "/apple" under the context
      // "/app" gets the context in front; the root context "/" adds only the leading "/".
      string contextPath = GetContextPath().TrimEnd('/');
      if( !(url + "/").StartsWith(contextPath + "/") ) {
        if( !url.StartsWith("/") ) {
          url = "/" + url;
        }
        url = contextPath + url;
      }
      return new JRequestDispatcher(url);
    }

    public System.Web.HttpApplication GetApplication() {
      return m_application;
    }

    ///
    /// <p>Returns the host name of the Server to which the request was sent.
    /// It is the value of the part before ":" in the Host header value, if any,
    /// or the resolved server name, or the server IP address.
    /// </p>
    /// 
    public string GetServerName() {
      return m_request.Url.Host;
    }

    /// <summary>
    /// <p>Returns the port number to which the request was sent.
    /// It is the value of the part after ":" in the Host header value, if any,
    /// or the server port where the client connection was accepted on.
    /// </p>
    /// </summary>
    public int GetServerPort() {
      return m_request.Url.Port;
    }
    /// <summary>
    /// Returns the scheme being used for this request.
    /// </summary>
    public string GetScheme() {
      return m_request.Url.Scheme;
    }
    /// <summary>
    /// Gets whether the connection is secure.
    /// </summary>
    public bool IsSecure() {
      return m_request.IsSecureConnection;
    }
    /// <summary>
    /// Gets the underlying HttpRequest.
    /// </summary>
    public System.Web.HttpRequest GetRequest() {
      return m_request;
    }

    /// <summary>
    /// Returns the internet protocol (IP) address of the client that sent the request.
    /// </summary>
    public string GetRemoteAddr() {
      return m_request.UserHostAddress;
    }

    /// <summary>
    /// The host name of the client that sent the request. 
    /// </summary>
    public string GetRemoteHost() {
      return m_request.UserHostName;
    }

    /// <p>Returns the character encoding used in this Request's body.
    /// It happens to be the .NET HttpRequest friendly name for these encodings too.
    /// </p>
    public string GetCharacterEncoding() {
      return m_request.ContentEncoding.BodyName;
    }
    /// <p>Setting the character encoding is not supported.
    /// </p>
    public void SetCharacterEncoding(string encoding) {
      throw new InvalidOperationException("SetCharactereEncoding not supported in JHttpServletRequest.");
    }

    /// <summary>
    /// Returns the name and version of the protocol the request was sent with.
    /// </summary>
    public string GetProtocol() {
      // HTTP and HTTPS give the request line's protocol and version, such as "HTTP/1.1"; other
      // schemes map to a protocol name, and schemes not listed are returned unchanged.
      string scheme = m_request.Url.Scheme;
      string retVal = scheme;
      if( scheme != null ) {
        if( scheme.Equals("http") || scheme.Equals("https") ) retVal = m_request.ServerVariables["SERVER_PROTOCOL"];
        else if( scheme.Equals("ftp") ) retVal = "FTP";
          else if( scheme.Equals("gopher") ) retVal = "Gopher";
            else if( scheme.Equals("mailto") ) retVal = "SMTP";
              else if( scheme.Equals("news") ) retVal = "NNTP";
      }
      return retVal;
    }

    HttpRequest m_request;
    HttpApplication m_application;
    Stream m_rawStream = null;
    Hashtable m_attributes = null;
    JHttpSession m_session = null;
    JBufferedReader m_reader = null;
    #region Constants
    /// <summary>
    /// The leading path segment that GetPathInfo removes. The match is case-sensitive.
    /// </summary>
    static string PROTECTED_PATH = "/protected";
    #endregion
  }
}
