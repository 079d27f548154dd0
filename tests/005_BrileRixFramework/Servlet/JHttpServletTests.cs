/*
 * Drives the servlet-style request and response wrappers with real ASP.NET HttpContext objects
 * built from a fake worker request, so no web server is needed. The tests cover parameter and
 * header lookup, POST parameter order, path info, dispatcher URLs, server name and protocol, where
 * the session id came from, URL encoding and concurrent logging to a shared file. Tests that need
 * HttpContext.Current set it and clear it in finally, so no ambient context reaches later tests.
 */
using System.IO;
using System.Reflection;
using System.Text;
using System.Web;
using System.Web.Hosting;
using System.Web.SessionState;
using BrileRix.Framework.IO;
using BrileRix.Framework.Servlet;
using BrileRix.Framework.Util;
using Xunit;

namespace BrileRix.Tests.Servlet {
	public class JHttpServletTests {
		// An ASP.NET request of the application "/app", as the host hands it to a handler.
		private class Worker : SimpleWorkerRequest {
			private string verb;
			private byte[] body;
			internal Worker(string page, string query, string verb, string form, TextWriter output)
				: base("/app", Path.GetTempPath(), page, query, output) {
				this.verb = verb;
				// A null form means there is no body, and then neither content type nor content
				// length is reported.
				body = form == null ? null : Encoding.UTF8.GetBytes(form);
			}
			public override string GetHttpVerbName() { return verb; }
			public override string GetKnownRequestHeader(int index) {
				// Content type and length are reported only with a body, so ASP.NET parses a form
				// only in the POST test.
				if (index == HeaderContentType && body != null) return "application/x-www-form-urlencoded";
				if (index == HeaderContentLength && body != null) return body.Length.ToString();
				// The Host header carries a port, which GetServerName must strip.
				if (index == HeaderHost) return "127.0.0.1:8123";
				return null;
			}
			/// <summary>
			/// One custom header with a single value, which both GetHeader and GetHeaders read
			/// back.
			/// </summary>
			public override string[][] GetUnknownRequestHeaders() { return new[] { new[] { "X-Test", "v1" } }; }
			public override byte[] GetPreloadedEntityBody() { return body; }
			/// <summary>
			/// Telling ASP.NET that the whole body is preloaded keeps it from asking the worker to
			/// read more.
			/// </summary>
			public override bool IsEntireEntityBodyIsPreloaded() { return true; }
		}

		[Fact]
		public void RequestReadsParametersAndHeadersAndTheResponseWriterReachesTheClient() {
			StringWriter output = new StringWriter();
			HttpContext context = new HttpContext(new Worker("x.aspx", "a=1&a=2&b=3", "GET", null, output));
			IJHttpServletRequest req = new JHttpServletRequest(context.Request, context.ApplicationInstance);
			IJHttpServletResponse resp = new JHttpServletResponse(context.Response, context.ApplicationInstance);

			Assert.Equal("1", req.GetParameter("a"));
			// GetParameter gives the first of the repeated values and GetParameterValues gives all
			// of them. A name that is absent gives null rather than an empty array.
			Assert.Equal(new[] { "1", "2" }, req.GetParameterValues("a"));
			Assert.Null(req.GetParameterValues("c"));
			Assert.Equal("v1", req.GetHeader("X-Test"));
			IJEnumerator values = req.GetHeaders("X-Test");
			Assert.True(values.HasMoreElements());
			Assert.Equal("v1", values.NextElement());
			Assert.False(values.HasMoreElements());

			resp.SetContentType("text/plain");
			JPrintWriter writer = resp.GetWriter();
			writer.Print("hello " + req.GetParameter("b"));
			writer.Flush();
			// FlushBuffer commits the response and pushes the text through to the worker's
			// StringWriter, where the test reads it back.
			resp.FlushBuffer();
			Assert.True(resp.IsCommitted());
			Assert.Equal("hello 3", output.ToString());
		}

		[Fact]
		public void RequestAttributesAreListedByName() {
			HttpContext context = new HttpContext(new Worker("x.aspx", "", "GET", null, new StringWriter()));
			IJHttpServletRequest req = new JHttpServletRequest(context.Request, context.ApplicationInstance);
			req.SetAttribute("k", "v");
			IJEnumerator names = req.GetAttributeNames();
			Assert.True(names.HasMoreElements());
			Assert.Equal("k", names.NextElement());
			Assert.False(names.HasMoreElements());
		}

		[Fact]
		public void PostQueryValuesComeBeforeFormValuesAndPathInfoDropsTheProtectedPrefix() {
			// The name a appears in both the query and the form and c only in the form, which
			// tests the merge order. The page sits under a protected folder.
			HttpContext context = new HttpContext(new Worker("protected/x.aspx", "a=q", "POST", "a=f&c=f", new StringWriter()));
			IJHttpServletRequest req = new JHttpServletRequest(context.Request, context.ApplicationInstance);

			Assert.Equal("q", req.GetParameter("a"));
			Assert.Equal("f", req.GetParameter("c"));
			// Query values come first, so for a the query value q comes before the form value f.
			Assert.Equal(new[] { "q", "f" }, req.GetParameterValues("a"));
			Assert.Equal("/x.aspx", req.GetPathInfo());
		}

