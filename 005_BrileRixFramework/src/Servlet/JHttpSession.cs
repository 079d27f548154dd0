/*
 * Stateless front for the ASP.NET session of the current request. Every call except
 * GetServletContext reads HttpContext.Current.Session afresh, so any two instances see the same
 * data. When that session is null, reads give null, false or an empty enumeration and writes are
 * dropped, while a null HttpContext.Current throws NullReferenceException.
 */
namespace BrileRix.Framework.Servlet {
	using System;
	using System.Web;
	using System.Collections;
	using BrileRix.Framework.IO;
	using BrileRix.Framework.Util;

	/// <summary>
	/// Description of JHttpSession.
	/// </summary>
	public class JHttpSession {
		public JHttpSession() { }

		public object GetAttribute(string name) {
			if(HttpContext.Current.Session != null)
			{
				return HttpContext.Current.Session[name];
			}
			else
			{
				return null;
			}
		}

		public void SetAttribute(string name, Object o) {
			if(HttpContext.Current.Session != null)
			{
				HttpContext.Current.Session[name] = o;
			}
		}

		public IJEnumerator GetAttributeNames() {
			if(HttpContext.Current.Session != null)
			{
				IEnumerator ie = HttpContext.Current.Session.Keys.GetEnumerator();
				return new Utils.EnumeratorWrapper(ie);
			}
			else
			{
				// An empty list stands in for a missing session so callers can loop without a null
				// check.
				ArrayList al = new ArrayList();
				return new Utils.EnumeratorWrapper(al.GetEnumerator());
			}
		}

		public void RemoveAttribute(string name) {
			if(HttpContext.Current.Session != null)
			{
                HttpContext.Current.Session.Remove(name);
            }
        }

		public JServletContext GetServletContext() {
			return new JServletContext();
		}
		
		public bool IsNew() {
			if(HttpContext.Current.Session != null)
			{
				return HttpContext.Current.Session.IsNewSession;
			}
			else
			{
				return false;
			}
		}

		public bool IsRequestedSessionIdFromCookie() {
			if(HttpContext.Current.Session != null)
			{
				// The two From flags are complements while a session exists, and both are false
				// without one.
				return !HttpContext.Current.Session.IsCookieless;
			}
			else
				return false;
		}

		public bool IsRequestedSessionIdFromURL() {
			if(HttpContext.Current.Session != null)
			{
				return HttpContext.Current.Session.IsCookieless;
			}
			else
				return false;
		}
	}
}
