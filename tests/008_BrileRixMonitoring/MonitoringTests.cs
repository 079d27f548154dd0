/*
 * Drives the agent's monitoring facility end to end through its management interface. Each test
 * puts an Echo web service configuration whose actions update instruments, record snapshots or
 * ping, sends echo calls through the agent, and then reads the results back with showInstruments,
 * listInstruments or a buffer fetch. One fixture gives all tests of the class a single agent host,
 * so every test that configures the agent uses its own namespace to keep its instruments apart.
 * Two tests drive SnapshotBufferHandler directly to check how records and reader marks are ordered
 * by time.
 */
using System;
using System.Text.RegularExpressions;
using BrileRix.Framework.Lang;
using BrileRix.Framework.Util;
using BrileRix.Monitoring;
using BrileRix.Xmlaccess.Xml;
using BrileRix.Tests.AgentNS;
using BrileRix.Tests.Wsutility;
using Xunit;
using Assert = Xunit.Assert;

namespace BrileRix.Tests.Monitoring
{
    /// <summary>One in-server agent web application for the monitoring tests, on its own ports.</summary>
    public class MonitoringHostFixture : IDisposable
    {
        /// <summary>
        /// The one agent host shared by every test in MonitoringTests; it is created with the
        /// fixture and lives until the fixture is disposed.
        /// </summary>
        public readonly AgentHost Host = new AgentHost("inServer", "8306", "9306");

        /// <summary>
        /// xUnit calls this once, after the last test of the class, which shuts down the shared
        /// host.
        /// </summary>
        public void Dispose()
        {
            Host.Dispose();
        }
    }

    /// <summary>
    /// The monitoring facility in the running agent: an ap:instruments configuration, actions that
    /// update instruments and record them into a snapshot buffer as messages pass, and the
    /// management operations that read and set the counted values.
    /// </summary>
    public class MonitoringTests : IClassFixture<MonitoringHostFixture>
    {
        /// <summary>
        /// The ap namespace put on every management request and on the agent's own instruments,
        /// such as ManagementURL.
        /// </summary>
        private const string AMF = AgentHost.AMF;
        private readonly AgentHost Host;

        public MonitoringTests(MonitoringHostFixture fixture)
        {
            Host = fixture.Host;
        }

        /// <summary>
        /// The first putConfiguration registers Echo from the host's WSDL and must succeed. The
        /// second builds a service configuration in namespace ns with prefix m bound to ns, so
        /// actions name instruments as "m:name". The buffers text is spliced in raw after
        /// ap:instruments and carries snapshot buffers or threshold sets. Its response is returned
        /// unchecked, so callers can assert either success or the listed errors.
        /// </summary>
        private string Configure(string ns, string instruments, string input, string output, string buffers = "")
        {
            Assert.Contains("configurationOkay", Host.Management(
                "<ap:putConfiguration xmlns:ap=\"" + AMF + "\" ignoreVersion=\"true\"><ap:webServiceRegistrations targetNamespace=\"urn:test:regs\" version=\"1\">"
                + "<ap:webServiceRegistration name=\"Echo\"><ap:wsdlSource wsdl=\"" + Host.BaseUrl + "/Echo.asmx?wsdl\"/></ap:webServiceRegistration>"
                + "</ap:webServiceRegistrations></ap:putConfiguration>"));
            return Host.Management(
                "<ap:putConfiguration xmlns:ap=\"" + AMF + "\" ignoreVersion=\"true\"><ap:webServiceConfiguration targetNamespace=\"" + ns + "\" version=\"1\""
                + " webServiceName=\"reg:Echo\" xmlns:reg=\"urn:test:regs\" xmlns:m=\"" + ns + "\"><ap:import targetNamespace=\"urn:test:regs\"/>"
                + "<ap:instruments>" + instruments + "</ap:instruments>" + buffers
                + "<ap:operationEvents><ap:operation name=\"echo\"><ap:input>" + input + "</ap:input><ap:output>" + output + "</ap:output>"
                + "</ap:operation></ap:operationEvents></ap:webServiceConfiguration></ap:putConfiguration>");
        }

        /// <summary>
        /// Each call passes through the configured input and output actions of the echo operation.
        /// The text is concatenated into XML without escaping, so callers pass plain words.
        /// </summary>
        private void Echo(string text)
        {
            Assert.Contains("echo: " + text, Host.Soap(Host.BaseUrl + "/Echo.asmx",
                "<echo xmlns=\"urn:test:echo\"><text>" + text + "</text></echo>", "urn:test:echo/echo"));
        }

