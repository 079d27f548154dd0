/*
 * Collects diagnostics about a servlet request and exposes that request to the page framework.
 * EnvironmentDump is a static helper that writes labelled sections into a StringBuilder, either as
 * HTML or as plain text framed by dashed lines. Its Init records the driver servlet and reads the
 * "EnvironmentDump" init parameter into a print flag. HttpRequestContext wraps one servlet request
 * and response pair: its constructor creates an HttpResponse, then Init builds the parameter map
 * that every parameter accessor and the dump read. HttpResponse passes calls on to the servlet
 * response and creates its writer and output stream on first use. For a forward, HttpResponse
 * leaves state in request attributes, and the Init of the next HttpRequestContext for that request
 * reads and removes them.
 */
using System;
using BrileRix.Framework;
using BrileRix.Framework.Servlet;
using BrileRix.Framework.Lang;
using BrileRix.Framework.IO;
using BrileRix.Framework.Util;
using BrileRix.Awpx.Framework;
using BrileRix.Awpx.Framework.Common;
using BrileRix.Awpx.Page;
using BrileRix.Awpx.Utils;
using BrileRix.Util;
using BrileRix.Awpx.Framework.Controller;

namespace BrileRix.Awpx.Framework.Platform
{
	public class EnvironmentDump
	{
		/// <summary>
		/// Static, so one value is shared by every request; false until Init reads a config value
		/// or SetDoPrint changes it.
		/// </summary>
		private static bool DoPrint		= false;
		/// <summary>
		/// Set by Init; DumpServletConfig uses it to print a second "Original ServletConfig"
		/// section next to the config it is given.
		/// </summary>
		private static JHttpServlet OriginalServlet = null;

		/// <summary>
		/// Every member is static, so instances are never needed.
		/// </summary>
		private EnvironmentDump()
		{
		}

		internal static void Init(DriverServlet servlet)
		{
			OriginalServlet = servlet;
			string targetPrint = servlet.GetServletConfig().GetInitParameter("EnvironmentDump");
			// A missing init parameter leaves DoPrint at whatever value it already had.
			if (targetPrint != null)
				DoPrint = JBoolean.ValueOf(targetPrint).BooleanValue();
		}

		public static void SetDoPrint(bool setTo)
		{
			DoPrint = setTo;
		}
		
		public static bool IsPrint()
		{
			return DoPrint;
		}

		/**
	 * Appends name and -value (or <font color="red">null</font> as needed) to
	 * the given <code>StringBuffer</code>.
	 * 
	 * @param ret Destination <code>StringBuffer</code> which will contain the result of this call.
	 * @param name Name of the attribute to be added.
	 * @param value Value of the attribute to be added
	 */
		public static void Append(System.Text.StringBuilder ret, string name, object value, bool truncateLongHtml)
		{
			// Every caller in this file passes its htmlFormat flag as truncateLongHtml, except
			// Dump's Context Info rows, which pass false.
			AwpxFrameworkUtils.Append(ret, name, value, truncateLongHtml);
		}

		public static void OpenSection(System.Text.StringBuilder ret, string title, bool htmlFormat)
		{
			AwpxFrameworkUtils.OpenSection(ret, title, htmlFormat);
		}

		public static void CloseSection(System.Text.StringBuilder ret, bool htmlFormat)
		{
			AwpxFrameworkUtils.CloseSection(ret, htmlFormat);
		}

		public static System.Text.StringBuilder StartDump(bool htmlFormat)
		{
			System.Text.StringBuilder ret = new System.Text.StringBuilder();
			// The HTML form starts by closing a stack of nested tables, divs and a span so the
			// dump follows any layout already written to the page, then a centred heading with the
			// current date; the text form is a dashed line with the date.
			if (htmlFormat)
				ret.Append("\n</td></tr></table></td></tr></table></td></tr></table></div></span><p><hr>" +
				"<div align=\"center\">" +
				"EnvironmentDump -- " + new JDate() +
				"</div>\n");
				
			else
				ret.Append("\n-----------------------" + new JDate() + "-----------------------");
				
			return ret;
		}

		public static void EndDump(System.Text.StringBuilder ret, bool htmlFormat)
		{
			// Only the text form needs a closing rule; the HTML form adds nothing here.
			if (!htmlFormat)
				ret.Append("----------------------------------------------------------------------------\n");

		}


