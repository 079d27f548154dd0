/*
 * Decorator over another HTTP request: each method hands the call to the wrapped object and
 * returns its result unchanged, with no caching or checks. The same request also goes to the
 * JServletRequestWrapper base, which covers the general request calls, while this class keeps a
 * second reference typed for the HTTP-only ones. Every member is virtual, so a subclass overrides
 * only the calls it wants to change and the rest keep forwarding.
 */
namespace BrileRix.Framework.Servlet {
	using System.Text;
	using System.Security.Principal;
	using BrileRix.Framework.Util;

	/// <summary>
	/// Description of JHttpServletRequestWrapper.
	/// Passes every call on to the wrapped request.
	/// </summary>
	public class JHttpServletRequestWrapper : JServletRequestWrapper, IJHttpServletRequest, IJServletRequest {

		/// <summary>
		/// This is the same object handed to the base constructor, kept with the HTTP interface
		/// type so the HTTP calls need no cast. It is set once and never reassigned.
		/// </summary>
		private IJHttpServletRequest m_delegate;

		/// <summary>
		/// This constructor does no null check of its own. If the base accepts a null request, the
		/// first HTTP call throws NullReferenceException.
		/// </summary>
		public JHttpServletRequestWrapper(IJHttpServletRequest req) : base(req) {
			m_delegate = req;
		}

		public virtual string GetAuthType() {
			return m_delegate.GetAuthType();
		}

		public virtual string GetContextPath() {
			return m_delegate.GetContextPath();
		}

		public virtual JCookie[] GetCookiesAsArray() {
			return m_delegate.GetCookiesAsArray();
		}

		public virtual long GetDateHeader(string name) {
			return m_delegate.GetDateHeader(name);
		}

		public virtual string GetHeader(string name) {
			return m_delegate.GetHeader(name);
		}

		public virtual IJEnumerator GetHeaders(string name) {
			return m_delegate.GetHeaders(name);
		}

		public virtual IJEnumerator GetHeaderNames() {
			return m_delegate.GetHeaderNames();
		}

		public virtual int GetIntHeader(string name) {
			return m_delegate.GetIntHeader(name);
		}

		public virtual string GetMethod() {
			return m_delegate.GetMethod();
		}

		public virtual string GetPathInfo() {
			return m_delegate.GetPathInfo();
		}

		public virtual string GetPathTranslated() {
			return m_delegate.GetPathTranslated();
		}

		public virtual string GetQueryString() {
			return m_delegate.GetQueryString();
		}

		public virtual string GetRemoteUser() {
			return m_delegate.GetRemoteUser();
		}

		public virtual string GetRequestedSessionId() {
			return m_delegate.GetRequestedSessionId();
		}

		public virtual string GetRequestURI() {
			return m_delegate.GetRequestURI();
		}

		/// <summary>
		/// The delegate's builder is passed back without any copy made here.
		/// JHttpUtils.GetRequestURL edits the builder it receives in place.
		/// </summary>
		public virtual StringBuilder GetRequestURL() {
			return m_delegate.GetRequestURL();
		}

		public virtual string GetServletPath() {
			return m_delegate.GetServletPath();
		}

		public virtual JHttpSession GetSession() {
			return m_delegate.GetSession();
		}

		public virtual JHttpSession GetSession(bool create) {
			return m_delegate.GetSession(create);
		}

		public virtual IPrincipal GetUserPrincipal() {
			return m_delegate.GetUserPrincipal();
		}

		public virtual bool IsRequestedSessionIdValid() {
			return m_delegate.IsRequestedSessionIdValid();
		}

		public virtual bool IsRequestedSessionIdFromCookie() {
			return m_delegate.IsRequestedSessionIdFromCookie();
		}

		public virtual bool IsRequestedSessionIdFromURL() {
			return m_delegate.IsRequestedSessionIdFromURL();
		}

		public virtual bool IsUserInRole(string role) {
			return m_delegate.IsUserInRole(role);
		}
	}
}