        /// <summary>
        /// Binds m to ns so the instrument is named "m:name". Passing AMF as ns reads the agent's
        /// own instruments.
        /// </summary>
        private string Show(string ns, string name)
        {
            return Host.Management("<ap:showInstruments xmlns:ap=\"" + AMF + "\" xmlns:m=\"" + ns + "\"><ap:instrument name=\"m:" + name + "\"/></ap:showInstruments>");
        }

        /// <summary>
        /// Input actions increment m:calls and feed m:size the length of the request's text
        /// element. For "one" (3) and "three" (5) the average is 4 and the deviation is 1, since
        /// each value lies 1 from the mean.
        /// </summary>
        [Fact]
        public void ConfiguredInstrumentsCountPassingMessages()
        {
            string ns = "urn:test:mon:count";
            string put = Configure(ns,
                "<ap:instrument instrumentName=\"calls\" type=\"counter\"><ap:description>Echo calls</ap:description></ap:instrument>"
                + "<ap:instrument instrumentName=\"size\" type=\"average\"><ap:description>Text length</ap:description></ap:instrument>",
                "<ap:updateInstrument instrumentName=\"m:calls\"><ap:methodCall methodName=\"increment\"/></ap:updateInstrument>"
                + "<ap:updateInstrument instrumentName=\"m:size\"><ap:methodCall methodName=\"process\"><ap:methodParameter>"
                + "<ap:xpath pattern=\"string-length(!request//*[local-name()='text'])\"/></ap:methodParameter></ap:methodCall></ap:updateInstrument>",
                "");
            Assert.Contains("configurationOkay", put);

            Echo("one");
            Echo("three");
            Assert.Contains("<count>2</count>", Show(ns, "calls"));
            string size = Show(ns, "size");
            Assert.Contains("<average>4</average>", size);
            Assert.Contains("<deviation>1</deviation>", size);

            string list = Host.Management("<ap:listInstruments xmlns:ap=\"" + AMF + "\"/>");
            // The agent picks its own prefix for ns, so the backreference \1 requires the name to
            // use whatever prefix the xmlns attribute declared. Configured instruments carry the
            // keyword "user".
            Assert.Matches(new Regex("xmlns:(\\w+)=\"" + ns + "\" name=\"\\1:calls\" type=\"counter\" keywords=\"user\""), list);
            // With no kind filter, the list also holds the agent's own instruments, such as
            // InstrumentInstanceCount.
            Assert.Contains("InstrumentInstanceCount", list);
            string types = Host.Management("<ap:listInstrumentTypes xmlns:ap=\"" + AMF + "\"/>");
            Assert.Contains("counter", types);
            Assert.Contains("average", types);
        }

        [Fact]
        public void InstrumentUpdatesArePublishedToSubscribers()
        {
            string ns = "urn:test:mon:publish";
            Assert.Contains("configurationOkay", Configure(ns, "<ap:instrument instrumentName=\"calls\" type=\"counter\"/>",
                "<ap:updateInstrument instrumentName=\"m:calls\"><ap:methodCall methodName=\"increment\"/></ap:updateInstrument>", ""));
            // The stub service stands in as the subscriber endpoint and answers every notification
            // with status 200 and an empty SOAP envelope.
            using (QuoteService subscriber = new QuoteService(200, "text/xml; charset=utf-8", "<soap:Envelope xmlns:soap=\"" + QuoteService.SOAP_ENV + "\"><soap:Body/></soap:Envelope>"))
            {
                // Subscribes the stub to the instrumentUpdates domain for m:calls only. The echo
                // below then must deliver a valueChange carrying the new count.
                Assert.Contains("status=\"changed\"", Host.Management("<ap:subscribe xmlns:ap=\"" + AMF + "\" xmlns:m=\"" + ns + "\">"
                    + "<ap:subscriber><ap:httpEndpoint><ap:uri>" + subscriber.Url + "</ap:uri></ap:httpEndpoint></ap:subscriber>"
                    + "<ap:domainList><ap:domain><ap:name>urn:brilerix.com/amf/publishers/instrumentUpdates</ap:name>"
                    + "<ap:sourceList><ap:source>m:calls</ap:source></ap:sourceList></ap:domain></ap:domainList></ap:subscribe>"));
                Echo("published");
                Assert.Contains("<ap:valueChange", subscriber.ReceivedBody);
                // Only one echo has passed in this namespace, so the new value's count is 1.
                Assert.Matches(new Regex("<ap:new><(\\w+):calls xmlns:\\1=\"" + ns + "\"[^>]*><count>1</count>"), subscriber.ReceivedBody);
            }
        }

