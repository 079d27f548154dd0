/*
 * Runs xUnit tests against one agent web application that the whole class shares through
 * AgentCallsFixture, along with a second HTTP service, Other, built to answer with status 200 and
 * ANSWER. Before each test, the constructor puts the registration of the Echo service. Configure
 * then puts a webServiceConfiguration of operation events under that test's own namespace, and
 * Call sends a SOAP request through the agent. The assertions read the answer, the management
 * replies and what the other service received.
 */
using System;
using BrileRix.Tests.Wsutility;
using Xunit;

namespace BrileRix.Tests.AgentNS
{
    /// <summary>One in-server agent web application for AgentCallsTests, on its own ports.</summary>
    public class AgentCallsFixture : IDisposable
    {
        /// <summary>
        /// Its ports, 8141 and 9141, differ from those of the page application fixtures, 8101/9101
        /// and 8173/9173.
        /// </summary>
        public readonly AgentHost Host = new AgentHost("inServer", "8141", "9141");
        /// <summary>The other service that redirects and sends call; it lives as long as the agent
        /// whose configuration names it.</summary>
        public readonly QuoteService Other = new QuoteService(200, "text/xml; charset=utf-8", AgentCallsTests.ANSWER);

        /// <summary>
        /// The agent is stopped before the service its configuration names, so Other outlives it.
        /// </summary>
        public void Dispose()
        {
            Host.Dispose();
            Other.Dispose();
        }
    }

    /// <summary>
    /// Jobs in which the running agent calls another service on 127.0.0.1 (subscribers notified,
    /// redirect and send) or hands back documents it holds (transform, getWebServiceWSDL).
    /// </summary>
    public class AgentCallsTests : IClassFixture<AgentCallsFixture>
    {
        /// <summary>
        /// The namespace bound to the ap prefix in every management message below.
        /// </summary>
        private const string AMF = AgentHost.AMF;
        /// <summary>
        /// The answer of the other service; the redirect test finds its text "answered elsewhere"
        /// in the reply that reaches the caller.
        /// </summary>
        internal const string ANSWER = "<soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\"><soap:Body>"
            + "<echoResponse xmlns=\"urn:test:echo\"><echoResult>answered elsewhere</echoResult></echoResponse></soap:Body></soap:Envelope>";
        private readonly AgentHost Host;
        private readonly QuoteService Other;

        /// <summary>
        /// xUnit builds a new instance for every test, so this registration is put again before
        /// each one, always as version 1, and each put must answer configurationOkay.
        /// </summary>
        public AgentCallsTests(AgentCallsFixture fixture)
        {
            Host = fixture.Host;
            Other = fixture.Other;
            // Registers Echo in urn:test:regs with its WSDL read from the agent's own Echo.asmx;
            // Configure refers to it as reg:Echo.
            Assert.Contains("configurationOkay", Host.Management(
                "<ap:putConfiguration xmlns:ap=\"" + AMF + "\" ignoreVersion=\"true\"><ap:webServiceRegistrations targetNamespace=\"urn:test:regs\" version=\"1\">"
                + "<ap:webServiceRegistration name=\"Echo\"><ap:wsdlSource wsdl=\"" + Host.BaseUrl + "/Echo.asmx?wsdl\"/></ap:webServiceRegistration>"
                + "</ap:webServiceRegistrations></ap:putConfiguration>"));
        }

        /// <summary>
        /// Binds the operation events to reg:Echo and maps the prefix t to ns, so references such
        /// as t:watched resolve inside the given namespace.
        /// </summary>
        private void Configure(string ns, string operations)
        {
            Assert.Contains("configurationOkay", Host.Management(
                "<ap:putConfiguration xmlns:ap=\"" + AMF + "\" ignoreVersion=\"true\"><ap:webServiceConfiguration targetNamespace=\"" + ns + "\" version=\"1\""
                + " webServiceName=\"reg:Echo\" xmlns:reg=\"urn:test:regs\" xmlns:t=\"" + ns + "\"><ap:import targetNamespace=\"urn:test:regs\"/>"
                + operations + "</ap:webServiceConfiguration></ap:putConfiguration>"));
        }

        /// <summary>
        /// For example, Call("echo", "noticed") sends &lt;echo
        /// xmlns="urn:test:echo"&gt;&lt;text&gt;noticed&lt;/text&gt;&lt;/echo&gt; with SOAP action
        /// urn:test:echo/echo. The text goes in unescaped, so it must be valid XML content. The
        /// tests expect the reply "echo: " followed by the text.
        /// </summary>
        private string Call(string operation, string text)
        {
            return Host.Soap(Host.BaseUrl + "/Echo.asmx", "<" + operation + " xmlns=\"urn:test:echo\"><text>" + text + "</text></" + operation + ">",
                "urn:test:echo/" + operation);
        }

