/*
 * Drives the console's model against the agent host of the shared fixture. Each test rediscovers
 * the container, usually takes the Echo service of the deployment named agent, and turns
 * management on or off. It then sends SOAP calls, either straight to the agent or through an
 * operation of the model, and reads back metrics, logged exchanges and faults. The fixture's agent
 * serves every test in the class, so traffic counts are compared before and after rather than
 * taken as absolute. One test switches the factory to the simple container through a static flag,
 * and clears it again in a finally block.
 */
using System;
using System.Xml;
using BrileRix.Framework.Net;
using BrileRix.Framework.Util;
using BrileRix.Products.Deved.Model;
using BrileRix.Products.Deved.Model.Impl;
using BrileRix.Products.Deved.Model.Log;
using BrileRix.Products.Deved.Ui.Message;
using BrileRix.Xmlaccess;
using Xunit;

namespace BrileRix.Tests.Deved
{
    /// <summary>
    /// The console's jobs through its model, against an agent web application: discovering the
    /// deployment and its services, managing a service, its metrics, its logged messages, sending a
    /// test message, and the faults on the way.
    /// </summary>
    public class ConsoleTests : IClassFixture<ConsoleFixture>
    {
        /// <summary>
        /// Shared by the whole class through IClassFixture, so its agent and the factory's static
        /// container outlive each single test.
        /// </summary>
        private readonly ConsoleFixture Fixture;

        public ConsoleTests(ConsoleFixture fixture)
        {
            Fixture = fixture;
        }

        /// <summary>
        /// Discover resets the factory first, so every call starts from a new container; the server
        /// software string is one that the fixture's container accepts.
        /// </summary>
        private KomWebService Echo()
        {
            KomContainer container = Fixture.Discover("Cassini/test");
            return container.GetDeployment("agent").GetWebService("Echo");
        }

        /// <summary>
        /// Reaches GetOperation through the implementation class that the discovered service is
        /// cast to, then casts the result to the model's operation type.
        /// </summary>
        private static KomOperation Op(KomWebService ws, string name)
        {
            return (KomOperation) ((BrileRix.Metadata.Impl.WebServiceImpl) ws).GetOperation(name);
        }

        /// <summary>
        /// The text is placed into the body unescaped, so callers pass plain words without markup
        /// characters.
        /// </summary>
        private string CallEcho(string text)
        {
            return Fixture.Agent.Soap(Fixture.Agent.BaseUrl + "/Echo.asmx",
                "<echo xmlns=\"urn:test:echo\"><text>" + text + "</text></echo>", "urn:test:echo/echo");
        }

        /// <summary>
        /// Adds up one integer attribute over every value element of a samples document; for
        /// example, values with count 2 and 1 give 3, and a document without values gives 0. A
        /// value element that lacks the attribute makes int.Parse throw.
        /// </summary>
        private static int Sum(string samples, string attribute)
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(samples);
            int sum = 0;
            foreach (XmlElement value in doc.GetElementsByTagName("value"))
            {
                sum += int.Parse(value.GetAttribute(attribute));
            }
            return sum;
        }

        [Fact]
        public void DiscoversTheDeploymentAndItsServices()
        {
            KomContainer container = Fixture.Discover("Cassini/test");
            Assert.IsType<BrileRix.Products.Deved.Model.Impl.Cassini.CassiniContainer>(container);
            KomDeployment deployment = container.GetDeployment("agent");
            Assert.False(deployment.IsActive());
            KomWebService echo = deployment.GetWebService("Echo");
            Assert.NotNull(echo);
            Assert.False(echo.IsManaged());
            Assert.NotNull(Op(echo, "echo"));
            Assert.NotNull(Op(echo, "shout"));
        }

        [Fact]
        public void ContainerIsChosenByTheServerSoftware()
        {
            // A server software string that no container handles makes discovery throw instead of
            // returning a container.
            Assert.Throws<KomDiscoveryException>(() => Fixture.Discover("nginx/1.22.1"));
        }

        [Fact]
        public void TheSimpleContainerReadsATestModel()
        {
            KomContainerFactory.ResetContainer();
            // The flag is static, so the finally block clears it and resets the container before
            // the other tests run.
            KomContainerFactory.DEBUG_USE_SIMPLE_CONTAINER = true;
            try
            {
                KomContainerFactory.SetSimpleContainerModelFile(System.IO.Path.Combine(Fixture.AppRoot, "webtestmodels/model1.xml"));
                // No container info is passed here; the model file set above supplies the
                // deployments and services.
                KomContainer container = KomContainerFactory.Create(null);
                Assert.True(container.GetDeployment("shop").IsActive());
                Assert.False(container.GetDeployment("bank").IsActive());
                KomWebService orders = container.GetDeployment("shop").GetWebService("Orders");
                Assert.True(orders.IsManaged());
                // The test model's agent makes up one sample a minute for the last hour.
                XmlDocument samples = new XmlDocument();
                samples.LoadXml(orders.GetMetrics(KomMetrics_Constants.MINUTES_BUFFER).GetSamples(0));
                Assert.Equal(60, samples.GetElementsByTagName("value").Count);
            }
            finally
            {
                KomContainerFactory.DEBUG_USE_SIMPLE_CONTAINER = false;
                KomContainerFactory.ResetContainer();
            }
        }

