/*
 * Adapts an ASP.NET HttpResponse to the servlet-style response interface. Status, content type,
 * cookies and added headers go straight to the HttpResponse, and output goes to a raw Stream given
 * at construction or else to HttpResponse.OutputStream. A committed flag is kept alongside and is
 * set by FlushBuffer (which SendError calls) and by SendRedirect. The Set* header calls,
 * ContainsHeader, EncodeRedirectURL, SetBufferSize and SetLocale throw InvalidOperationException,
 * so callers use the Add* variants.
 */
namespace BrileRix.Framework.Servlet {
	using System;
	using System.IO;
	using System.Web;
	using System.Resources;
						
	using BrileRix.Framework.Util;
	using BrileRix.Framework.Text;
	using BrileRix.Framework.IO;
	using BrileRix.Framework.Lang;

	/// <summary>
	/// Description of JHttpServletResponse.
	/// Wrapper class around System.Web.HttpResponse.
	/// </summary>
	public class JHttpServletResponse : IJHttpServletResponse {

		HttpResponse m_response;
		HttpApplication m_application;
		/// <summary>
		/// Once true it stays true: nothing resets it, not even Reset or ResetBuffer.
		/// </summary>
		bool m_isCommitted;
		/// <summary>
		/// When non-null, GetOutputStream writes here instead of to HttpResponse.OutputStream.
		/// </summary>
		Stream m_rawStream;

		public JHttpServletResponse(HttpResponse resp, HttpApplication app) {
			m_response = resp;
			m_application = app;
			m_isCommitted = false;
			m_rawStream = null;
		}

		public JHttpServletResponse(HttpResponse resp, HttpApplication app, Stream rawStream) : this(resp, app) {
			m_rawStream = rawStream;
		}

		public bool IsCommitted() {
			return m_isCommitted;
		}

		public void AddCookie(JCookie cookie) {
			m_response.Cookies.Add(cookie.GetCookie());
		}

		public string EncodeURL(string url) {
			// The applications keep the session id in a cookie, so the URL is returned unchanged.
			return url;
		}

		/// <summary>
		/// Each call wraps a new JServletOutputStream over the same target, so two writers share
		/// the underlying stream but are separate wrapper objects.
		/// </summary>
		public JPrintWriter GetWriter() {
			return new JPrintWriter((JOutputStream)GetOutputStream(), true);
		}
		
		public JServletOutputStream GetOutputStream() {
			if (m_rawStream != null) {
				return new JServletOutputStream(m_rawStream);
			} else {
				return new JServletOutputStream(m_response.OutputStream);
			}
		}

		public void SetStatus(int status) {
			m_response.StatusCode = status;
		}

		public void SetContentType(string ctype) {
			m_response.ContentType = ctype;
		}

		public void SetContentLength(int len) {
			m_response.AppendHeader("Content-Length", len.ToString());
		}

		public void SendRedirect(String url) {
			// The flag is set before the call because Redirect(url) ends the request by throwing
			// rather than returning, so nothing after it would run.
			m_isCommitted = true;
			m_response.Redirect(url);
		}

		public void SendError(int status) {
			SendError(status, null);
		}

		public void SendError(int status, string descr) {
			m_response.StatusCode = status;
			m_response.StatusDescription = descr;
			// Flushing sends the headers, and after that HttpResponse refuses further status or
			// header changes. SendError must therefore be the last call that touches headers.
			FlushBuffer();
		}

		public JLocale GetLocale() {
			return null;
		}

    public int GetBufferSize() {
      return(0);
    }

		public string GetCharacterEncoding() {
			return "???";
		}

		public void FlushBuffer() {
			m_isCommitted = true;
			m_response.Flush();
		}

		public void Reset() {
			// Clear drops both the buffered headers and the body, and leaves the committed flag as
			// it was.
			m_response.Clear();
		}

		public void ResetBuffer() {
			m_response.ClearContent();
		}

		public void AddHeader(string key, string value) {
			m_response.AddHeader(key, value);
		}

		public void AddDateHeader(string name, long val) {
			// val counts milliseconds from the Unix epoch in UTC. It is written with the "r" (RFC
			// 1123) pattern in the invariant culture, so the text does not vary with the server's
			// language; for example, 86400000 gives the epoch plus one day.
			AddHeader(name, new System.DateTime(1970, 1, 1, 0, 0, 0, System.DateTimeKind.Utc).AddMilliseconds(val).ToString("r", System.Globalization.CultureInfo.InvariantCulture));
		}

		public void AddIntHeader(string name, int val) {
			AddHeader(name, JInteger.ToString(val));
		}

		public bool ContainsHeader(string name) {
			throw new System.InvalidOperationException("JHttpServletResponse does not support ContainsHeader.");
		}

		public string EncodeRedirectURL(string url) {
			throw new System.InvalidOperationException("JHttpServletResponse does not support EncodeRedirectURL.");
		}

		public void SetDateHeader(string name, long val) {
			throw new System.InvalidOperationException("JHttpServletResponse does not support SetDateHeader.");
		}
		
  
		public void SetHeader(string key, string val) {
			throw new System.InvalidOperationException("JHttpServletResponse does not support SetHeader.");
		}

		public void SetIntHeader(string name, int val) {
			throw new System.InvalidOperationException("JHttpServletResponse does not support SetIntHeader.");
		}

    public void SetBufferSize(int size) {
			throw new System.InvalidOperationException("JHttpServletResponse does not support SetBufferSize.");
    }

    public void SetLocale(JLocale loc) {
			throw new System.InvalidOperationException("JHttpServletResponse does not support SetLocale.");
    }
	}
}
