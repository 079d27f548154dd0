/*
 * Tests a TeeDriver directly, with no web server. Each request is a fake worker request wrapped in
 * an HttpContext and then in servlet-style request and response adapters. A stub servlet context
 * supplies the storage directory and collects log text. Recorded exchanges go through
 * ShouldProcess, StartProcessing, ProcessRequest and ProcessResponse. The driver is then destroyed
 * before a message log reader opens the logs written under the storage directory. Control requests
 * to the tee control page switch power, put or get configuration, sync or serve the WSDL, and are
 * checked by the text they write to the client.
 */
using System;
using System.IO;
using System.Text;
using System.Web;
using System.Web.Hosting;
using BrileRix.Framework.Net;
using BrileRix.Framework.Servlet;
using BrileRix.Framework.Util;
using BrileRix.MsgLog;
using BrileRix.TeeFilter;
using Xunit;

namespace BrileRix.Tests.TeeFilter {
	public class TeeFilterTests {
		// A request of the web application "/app" as ASP.NET hands it to the "T" module.
		internal class Worker : SimpleWorkerRequest {
			/// <summary>
			/// Values the overrides below report; a null body means no Content-Length header and no
			/// preloaded body.
			/// </summary>
			private string verb, contentType, soapAction;
			private byte[] body;
			internal Worker(string page, string query, string verb, string contentType, string body, string soapAction)
				: base("/app", Path.GetTempPath(), page, query, new StringWriter()) {
				this.verb = verb;
				this.contentType = contentType;
				this.soapAction = soapAction;
				// The body is kept as UTF-8 bytes, so Content-Length is a byte count: "<a>x</a>"
				// gives 8.
				this.body = body == null ? null : Encoding.UTF8.GetBytes(body);
			}
			public override string GetHttpVerbName() { return verb; }
			public override string GetKnownRequestHeader(int index) {
				if (index == HeaderContentType) return contentType;
				if (index == HeaderContentLength && body != null) return body.Length.ToString();
				return null;
			}
			public override string[][] GetUnknownRequestHeaders() {
				// SOAPAction is the only extra header; with none, an empty array is returned
				// instead of null.
				return soapAction == null ? new string[0][] : new[] { new[] { "SOAPAction", soapAction } };
			}
			public override byte[] GetPreloadedEntityBody() { return body; }
			/// <summary>
			/// ReadEntityBody is not overridden, so the whole request body has to come from
			/// GetPreloadedEntityBody.
			/// </summary>
			public override bool IsEntireEntityBodyIsPreloaded() { return true; }
		}

		// The web application's context: the storage directory parameter and the log.
		internal class Context : IJServletContext {
			private string dir;
			/// <summary>
			/// Gathers each message passed to Log, one per line.
			/// </summary>
			internal StringBuilder Logged = new StringBuilder();
			internal Context(string dir) { this.dir = dir; }
			/// <summary>
			/// Only the storage directory parameter has a value; every other init parameter,
			/// attribute, path and resource lookup gives null.
			/// </summary>
			public string GetInitParameter(string name) { return name == FileStorage.STORAGE_DIR_PARAM ? dir : null; }
			public void Log(string msg) { Logged.AppendLine(msg); }
			public string GetServletContextName() { return "app"; }
			public string GetServerInfo() { return null; }
			public string GetRealPath(string path) { return null; }
			public JUrl GetResource(string path) { return null; }
			public IJEnumerator GetInitParameterNames() { return null; }
			public object GetAttribute(string name) { return null; }
			public IJEnumerator GetAttributeNames() { return null; }
		}

		/// <summary>
		/// Page path of control requests relative to the application, so the full path is
		/// /app/brilerix/teeControl, as the WSDL test expects.
		/// </summary>
		private const string TEE_CONTROL = "brilerix/teeControl";

