using System.Text.RegularExpressions;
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
        private const string AMF = AgentHost.AMF;
        private readonly AgentHost Host;
        private readonly AgentHost Proxy;

        public AgentTests(AgentHostFixture hosts)
        {
            Host = hosts.InServer;
            Proxy = hosts.Proxy;
        }

        private string Registration(string ns)
        {
            return "<ap:putConfiguration xmlns:ap=\"" + AMF + "\" ignoreVersion=\"true\"><ap:webServiceRegistrations targetNamespace=\"" + ns + "\" version=\"1\">"
                + "<ap:webServiceRegistration name=\"Echo\"><ap:wsdlSource wsdl=\"" + Host.BaseUrl + "/Echo.asmx?wsdl\"/></ap:webServiceRegistration>"
                + "</ap:webServiceRegistrations></ap:putConfiguration>";
        }

        private string Echo(string text)
        {
            return Host.Soap(Host.BaseUrl + "/Echo.asmx",
                "<echo xmlns=\"urn:test:echo\"><text>" + text + "</text></echo>", "urn:test:echo/echo");
        }

        [Fact]
        public void ManagementOperationsAnswer()
        {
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
            string wsdl = Host.Get(Host.ManagementUrl + "?wsdl");
            Assert.Contains("name=\"readFromMessageHistory\"", wsdl);
            Assert.Contains("location=\"" + Host.ManagementUrl, wsdl);
            Assert.DoesNotContain("startupMessage\"", wsdl);
        }

        [Fact]
        public void ConfigurationIsPutAndReadBack()
        {
            Assert.Contains("configurationOkay", Host.Management(Registration("urn:test:regs")));
            string got = Host.Management("<ap:getConfiguration xmlns:ap=\"" + AMF + "\" targetNamespace=\"urn:test:regs\"/>");
            Assert.Contains("Echo.asmx?wsdl", got);
            string list = Host.Management("<ap:listWebServiceRegistrations xmlns:ap=\"" + AMF + "\"/>");
            Assert.Contains("Echo", list);
        }

        [Fact]
        public void RequestPassesBothPhasesAndIsLogged()
        {
            Assert.Contains("configurationOkay", Host.Management(Registration("urn:test:regs")));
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

            string history = Host.Management("<ap:readFromMessageHistory xmlns:ap=\"" + AMF + "\"><ap:trafficLogName>echoHistory</ap:trafficLogName>"
                + "<ap:search><ap:direction>backward</ap:direction></ap:search></ap:readFromMessageHistory>");
            Assert.Contains("ap:operation=\"echo\"", history);
            Assert.Matches(new Regex("<ap:request[^>]*><!\\[CDATA\\[.*through the agent"), history);
            Assert.Matches(new Regex("<ap:response[^>]*><!\\[CDATA\\[.*echo: through the agent"), history);
        }

        private string Configure(string ns, string settings, string operations)
        {
            Assert.Contains("configurationOkay", Host.Management(Registration("urn:test:regs")));
            return Host.Management(Configuration(ns, settings, operations));
        }

        private string Configuration(string ns, string settings, string operations)
        {
            return "<ap:putConfiguration xmlns:ap=\"" + AMF + "\" ignoreVersion=\"true\"><ap:webServiceConfiguration targetNamespace=\"" + ns + "\" version=\"1\""
                + " webServiceName=\"reg:Echo\" xmlns:reg=\"urn:test:regs\" xmlns:t=\"" + ns + "\"><ap:import targetNamespace=\"urn:test:regs\"/>"
                + settings + "<ap:operationEvents>" + operations + "</ap:operationEvents></ap:webServiceConfiguration></ap:putConfiguration>";
        }

        [Fact]
        public void FileLogKeepsItsNameWhenConfiguredAgain()
        {
            string log = "<ap:logDestination name=\"traffic\"><ap:fileLog>echoTraffic.xml</ap:fileLog></ap:logDestination>";
            string operations = "<ap:operation name=\"echo\"><ap:input><ap:log><ap:input><ap:request/></ap:input><ap:logDestination ref=\"t:traffic\"/></ap:log></ap:input></ap:operation>";
            Assert.Contains("configurationOkay", Configure("urn:test:filelog", log, operations));
            // The file is open with the same content type: it is shared, not renamed.
            string again = Host.Management(Configuration("urn:test:filelog", log, operations));
            Assert.Contains("configurationOkay", again);
            Assert.DoesNotContain("echoTraffic-1", again);
        }

        [Fact]
        public void FailedResponseProcessingIsAnsweredWithAFault()
        {
            Assert.Contains("configurationOkay", Configure("urn:test:plain", "<ap:logDestination name=\"seen\"><ap:programLog/></ap:logDestination>",
                "<ap:operation name=\"plain\"><ap:output><ap:log><ap:input><ap:response/></ap:input><ap:logDestination ref=\"t:seen\"/></ap:log></ap:output></ap:operation>"));
            // The application answers text, which the output phase cannot take.
            string answer = Host.Soap(Host.BaseUrl + "/Echo.asmx", "<plain xmlns=\"urn:test:echo\"><text>unprocessed</text></plain>", "urn:test:echo/plain");
            Assert.Contains("Server.UnexpectedException", answer);
            Assert.Contains("not XML", answer);
        }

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
            string config = "<ap:putConfiguration xmlns:ap=\"" + AMF + "\" ignoreVersion=\"true\"><ap:webServiceConfiguration targetNamespace=\"urn:test:pivot\" version=\"1\""
                + " webServiceName=\"reg:Echo\" xmlns:reg=\"urn:test:regs\"><ap:import targetNamespace=\"urn:test:regs\"/>"
                + "<ap:operationEvents><ap:operation name=\"shout\"><ap:input>"
                + "<ap:setActionStatus><ap:overallStatus>error</ap:overallStatus><ap:fault><ap:reason>shouting is blocked</ap:reason></ap:fault></ap:setActionStatus>"
                + "<ap:pivot/></ap:input></ap:operation></ap:operationEvents></ap:webServiceConfiguration></ap:putConfiguration>";
            Assert.Contains("configurationOkay", Host.Management(config));

            // The pivot ends the input phase: the agent answers and the application is not called.
            string answer = Host.Soap(Host.BaseUrl + "/Echo.asmx",
                "<shout xmlns=\"urn:test:echo\"><text>hi</text></shout>", "urn:test:echo/shout");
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
            Assert.DoesNotContain("configurationOkay", second);
            Assert.Matches(new Regex("errorCount=\"[1-9]"), second);
        }

        [Fact]
        public void ConfigurationVersionsAdvance()
        {
            string put = "<ap:putConfiguration xmlns:ap=\"" + AMF + "\"><ap:definitionConfiguration targetNamespace=\"urn:test:versions\" version=\"{0}\"/></ap:putConfiguration>";
            // A put names the version it replaces and the agent stores the next one: 1, then 2.
            Assert.Contains("configurationOkay", Host.Management(string.Format(put, 1)));
            Assert.Contains("configurationOkay", Host.Management(string.Format(put, 1)));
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
            string answer = Proxy.Soap(Proxy.BaseUrl + "/service/Echo",
                "<echo xmlns=\"urn:test:echo\"><text>via the proxy</text></echo>", "urn:test:echo/echo");
            Assert.Contains("echo: via the proxy", answer);
            Assert.Contains("definitions", Proxy.Get(Proxy.BaseUrl + "/service/Echo?wsdl"));
        }

        [Fact]
        public void ProxyFaultsUnknownOperationsAndUrls()
        {
            Assert.Contains("configurationOkay", Proxy.Management(Registration("urn:test:proxied")));
            string operation = Proxy.Soap(Proxy.BaseUrl + "/service/Echo", "<nope xmlns=\"urn:test:echo\"/>", null);
            Assert.Contains("Server.UnknownOperation", operation);
            Assert.Contains("<ap:name>Echo.echo</ap:name>", operation);
            // The fault's text comes from the agent's error bundle, not the bare key.
            Assert.Contains("<faultstring>The web service Echo has no operation nope.</faultstring>", operation);
            string url = Proxy.Soap(Proxy.BaseUrl + "/no/such/service", "<echo xmlns=\"urn:test:echo\"/>", null);
            Assert.Contains("Server.UnknownOperation", url);
        }

        [Fact]
        public void BadConfigurationsAreFaulted()
        {
            string unknown = Host.Management("<ap:putConfiguration xmlns:ap=\"" + AMF + "\"><ap:bogusConfiguration targetNamespace=\"urn:x\"/></ap:putConfiguration>");
            Assert.Contains("<soap:Fault>", unknown);
            Assert.Contains("Unknown element ap:bogusConfiguration", unknown);

            string dangling = Host.Management("<ap:putConfiguration xmlns:ap=\"" + AMF + "\"><ap:webServiceConfiguration targetNamespace=\"urn:test:bad\" version=\"1\""
                + " webServiceName=\"reg:Missing\" xmlns:reg=\"urn:test:nowhere\"/></ap:putConfiguration>");
            Assert.DoesNotContain("configurationOkay", dangling);
            Assert.Matches(new Regex("errorCount=\"[1-9]"), dangling);
        }
    }
}