		/// <summary>
		/// The request object itself is appended first, then its scalar properties, attributes,
		/// headers and parameters; parameters come from the map passed in, so they show what the
		/// context actually uses, such as a parsed forward query string.
		/// </summary>
		public static void DumpRequest(System.Text.StringBuilder ret, IJHttpServletRequest req, IJMap requestParameters, bool htmlFormat)
		{
			OpenSection(ret, "Request", htmlFormat);
			Append(ret, "Request ", req, htmlFormat);
		  Append(ret, "pathInfo", req.GetPathInfo(), htmlFormat);
			Append(ret, "pathTranslated", req.GetPathTranslated(), htmlFormat);
			Append(ret, "Method", req.GetMethod(), htmlFormat);
			Append(ret, "AuthType", req.GetAuthType(), htmlFormat );
			Append(ret, "QueryString", req.GetQueryString(), htmlFormat );
			Append(ret, "RequestURI", req.GetRequestURI(), htmlFormat );
			Append(ret, "RequestURL", req.GetRequestURL(), htmlFormat );
			Append(ret, "ServletPath", req.GetServletPath(), htmlFormat );
			Append(ret, "ContextPath", req.GetContextPath(), htmlFormat );
			Append(ret, "ServerName", req.GetServerName(), htmlFormat );

			string requestedSessionId;
			// A failure while reading the requested session id is swallowed so the rest of the
			// dump still completes; that line is then left out.
			try
			{
				requestedSessionId = req.GetRequestedSessionId();
				Append(ret, "getRequestedSessionId", requestedSessionId , htmlFormat );
			}
			catch ( Exception )
			{
			}
			Append(ret, "isRequestedSessionIdValid", "" + Support.ToString(req.IsRequestedSessionIdValid()), htmlFormat);
			Append(ret, "isRequestedSessionIdFromCookie", "" + Support.ToString(req.IsRequestedSessionIdFromCookie()), htmlFormat);
			Append(ret, "isRequestedSessionIdFromURL", "" + Support.ToString(req.IsRequestedSessionIdFromURL()), htmlFormat);

			IJEnumerator names = req.GetAttributeNames();
			if (names != null)
				while (names.HasMoreElements()){
					string name = (string)names.NextElement();
					object value = req.GetAttribute(name);
					Append(ret, "ATTRIBUTE: " + name, value, htmlFormat);
				}

			names = req.GetHeaderNames();
			if (names != null)
				while (names.HasMoreElements()){
					String name = (string)names.NextElement();
					string value = req.GetHeader(name);
					Append(ret, "HEADER: " + name, value, htmlFormat );
				}

			DumpRequestParameters(ret, requestParameters, htmlFormat);

			CloseSection(ret, htmlFormat);
		}

		public static void DumpRequestParameters(System.Text.StringBuilder ret, IJMap requestParameters, bool htmlFormat)
		{
			// requestParameters must not be null. Null and string values print on one line each; a
			// string[] prints a header line and then one numbered line per value; values of any
			// other type are skipped. For {"a": ["x","y"]} the output is "PARAMETER: a", then "
			// VALUE 0: " with x and "  VALUE 1: " with y.
			IJIterator names = requestParameters.KeySet().Iterator();
			while (names.HasNext())
			{
				string name = (string)names.Next();
				object value = requestParameters.Get(name);
				// The string cast also accepts null, so a null value still gets its own line.
				if ((value == null) || (value is string)) {
					Append(ret, "PARAMETER: " + name, (string)value, htmlFormat);
				}
				else if (value is String[])
				{
				  // This header line is written without Append, so its name is escaped here when
				  // htmlFormat is true.
				  ret.Append("\nPARAMETER: " + (htmlFormat ? System.Security.SecurityElement.Escape(name) : name));
					string[] newparams = (string[]) value;
					for(int k=0; k<newparams.Length; k++)
					  Append(ret, "  VALUE " + k + ": ", newparams[k], htmlFormat);
				}
			}
		}