		[Fact]
		public void PathInfoKeepsAPageWhoseNameOnlyBeginsWithProtected() {
			HttpContext context = new HttpContext(new Worker("protectedorders.aspx", "", "GET", null, new StringWriter()));
			// Only a whole "protected/" segment is removed, so a page whose name merely starts
			// with those letters keeps its full name.
			Assert.Equal("/protectedorders.aspx", new JHttpServletRequest(context.Request, null).GetPathInfo());
		}

		[Fact]
		public void DispatchUrlsGetTheContextPathInFrontOnce() {
			// The resolved URL is read by reflection from the dispatcher's private url field.
			FieldInfo url = typeof(JRequestDispatcher).GetField("url", BindingFlags.NonPublic | BindingFlags.Instance);
			HttpContext app = new HttpContext(new Worker("x.aspx", "", "GET", null, new StringWriter()));
			HttpContext root = new HttpContext(new SimpleWorkerRequest("/", Path.GetTempPath(), "x.aspx", "", new StringWriter()));

			// With application path "/app", a rooted path gets the prefix once. With "/", a
			// relative page name gets a single leading slash, so neither case doubles a slash.
			Assert.Equal("/app/apple.aspx", url.GetValue(new JHttpServletRequest(app.Request, null).GetRequestDispatcher("/apple.aspx")));
			Assert.Equal("/page.aspx", url.GetValue(new JHttpServletRequest(root.Request, null).GetRequestDispatcher("page.aspx")));
		}

		[Fact]
		public void RequestLineIsGivenAsSent() {
			HttpContext context = new HttpContext(new Worker("x.aspx", "wsdl&QA", "GET", null, new StringWriter()));
			IJHttpServletRequest req = new JHttpServletRequest(context.Request, context.ApplicationInstance);

			// The host the client named and the protocol with its version, not the machine's name.
			Assert.Equal("127.0.0.1", req.GetServerName());
			// The protocol string comes from the worker's HTTP version.
			Assert.Equal("HTTP/1.0", req.GetProtocol());
			// The query string comes back unparsed, keeping the ampersand and the case of QA.
			Assert.Equal("wsdl&QA", req.GetQueryString());
		}

		[Fact]
		public void SessionIdThatCameByCookieDidNotComeByUrl() {
			HttpContext context = new HttpContext(new Worker("x.aspx", "", "GET", null, new StringWriter()));
			// A container in cookie mode makes the session id arrive by cookie, so the URL check
			// must answer false.
			SessionStateUtility.AddHttpSessionStateToContext(context, new HttpSessionStateContainer("id", new SessionStateItemCollection(),
				new HttpStaticObjectsCollection(), 20, false, HttpCookieMode.UseCookies, SessionStateMode.InProc, false));
			HttpContext.Current = context;
			try {
				JHttpServletRequest req = new JHttpServletRequest(context.Request, context.ApplicationInstance);
				req.GetSession(true);
				Assert.True(req.IsRequestedSessionIdFromCookie());
				Assert.False(req.IsRequestedSessionIdFromURL());
			} finally {
				HttpContext.Current = null;
			}
		}

		[Fact]
		public void EncodedUrlsAreLinksAsGiven() {
			HttpContext context = new HttpContext(new Worker("x.aspx", "", "GET", null, new StringWriter()));
			HttpContext.Current = context;
			try {
				IJHttpServletResponse resp = new JHttpServletResponse(context.Response, context.ApplicationInstance);
				// No cookieless session exists here, so both the relative URL and the absolute URL
				// come back unchanged.
				Assert.Equal("/app/list.awpx?id=7", resp.EncodeURL("/app/list.awpx?id=7"));
				Assert.Equal("http://127.0.0.1:8123/app/x.aspx", resp.EncodeURL("http://127.0.0.1:8123/app/x.aspx"));
			} finally {
				HttpContext.Current = null;
			}
		}

		[Fact]
		public void ContextsLoggingAtOnceToTheirSharedFileLoseNoLine() {
			string dir = Path.Combine(Path.GetTempPath(), "ctxlog-" + System.Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(dir);
			// Both contexts log to the same file name, and the 200 parallel calls alternate
			// between them.
			JServletContext[] contexts = { new JServletContext(Path.Combine(dir, "app.log"), null, true), new JServletContext(Path.Combine(dir, "app.log"), null, true) };
			System.Threading.Tasks.Parallel.For(0, 200, i => contexts[i % 2].Log("line " + i));
			// The first file matching app.*.log must hold all 200 lines that start with "line ".
			string[] files = Directory.GetFiles(dir, "app.*.log");
			Assert.Equal(200, System.Linq.Enumerable.Count(File.ReadAllLines(files[0]), l => l.StartsWith("line ")));
		}
	}
}
