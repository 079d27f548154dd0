/*
 * Records a SOAP echo exchange in front of the web application "app" through the tee filter's
 * driver, writing message logs under a fresh temporary directory. A proxy agent registered with
 * the MTS listener then reads those logs with an mtsLogReader and replays each exchange into its
 * message history. The test walks through configuration steps in order: a refused start position,
 * an accepted reader, a refused thread count, and disabling and re-enabling the reader. It checks
 * the history and the bookmark file after each step to show that reading resumes after the last
 * replayed exchange.
 */
using System;
using System.IO;
using System.Text;
using System.Threading;
using System.Web;
using BrileRix.Framework.Servlet;
using BrileRix.TeeFilter;
using BrileRix.Tests.AgentNS;
using BrileRix.Tests.TeeFilter;
using Xunit;

namespace BrileRix.Tests.MTS {
	/// <summary>
	/// A proxy agent whose MTS module replays what the "T" recorded in front of the web
	/// application "/app": the service Echo.wsdl describes is read through the MTS listener.
	/// </summary>
	public class ReplayTests : IDisposable {
		private const string AP = "xmlns:ap=\"http://namespace.brilerix.com/amf\"";
		/// <summary>
		/// xUnit makes a new class instance for each test and calls Dispose after it, so each test
		/// gets its own proxy agent.
		/// </summary>
		private readonly AgentHost Proxy = new AgentHost("inProxy", "8119", "9119");

		public void Dispose() {
			Proxy.Dispose();
		}

		/// <summary>
		/// CallerFilePath fills in this source file's path at compile time, so Echo.wsdl is found
		/// beside it whatever the working directory is.
		/// </summary>
		private static string SourceDirectory([System.Runtime.CompilerServices.CallerFilePath] string path = "") {
			return Path.GetDirectoryName(path);
		}

		// The "T" records one call of the application's echo operation and the application's answer.
		private static string TapEcho(string dir, string text) {
			// Simulates one request through the driver. ProcessRequest records the request, the
			// application's answer is then written into the capture stream, and ProcessResponse
			// records it. The write must come before ProcessResponse, or there would be no
			// response to log. Destroy ends the driver before the logs are read.
			TeeDriver driver = new TeeDriver(new TeeFilterTests.Context(dir), "app");
			HttpContext http = new HttpContext(new TeeFilterTests.Worker("Echo.asmx", "", "POST", "text/xml; charset=utf-8",
				"<soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\"><soap:Body><echo xmlns=\"urn:test:echo\"><text>"
				+ text + "</text></echo></soap:Body></soap:Envelope>", "\"urn:test:echo/echo\""));
			TeeFilterModule.ResponseCapture capture = new TeeFilterModule.ResponseCapture(new MemoryStream());
			IMsgProcessor proc = driver.StartProcessing(new JHttpServletRequest(http.Request, null),
				new JHttpServletResponse(http.Response, null, capture));
			proc.ProcessRequest();
			byte[] answer = Encoding.UTF8.GetBytes("<soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\"><soap:Body>"
				+ "<echoResponse xmlns=\"urn:test:echo\"><echoResult>echo: " + text + "</echoResult></echoResponse></soap:Body></soap:Envelope>");
			capture.Write(answer, 0, answer.Length);
			proc.ProcessResponse();
			driver.Destroy();
			return Path.Combine(dir, "MessageLogs");
		}

		/// <summary>
		/// The reader element is spliced into a config with 2 threads. Later steps use Replace on
		/// the exact text enable="true" and numberMtsThreads="2", so those attributes must keep
		/// that form.
		/// </summary>
		private string MtsConfig(string reader) {
			return "<ap:putConfiguration " + AP + " ignoreVersion=\"true\"><ap:messageSystemFacility targetNamespace=\"urn:com.brilerix.amf.settings.messaging\" version=\"1\">"
				+ "<ap:mtsConfiguration enable=\"true\" numberMtsThreads=\"2\" responseTimeoutMillis=\"10000\">" + reader
				+ "</ap:mtsConfiguration></ap:messageSystemFacility></ap:putConfiguration>";
		}

		/// <summary>
		/// Polls up to 60 times at 500 ms until the history holds at least the given number of
		/// ap:response elements. It returns the last read even on timeout, so the caller's asserts
		/// fail with the history's content.
		/// </summary>
		private string History(int exchanges) {
			string history = "";
			for (int i = 0; i < 60 && new System.Text.RegularExpressions.Regex("<ap:response").Matches(history).Count < exchanges; i++) {
				Thread.Sleep(500);
				history = Proxy.Management("<ap:readFromMessageHistory " + AP + "><ap:trafficLogName>mtsHistory</ap:trafficLogName>"
					+ "<ap:search maxReturned=\"10\"><ap:direction>backward</ap:direction></ap:search></ap:readFromMessageHistory>");
			}
			return history;
		}