		/// <summary>
		/// session may be null: the section is still opened and closed, holding only the null
		/// value, and nothing else is read.
		/// </summary>
		public static void DumpSession(System.Text.StringBuilder ret, JHttpSession session, bool htmlFormat)
		{
			OpenSection(ret, "Session", htmlFormat);
			Append(ret, "sesion ", session, htmlFormat);
			if (session != null)
			{
				Append(ret, "session.isNew()", "" + Support.ToString(session.IsNew()), htmlFormat );
				Append(ret, "session.getServletContext().getServletContextName()", session.GetServletContext().GetServletContextName(), htmlFormat );
				IJEnumerator names = session.GetAttributeNames();
				// Unlike the other dumps, the session's attribute enumerator is not checked for
				// null before it is used.
				while (names.HasMoreElements())
				{
					string name = (string)names.NextElement();
				  object value = session.GetAttribute(name);
					Append(ret, "ATTRIBUTE: " + name, value, htmlFormat );
				}
			}
			CloseSection(ret, htmlFormat);
		}

		/// <summary>
		/// servletContext must not be null; Dump reaches it through the session, so it is only
		/// called when a session exists.
		/// </summary>
		public static void DumpServletContext(System.Text.StringBuilder ret, IJServletContext servletContext, bool htmlFormat)
		{
		  OpenSection(ret, "Servlet Context", htmlFormat);
		  Append(ret, "servletContext ", servletContext, htmlFormat);
		  Append(ret, "servletContext.getServletContextName()", servletContext.GetServletContextName(), htmlFormat );
		  Append(ret, "servletContext.getRealPath(\"\")", servletContext.GetRealPath(""), htmlFormat );
		  Append(ret, "servletContext.getServerInfo()", servletContext.GetServerInfo(), htmlFormat );
			IJEnumerator names = servletContext.GetAttributeNames();
			if (names != null)
				while (names.HasMoreElements())
				{
					string name = (string)names.NextElement();
					object value = servletContext.GetAttribute(name);
					Append(ret, "ATTRIBUTE: " + name, value, htmlFormat );
				}
		
			names = servletContext.GetInitParameterNames();
			if (names != null)
				while(names.HasMoreElements())
				{
					String name = (String)names.NextElement();
					String value = servletContext.GetInitParameter(name);
					Append(ret, "INIT PARAMETER: " + name, value, htmlFormat );
				}
			
			CloseSection(ret, htmlFormat);
		}

		public static void DumpResponse(System.Text.StringBuilder ret, IJHttpServletResponse response, bool htmlFormat)
		{
		  OpenSection(ret, "Response", htmlFormat);
		  Append(ret, "response ", response, htmlFormat );
		  Append(ret, "Locale ", response.GetLocale(), htmlFormat );
		  // The buffer size is turned into a string by concatenation before it is appended.
		  Append(ret, "bufferSize ", "" + response.GetBufferSize(), htmlFormat );
		  Append(ret, "characterEncoding ", response.GetCharacterEncoding(), htmlFormat );
		  CloseSection(ret, htmlFormat);
		}

		public static void DumpServletConfig(System.Text.StringBuilder ret, JServletConfig servletConfig, bool htmlFormat)
		{
		  // A null config writes nothing at all, including the Original ServletConfig section.
		  if (servletConfig != null)
			{
				OpenSection(ret, "ServletConfig ", htmlFormat);
				Append(ret, "ServletConfig ", servletConfig, htmlFormat);

				IJEnumerator names = servletConfig.GetInitParameterNames();
				if (names != null)
					while (names.HasMoreElements())
					{
						string name = (string)names.NextElement();
						object value = servletConfig.GetInitParameter(name);
						Append(ret, "INIT PARAMETER " + name, value, htmlFormat);
					}
			
				CloseSection(ret, htmlFormat);

				// The section appears only after Init has run; servletConfig is reused to hold the
				// original servlet's config.
				if (OriginalServlet != null)
				{
					OpenSection(ret, "Original ServletConfig", htmlFormat);
					servletConfig = OriginalServlet.GetServletConfig();
					Append(ret, "ServletConfig ", servletConfig, htmlFormat);

					names = servletConfig.GetInitParameterNames();
					if (names != null)
						while (names.HasMoreElements())
						{
							string name = (string)names.NextElement();
							object value = servletConfig.GetInitParameter(name);
							Append(ret, "INIT PARAMETER " + name, value, htmlFormat );
						}		
					CloseSection(ret, htmlFormat);
				}
			}
		}
	}