        [Fact]
        public void SubscriberEndpointIsNotifiedOfLoggedMessages()
        {
            // The input of echo logs the request to the program log destination watched, the
            // source the endpoint subscribes to.
            Configure("urn:test:subs", "<ap:logDestination name=\"watched\"><ap:programLog/></ap:logDestination>"
                + "<ap:operationEvents><ap:operation name=\"echo\"><ap:input><ap:log><ap:input><ap:request/></ap:input>"
                + "<ap:logDestination ref=\"t:watched\"/></ap:log></ap:input></ap:operation></ap:operationEvents>");
            using (QuoteService endpoint = new QuoteService(200, "text/xml; charset=utf-8", ANSWER))
            {
                string subscriber = "<ap:subscriber><ap:httpEndpoint><ap:uri>" + endpoint.Url + "</ap:uri></ap:httpEndpoint></ap:subscriber>";
                // {0} is filled with the source list to subscribe to, or with nothing to list
                // every source of the domain for this subscriber.
                string domain = "<ap:domainList><ap:domain><ap:name>urn:brilerix.com/amf/publishers/logDestination</ap:name>{0}</ap:domain></ap:domainList>";
                string sources = string.Format(domain, "<ap:sourceList><ap:source>s:watched</ap:source></ap:sourceList>");
                string list = "<ap:listSubscriptions xmlns:ap=\"" + AMF + "\">" + subscriber + string.Format(domain, "") + "</ap:listSubscriptions>";

                // A new subscription reports changed. The notification then names the source with
                // the tns prefix and carries the request escaped as text.
                Assert.Contains("status=\"changed\"", Host.Management("<ap:subscribe xmlns:ap=\"" + AMF + "\" xmlns:s=\"urn:test:subs\">" + subscriber + sources + "</ap:subscribe>"));
                Assert.Contains("echo: noticed", Call("echo", "noticed"));
                Assert.Contains("tns:watched</source>", endpoint.ReceivedBody);
                Assert.Contains("&lt;text&gt;noticed&lt;/text&gt;", endpoint.ReceivedBody);
                Assert.Contains(">tns:watched</ap:source>", Host.Management(list));

                Assert.Contains("status=\"changed\"", Host.Management("<ap:unsubscribe xmlns:ap=\"" + AMF + "\" xmlns:s=\"urn:test:subs\">" + subscriber + sources + "</ap:unsubscribe>"));
                Assert.Contains("<ap:sourceList></ap:sourceList>", Host.Management(list));
                // Clearing the received body makes any later notification visible; after the
                // unsubscribe, none arrives.
                endpoint.ReceivedBody = null;
                Call("echo", "unnoticed");
                Assert.Null(endpoint.ReceivedBody);

                // setSubscriptions answers OK rather than changed, and restores the subscription
                // removed above.
                Assert.Contains("status=\"OK\"", Host.Management("<ap:setSubscriptions xmlns:ap=\"" + AMF + "\" xmlns:s=\"urn:test:subs\">" + subscriber + sources + "</ap:setSubscriptions>"));
                Assert.Contains(">tns:watched</ap:source>", Host.Management(list));
            }
        }

        [Fact]
        public void TransformRewritesTheResponseWithXslt()
        {
            // The stylesheet is the text of ap:xslt.
            Configure("urn:test:xform", "<ap:operationEvents><ap:operation name=\"echo\"><ap:output><ap:transform>"
                + "<ap:input><ap:document name=\"response\"/></ap:input><ap:transformation><ap:xslt><![CDATA["
                + "<xsl:stylesheet version=\"1.0\" xmlns:xsl=\"http://www.w3.org/1999/XSL/Transform\" xmlns:e=\"urn:test:echo\">"
                + "<xsl:template match=\"@*|node()\"><xsl:copy><xsl:apply-templates select=\"@*|node()\"/></xsl:copy></xsl:template>"
                + "<xsl:template match=\"e:echoResult[contains(., 'shaped')]/text()\"><xsl:value-of select=\"translate(., 'abcdefghijklmnopqrstuvwxyz', 'ABCDEFGHIJKLMNOPQRSTUVWXYZ')\"/></xsl:template>"
                + "</xsl:stylesheet>]]></ap:xslt></ap:transformation><ap:output><ap:document name=\"response\"/></ap:output></ap:transform>"
                + "</ap:output></ap:operation></ap:operationEvents>");
            Assert.Contains("ECHO: SHAPED", Call("echo", "shaped"));
        }