        [Fact]
        public void SetInstrumentsChangesAValueAndRefusesUnknownNames()
        {
            string ns = "urn:test:mon:set";
            Assert.Contains("configurationOkay", Configure(ns, "<ap:instrument instrumentName=\"level\" type=\"counter\"/>", "", ""));
            // Sets count 7 against a maxLimit of 5. The instrument then shows the aboveMaximum
            // alarm state, which shows that the limits are checked against the set value.
            string set = Host.Management("<ap:setInstruments xmlns:ap=\"" + AMF + "\" xmlns:m=\"" + ns + "\"><ap:instrumentValue name=\"m:level\">"
                + "<m:level ap:type=\"counter\" ap:state=\"normal\"><count>7</count><initialValue/><maxLimit>5</maxLimit><maximum>7</maximum>"
                + "<minLimit>0</minLimit><minimum>0</minimum></m:level></ap:instrumentValue></ap:setInstruments>");
            Assert.Contains("setInstrumentOkay", set);
            string shown = Show(ns, "level");
            Assert.Contains("<count>7</count>", shown);
            Assert.Contains("ap:alarmStates=\"aboveMaximum\"", shown);

            // The body's ap:type must match the instrument's configured type; average against a
            // counter is refused with a client fault.
            string wrongType = Host.Management("<ap:setInstruments xmlns:ap=\"" + AMF + "\" xmlns:m=\"" + ns + "\"><ap:instrumentValue name=\"m:level\">"
                + "<m:level ap:type=\"average\"/></ap:instrumentValue></ap:setInstruments>");
            Assert.Contains("Client.setInstrumentsFault", wrongType);
            string unknown = Host.Management("<ap:setInstruments xmlns:ap=\"" + AMF + "\" xmlns:m=\"" + ns + "\"><ap:instrumentValue name=\"m:nothing\"/></ap:setInstruments>");
            Assert.Contains("Client.setInstrumentsFault", unknown);
            // Showing an unknown name answers with state "nonexistent" instead of a fault, unlike
            // setInstruments above.
            Assert.Contains("state=\"nonexistent\"", Show(ns, "nothing"));
            Assert.Contains("Client.listInstrumentsFault", Host.Management("<ap:listInstruments xmlns:ap=\"" + AMF + "\" kind=\"bogus\"/>"));
        }

        [Fact]
        public void IndexValueSettingsStayWithTheirIndexValue()
        {
            string ns = "urn:test:mon:indexed";
            // Index value Zoe gets its own description and an initialValue of 100, while Bob takes
            // the counter's default of 0. The instrument-level description "per name" follows the
            // index values.
            Assert.Contains("configurationOkay", Configure(ns, "<ap:instrument instrumentName=\"perWho\" type=\"counter\"><ap:index name=\"who\"/>"
                + "<ap:indexValues><ap:indexValue name=\"who\" value=\"Zoe\"/><ap:description>Zoe only</ap:description>"
                + "<ap:configuredValue name=\"initialValue\">100</ap:configuredValue></ap:indexValues>"
                + "<ap:indexValues><ap:indexValue name=\"who\" value=\"Bob\"/></ap:indexValues><ap:description>per name</ap:description></ap:instrument>", "", ""));
            string shown = Show(ns, "perWho");
            Assert.Matches("who=\"Zoe\">\\s*<count>100</count>", shown);
            Assert.Matches("who=\"Bob\">\\s*<count>0</count>", shown);

            // The kind filter holds for indexed instruments too.
            string users = Host.Management("<ap:listInstruments xmlns:ap=\"" + AMF + "\" kind=\"user\"/>");
            // A listing shows the instrument-level description, not Zoe's, and with kind="user"
            // the agent's own instruments are left out.
            Assert.Matches("perWho\"[^>]*>\\s*<ap:index name=\"who\"></ap:index>\\s*<ap:description>per name</ap:description>", users);
            Assert.DoesNotContain("InstrumentInstanceCount", users);
            Assert.DoesNotContain(ns, Host.Management("<ap:listInstruments xmlns:ap=\"" + AMF + "\" kind=\"facility\"/>"));

            // Two instrumentValue elements of one name both apply.
            string values = "<count>{1}</count><initialValue/><maxLimit>1000</maxLimit><maximum>{1}</maximum><minLimit>0</minLimit><minimum>0</minimum>";
            // {0} fills the who attribute and {1} fills both count and maximum. Zoe gets 50 and
            // Bob 60 in one request, and each must land on its own index value.
            string set = "<ap:instrumentValue name=\"m:perWho\"><m:perWho ap:type=\"counter\" ap:state=\"normal\" who=\"{0}\">" + values + "</m:perWho></ap:instrumentValue>";
            Assert.Contains("setInstrumentOkay", Host.Management("<ap:setInstruments xmlns:ap=\"" + AMF + "\" xmlns:m=\"" + ns + "\">"
                + string.Format(set, "Zoe", 50) + string.Format(set, "Bob", 60) + "</ap:setInstruments>"));
            shown = Show(ns, "perWho");
            Assert.Matches("who=\"Zoe\">\\s*<count>50</count>", shown);
            Assert.Matches("who=\"Bob\">\\s*<count>60</count>", shown);
        }