	public class HttpRequestContext : RequestContext, AwpxRequestContext
	{
		/**
	 * Flag telling the new <code>HttpRequestContext</code> to build its request parameters
	 * by parsing the query string instead of copying the servlet request parameters.
	 *
	 * @see #Init()
	 */
		internal const string REQUEST_ATTR_USE_FORWARD_QUERY_STRING = "~awpxUseForwardQueryString";
		/// <summary>
		/// DoForward sets this when tracing is on, and Init of the context built for the forwarded
		/// request takes the trace and removes the attribute.
		/// </summary>
		internal const string REQUEST_ATTR_TRACE = "~awpxTrace";

		/// <summary>
		/// Every request-level call (attributes, session, headers, cookies, paths) goes through
		/// this wrapped request.
		/// </summary>
		private IJHttpServletRequest ServletRequest;
		private IJHttpServletResponse ServletResponse;
		private JHttpServlet Servlet;
		private HttpResponse Response;
	
		/// <summary>
		/// Filled by Init; its copy branch stores a string for a single value and a string[] for
		/// several. GetRawParameter, GetRawParameterValues and DumpRequestParameters handle both
		/// shapes and return null or skip anything else.
		/// </summary>
		private IJMap RequestParameters;


		protected internal HttpRequestContext(PageRequestDriver driver,
			JHttpServlet servlet,
			IJHttpServletRequest servletRequest,
			IJHttpServletResponse servletResponse):base(driver)
		{
			ServletRequest = servletRequest;
			ServletResponse = servletResponse;
			Servlet = servlet;
			// The response wrapper exists before Init runs and stays the same for the life of this
			// context.
			Response = new HttpResponse(this);
			// Init must run after ServletRequest is set, because it reads and removes request
			// attributes through GetHttpServletRequest.
			Init();
		}

		

		/**
	 * Initializes a new <code>HttpRequestContext</code>.
	 *
	 * <p>If {@link #REQUEST_ATTR_USE_FORWARD_QUERY_STRING} exists it is removed and the
	 * query string is decoded and used as the request parameters. Otherwise the servlet
	 * request parameters are copied into <code>requestParameters</code>.
	 *
	 * <p>If {@link #REQUEST_ATTR_TRACE} is set, that trace is taken over, marked as an
	 * in-server forward, and the attribute is removed.
	 *
	 * @see #getRequestParameters()
	 */
		private void Init()
		{
			// The flag is removed after use, so another context created for the same request
			// copies the servlet parameters unless DoForward sets the flag again.
			if (GetRequestAttribute(REQUEST_ATTR_USE_FORWARD_QUERY_STRING) != null)
			{
				RequestParameters = AwpxHtmlUtils.ParseQueryString(GetQueryString());
				RemoveRequestAttribute(REQUEST_ATTR_USE_FORWARD_QUERY_STRING);
			}
			else
			{
				// Names that are null and names without a value array are skipped. For
				// "?a=1&a=2&b=3" the map becomes a -> ["1","2"] and b -> "3".
				RequestParameters = new JHashMap();
				IJEnumerator names = GetHttpServletRequest().GetParameterNames();
				while (names.HasMoreElements())
				{
					string name = (string)names.NextElement();
					if (name == null)
						continue;

					string[] values = GetHttpServletRequest().GetParameterValues(name);
					if (values == null)
						continue;

					if (values.Length == 1)
						RequestParameters.Put(name, values[0]);
					else
						RequestParameters.Put(name, values);
				}
			}
			// The forwarded trace gets a "forward" entry and becomes this context's trace;
			// removing the attribute keeps a later context from taking it a second time.
			AwpxTrace trace = (AwpxTrace)GetRequestAttribute(REQUEST_ATTR_TRACE);
			if (trace != null)
			{
				trace.Add("forward", "In-server forward");
				SetTrace(trace);
				RemoveRequestAttribute(REQUEST_ATTR_TRACE);
			}
		}

		public override bool IsTestMode()
		{
			return false;
		}

		/**
	 * Returns the <code>HttpServletRequest</code> that this <code>AwpxRequestContext</code>
	 * encapsulates.
	 */
		internal virtual IJHttpServletRequest GetHttpServletRequest()
		{
			return this.ServletRequest;
		}

		/**
	 * Returns the <code>HttpServletResponse</code> that this <code>AwpxRequestContext</code>
	 * encapsulates.
	 */
		internal virtual IJHttpServletResponse GetHttpServletResponse()
		{
			return this.ServletResponse;
		}