        [Fact]
        public void ManagingAServiceConfiguresTheAgentAndUnmanagingRemovesIt()
        {
            KomWebService echo = Echo();
            echo.SetManaged(true);
            Assert.True(echo.IsManaged());
            Assert.True(echo.GetDeployment().IsActive());
            // Managing the service must also leave the deployment's configuration check passing.
            Assert.True(((KomDeploymentBase) echo.GetDeployment()).CheckConfiguration());
            Assert.Equal(KomLog_Constants.LOG_LEVEL_ALL, echo.GetLog().GetLevel());
            // The selector's Discover rebuilds the deployment: it stays active and reads the state back from the agent.
            KomContainerFactory.GetContainer().Discover();
            Assert.True(KomContainerFactory.GetContainer().GetDeployment("agent").GetWebService("Echo").IsManaged());
            // Fetches the agent's configuration for the service's target namespace; the traffic
            // log's name in it shows that managing wrote to the agent.
            Assert.Contains("EchoTrafficLog", Fixture.Agent.Management("<ap:getConfiguration xmlns:ap=\"" + AgentNS.AgentHost.AMF
                + "\" targetNamespace=\"urn:com.brilerix.products.deved:service:Echo\"/>"));

            echo.SetManaged(false);
            Assert.False(echo.IsManaged());
            // Asks the agent itself rather than the model, so the model's answer above is
            // confirmed on the agent's side.
            Assert.False(((KomDeploymentBase) echo.GetDeployment()).GetAgent().GetManaged("Echo"));
            echo.GetDeployment().SetActive(false);
            // After the deployment is deactivated, a new discovery must read it back as inactive.
            KomContainerFactory.GetContainer().Discover();
            Assert.False(KomContainerFactory.GetContainer().GetDeployment("agent").IsActive());
        }

        [Fact]
        public void MetricsAndLoggedMessagesShowTheTrafficThroughTheAgent()
        {
            KomWebService echo = Echo();
            echo.SetManaged(true);
            // Other tests send through the same agent: counts are taken before and after.
            string samplesBefore = echo.GetMetrics(KomMetrics_Constants.MINUTES_BUFFER).GetSamples(0);
            // No call below goes to shout, so its count must stay the same while the service's
            // total rises.
            int shoutBefore = Sum(Op(echo, "shout").GetMetrics(KomMetrics_Constants.MINUTES_BUFFER).GetSamples(0), "count");
            // Taken before the first call; the log queries below start here, so exchanges from
            // earlier tests are left out.
            long start = BrileRix.Framework.Lang.JSystem.CurrentTimeMillis();
            Assert.Contains("echo: first", CallEcho("first"));
            Assert.Contains("echo: second", CallEcho("second"));
            // A header the service does not understand makes the call fault.
            DocumentInstance faulting = DocumentInstanceFactory.Create("<soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\"><soap:Header>"
                + "<x soap:mustUnderstand=\"1\" xmlns=\"urn:x\"/></soap:Header><soap:Body><echo xmlns=\"urn:test:echo\"><text>third</text></echo></soap:Body></soap:Envelope>", false);
            // Goes through the model's operation instead of the fixture helper; the fault arrives
            // as the content document, whose DOM is searched for the fault code.
            Assert.Contains("MustUnderstand", Op(echo, "echo").SendMessage(new JUri(Fixture.Agent.BaseUrl + "/Echo.asmx"), "urn:test:echo/echo", faulting)
                .GetContentDocument().GetDOM().OuterXml);

            string samples = echo.GetMetrics(KomMetrics_Constants.MINUTES_BUFFER).GetSamples(0);
            // Two good calls plus the faulting one: the count rises by 3 and the faults by 1.
            Assert.Equal(Sum(samplesBefore, "count") + 3, Sum(samples, "count"));
            Assert.Equal(Sum(samplesBefore, "faults") + 1, Sum(samples, "faults"));
            Assert.Equal(shoutBefore, Sum(Op(echo, "shout").GetMetrics(KomMetrics_Constants.MINUTES_BUFFER).GetSamples(0), "count"));
            // The cached message count must equal the summed count of the freshly read samples.
            Assert.Equal(Sum(samples, "count"), KomMetricsCacheAccessor.GetMessageCount(echo));

            // The messages tab: the default filter expression, run as a query against the history.
            KomQuery query = new ShowStatementExpressionEvaluator("last(true('AFTER'),300000)", JTimeZone.GetDefault()).CreateQuery(echo.GetLog());
            // Narrows the query to exchanges after this test's first call.
            query.SetStartTime(start);
            IJList exchanges = query.Execute().GetResults();
            Assert.Equal(3, exchanges.Size());
            string all = "";
            for (int i = 0; i < exchanges.Size(); i++)
            {
                KomExchange exchange = (KomExchange) exchanges.Get(i);
                // Joins the fault flag, request and response of every exchange, so the checks
                // below do not depend on the order of the results.
                all += exchange.IsFault() + exchange.GetKomRequest().GetDocumentElement().OuterXml + exchange.GetKomResponse().GetDocumentElement().OuterXml;
            }
            Assert.Contains("second", all);
            Assert.Contains("echo: first", all);
            // The text True comes from IsFault of the faulting exchange.
            Assert.Contains("True", all);
            // A filter on the response type, in any case, becomes a constraint the agent applies.
            KomQuery faults = new ShowStatementExpressionEvaluator("responseType() = 'fault'", JTimeZone.GetDefault()).CreateQuery(echo.GetLog());
            Assert.Contains("ap:equals", faults.ToString());
            faults.SetStartTime(start);
            // Of the three exchanges one faulted and two did not, so the fault and Valid filters
            // return 1 and 2; the capital in 'Valid' still matches.
            Assert.Equal(1, faults.Execute().GetResults().Size());
            KomQuery valid = new ShowStatementExpressionEvaluator("responseType() = 'Valid'", JTimeZone.GetDefault()).CreateQuery(echo.GetLog());
            valid.SetStartTime(start);
            Assert.Equal(2, valid.Execute().GetResults().Size());
            // A bound written number first filters as its mirror does.
            KomQuery slow = new ShowStatementExpressionEvaluator("100000 < responseTime()", JTimeZone.GetDefault()).CreateQuery(echo.GetLog());
            slow.SetStartTime(start);
            // With the bound 100000, none of the three local calls takes long enough to match.
            Assert.Equal(0, slow.Execute().GetResults().Size());
            // The manager's flushLog: the agent writes the history out.
            echo.GetLog().Flush();
        }