        [Fact]
        public void AnIndexedInstrumentIsConfiguredAgainWithAnEmptyIndexValues()
        {
            string ns = "urn:test:mon:emptyValues";
            // The {0} placeholder takes the ap:indexValue elements, so the second configuration
            // repeats the instrument with an empty indexValues.
            string instrument = "<ap:instrument instrumentName=\"perWho\" type=\"counter\"><ap:index name=\"who\"/><ap:indexValues>{0}</ap:indexValues></ap:instrument>";
            Assert.Contains("configurationOkay", Configure(ns, string.Format(instrument, "<ap:indexValue name=\"who\" value=\"Zoe\"/>"), "", ""));
            Assert.Contains("configurationOkay", Configure(ns, string.Format(instrument, ""), "", ""));
            // After the second configuration, the Zoe member made by the first is still shown.
            Assert.Contains("who=\"Zoe\"", Show(ns, "perWho"));
        }

        [Fact]
        public void RecordValueFillsTheSnapshotBufferThatFetchReads()
        {
            string ns = "urn:test:mon:buffer";
            // Each echo increments m:hits on input, and the output records it into m:history with
            // reset="true". Trace: the first echo takes hits to 1, records 1 and resets it. The
            // second echo takes it to 1 again and records 1, so the buffer holds two records of 1.
            Assert.Contains("configurationOkay", Configure(ns,
                "<ap:instrument instrumentName=\"hits\" type=\"counter\"/>",
                "<ap:updateInstrument instrumentName=\"m:hits\"><ap:methodCall methodName=\"increment\"/></ap:updateInstrument>",
                "<ap:recordValue snapshotBufferName=\"m:history\"><ap:instrument ref=\"m:hits\" reset=\"true\"/></ap:recordValue>",
                "<ap:snapshotBuffer name=\"history\"><ap:expirationPeriod>0:1:0:0</ap:expirationPeriod></ap:snapshotBuffer>"));

            Echo("first");
            Echo("second");
            string fetched = Host.Management("<ap:fetchFromSnapshotBuffer xmlns:ap=\"" + AMF + "\" xmlns:m=\"" + ns + "\" name=\"m:history\"/>");
            // Each record holds the count of the moment, and the reset flag starts every record at 1.
            Assert.Equal(2, Regex.Matches(fetched, "<count>1</count>").Count);
            // Fetching a buffer that was never configured is a client fault.
            Assert.Contains("Client.fetchFromSnapshotBufferFault", Host.Management("<ap:fetchFromSnapshotBuffer xmlns:ap=\"" + AMF + "\" name=\"nothing\"/>"));
        }