		public override AwpxApplication GetApplication()
		{
			return (AwpxApplication) GetDriver().GetApplication();
		}

		/// <summary>
		/// For a multi-valued parameter only the first value is returned, so a -&gt; ["1","2"]
		/// gives "1"; an absent name gives null.
		/// </summary>
		public override string GetRawParameter(string name)
		{
			object o = RequestParameters.Get(name);
			if (o is string)
				return (string) o;
			if (o is string[])
				return ((string[])o)[0];
			return null;
		}

	  public override IJIterator GetParameterNames()
		{
			return RequestParameters.KeySet().Iterator();
		}

		/// <summary>
		/// A single string is wrapped in a new one-element array; for several values the stored
		/// array itself is returned, not a copy, so changes made by the caller show in the map.
		/// </summary>
		public override string[] GetRawParameterValues(string name)
		{
			object o = RequestParameters.Get(name);
			if (o is string)
				return new string[] { (string) o };
			if (o is string[])
				return (string[]) o;
		  return null;
		}

		public override IJIterator GetRequestAttributeNames()
		{
			// The servlet enumerator is copied into a list so an IJIterator can be returned; the
			// names are those present at the time of the call.
			IJList result = new JLinkedList();
			IJEnumerator names = GetHttpServletRequest().GetAttributeNames();
			while (names.HasMoreElements())
				result.Add(names.NextElement());
			return result.Iterator();
		}

		public override object GetRequestAttribute(string name)
		{
			return GetHttpServletRequest().GetAttribute(name);
		}

		public override void SetRequestAttribute(string name, object value)
		{
			GetHttpServletRequest().SetAttribute(name, value);
		}

		public override void RemoveRequestAttribute(string name)
		{
			GetHttpServletRequest().RemoveAttribute(name);
		}

		public override IJIterator GetSessionAttributeNames()
		{
			// GetSession(false) asks for an existing session only, so these session methods never
			// create one.
			JHttpSession session = GetHttpServletRequest().GetSession(false);
			if (session != null)
			{
				IJList result = new JLinkedList();
				IJEnumerator names = session.GetAttributeNames();
				while (names.HasMoreElements())
					result.Add(names.NextElement());
				return result.Iterator();
			}
			// With no session this returns null rather than an empty iterator; the getter likewise
			// returns null, and the setter and remover do nothing.
			return null;
		}

		public override object GetSessionAttribute(string name)
		{
			JHttpSession session = GetHttpServletRequest().GetSession(false);
			if (session != null)
				return session.GetAttribute(name);
			return null;
		}

		public override void SetSessionAttribute(string name, object value)
		{
			JHttpSession session = GetHttpServletRequest().GetSession(false);
			if (session != null)
				session.SetAttribute(name, value);
		}

		public override void RemoveSessionAttribute(string name)
		{
			JHttpSession session = GetHttpServletRequest().GetSession(false);
			if (session != null)
				session.RemoveAttribute(name);
		}

		public override string GetHeader(string key)
		{
			return GetHttpServletRequest().GetHeader(key);
		}

		public override string GetRemoteAddr()
		{
			return GetHttpServletRequest().GetRemoteAddr();
		}

		public override string GetCookie(string name)
		{
			// The first cookie whose name matches wins; name must not be null because Equals is
			// called on it. Returns null when there are no cookies or no match.
			JCookie[] cookies = GetHttpServletRequest().GetCookiesAsArray();
			if (cookies != null)
			{
				for (int index = 0; index < cookies.Length; index++)
					if (name.Equals(cookies[index].GetName()))
						return cookies[index].GetValue();
			}
			return null;
		}

		/**
	 * Relative to {@link RequestContext#getRootDirectory()}.
	 */
		public override string GetApplicationRelativeUrl()
		{
			// On .NET the result is the path info alone, or "/" when there is none. Elsewhere it
			// is the servlet path followed by the path info, so servlet path "/app" and path info
			// "/x" give "/app/x".
			string pathInfo = GetHttpServletRequest().GetPathInfo();
			if (ObjectUtil.IsDotNet())
			  return (pathInfo != null) ? pathInfo : "/";
			else
			{
			  string uri = GetHttpServletRequest().GetServletPath();
			  if (pathInfo != null)
				  uri = Support.ToString(uri) + Support.ToString(pathInfo);
			  return uri;
			}
			}

