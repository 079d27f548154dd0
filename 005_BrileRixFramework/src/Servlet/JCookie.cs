/*
 * Wraps an HttpCookie and expresses its expiry as a max age in seconds, measured against the
 * current local time when it is set and when it is read back.
 */
using System;
using System.Web;

namespace BrileRix.Framework.Servlet
{
	public class JCookie
	{
		private HttpCookie m_cookie;

		public JCookie(HttpCookie cookie) 
		{
			m_cookie = cookie;
		}

		public JCookie(string name, string value) 
		{
			m_cookie = new HttpCookie(name, value);
		}

		public HttpCookie GetCookie() 
		{
			return m_cookie;
		}

		public void SetMaxAge(int seconds) 
		{
			// A positive age sets the expiry that many seconds ahead; zero or a negative age sets
			// it one day in the past and clears the path.
			if (seconds > 0) 
			{
				DateTime dt = DateTime.Now;
				m_cookie.Expires = new DateTime(dt.Ticks + TimeSpan.TicksPerSecond*seconds);
			}
			else 
			{
				m_cookie.Expires = DateTime.Now.AddDays(-1);
				m_cookie.Path = "";
			}
		}

		public int GetMaxAge() 
		{
			DateTime dt = m_cookie.Expires;
			// An unset expiry reports -1; otherwise the result is the whole seconds remaining,
			// truncated and negative once the cookie has expired, so 90.7 seconds left gives 90.
			if (dt == DateTime.MinValue) 
			{
				return -1;
			}
			long ticks = dt.Ticks;

			dt = DateTime.Now;
			dt = new DateTime(dt.Ticks);
			return (int)((ticks-dt.Ticks)/TimeSpan.TicksPerSecond);
		}

		public void SetPath(string path) 
		{
			m_cookie.Path = path;
		}

		public string GetPath() 
		{
			return m_cookie.Path;
		}

		public void SetDomain(string domain) 
		{
			m_cookie.Domain = domain;
		}

		public string GetDomain(string domain) 
		{
			return m_cookie.Domain;
		}

		public void SetSecure(bool secure) 
		{
			m_cookie.Secure = secure;
		}

		public bool GetSecure() 
		{
			return m_cookie.Secure;
		}

		public string GetName() 
		{
			return m_cookie.Name;
		}
		public string GetValue() 
		{
			return m_cookie.Value;
		}
	}
}