        [Fact]
        public void ALastDurationWithADecimalPointIsRead()
        {
            // The decimal duration is accepted, and the window from start to end is still 300000
            // milliseconds.
            ShowStatementExpressionEvaluator last = new ShowStatementExpressionEvaluator("last(true('AFTER'),300000.0)", JTimeZone.GetDefault());
            Assert.Equal(300000L, last.GetEndDate().GetTime() - last.GetStartDate().GetTime());
        }

        [Fact]
        public void SendsATestMessageThroughTheAgent()
        {
            KomWebService echo = Echo();
            echo.SetManaged(true);
            long start = BrileRix.Framework.Lang.JSystem.CurrentTimeMillis();
            DocumentInstance request = DocumentInstanceFactory.Create("<soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\"><soap:Body>"
                + "<echo xmlns=\"urn:test:echo\"><text>from the console</text></echo></soap:Body></soap:Envelope>", false);
            string answer = Op(echo, "echo").SendMessage(new JUri(Fixture.Agent.BaseUrl + "/Echo.asmx"), "urn:test:echo/echo", request)
                .GetContentDocument().GetDOM().OuterXml;
            Assert.Contains("echo: from the console", answer);
            KomQuery sent = echo.GetLog().CreateQuery();
            // Only the one message sent since start is counted.
            sent.SetStartTime(start);
            Assert.Equal(1, sent.Execute().GetResults().Size());

            // A fault comes back as the answer, not as an exception.
            DocumentInstance bad = DocumentInstanceFactory.Create("<soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\"><soap:Body>"
                + "<nothing xmlns=\"urn:test:echo\"/></soap:Body></soap:Envelope>", false);
            // The body and the SOAPAction name an operation that the service lacks, and the reply
            // is a fault document.
            string fault = Op(echo, "echo").SendMessage(new JUri(Fixture.Agent.BaseUrl + "/Echo.asmx"), "urn:test:echo/nothing", bad)
                .GetContentDocument().GetDOM().OuterXml;
            Assert.Contains("Fault", fault);
        }

        [Fact]
        public void AgentFaultsAndUnreachableAgentsAreReported()
        {
            KomWebService echo = Echo();
            echo.SetManaged(true);
            // Managing and then unmanaging removes the service's history log from the agent, so
            // the query below has nothing to read.
            echo.SetManaged(false);
            // The history log of an unmanaged service is unknown to the agent.
            KomQueryException unknown = Assert.Throws<KomQueryException>(() => echo.GetLog().CreateQuery().Execute());
            Assert.Contains("Unknown log", unknown.Message);

            // Nothing is expected to listen on loopback port 1, so the call fails with the agent
            // exception.
            KomAgentImpl nowhere = new KomAgentImpl("http://127.0.0.1:1");
            Assert.Throws<KomAgentException>(() => nowhere.GetConfiguration(KomAgentImpl.DEFINITION_CONFIG_NS));
            // A fault other than the agent's "not configured" (here a web service's own) is an error too.
            KomAgentImpl notAnAgent = new KomAgentImpl(Fixture.Agent.BaseUrl + "/Echo.asmx?to=");
            // This URL points at the Echo service, whose reply is not an agent's, and that also
            // raises KomAgentException.
            Assert.Throws<KomAgentException>(() => notAnAgent.GetConfiguration(KomAgentImpl.DEFINITION_CONFIG_NS));
            // GetSampleWidth rejects this argument with ArgumentException.
            Assert.Throws<ArgumentException>(() => KomAgentImpl.GetSampleWidth(7));
        }
    }
}