		/**
	 *
	 *
	 * <dl>
	 * <dt>Portable Layer API<dt>
	 * <dd>applicationPath()</dd>
	 * <dt>Servlet API</dt>
	 * <dd>getContextPath()</dd>
	 * </dl>
	 */
		public override string GetApplicationPath()
		{
			// As a servlet context path: empty for the root application ("/" on .NET), so that
			// application path + "/" + page never starts with "//".
			return (GetHttpServletRequest().GetContextPath()).TrimEnd('/');
		}


		/**
	 *
	 *
	 * <dl>
	 * <dt>Portable Layer API<dt>
	 * <dd>applicationId()</dd>
	 * <dt>Servlet API</dt>
	 * <dd>getContextPath()</dd>
	 * </dl>
	 */
		public override string GetApplicationId()
		{
			// Drops the first character of the context path, so "/shop" gives "shop"; the context
			// path must hold at least one character, since Substring(1) on an empty string throws.
			return (GetHttpServletRequest().GetContextPath()).Substring(1);
		}


		/**
	 * Gets the request URI.
	 */
		public override string GetFullUrl()
		{
			return GetHttpServletRequest().GetRequestURI();
		}


		/**
	 *
	 *
	 * <dl>
	 * <dt>Portable Layer API<dt>
	 * <dd>queryString()</dd>
	 * <dt>Servlet API</dt>
	 * <dd>getQueryString()</dd>
	 * </dl>
	 */
		public override string GetQueryString()
		{
			return GetHttpServletRequest().GetQueryString();
		}


		public override string StringDump()
		{
			return Dump(false);
		}

		public override string HtmlDump()
		{
			return Dump(true);
		}

		/// <summary>
		/// Dumps only this context's parameter map, in the same form DumpRequest uses.
		/// </summary>
		public override string DumpRequestParameters(bool htmlFormat)
		{
			System.Text.StringBuilder ret = new System.Text.StringBuilder();
			EnvironmentDump.DumpRequestParameters(ret, RequestParameters, htmlFormat);
			return ret.ToString();
		}

		public override string GetRootDirectory()
		{
			// Real path of the web root. On .NET the context path is added when the result does
			// not already end with it, so "/srv/site" with context "/shop" becomes
			// "/srv/site/shop".
			string result = Servlet.GetServletContext().GetRealPath("/");

			// only do this on .NET... for some reason weblogic and websphere return the whole
			// webapp without the context path....
		  if (ObjectUtil.IsDotNet())
		  {
			string contextPath = GetHttpServletRequest().GetContextPath();
			if (!result.EndsWith(contextPath))
			  result += contextPath;
		  }
			return result;
		}
		
		/// <summary>
		/// Sections are written in a fixed order: admin menu, trace, context info, attributes,
		/// request, session, servlet context, config and response. The admin menu is wrapped in an
		/// HTML div even in text form.
		/// </summary>
		private string Dump(bool htmlFormat)
		{
			System.Text.StringBuilder ret = EnvironmentDump.StartDump(htmlFormat);
			
			ret.Append("\n<div align=\"right\">" +AwpxFrameworkUtils.AdminMenu(this) + "</div>\n");
				
		  DumpTrace(ret, htmlFormat );

		  EnvironmentDump.OpenSection(ret, "Context Info", htmlFormat);
		  // The Context Info rows always pass false as the last argument to Append, whatever
		  // format the rest of the dump uses.
		  EnvironmentDump.Append(ret, "getFullUrl()", GetFullUrl(), false);
		  EnvironmentDump.Append(ret, "getApplicationId()", GetApplicationId(), false);
		  EnvironmentDump.Append(ret, "getApplicationPath()", GetApplicationPath(), false);
		  EnvironmentDump.Append(ret, "getApplicationRelativeUrl()", GetApplicationRelativeUrl(), false);
		  EnvironmentDump.Append(ret, "getQueryString()", GetQueryString(), false);
		  EnvironmentDump.Append(ret, "getRootDirectory()", GetRootDirectory(), false);
		  EnvironmentDump.Append(ret, "isPostBack()", new JBoolean(IsPostBack()), false);
		  EnvironmentDump.Append(ret, "getAction()", GetAction(), false);
		  EnvironmentDump.Append(ret, "getScheme()", GetScheme(), false);
		  EnvironmentDump.Append(ret, "getServerName()", GetServerName(), false);
		  EnvironmentDump.Append(ret, "getServerPort()", JInteger.ToString(GetServerPort()), false);
		  EnvironmentDump.Append(ret, "isSecure()", IsSecure() ? "true" : "false", false);
		  EnvironmentDump.Append(ret, "getClientDescriptor()", GetClientDescriptor().ToString(), false);
		  EnvironmentDump.CloseSection(ret, htmlFormat);
		DumpAttributes(ret, htmlFormat);

		  EnvironmentDump.DumpRequest(ret, GetHttpServletRequest(), RequestParameters, htmlFormat);
			// No session is created here; the servlet context is reached through the session, so
			// it is dumped only when a session already exists.
			JHttpSession session = GetHttpServletRequest().GetSession(false);
			EnvironmentDump.DumpSession(ret, session, htmlFormat);
			if (session != null)
				EnvironmentDump.DumpServletContext(ret, session.GetServletContext(), htmlFormat);
			EnvironmentDump.DumpServletConfig(ret, Servlet.GetServletConfig(), htmlFormat);
		  EnvironmentDump.DumpResponse(ret, GetHttpServletResponse(), htmlFormat);
		  EnvironmentDump.EndDump(ret, htmlFormat);
			return ret.ToString();
		}


