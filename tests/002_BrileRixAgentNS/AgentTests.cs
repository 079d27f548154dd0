/*
 * Tests of the agent through two hosts from one AgentHostFixture: InServer, in front of the
 * Echo.asmx application, and Proxy, which publishes registered services on its own port and
 * forwards to them. A typical test puts a registration of Echo read from the in-server WSDL, puts
 * a web service configuration naming it as reg:Echo, sends SOAP or HTTP requests, and then checks
 * management answers, the message history or the faults. Registration, Configuration and History
 * build the XML for those puts, Configure chains the first two, and ReadHistory reduces a history
 * read to the result texts it logged. Other tests run framework types directly, with no host
 * involved.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using BrileRix.AgentNS.BackplaneNS.Messaging;
using BrileRix.AgentNS.Storage.Impl;
using BrileRix.Framework.IO;
using BrileRix.Protocol.Mime;
using BrileRix.Tests.Wsutility;
using Xunit;

namespace BrileRix.Tests.AgentNS
{
    /// <summary>
    /// The agent's jobs through its ASP.NET front, hosted as start.sh hosts it: management
    /// operations, configurations that register a service with actions, a request passing through
    /// both phases and logged, and the faults its rules give.
    /// </summary>
    public class AgentTests : IClassFixture<AgentHostFixture>
    {
        /// <summary>
        /// The namespace of the management operations, bound to the ap prefix in every request
        /// these tests build.
        /// </summary>
        private const string AMF = AgentHost.AMF;
        private readonly AgentHost Host;
        private readonly AgentHost Proxy;

        /// <summary>
        /// xUnit gives every test of the class the same fixture, so each test talks to the same two
        /// hosts.
        /// </summary>
        public AgentTests(AgentHostFixture hosts)
        {
            Host = hosts.InServer;
            Proxy = hosts.Proxy;
        }

        /// <summary>
        /// Registers one service, Echo, from the WSDL the in-server host serves for Echo.asmx,
        /// under the namespace ns. ignoreVersion lets each test that needs the registration put it
        /// again. The WSDL address stays the in-server host's even when the registration is put to
        /// the proxy.
        /// </summary>
        private string Registration(string ns)
        {
            return "<ap:putConfiguration xmlns:ap=\"" + AMF + "\" ignoreVersion=\"true\"><ap:webServiceRegistrations targetNamespace=\"" + ns + "\" version=\"1\">"
                + "<ap:webServiceRegistration name=\"Echo\"><ap:wsdlSource wsdl=\"" + Host.BaseUrl + "/Echo.asmx?wsdl\"/></ap:webServiceRegistration>"
                + "</ap:webServiceRegistrations></ap:putConfiguration>";
        }

        /// <summary>
        /// Calls echo on the in-server Echo.asmx with urn:test:echo/echo as the action; text goes
        /// into the XML unescaped, so callers pass plain words.
        /// </summary>
        private string Echo(string text)
        {
            return Host.Soap(Host.BaseUrl + "/Echo.asmx",
                "<echo xmlns=\"urn:test:echo\"><text>" + text + "</text></echo>", "urn:test:echo/echo");
        }

        [Fact]
        public void ManagementOperationsAnswer()
        {
            // These operations need no configuration: the info names the core module and the log
            // module, and the subphases include finish.
            Assert.Contains("pingAgentOkay", Host.Management("<ap:pingAgent xmlns:ap=\"" + AMF + "\"/>"));
            string info = Host.Management("<ap:getAgentInfo xmlns:ap=\"" + AMF + "\"/>");
            Assert.Contains("com.brilerix.agent.backplane.CoreModule", info);
            Assert.Contains("com.brilerix.log", info);
            string subphases = Host.Management("<ap:getProcessingSubphases xmlns:ap=\"" + AMF + "\"/>");
            Assert.Contains("<phase name=\"finish\">", subphases);
        }

        [Fact]
        public void ManagementWsdlNamesTheBuiltInOperations()
        {
            // The management endpoint's own WSDL lists readFromMessageHistory, gives the
            // management URL as location and leaves startupMessage out.
            string wsdl = Host.Get(Host.ManagementUrl + "?wsdl");
            Assert.Contains("name=\"readFromMessageHistory\"", wsdl);
            Assert.Contains("location=\"" + Host.ManagementUrl, wsdl);
            Assert.DoesNotContain("startupMessage\"", wsdl);
        }

        [Fact]
        public void ConfigurationIsPutAndReadBack()
        {
            Assert.Contains("configurationOkay", Host.Management(Registration("urn:test:regs")));
            // What was stored under urn:test:regs comes back with its WSDL source, and the
            // registration list names Echo.
            string got = Host.Management("<ap:getConfiguration xmlns:ap=\"" + AMF + "\" targetNamespace=\"urn:test:regs\"/>");
            Assert.Contains("Echo.asmx?wsdl", got);
            string list = Host.Management("<ap:listWebServiceRegistrations xmlns:ap=\"" + AMF + "\"/>");
            Assert.Contains("Echo", list);
        }

        [Fact]
        public void RequestPassesBothPhasesAndIsLogged()
        {
            Assert.Contains("configurationOkay", Host.Management(Registration("urn:test:regs")));
            // reg:Echo resolves only because urn:test:regs is imported. The configuration declares
            // echoHistory with two tables and expiry after 100 messages; e is bound to
            // urn:test:echo, so e:history refers to it. echo logs its request in the input phase
            // and its response in the output phase.
            string config = "<ap:putConfiguration xmlns:ap=\"" + AMF + "\"><ap:webServiceConfiguration targetNamespace=\"urn:test:echo\" version=\"1\""
                + " webServiceName=\"reg:Echo\" xmlns:reg=\"urn:test:regs\" xmlns:e=\"urn:test:echo\"><ap:import targetNamespace=\"urn:test:regs\"/>"
                + "<ap:logDestination name=\"history\"><ap:messageHistoryLog><ap:name>echoHistory</ap:name><ap:numTables>2</ap:numTables>"
                + "<ap:expiration><ap:messages>100</ap:messages></ap:expiration></ap:messageHistoryLog></ap:logDestination>"
                + "<ap:operationEvents><ap:operation name=\"echo\">"
                + "<ap:input><ap:log><ap:input><ap:request/></ap:input><ap:logDestination ref=\"e:history\"/></ap:log></ap:input>"
                + "<ap:output><ap:log><ap:input><ap:response/></ap:input><ap:logDestination ref=\"e:history\"/></ap:log></ap:output>"
                + "</ap:operation></ap:operationEvents></ap:webServiceConfiguration></ap:putConfiguration>";
            Assert.Contains("configurationOkay", Host.Management(config));

            Assert.Contains("echo: through the agent", Echo("through the agent"));

            // Reading echoHistory backward finds the echo exchange, with the request text and the
            // application's answer each in a CDATA section.
            string history = Host.Management("<ap:readFromMessageHistory xmlns:ap=\"" + AMF + "\"><ap:trafficLogName>echoHistory</ap:trafficLogName>"
                + "<ap:search><ap:direction>backward</ap:direction></ap:search></ap:readFromMessageHistory>");
            Assert.Contains("ap:operation=\"echo\"", history);
            Assert.Matches(new Regex("<ap:request[^>]*><!\\[CDATA\\[.*through the agent"), history);
            Assert.Matches(new Regex("<ap:response[^>]*><!\\[CDATA\\[.*echo: through the agent"), history);
        }

        /// <summary>
        /// Puts the Echo registration first, because the configuration names reg:Echo, and returns
        /// the answer to the configuration put for the caller to check.
        /// </summary>
        private string Configure(string ns, string settings, string operations)
        {
            Assert.Contains("configurationOkay", Host.Management(Registration("urn:test:regs")));
            return Host.Management(Configuration(ns, settings, operations));
        }

        private string Configuration(string ns, string settings, string operations)
        {
            // Builds a putConfiguration for Echo under ns with ignoreVersion; t is bound to ns, so
            // references like t:history in operations resolve to destinations declared in
            // settings, which precede the operation events.
            return "<ap:putConfiguration xmlns:ap=\"" + AMF + "\" ignoreVersion=\"true\"><ap:webServiceConfiguration targetNamespace=\"" + ns + "\" version=\"1\""
                + " webServiceName=\"reg:Echo\" xmlns:reg=\"urn:test:regs\" xmlns:t=\"" + ns + "\"><ap:import targetNamespace=\"urn:test:regs\"/>"
                + settings + "<ap:operationEvents>" + operations + "</ap:operationEvents></ap:webServiceConfiguration></ap:putConfiguration>";
        }

        /// <summary>
        /// Logs echo's request in the input phase and its response in the output phase, both to
        /// t:history.
        /// </summary>
        private const string HistoryOperations = "<ap:operation name=\"echo\">"
            + "<ap:input><ap:log><ap:input><ap:request/></ap:input><ap:logDestination ref=\"t:history\"/></ap:log></ap:input>"
            + "<ap:output><ap:log><ap:input><ap:response/></ap:input><ap:logDestination ref=\"t:history\"/></ap:log></ap:output></ap:operation>";

        private static string History(string name)
        {
            // A message history log under the destination name history, with the given log name,
            // two tables and expiry after 100 messages.
            return "<ap:logDestination name=\"history\"><ap:messageHistoryLog><ap:name>" + name + "</ap:name><ap:numTables>2</ap:numTables>"
                + "<ap:expiration><ap:messages>100</ap:messages></ap:expiration></ap:messageHistoryLog></ap:logDestination>";
        }

        /// <summary>The results of the exchanges a read of the history answers, in order.</summary>
        private string ReadHistory(string name, string search)
        {
            // search is spliced in right after "<ap:search ", so the caller supplies the
            // attributes, the closing > and the children:
            // maxReturned="9"><ap:direction>forward</ap:direction> asks for up to nine entries
            // read forward.
            string read = Host.Management("<ap:readFromMessageHistory xmlns:ap=\"" + AMF + "\"><ap:trafficLogName>" + name + "</ap:trafficLogName>"
                + "<ap:search " + search + "</ap:search></ap:readFromMessageHistory>");
            // Only logged responses are read; in each, the lazy .*? stops at the first echoResult
            // or reverseResult and takes its text. Echoes of m1, m2 and m3 give echo: m1 echo: m2
            // echo: m3.
            return string.Join(" ", Regex.Matches(read, "<ap:response[^>]*><!\\[CDATA\\[.*?<(?:echo|reverse)Result>([^<]*)<")
                .Cast<Match>().Select(m => m.Groups[1].Value));
        }

        [Fact]
        public void HistoryTimeLimitsAreExclusiveAndCentredReadsGiveTheCountAsked()
        {
            Assert.Contains("configurationOkay", Configure("urn:test:limits", History("limitsHistory"), HistoryOperations));
            for (int i = 1; i <= 6; i++)
            {
                Echo("m" + i);
            }
            // Six echoes are logged, and a forward read of six gives their message IDs, digits, a
            // colon, digits, in logging order; ids[2] belongs to m3, and the part before its colon
            // is used as that entry's time.
            MatchCollection ids = Regex.Matches(Host.Management("<ap:readFromMessageHistory xmlns:ap=\"" + AMF + "\"><ap:trafficLogName>limitsHistory</ap:trafficLogName>"
                + "<ap:search maxReturned=\"6\"><ap:direction>forward</ap:direction></ap:search></ap:readFromMessageHistory>"), "ap:messageID=\"(([0-9]+):[0-9]+)\"");
            string id3 = ids[2].Groups[1].Value, time3 = ids[2].Groups[2].Value;
            // An end time alone leaves out m3 and gives m1 and m2; with inclusive="true" m3 comes
            // too; a forward start at the same time gives m4 to m6.
            Assert.Equal("echo: m1 echo: m2", ReadHistory("limitsHistory", "maxReturned=\"9\"><ap:direction>backward</ap:direction><ap:limits><ap:end time=\"" + time3 + "\"/></ap:limits>"));
            Assert.Equal("echo: m1 echo: m2 echo: m3", ReadHistory("limitsHistory", "maxReturned=\"9\"><ap:direction>backward</ap:direction>"
                + "<ap:limits><ap:end time=\"" + time3 + "\" inclusive=\"true\"/></ap:limits>"));
            Assert.Equal("echo: m4 echo: m5 echo: m6", ReadHistory("limitsHistory", "maxReturned=\"9\"><ap:direction>forward</ap:direction><ap:limits><ap:start time=\"" + time3 + "\"/></ap:limits>"));
            // An even count is read in full around the entry it is centred on.
            Assert.Equal("echo: m2 echo: m3 echo: m4 echo: m5", ReadHistory("limitsHistory", "maxReturned=\"4\"><ap:direction>centered</ap:direction>"
                + "<ap:limits><ap:start messageID=\"" + id3 + "\"/></ap:limits>"));
        }

        [Fact]
        public void HistoryKeepsEntriesOfAConfigurationDeletedAndPutBackAndOfTheOutputPhaseAlone()
        {
            // reverse logs only its response, in the output phase; its result, stressed for
            // desserts, must still appear among the echo entries.
            string operations = HistoryOperations + "<ap:operation name=\"reverse\">"
                + "<ap:output><ap:log><ap:input><ap:response/></ap:input><ap:logDestination ref=\"t:history\"/></ap:log></ap:output></ap:operation>";
            Assert.Contains("configurationOkay", Configure("urn:test:kept", History("keptHistory"), operations));
            Echo("before");
            Assert.Contains("stressed", Host.Soap(Host.BaseUrl + "/Echo.asmx", "<reverse xmlns=\"urn:test:echo\"><text>desserts</text></reverse>", "urn:test:echo/reverse"));
            // The configuration is deleted and put back with the same log name; the forward read
            // afterward holds before and stressed, logged before the delete, then after.
            Assert.Contains("configurationOkay", Host.Management("<ap:updateConfigurations xmlns:ap=\"" + AMF + "\" ignoreVersion=\"true\"><ap:deleteConfigurations>"
                + "<ap:deleteConfiguration targetNamespace=\"urn:test:kept\"/></ap:deleteConfigurations></ap:updateConfigurations>"));
            Assert.Contains("configurationOkay", Configure("urn:test:kept", History("keptHistory"), operations));
            Echo("after");
            Assert.Equal("echo: before stressed echo: after", ReadHistory("keptHistory", "maxReturned=\"9\"><ap:direction>forward</ap:direction>"));
        }

        [Fact]
        public void FileLogKeepsItsNameWhenConfiguredAgain()
        {
            // traffic names its file in the short form; plain uses the element form with the
            // content type text/plain.
            string log = "<ap:logDestination name=\"traffic\"><ap:fileLog>echoTraffic.xml</ap:fileLog></ap:logDestination>"
                + "<ap:logDestination name=\"plain\"><ap:fileLog><ap:filename>echoPlain.txt</ap:filename><ap:contentType>text/plain</ap:contentType></ap:fileLog></ap:logDestination>";
            string operations = "<ap:operation name=\"echo\"><ap:input><ap:log><ap:input><ap:request/></ap:input><ap:logDestination ref=\"t:traffic\"/></ap:log>"
                + "<ap:log><ap:input><ap:request/></ap:input><ap:logDestination ref=\"t:plain\"/></ap:log></ap:input></ap:operation>";
            // The second put below uses Configuration alone, because the Echo registration was put
            // here just before.
            Assert.Contains("configurationOkay", Configure("urn:test:filelog", log, operations));
            // The file is open with the same content type (a missing charset is the UTF-8 it was
            // given): it is shared, not renamed.
            string again = Host.Management(Configuration("urn:test:filelog", log, operations));
            // The answer must name neither echoTraffic-1 nor echoPlain-1.
            Assert.Contains("configurationOkay", again);
            Assert.DoesNotContain("echoTraffic-1", again);
            Assert.DoesNotContain("echoPlain-1", again);
        }

        [Fact]
        public void StandardOutputLogIsConfiguredAgainWithAnotherContentType()
        {
            // The destination - is put in the short form, then again with text/plain; both puts
            // are accepted and the configuration is deleted at the end.
            string operations = "<ap:operation name=\"echo\"><ap:input><ap:log><ap:input><ap:request/></ap:input><ap:logDestination ref=\"t:out\"/></ap:log></ap:input></ap:operation>";
            Assert.Contains("configurationOkay", Configure("urn:test:stdout", "<ap:logDestination name=\"out\"><ap:fileLog>-</ap:fileLog></ap:logDestination>", operations));
            Assert.Contains("configurationOkay", Host.Management(Configuration("urn:test:stdout",
                "<ap:logDestination name=\"out\"><ap:fileLog><ap:filename>-</ap:filename><ap:contentType>text/plain</ap:contentType></ap:fileLog></ap:logDestination>", operations)));
            Assert.Contains("configurationOkay", Host.Management("<ap:updateConfigurations xmlns:ap=\"" + AMF + "\" ignoreVersion=\"true\"><ap:deleteConfigurations>"
                + "<ap:deleteConfiguration targetNamespace=\"urn:test:stdout\"/></ap:deleteConfigurations></ap:updateConfigurations>"));
        }

        [Fact]
        public void FetchedFileIsReadWholeAndItsStreamClosedAtOnce()
        {
            // Closing it frees the host's connection for the next file of the same WSDL.
            ClosingStream fetched = new ClosingStream(System.Text.Encoding.UTF8.GetBytes("<schema/>"));
            // The stream is closed as soon as the constructor returns, and GetInputStream still
            // yields the whole content, so the file read it all before closing.
            FileImpl file = new FileImpl(null, "http://127.0.0.1/a.xsd", 1, "a", fetched);
            Assert.True(fetched.Closed);
            Assert.Equal("<schema/>", System.Text.Encoding.UTF8.GetString(BrileRix.Util.FileUtil.CopyToBytes(file.GetInputStream())));
        }

        private class ClosingStream : JByteArrayInputStream
        {
            /// <summary>
            /// Set by Close, so the test can see whether the stream was closed.
            /// </summary>
            public bool Closed;
            public ClosingStream(byte[] bytes) : base(bytes) { }
            public override void Close() { Closed = true; base.Close(); }
        }

        [Fact]
        public void UrlEncodedParameterWithoutValueKeepsTheNextOne()
        {
            Params parameters = new Params();
            // verbose without = becomes an empty element and does not swallow symbol=XYZ; abc==
            // keeps its trailing equals signs, since only the first = splits name from value.
            Assert.Contains("<verbose actualName=\"verbose\"></verbose><symbol actualName=\"symbol\">XYZ</symbol>", parameters.Of("verbose&symbol=XYZ"));
            Assert.EndsWith("<token actualName=\"token\">abc==</token></urlEncoded>", parameters.Of("symbol=XYZ&token=abc=="));
        }

        private class Params : URLEncodingConverter
        {
            /// <summary>
            /// text/xml is the MIME type handed to the converter; Of returns the document element
            /// GenDoc builds, as XML text.
            /// </summary>
            public Params() : base(new MimeType("text/xml")) { }
            public string Of(string query) { return GenDoc(query).GetDOM().DocumentElement.OuterXml; }
        }

        [Fact]
        public void FailedResponseProcessingIsAnsweredWithAFault()
        {
            // The plain operation logs its response to a program log in the output phase, which
            // needs that response as XML.
            Assert.Contains("configurationOkay", Configure("urn:test:plain", "<ap:logDestination name=\"seen\"><ap:programLog/></ap:logDestination>",
                "<ap:operation name=\"plain\"><ap:output><ap:log><ap:input><ap:response/></ap:input><ap:logDestination ref=\"t:seen\"/></ap:log></ap:output></ap:operation>"));
            // The application answers text, which the output phase cannot take.
            string answer = Host.Soap(Host.BaseUrl + "/Echo.asmx", "<plain xmlns=\"urn:test:echo\"><text>unprocessed</text></plain>", "urn:test:echo/plain");
            Assert.Contains("Server.UnexpectedException", answer);
            Assert.Contains("not XML", answer);
        }

        /// <summary>
        /// The simpleLogin answer names the user the query gave, so the agent handled the request
        /// after authentication.
        /// </summary>
        [Fact]
        public void AgentRunsOnceTheRequestIsAuthenticated()
        {
            // The web application's Global.asax authenticates "?user=" requests.
            Assert.Contains("user=\"alice\"", Host.Soap(Host.ManagementUrl + "?user=alice", "<ap:simpleLogin xmlns:ap=\"" + AMF + "\"/>", null));
        }

        [Fact]
        public void PivotAnswersInTheInputPhaseWithTheActionStatus()
        {
            Assert.Contains("configurationOkay", Host.Management(Registration("urn:test:regs")));
            // shout's input phase sets an error status with the fault reason shouting is blocked,
            // then pivots.
            string config = "<ap:putConfiguration xmlns:ap=\"" + AMF + "\" ignoreVersion=\"true\"><ap:webServiceConfiguration targetNamespace=\"urn:test:pivot\" version=\"1\""
                + " webServiceName=\"reg:Echo\" xmlns:reg=\"urn:test:regs\"><ap:import targetNamespace=\"urn:test:regs\"/>"
                + "<ap:operationEvents><ap:operation name=\"shout\"><ap:input>"
                + "<ap:setActionStatus><ap:overallStatus>error</ap:overallStatus><ap:fault><ap:reason>shouting is blocked</ap:reason></ap:fault></ap:setActionStatus>"
                + "<ap:pivot/></ap:input></ap:operation></ap:operationEvents></ap:webServiceConfiguration></ap:putConfiguration>";
            Assert.Contains("configurationOkay", Host.Management(config));

            // The pivot ends the input phase: the agent answers and the application is not called.
            string answer = Host.Soap(Host.BaseUrl + "/Echo.asmx",
                "<shout xmlns=\"urn:test:echo\"><text>hi</text></shout>", "urn:test:echo/shout");
            // The answer is a Server.Config fault carrying that reason.
            Assert.Contains("Server.Config", answer);
            Assert.Contains("shouting is blocked", answer);
            Assert.DoesNotContain("HI", answer);
        }

        [Fact]
        public void OperationsAreLookedUpByListenerAndUrl()
        {
            Assert.Contains("configurationOkay", Host.Management(Registration("urn:test:regs")));
            // A second service at the same URL would make the lookup of its operations ambiguous.
            string second = Host.Management(Registration("urn:test:dup"));
            // The same Echo WSDL registered again under urn:test:dup is refused: no
            // configurationOkay and a nonzero errorCount.
            Assert.DoesNotContain("configurationOkay", second);
            Assert.Matches(new Regex("errorCount=\"[1-9]"), second);
        }

        [Fact]
        public void ConfigurationVersionsAdvance()
        {
            // {0} takes the version the put names.
            string put = "<ap:putConfiguration xmlns:ap=\"" + AMF + "\"><ap:definitionConfiguration targetNamespace=\"urn:test:versions\" version=\"{0}\"/></ap:putConfiguration>";
            // A put names the version it replaces and the agent stores the next one: 1, then 2.
            Assert.Contains("configurationOkay", Host.Management(string.Format(put, 1)));
            Assert.Contains("configurationOkay", Host.Management(string.Format(put, 1)));
            // After the second put the stored version is 2, so naming 1 is stale and counted as an
            // error; naming 2 passes.
            string stale = Host.Management(string.Format(put, 1));
            Assert.DoesNotContain("configurationOkay", stale);
            Assert.Matches(new Regex("errorCount=\"[1-9]"), stale);
            Assert.Contains("configurationOkay", Host.Management(string.Format(put, 2)));
        }

        [Fact]
        public void InitialVersionInARunningAgentsUpdateIsVersioned()
        {
            string put = "<ap:putConfiguration xmlns:ap=\"" + AMF + "\"><ap:definitionConfiguration targetNamespace=\"urn:test:kept\" version=\"{0}\"/></ap:putConfiguration>";
            Assert.Contains("configurationOkay", Host.Management(string.Format(put, 1)));
            // "initial" is the agent's start only: here the new configuration gets version 1 and
            // the update still moves the other one on and checks it.
            string update = Host.Management("<ap:updateConfigurations xmlns:ap=\"" + AMF + "\"><ap:configurations>"
                + "<ap:definitionConfiguration targetNamespace=\"urn:test:fresh\" version=\"initial\"/>"
                + "<ap:definitionConfiguration targetNamespace=\"urn:test:kept\" version=\"1\"/></ap:configurations></ap:updateConfigurations>");
            // kept, put at version 1, moves on to 2 and fresh gets 1; putting kept again with 1 is
            // then stale.
            Assert.Matches("targetNamespace=\"urn:test:kept\"[^>]*version=\"2\"", update);
            Assert.Matches("targetNamespace=\"urn:test:fresh\"[^>]*version=\"1\"", update);
            Assert.DoesNotContain("configurationOkay", Host.Management(string.Format(put, 1)));
        }

        [Fact]
        public void ProxyForwardsToServiceOnAnotherPort()
        {
            // The proxy reads the in-server application's WSDL and publishes the service as
            // /service/Echo on its own port.
            Assert.Contains("configurationOkay", Proxy.Management(Registration("urn:test:proxied")));
            // The proxy forwards the call and returns the in-server answer; the service's WSDL is
            // served at the same path.
            string answer = Proxy.Soap(Proxy.BaseUrl + "/service/Echo",
                "<echo xmlns=\"urn:test:echo\"><text>via the proxy</text></echo>", "urn:test:echo/echo");
            Assert.Contains("echo: via the proxy", answer);
            Assert.Contains("definitions", Proxy.Get(Proxy.BaseUrl + "/service/Echo?wsdl"));
            // At the root, the definitions import each service's WSDL.
            Assert.Contains("/service/Echo?wsdl", Proxy.Get(Proxy.BaseUrl + "/?wsdl"));
        }

        [Fact]
        public void ProxySendsHttpBoundOperationsAsTheirQueryAndForm()
        {
            // target is the service the proxy forwards to; its Url is the address of both ports,
            // and its Received properties show what the proxy sent.
            using (QuoteService target = new QuoteService(200, "text/xml; charset=utf-8", "<quote xmlns=\"urn:test:stock\">21.60</quote>"))
            {
                string wsdl = Path.Combine(Path.GetTempPath(), "stock-" + Guid.NewGuid().ToString("N") + ".wsdl");
                // A template: {0} is the binding name, {1} the HTTP verb, {2} the input encoding;
                // G sends getQuote as URL-encoded parameters by GET, F as a form body by POST, and
                // both answer the quote element.
                string binding = "<binding name='{0}' type='tns:P'><http:binding verb='{1}'/><operation name='getQuote'><http:operation location='/getQuote'/>"
                    + "<input>{2}</input><output><mime:mimeXml part='Body'/></output></operation></binding>";
                File.WriteAllText(wsdl, "<definitions xmlns='http://schemas.xmlsoap.org/wsdl/' xmlns:http='http://schemas.xmlsoap.org/wsdl/http/'"
                    + " xmlns:mime='http://schemas.xmlsoap.org/wsdl/mime/' xmlns:s='http://www.w3.org/2001/XMLSchema' xmlns:tns='urn:test:stock' targetNamespace='urn:test:stock'>"
                    + "<types><s:schema targetNamespace='urn:test:stock'><s:element name='quote' type='s:string'/></s:schema></types>"
                    + "<message name='In'><part name='symbol' type='s:string'/><part name='verbose' type='s:string'/></message>"
                    + "<message name='Out'><part name='Body' element='tns:quote'/></message>"
                    + "<portType name='P'><operation name='getQuote'><input message='tns:In'/><output message='tns:Out'/></operation></portType>"
                    + string.Format(binding, "G", "GET", "<http:urlEncoded/>") + string.Format(binding, "F", "POST", "<mime:content type='application/x-www-form-urlencoded'/>")
                    + "<service name='Stock'><port name='QuoteGet' binding='tns:G'><http:address location='" + target.Url + "'/></port>"
                    + "<port name='QuotePost' binding='tns:F'><http:address location='" + target.Url + "'/></port></service></definitions>");
                // Each registration picks one port of service Stock from the temporary WSDL file.
                string source = "<ap:webServiceRegistration name=\"{0}\"><ap:wsdlSource wsdl=\"file://" + wsdl + "\" service=\"Stock\" port=\"{0}\"/></ap:webServiceRegistration>";
                Assert.Contains("configurationOkay", Proxy.Management("<ap:putConfiguration xmlns:ap=\"" + AMF + "\" ignoreVersion=\"true\">"
                    + "<ap:webServiceRegistrations targetNamespace=\"urn:test:http\" version=\"1\">" + string.Format(source, "QuoteGet") + string.Format(source, "QuotePost")
                    + "</ap:webServiceRegistrations></ap:putConfiguration>"));

                // The target's XML answer is the proxy's answer.
                Assert.Contains("21.60", Proxy.Get(Proxy.BaseUrl + "/service/QuoteGet/getQuote?symbol=ABC&verbose=yes"));
                // The target sees the operation location /getQuote after the port's path, with the
                // query as given.
                Assert.Equal("GET /quote/getQuote?symbol=ABC&verbose=yes", target.ReceivedRequest);
                using (WebClient client = new WebClient())
                {
                    client.Headers["Content-Type"] = "application/x-www-form-urlencoded";
                    Assert.Contains("21.60", client.UploadString(Proxy.BaseUrl + "/service/QuotePost/getQuote", "symbol=ABC&verbose=yes"));
                }
                // The POST reaches the target as a form: the form content type, the body as sent
                // and no query.
                Assert.Equal("POST /quote/getQuote", target.ReceivedRequest);
                Assert.Equal("application/x-www-form-urlencoded", target.ReceivedContentType);
                Assert.Equal("symbol=ABC&verbose=yes", target.ReceivedBody);
            }
        }

        [Fact]
        public void ProxyFaultsUnknownOperationsAndUrls()
        {
            Assert.Contains("configurationOkay", Proxy.Management(Registration("urn:test:proxied")));
            // nope is no operation of Echo; the fault detail names Echo.echo.
            string operation = Proxy.Soap(Proxy.BaseUrl + "/service/Echo", "<nope xmlns=\"urn:test:echo\"/>", null);
            Assert.Contains("Server.UnknownOperation", operation);
            Assert.Contains("<ap:name>Echo.echo</ap:name>", operation);
            // The fault's text comes from the agent's error bundle, not the bare key.
            Assert.Contains("<faultstring>The web service Echo has no operation nope.</faultstring>", operation);
            // A URL where no service is published gets the same fault code.
            string url = Proxy.Soap(Proxy.BaseUrl + "/no/such/service", "<echo xmlns=\"urn:test:echo\"/>", null);
            Assert.Contains("Server.UnknownOperation", url);
        }

        [Fact]
        public void ProxyFaultNamesTheMediaTypeOfABodyThatIsNoDocument()
        {
            string wsdl = Path.Combine(Path.GetTempPath(), "form-" + Guid.NewGuid().ToString("N") + ".wsdl");
            File.WriteAllText(wsdl, "<definitions xmlns='http://schemas.xmlsoap.org/wsdl/' xmlns:http='http://schemas.xmlsoap.org/wsdl/http/'"
                + " xmlns:mime='http://schemas.xmlsoap.org/wsdl/mime/' xmlns:s='http://www.w3.org/2001/XMLSchema' xmlns:tns='urn:test:form' targetNamespace='urn:test:form'>"
                + "<types><s:schema targetNamespace='urn:test:form'><s:element name='quote' type='s:string'/></s:schema></types>"
                + "<message name='In'><part name='symbol' type='s:string'/></message><message name='Out'><part name='Body' element='tns:quote'/></message>"
                + "<portType name='P'><operation name='getQuote'><input message='tns:In'/><output message='tns:Out'/></operation></portType>"
                + "<binding name='F' type='tns:P'><http:binding verb='POST'/><operation name='getQuote'><http:operation location='/getQuote'/>"
                + "<input><mime:content type='application/x-www-form-urlencoded'/></input><output><mime:mimeXml part='Body'/></output></operation></binding>"
                + "<service name='Form'><port name='QuoteForm' binding='tns:F'><http:address location='http://127.0.0.1:1/quote'/></port></service></definitions>");
            Assert.Contains("configurationOkay", Proxy.Management("<ap:putConfiguration xmlns:ap=\"" + AMF + "\" ignoreVersion=\"true\">"
                + "<ap:webServiceRegistrations targetNamespace=\"urn:test:form\" version=\"1\"><ap:webServiceRegistration name=\"QuoteForm\">"
                + "<ap:wsdlSource wsdl=\"file://" + wsdl + "\" service=\"Form\" port=\"QuoteForm\"/></ap:webServiceRegistration></ap:webServiceRegistrations></ap:putConfiguration>"));
            // A text/plain body goes to a port whose only operation takes a form; Send returns the
            // fault body even on an error status.
            HttpWebRequest request = (HttpWebRequest) WebRequest.Create(Proxy.BaseUrl + "/service/QuoteForm");
            request.Method = "POST";
            request.ContentType = "text/plain";
            string fault = BrileRix.Tests.Awpx.PageAppFixture.Send(request, System.Text.Encoding.UTF8.GetBytes("hello"));
            Assert.Contains("Server.UnknownOperation", fault);
            Assert.Contains("<faultstring>No operation matches text/plain content at ", fault);
        }

        [Fact]
        public void BadConfigurationsAreFaulted()
        {
            // An element putConfiguration does not know is answered with a SOAP fault that names
            // it.
            string unknown = Host.Management("<ap:putConfiguration xmlns:ap=\"" + AMF + "\"><ap:bogusConfiguration targetNamespace=\"urn:x\"/></ap:putConfiguration>");
            Assert.Contains("<soap:Fault>", unknown);
            Assert.Contains("Unknown element ap:bogusConfiguration", unknown);

            // reg:Missing names a namespace that was never registered or imported; the answer
            // lacks configurationOkay and reports a nonzero errorCount.
            string dangling = Host.Management("<ap:putConfiguration xmlns:ap=\"" + AMF + "\"><ap:webServiceConfiguration targetNamespace=\"urn:test:bad\" version=\"1\""
                + " webServiceName=\"reg:Missing\" xmlns:reg=\"urn:test:nowhere\"/></ap:putConfiguration>");
            Assert.DoesNotContain("configurationOkay", dangling);
            Assert.Matches(new Regex("errorCount=\"[1-9]"), dangling);
        }
    }
}