		[Fact]
		public void TheRecordedExchangeIsReplayedIntoTheAgentsMessageHistoryAndReadingResumesAtTheBookmark() {
			// A fresh directory per run keeps logs from earlier runs out of the replay.
			string dir = Path.Combine(Path.GetTempPath(), "mts-tee-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(dir);
			string logs = TapEcho(dir, "replayed by the MTS");
			Assert.Contains("configurationOkay", Proxy.Management("<ap:putConfiguration " + AP + " ignoreVersion=\"true\">"
				+ "<ap:webServiceRegistrations targetNamespace=\"urn:test:regs\" version=\"1\"><ap:webServiceRegistration name=\"Echo\">"
				+ "<ap:wsdlSource wsdl=\"file://" + Path.Combine(SourceDirectory(), "Echo.wsdl") + "\"/>"
				+ "<ap:listenerConfig><ap:useMtsListener/></ap:listenerConfig></ap:webServiceRegistration></ap:webServiceRegistrations></ap:putConfiguration>"));
			// Logs the request on input and the response on output into the mtsHistory log that
			// History reads.
			Assert.Contains("configurationOkay", Proxy.Management("<ap:putConfiguration " + AP + "><ap:webServiceConfiguration targetNamespace=\"urn:test:echo\" version=\"1\""
				+ " webServiceName=\"reg:Echo\" xmlns:reg=\"urn:test:regs\" xmlns:e=\"urn:test:echo\"><ap:import targetNamespace=\"urn:test:regs\"/>"
				+ "<ap:logDestination name=\"history\"><ap:messageHistoryLog><ap:name>mtsHistory</ap:name><ap:numTables>2</ap:numTables>"
				+ "<ap:expiration><ap:messages>100</ap:messages></ap:expiration></ap:messageHistoryLog></ap:logDestination>"
				+ "<ap:operationEvents><ap:operation name=\"echo\">"
				+ "<ap:input><ap:log><ap:input><ap:request/></ap:input><ap:logDestination ref=\"e:history\"/></ap:log></ap:input>"
				+ "<ap:output><ap:log><ap:input><ap:response/></ap:input><ap:logDestination ref=\"e:history\"/></ap:log></ap:output>"
				+ "</ap:operation></ap:operationEvents></ap:webServiceConfiguration></ap:putConfiguration>"));

			// A start position that is no keyword and no entry id is refused.
			string refused = Proxy.Management(MtsConfig("<ap:mtsLogReader logName=\"DefaultLog\" logLocation=\"" + logs + "\" startReadingAt=\"sideways\"/>"));
			Assert.Contains("startReadingAt=\"sideways\" is neither", refused);

			Assert.Contains("configurationOkay", Proxy.Management(MtsConfig(
				"<ap:mtsLogReader logName=\"DefaultLog\" logLocation=\"" + logs + "\" startReadingAt=\"bookmark\" logReaderWaitMillis=\"200\"/>")));
			Assert.Contains("logLocation=\"" + logs + "\"", Proxy.Management("<ap:mtsListLogReaders " + AP + "/>"));

			// The replay runs on the MTS threads, so the history is polled until one exchange has
			// arrived.
			string history = History(1);
			Assert.Contains("ap:operation=\"echo\"", history);
			Assert.Matches("<ap:request[^>]*><!\\[CDATA\\[.*replayed by the MTS", history);
			Assert.Matches("<ap:response[^>]*><!\\[CDATA\\[.*echo: replayed by the MTS", history);

			// A refused thread count keeps the threads running: what is recorded next is replayed and bookmarked.
			Assert.Contains("Completing the configuration failed", Proxy.Management(MtsConfig(
				"<ap:mtsLogReader logName=\"DefaultLog\" logLocation=\"" + logs + "\" startReadingAt=\"bookmark\" logReaderWaitMillis=\"200\"/>").Replace("numberMtsThreads=\"2\"", "numberMtsThreads=\"0\"")));
			// Recorded while the refused configuration is in force, so this exchange is replayed
			// by the threads left running.
			TapEcho(dir, "after a refused configuration");
			// The agent keeps one bookmark file per log name under its storage directory. This
			// path follows that layout for the proxy's port.
			string bookmark = Path.Combine(Path.GetTempPath(), "brilerix-agent-test-8119/storage/brilerix/MessageLogBookmarks/DefaultLog");
			// The refused configuration leaves the agent unconfigured, so it answers the replayed request with a fault
			// at once: the bookmark names the logged response only when the reader matched it before that answer.
			for (int i = 0; i < 20 && !System.Text.RegularExpressions.Regex.IsMatch(File.ReadAllText(bookmark).Trim(), "^2\\.[12]$"); i++) Thread.Sleep(500);
			Assert.Matches("^2\\.[12]$", File.ReadAllText(bookmark).Trim());

			// Stopped and started again, the reader goes on after the last exchange it replayed.
			Assert.Contains("configurationOkay", Proxy.Management(MtsConfig("").Replace("enable=\"true\"", "enable=\"false\"")));
			TapEcho(dir, "after the bookmark");
			Assert.Contains("configurationOkay", Proxy.Management(MtsConfig(
				"<ap:mtsLogReader logName=\"DefaultLog\" logLocation=\"" + logs + "\" startReadingAt=\"bookmark\" logReaderWaitMillis=\"200\"/>")));
			// Waits for two responses: the replay after the restart must add the third exchange.
			history = History(2);
			Assert.Contains("echo: after the bookmark", history);
			// The first exchange appears only once, so the restarted reader began after the
			// bookmark instead of replaying from the start of the log.
			Assert.Single(new System.Text.RegularExpressions.Regex("<ap:response[^>]*><!\\[CDATA\\[.*echo: replayed by the MTS").Matches(history));
		}
	}
}