		public override AwpxResponse GetResponse()
		{
			return Response;
		}

		public override string GetScheme()
		{
			return GetHttpServletRequest().GetScheme();
		}


		public override string GetServerName()
		{
			return GetHttpServletRequest().GetServerName();
		}


		public override int GetServerPort()
		{
			return GetHttpServletRequest().GetServerPort();
		}


		public override bool IsSecure()
		{
			return GetHttpServletRequest().IsSecure();
		}
	}

	/**
	 * <code>HttpResponse</code>
	 *
	 * <p>Wraps the servlet response of an <code>HttpRequestContext</code> and forwards calls to it.</p>
	 *
	 * <p>IOExceptions are rethrown wrapped in an <code>AwpxException</code>.
	 */
	public class HttpResponse : BrileRix.Awpx.Framework.Controller.Response
	{
		/// <summary>
		/// The writer and output stream are each created on first request and then reused for every
		/// later call.
		/// </summary>
		HttpRequestContext Context;
		HttpResponseWriter Writer;
		HttpResponseOutputStream OutputStream;

		/**
		 * <b>True</b> if the response is committed.
		 */
		private bool Committed = false;

		internal HttpResponse(HttpRequestContext context)
		{
			Context = context;
		}

		public override RequestContext GetRequestContext()
		{
			return Context;
		}

		/**
		 * Sets whether the response is committed.
		 *
		 * @param committed <b>True</b> if the response is being committed.
		 */
		internal virtual void SetCommitted(bool committed)
		{
			this.Committed = committed;
		}

		/**
		 * Returns <b>True</b> if the response is committed.
		 */
		public override bool IsCommitted()
		{
			// Reports only the flag set through SetCommitted, not any state kept by the servlet
			// response.
			return Committed;
		}

		public override void AddHeader(string key, string header)
		{
			Context.GetHttpServletResponse().AddHeader(key, header);
		}

		public override void AddCookie(string name, string value, JDate expires, string path, string domain, bool secure)
		{
			// Max age is the number of whole seconds until expires, so a date 90.5 seconds ahead
			// gives 90 and a past date gives a negative value; a gap too large for an int wraps
			// when it is cast. A null expires gives 0.
			JCookie cookie = new JCookie(name, value);
			if (expires != null)
			{
				JDate now = new JDate();
				long time = expires.GetTime() - now.GetTime();
				cookie.SetMaxAge((int)(time / 1000));
			}
			else
			{
				cookie.SetMaxAge(0);	// instant expire
			}
			if (path != null)
				cookie.SetPath(path);
			if (domain != null)
				cookie.SetDomain(domain);
			// Secure is only ever set to true here; false leaves the cookie's default.
			if (secure == true)
				cookie.SetSecure(secure);

			Context.GetHttpServletResponse().AddCookie(cookie);
		}


		/// <summary>
		/// Casts the wrapped response to the concrete JHttpServletResponse, so the response given
		/// to the context must be of that type.
		/// </summary>
		public override void SetContentType(string contentType)
		{
			((JHttpServletResponse) Context.GetHttpServletResponse()).SetContentType(contentType);
		}