		/// <summary>
		/// Each call makes a new uniquely named directory, so message logs and persisted
		/// configuration from other tests are never read back.
		/// </summary>
		private static string NewDir() {
			string dir = Path.Combine(Path.GetTempPath(), "tee-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(dir);
			return dir;
		}

		/// <summary>
		/// Builds a request with no SOAPAction header; a null body gives no Content-Length.
		/// </summary>
		private static HttpContext Http(string page, string query, string verb, string contentType, string body) {
			return new HttpContext(new Worker(page, query, verb, contentType, body, null));
		}

		private static IJHttpServletRequest Req(HttpContext http) {
			return new JHttpServletRequest(http.Request, http.ApplicationInstance);
		}

		/// <summary>
		/// Only asks whether the driver would tee a bodiless request for this page and verb;
		/// nothing is processed.
		/// </summary>
		private static bool Tees(TeeDriver driver, string page, string verb) {
			return driver.ShouldProcess(Req(Http(page, "", verb, null, null)));
		}

		// Runs a control request and returns what it writes to the client.
		private static string Control(TeeDriver driver, HttpContext http) {
			// The response adapter writes into this stream, so its bytes are exactly what the
			// client would receive.
			MemoryStream toClient = new MemoryStream();
			IJHttpServletRequest req = Req(http);
			// Control requests must also be taken by ShouldProcess, and MustReturnNow after
			// ProcessRequest shows the driver answered itself.
			Assert.True(driver.ShouldProcess(req));
			IMsgProcessor proc = driver.StartProcessing(req, new JHttpServletResponse(http.Response, http.ApplicationInstance, toClient));
			proc.ProcessRequest();
			Assert.True(proc.MustReturnNow());
			return Encoding.UTF8.GetString(toClient.ToArray());
		}

		/// <summary>
		/// Wraps an operation element in a SOAP 1.1 envelope whose ap prefix is bound to the
		/// namespace of the control operations.
		/// </summary>
		private static string Soap(string op) {
			return "<soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\" xmlns:ap=\"http://namespace.brilerix.com/amf\">"
				+ "<soap:Body>" + op + "</soap:Body></soap:Envelope>";
		}

		/// <summary>
		/// A recorded exchange: the application's answer is held back by a ResponseCapture until
		/// ProcessResponse, and request and response end up as a pair in the default message log.
		/// </summary>
		[Fact]
		public void ARecordedRequestAndItsResponsePassThroughAndAreInTheMessageLog() {
			string dir = NewDir();
			TeeDriver driver = new TeeDriver(new Context(dir), "app");
			HttpContext http = new HttpContext(new Worker("svc.asmx", "", "POST", "text/xml; charset=utf-8", "<a>x</a>", "\"urn:op\""));
			IJHttpServletRequest req = Req(http);
			Assert.True(driver.ShouldProcess(req));

			MemoryStream toClient = new MemoryStream();
			// ResponseCapture sits between the response adapter and the client stream; bytes
			// written to it stay out of toClient until the processor handles the response.
			TeeFilterModule.ResponseCapture capture = new TeeFilterModule.ResponseCapture(toClient);
			IMsgProcessor proc = driver.StartProcessing(req, new JHttpServletResponse(http.Response, http.ApplicationInstance, capture));
			proc.ProcessRequest();
			// The application still reads the whole request, and what it answers is captured.
			Assert.Equal("<a>x</a>", new StreamReader(http.Request.InputStream).ReadToEnd());
			byte[] answer = Encoding.UTF8.GetBytes("<b>y</b>");
			capture.Write(answer, 0, answer.Length);
			// Nothing may reach the client before ProcessResponse.
			Assert.Empty(toClient.ToArray());
			Assert.True(proc.MustProcessResponse());
			proc.ProcessResponse();
			Assert.Equal(answer, toClient.ToArray());
			driver.Destroy();

			// Logs are read from the MessageLogs subdirectory of the storage directory, from the
			// log named DefaultLog.
			MessageLogReader rdr = MessageLogReaderFactory.Create(new MessageLogReaderConfig("DefaultLog", Path.Combine(dir, "MessageLogs"), null));
			rdr.Start();
			MessageLogEntry logged = rdr.ReadNextEntry(0);
			Assert.True(logged.IsRequest());
			Assert.Equal("POST", logged.GetProp("ap:method"));
			// The worker does not override the protocol version, so the logged protocol is the
			// HTTP/1.0 that SimpleWorkerRequest reports.
			Assert.Equal("HTTP/1.0", logged.GetProp("ap:protocol"));
			Assert.Equal("\"urn:op\"", logged.GetProp("ap:soapAction"));
			Assert.Equal("text/xml; charset=utf-8", logged.GetProp("ap:mediaType"));
			Assert.EndsWith("/app/svc.asmx", logged.GetProp("ap:requestURL"));
			Assert.Equal("<a>x</a>", Encoding.UTF8.GetString(logged.GetData()));
			MessageLogEntry response = rdr.ReadNextEntry(0);
			Assert.True(response.IsResponse());
			// The response is tied to its request by an exchange id equal to the request's id, and
			// both carry the same debug sequence id.
			Assert.Equal(logged.GetId(), response.GetExchangeId());
			Assert.Equal(logged.GetProp("ap:debugSeqID"), response.GetProp("ap:debugSeqID"));
			Assert.Equal(answer, response.GetData());
		}

		/// <summary>
		/// With logReqRespTogether set, the first log entry must still hold the full request body
		/// after the application has consumed the input stream.
		/// </summary>
		[Fact]
		public void LoggedTogetherWithItsResponseTheRequestKeepsTheBodyTheApplicationRead() {
			string dir = NewDir();
			TeeDriver driver = new TeeDriver(new Context(dir), "app");
			// This configuration tees POST requests on every path under /.
			Control(driver, Http(TEE_CONTROL, "", "POST", "text/xml", Soap("<ap:putConfiguration><ap:teeConfig logReqRespTogether=\"true\">"
				+ "<ap:httpMethod>POST</ap:httpMethod><ap:path>/</ap:path></ap:teeConfig></ap:putConfiguration>")));
			HttpContext http = new HttpContext(new Worker("svc.asmx", "", "POST", "text/xml", "<a>x</a>", "\"urn:op\""));
			IMsgProcessor proc = driver.StartProcessing(Req(http), new JHttpServletResponse(http.Response, http.ApplicationInstance,
				new TeeFilterModule.ResponseCapture(new MemoryStream())));
			proc.ProcessRequest();
			Assert.Equal("<a>x</a>", new StreamReader(http.Request.InputStream).ReadToEnd());
			proc.ProcessResponse();
			driver.Destroy();

			MessageLogReader rdr = MessageLogReaderFactory.Create(new MessageLogReaderConfig("DefaultLog", Path.Combine(dir, "MessageLogs"), null));
			rdr.Start();
			Assert.Equal("<a>x</a>", Encoding.UTF8.GetString(rdr.ReadNextEntry(0).GetData()));
		}

		[Fact]
		public void PutConfigurationIsPersistedAndSelectsRequestsByMethodAndPath() {
			string dir = NewDir();
			TeeDriver driver = new TeeDriver(new Context(dir), "app");
			// The method is given in lower case yet still matches POST; the path starting with '!'
			// excludes that prefix from /app/svc/, and the messageLog element sends entries to a
			// log named Other.
			string cfg = "<ap:putConfiguration><ap:teeConfig startWithTeeOn=\"true\">"
				+ "<ap:httpMethod>post</ap:httpMethod><ap:path>/app/svc/</ap:path><ap:path>!/app/svc/private</ap:path>"
				+ "<ap:messageLog name=\"Other\"/></ap:teeConfig></ap:putConfiguration>";
			string answer = Control(driver, Http(TEE_CONTROL, "", "POST", "text/xml", Soap(cfg)));
			Assert.Contains("putConfigurationResponse", answer);
			Assert.Contains("!/app/svc/private", answer);

			// A new driver on the same storage starts with the configuration put.
			foreach (TeeDriver d in new[] { driver, new TeeDriver(new Context(dir), "app") }) {
				// /app/svc and /app/svc/a fall under /app/svc/. GET fails the method,
				// /app/svc/private/x is excluded by the '!' path, and /app/svcx is not under the
				// prefix.
				Assert.True(Tees(d, "svc", "POST"));
				Assert.True(Tees(d, "svc/a", "POST"));
				Assert.False(Tees(d, "svc/a", "GET"));
				Assert.False(Tees(d, "svc/private/x", "POST"));
				Assert.False(Tees(d, "svcx", "POST"));
				Assert.Equal("Other", d.GetMessageLogWriter().GetConfig().GetLogName());
			}
			// getConfiguration answers with the configuration that was put, paths included.
			string got = Control(driver, Http(TEE_CONTROL, "", "POST", "text/xml", Soap("<ap:getConfiguration/>")));
			Assert.Contains("getConfigurationResponse", got);
			Assert.Contains("/app/svc/", got);
		}

		[Fact]
		public void ControlRequestsSwitchPowerSyncAndServeTheWsdl() {
			TeeDriver driver = new TeeDriver(new Context(NewDir()), "app");
			// Query-string commands: power=off answers "turned OFF" once and "already OFF" after
			// that, and a value such as dim is refused.
			Assert.Contains("turned OFF", Control(driver, Http(TEE_CONTROL, "power=off", "GET", null, null)));
			Assert.False(driver.IsTeeOn());
			Assert.False(Tees(driver, "svc.asmx", "POST"));
			Assert.Contains("already OFF", Control(driver, Http(TEE_CONTROL, "power=off", "GET", null, null)));
			Assert.Contains("must have a value", Control(driver, Http(TEE_CONTROL, "power=dim", "GET", null, null)));
			Assert.Contains("sync'ed", Control(driver, Http(TEE_CONTROL, "sync=1", "GET", null, null)));
			// A control GET carrying no command is still answered by the driver, with an error
			// text.
			Assert.Contains("No \"T\" controller command", Control(driver, Http(TEE_CONTROL, "", "GET", null, null)));

			// The SOAP powerSwitch operation turns the tee back on, and teeing resumes.
			string power = Control(driver, Http(TEE_CONTROL, "", "POST", "text/xml", Soap("<ap:powerSwitch setTo=\"on\"/>")));
			Assert.Contains("currentPowerSetting=\"on\"", power);
			Assert.True(driver.IsTeeOn());
			Assert.True(Tees(driver, "svc.asmx", "POST"));

			// The wsdl query returns a WSDL whose soap:address is the control page's absolute URL
			// for whatever host name the request used.
			string wsdl = Control(driver, Http(TEE_CONTROL, "wsdl", "GET", null, null));
			Assert.Matches("soap:address location=\"http://[^/\"]+/app/brilerix/teeControl\"", wsdl);
			Assert.Contains("operation name=\"putConfiguration\"", wsdl);
		}

		[Fact]
		public void WithoutAWritableStorageDirectoryTheDriverCannotStart() {
			// The directory is never created, so the constructor throws an HttpException whose
			// message names the storage directory parameter.
			string missing = Path.Combine(Path.GetTempPath(), "tee-missing-" + Guid.NewGuid().ToString("N"));
			HttpException e = Assert.Throws<HttpException>(() => new TeeDriver(new Context(missing), "app"));
			Assert.Contains(FileStorage.STORAGE_DIR_PARAM, e.Message);
		}
	}
}