        [Fact]
        public void ARecordWithTheTimeOfAMiddleRecordIsKept()
        {
            // Five records at one-second steps, then a sixth stamped the same as the third. A
            // count of 6 shows an equal time stamp neither replaces nor drops an entry.
            SnapshotBufferHandler buffer = new SnapshotBufferHandler(new QName(null, "history"), 3600000);
            long now = JSystem.CurrentTimeMillis();
            for (int i = 0; i < 5; i++)
            {
                buffer.RecordToBuffer("<r" + i + "/>", now + i * 1000);
            }
            buffer.RecordToBuffer("<again/>", now + 2000);
            Assert.Equal(6, buffer.GetEntryCount());
        }

        /// <summary>
        /// Builds an update that calls method with one XPath parameter. The pattern sits inside a
        /// double-quoted attribute, so XPath literals must use single quotes.
        /// </summary>
        private static string Update(string instrument, string method, string xpath)
        {
            return "<ap:updateInstrument instrumentName=\"m:" + instrument + "\"><ap:methodCall methodName=\"" + method + "\"><ap:methodParameter>"
                + "<ap:xpath pattern=\"" + xpath + "\"/></ap:methodParameter></ap:methodCall></ap:updateInstrument>";
        }

        [Fact]
        public void XPathFunctionsReadInstrumentsAndSnapshotBuffers()
        {
            string ns = "urn:test:mon:xpath";
            // Input increments hits and adds its count to seen, so three echoes give 1+2+3 = 6.
            // The output records hits into m:history without reset and stores reader "reader"'s
            // fetch result as text in m:records.
            Assert.Contains("configurationOkay", Configure(ns,
                "<ap:instrument instrumentName=\"hits\" type=\"counter\"/><ap:instrument instrumentName=\"seen\" type=\"total\"/>"
                + "<ap:instrument instrumentName=\"changed\" type=\"condition\"/><ap:instrument instrumentName=\"records\" type=\"text\"/>",
                "<ap:updateInstrument instrumentName=\"m:hits\"><ap:methodCall methodName=\"increment\"/></ap:updateInstrument>"
                + Update("seen", "add", "ap:getInstrument('m:hits')/count")
                + Update("changed", "set", "ap:hasSnapshotBufferChanged('m:history','reader')"),
                "<ap:recordValue snapshotBufferName=\"m:history\"><ap:instrument ref=\"m:hits\" reset=\"false\"/></ap:recordValue>"
                + Update("records", "set", "ap:fetchFromSnapshotBuffer('m:history','reader')"),
                "<ap:snapshotBuffer name=\"history\"><ap:expirationPeriod>0:1:0:0</ap:expirationPeriod></ap:snapshotBuffer>"));

            Echo("a");
            // The changed check runs in the input actions of the first echo, before anything has
            // been recorded, so it is false.
            Assert.Contains("<condition>false</condition>", Show(ns, "changed"));
            Echo("b");
            Echo("c");
            Assert.Contains("<total>6</total>", Show(ns, "seen"));
            Assert.Contains("<condition>true</condition>", Show(ns, "changed"));
            // Each fetch by the same reader gives only the records written since its last fetch.
            string records = Show(ns, "records");
            // The fetched records are XML stored as text, so showInstruments returns them escaped.
            // The last fetch holds hits=3 but not the earlier 2.
            Assert.Contains("&gt;3&lt;/count&gt;", records);
            Assert.DoesNotContain("&gt;2&lt;/count&gt;", records);
        }

        [Fact]
        public void OneReaderIdKeepsAMarkForEachBuffer()
        {
            string ns = "urn:test:mon:marks";
            // {0} names the buffer. The same template makes buffers one and two, and hits is
            // recorded into both on output.
            string record = "<ap:recordValue snapshotBufferName=\"m:{0}\"><ap:instrument ref=\"m:hits\" reset=\"false\"/></ap:recordValue>";
            string buffer = "<ap:snapshotBuffer name=\"{0}\"><ap:expirationPeriod>0:1:0:0</ap:expirationPeriod></ap:snapshotBuffer>";
            // Both XPath functions use the same reader id "id" on two buffers. If the id kept a
            // single mark, fetching m:two first would leave m:one's record behind the mark and
            // drop it from the concat.
            Assert.Contains("configurationOkay", Configure(ns,
                "<ap:instrument instrumentName=\"hits\" type=\"counter\"/><ap:instrument instrumentName=\"changed\" type=\"condition\"/>"
                + "<ap:instrument instrumentName=\"records\" type=\"text\"/>",
                "<ap:updateInstrument instrumentName=\"m:hits\"><ap:methodCall methodName=\"increment\"/></ap:updateInstrument>",
                string.Format(record, "one") + string.Format(record, "two")
                + Update("changed", "set", "ap:hasSnapshotBufferChanged('m:two','id') and ap:hasSnapshotBufferChanged('m:one','id')")
                + Update("records", "set", "concat(ap:fetchFromSnapshotBuffer('m:two','id'), ap:fetchFromSnapshotBuffer('m:one','id'))"),
                string.Format(buffer, "one") + string.Format(buffer, "two")));

            Echo("a");
            Assert.Contains("<condition>true</condition>", Show(ns, "changed"));
            string records = Show(ns, "records");
            Assert.Contains("name=\"m:two\"", records);
            Assert.Contains("name=\"m:one\"", records);
        }