        [Fact]
        public void RedirectAndSendCallAnotherService()
        {
            // shout is redirected to Other with its own SOAP action; echo sends the request to
            // Other as the output document sent.
            Configure("urn:test:calls", "<ap:operationEvents>"
                + "<ap:operation name=\"shout\"><ap:input><ap:redirect><ap:uri>" + Other.Url + "</ap:uri><ap:soapAction>urn:other#shout</ap:soapAction></ap:redirect></ap:input></ap:operation>"
                + "<ap:operation name=\"echo\"><ap:input><ap:send><ap:uri>" + Other.Url + "</ap:uri><ap:outputDoc>sent</ap:outputDoc></ap:send></ap:input></ap:operation>"
                + "</ap:operationEvents>");

            // The redirect answers with the other service's response; the application is not called.
            Assert.Contains("answered elsewhere", Call("shout", "away"));
            Assert.Contains("<text>away</text>", Other.ReceivedBody);
            // The SOAP action reaches the other service in quotes.
            Assert.Equal("\"urn:other#shout\"", Other.ReceivedSoapAction);

            // A send passes a copy on and the request goes on to the application.
            Assert.Contains("echo: copied", Call("echo", "copied"));
            Assert.Contains("<text>copied</text>", Other.ReceivedBody);
        }

        [Fact]
        public void RedirectToAServiceThatIsDownIsAFaultEvenWithAnOutputTransform()
        {
            // Listening on port 0 gets a free port; stopping the listener leaves nothing there, so
            // the redirect cannot connect.
            System.Net.Sockets.TcpListener probe = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            probe.Start();
            int port = ((System.Net.IPEndPoint) probe.LocalEndpoint).Port;
            probe.Stop();
            Configure("urn:test:down", "<ap:operationEvents><ap:operation name=\"shout\"><ap:input><ap:redirect><ap:uri>http://127.0.0.1:" + port + "/down</ap:uri>"
                + "<ap:outputTransformation><ap:xslt><![CDATA[<xsl:stylesheet version=\"1.0\" xmlns:xsl=\"http://www.w3.org/1999/XSL/Transform\"><xsl:template match=\"/\">"
                + "<soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\"><soap:Body><shoutResponse xmlns=\"urn:test:echo\"><shoutResult>transformed</shoutResult></shoutResponse>"
                + "</soap:Body></soap:Envelope></xsl:template></xsl:stylesheet>]]></ap:xslt></ap:outputTransformation></ap:redirect></ap:input></ap:operation></ap:operationEvents>");
            string answer = Call("shout", "away");
            // The failed redirect comes back as a messaging fault, and the output transformation
            // is not applied to it.
            Assert.Contains("Server.MessagingFailure", answer);
            Assert.DoesNotContain("transformed", answer);
        }

        [Fact]
        public void GetWebServiceWsdlReturnsTheRegisteredWsdl()
        {
            string answer = Host.Management("<ap:getWebServiceWSDL xmlns:ap=\"" + AMF + "\" xmlns:reg=\"urn:test:regs\">"
                + "<ap:webServiceName>reg:Echo</ap:webServiceName><ap:returnImports>true</ap:returnImports></ap:getWebServiceWSDL>");
            // With returnImports the reply embeds the registered WSDL in CDATA under its URL,
            // including the message echoSoapIn.
            Assert.Contains("<ap:wsdl url=\"" + Host.BaseUrl + "/Echo.asmx?wsdl\"><![CDATA[", answer);
            Assert.Contains("name=\"echoSoapIn\"", answer);
            string unknown = Host.Management("<ap:getWebServiceWSDL xmlns:ap=\"" + AMF + "\" xmlns:reg=\"urn:test:regs\">"
                + "<ap:webServiceName>reg:Nothing</ap:webServiceName></ap:getWebServiceWSDL>");
            // A name with no registration answers with a fault.
            Assert.Contains("Fault>", unknown);
        }

        [Fact]
        public void InputTransformRewritesTheRequestTheApplicationGets()
        {
            // An output action makes the agent wait for the application's response (NEED_RESPONSE).
            Configure("urn:test:rewrite", "<ap:logDestination name=\"seen\"><ap:programLog/></ap:logDestination>"
                + "<ap:operationEvents><ap:operation name=\"echo\"><ap:input><ap:transform>"
                + "<ap:input><ap:document name=\"request\"/></ap:input><ap:transformation><ap:xslt><![CDATA["
                + "<xsl:stylesheet version=\"1.0\" xmlns:xsl=\"http://www.w3.org/1999/XSL/Transform\" xmlns:e=\"urn:test:echo\">"
                + "<xsl:template match=\"@*|node()\"><xsl:copy><xsl:apply-templates select=\"@*|node()\"/></xsl:copy></xsl:template>"
                + "<xsl:template match=\"e:text[. = 'as sent']/text()\">as rewritten</xsl:template>"
                + "</xsl:stylesheet>]]></ap:xslt></ap:transformation><ap:output><ap:document name=\"request\"/></ap:output></ap:transform></ap:input>"
                + "<ap:output><ap:log><ap:input><ap:response/></ap:input><ap:logDestination ref=\"t:seen\"/></ap:log></ap:output>"
                + "</ap:operation></ap:operationEvents>");
            // The application echoes "as rewritten", so it received the transformed request, not
            // the one sent.
            Assert.Contains("echo: as rewritten", Call("echo", "as sent"));
        }
    }
}