		public override void Clear()
		{
			// The reset is skipped once this wrapper's own committed flag is set; ClearBuffer
			// below has no such check.
			if (!IsCommitted())
				Context.GetHttpServletResponse().Reset();
		}


		public override void ClearBuffer()
		{
			Context.GetHttpServletResponse().ResetBuffer();
		}


		public override AwpxResponseOutputStream GetOutputStream()
		{
			// The stream is built once, on first call; an IOException raised while building it
			// leaves OutputStream null, so the next call tries again.
			if (OutputStream == null)
			{
				try
				{
					OutputStream = new HttpResponseOutputStream(Context, this);
				}
				catch (System.IO.IOException error)
				{
					Exception wrapper = new AwpxException(error);
					if (wrapper == error)
						throw;
					else
						throw wrapper;
				}
			}
			return OutputStream;
		}


		public override AwpxResponseWriter GetWriter()
		{
			if (Writer == null)
			{
				try
				{
					Writer = new HttpResponseWriter(Context, this);
				}
				catch (System.IO.IOException error)
				{
					Exception wrapper = new AwpxException(error);
					if (wrapper == error)
						throw;
					else
						throw wrapper;
				}
			}
			return Writer;
		}


		public override void SendRedirect(string absoluteUrl)
		{
			try
			{
				Context.GetHttpServletResponse().SendRedirect(absoluteUrl);
			}
			catch (System.IO.IOException error) {
				Exception wrapper = new AwpxException(error);
				if (wrapper == error)
					throw;
				else
					throw wrapper;
			}
		}

		/**
		 * Forwards the response to the specified URL.
		 *
		 * @param absoluteUrl The URL to forward to.
		 * @param isRedirect If true a client redirect is sent instead of a server-side forward.
		 * @param preserveRequest If true the request parameters of the current request are kept.
		 * If false the request parameters of the forwarded request are taken from its query string.
		 */
		public virtual void DoForward(string absoluteUrl, bool isRedirect, bool preserveRequest)
		{
			// A redirect sends the URL to the client and sets no attributes; a forward leaves
			// state for the next context in request attributes before dispatching. Every
			// exception, not only IOException, is rethrown wrapped in AwpxException.
			try
			{
				if (isRedirect)
				{
					Context.GetHttpServletResponse().SendRedirect(absoluteUrl);
				}
				else
				{
					// Without preserveRequest, the flag makes the forwarded context's Init build
					// its parameters from the new query string.
					if (!preserveRequest)
						Context.SetRequestAttribute(HttpRequestContext.REQUEST_ATTR_USE_FORWARD_QUERY_STRING, JBoolean.TRUE);

					if (Context.IsTrace())
						Context.SetRequestAttribute(HttpRequestContext.REQUEST_ATTR_TRACE, Context.GetTrace());

					// The dispatcher takes a path inside the application, so the application path
					// is stripped: "/shop/cart" with application path "/shop" becomes "/cart". An
					// empty application path strips nothing.
					string context = Context.GetApplicationPath();
					if (absoluteUrl.StartsWith(context))
						absoluteUrl = absoluteUrl.Substring(context.Length);
					
					IJRequestDispatcher dispatcher = Context.GetHttpServletRequest().GetRequestDispatcher(absoluteUrl);
					dispatcher.Forward(Context.GetHttpServletRequest(), Context.GetHttpServletResponse());
				}
			}
			catch (Exception error)
			{
				Exception wrapper = new AwpxException(error);
				if (wrapper == error)
					throw;
				throw wrapper;
			}
		}


		/// <summary>
		/// Uses the same prefix stripping as DoForward but sets no request attributes, so the
		/// included resource sees the current request unchanged.
		/// </summary>
		public virtual void DoInclude(string absoluteUrl)
		{
			try
			{
				string context = Context.GetApplicationPath();
				if (absoluteUrl.StartsWith(context))
					absoluteUrl = absoluteUrl.Substring(context.Length);

				IJRequestDispatcher dispatcher = Context.GetHttpServletRequest().GetRequestDispatcher(absoluteUrl);
				dispatcher.Include(Context.GetHttpServletRequest(), Context.GetHttpServletResponse());
			}
			catch (Exception error)
			{
				Exception wrapper = new AwpxException(error);
				if (wrapper == error)
					throw;
				throw wrapper;
			}
		}
	}
}