        [Fact]
        public void AFetchMovesTheReadersMarkToTheNewestRecordItReturned()
        {
            // Drives the handler directly with explicit time stamps so the mark's position can be
            // checked without a running agent.
            SnapshotBufferHandler buffer = new SnapshotBufferHandler(new QName("urn:test:mon:mark", "b"), 3600000);
            long now = JSystem.CurrentTimeMillis();
            buffer.RecordToBuffer("<first/>", now);
            // The same JTimestamp is given as the first fetch's time and then as the second
            // fetch's mark. The test expects the first fetch to move it to the newest record
            // returned (now), not to leave it at now+1000.
            JTimestamp mark = new JTimestamp(now + 1000);
            Assert.Contains("<first/>", buffer.FetchFromBuffer(null, mark));
            // Stamped after the record returned but before the fetch's own clock reading.
            buffer.RecordToBuffer("<second/>", now + 500);
            // If the mark still held now+1000, the record stamped now+500 would be skipped.
            // Returning it shows the mark was moved back to now.
            string next = buffer.FetchFromBuffer(mark, new JTimestamp(now + 2000));
            Assert.Contains("<second/>", next);
            Assert.DoesNotContain("<first/>", next);
        }

        [Fact]
        public void ValueChangesAndThresholdCrossingsRunTheirActions()
        {
            string ns = "urn:test:mon:react";
            string increment = "<ap:methodCall methodName=\"increment\"/>";
            // hits has a valueChangeAction that increments changes, and a threshold mapping puts
            // busy at 1.5 with a crossing action that increments crossings. The threshold XML goes
            // through Configure's buffers parameter. Trace: hits goes 1, 2, 3, so there are three
            // changes, and only the step from 1 to 2 crosses 1.5, so there is one crossing.
            Assert.Contains("configurationOkay", Configure(ns,
                "<ap:instrument instrumentName=\"hits\" type=\"counter\"><ap:valueChangeAction>"
                + "<ap:updateInstrument instrumentName=\"m:changes\">" + increment + "</ap:updateInstrument></ap:valueChangeAction></ap:instrument>"
                + "<ap:instrument instrumentName=\"changes\" type=\"counter\"/><ap:instrument instrumentName=\"crossings\" type=\"counter\"/>",
                "<ap:updateInstrument instrumentName=\"m:hits\">" + increment + "</ap:updateInstrument>", "",
                "<ap:instrumentThresholdSet name=\"load\"><ap:threshold name=\"busy\"/></ap:instrumentThresholdSet>"
                + "<ap:instrumentThresholdMapping name=\"hitsLoad\" instrumentName=\"m:hits\" thresholdSet=\"m:load\">"
                + "<ap:values><ap:threshold name=\"busy\" value=\"1.5\"/></ap:values><ap:thresholdCrossingAction>"
                + "<ap:updateInstrument instrumentName=\"m:crossings\">" + increment + "</ap:updateInstrument></ap:thresholdCrossingAction>"
                + "</ap:instrumentThresholdMapping>"));

            Echo("a");
            Echo("b");
            Echo("c");
            Assert.Contains("<count>3</count>", Show(ns, "changes"));
            Assert.Contains("<count>1</count>", Show(ns, "crossings"));
        }

        [Fact]
        public void ThresholdValuesWithIndicesInAnotherOrderGoToTheirMember()
        {
            string ns = "urn:test:mon:order";
            // The mapping lists index b before a. Only one count shown means the values were
            // matched to the existing member a=1, b=2 by name, not by position.
            Assert.Contains("configurationOkay", Configure(ns,
                "<ap:instrument instrumentName=\"perPair\" type=\"counter\"><ap:index name=\"a\"/><ap:index name=\"b\"/>"
                + "<ap:indexValues><ap:indexValue name=\"a\" value=\"1\"/><ap:indexValue name=\"b\" value=\"2\"/></ap:indexValues></ap:instrument>", "", "",
                "<ap:instrumentThresholdSet name=\"load\"><ap:threshold name=\"busy\"/></ap:instrumentThresholdSet>"
                + "<ap:instrumentThresholdMapping name=\"pairLoad\" instrumentName=\"m:perPair\" thresholdSet=\"m:load\"><ap:values>"
                + "<ap:index name=\"b\" value=\"2\"/><ap:index name=\"a\" value=\"1\"/><ap:threshold name=\"busy\" value=\"1.5\"/>"
                + "</ap:values></ap:instrumentThresholdMapping>"));
            // The values name the one member a=1, b=2; no second member is made for them.
            Assert.Equal(1, Regex.Matches(Show(ns, "perPair"), "<count>").Count);
        }

        [Fact]
        public void ManagementUrlInstrumentShowsTheAgentsUrl()
        {
            string ns = "urn:test:mon:url";
            // ManagementURL is one of the agent's own instruments in the ap namespace. Each echo
            // copies its value into the text instrument m:url through getInstrument.
            Assert.Contains("configurationOkay", Configure(ns, "<ap:instrument instrumentName=\"url\" type=\"text\"/>",
                Update("url", "set", "ap:getInstrument('ap:ManagementURL')"), ""));
            Assert.Contains("<text>" + Host.ManagementUrl + "</text>", Show(AMF, "ManagementURL"));
            Echo("a");
            Assert.Contains("<text>" + Host.ManagementUrl + "</text>", Show(ns, "url"));
        }

        [Fact]
        public void PingReportsTheServicesThatAnswer()
        {
            string ns = "urn:test:mon:ping";
            // The ping targets every service with a port test and reports into m:up, and it runs
            // in the input actions of each echo. Two echoes give two successful pings.
            Assert.Contains("configurationOkay", Configure(ns,
                "<ap:instrument instrumentName=\"up\" type=\"counter\"/>",
                "<ap:ping><ap:target webServiceName=\"*\"/><ap:availabilityTest type=\"pingPort\"/><ap:statusReporting instrumentName=\"m:up\"/></ap:ping>", ""));
            Echo("a");
            Echo("b");
            // Every successful ping adds the default success value 1.
            Assert.Contains("<count>2</count>", Show(ns, "up"));

            // A message test records the fixed result of a service the agent manages itself.
            Assert.Contains("configurationOkay", Configure(ns + ":message", "<ap:instrument instrumentName=\"up\" type=\"counter\"/>",
                "<ap:ping><ap:target webServiceName=\"*\"/><ap:availabilityTest type=\"message\"><ap:message>&lt;x/&gt;</ap:message></ap:availabilityTest>"
                + "<ap:statusReporting instrumentName=\"m:up\"/></ap:ping>", ""));
            Echo("c");
            Assert.Contains("<count>1</count>", Show(ns + ":message", "up"));
        }

        [Fact]
        public void BadInstrumentDefinitionsAreConfigurationErrors()
        {
            // One configuration holds four faults: an unknown type, a duplicate name y, an update
            // of an undefined m:none, and a ping with statusReporting but no availability test.
            // The response must reject it and report every one of them.
            string put = Configure("urn:test:mon:bad",
                "<ap:instrument instrumentName=\"x\" type=\"thermometer\"/><ap:instrument instrumentName=\"y\" type=\"counter\"/><ap:instrument instrumentName=\"y\" type=\"counter\"/>",
                "<ap:updateInstrument instrumentName=\"m:none\"><ap:methodCall methodName=\"increment\"/></ap:updateInstrument>"
                + "<ap:ping><ap:target webServiceName=\"*\"/><ap:statusReporting instrumentName=\"m:y\"/></ap:ping>", "");
            Assert.DoesNotContain("configurationOkay", put);
            Assert.Contains("unknown type thermometer", put);
            Assert.Contains("Duplicate instrument y", put);
            Assert.Contains("There is no instrument", put);
            Assert.Contains("The element statusReporting does not belong to this ping layout", put);
        }
    }
}
