/*
 * Runs one agent application with the traffic tap module added to its web.config, then checks what
 * the tap records. TapAndAgentFixture rebuilds a private app directory under TapDir, copies
 * Echo.asmx into it, and derives web.config from the repository's agent config by string
 * replacement. It then starts an AgentHost on port 8200 serving that directory. The tests send
 * requests through that host, then read the tap's MessageLogs files or the agent's context logs
 * from the host's run directory.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using Xunit;

namespace BrileRix.Tests.AgentNS
{
    /// <summary>
    /// An agent web application whose web.config also has the traffic tap (012), its module before
    /// the agent's as the README gives it; the tap's message logs go to TapDir.
    /// </summary>
    public class TapAndAgentFixture : IDisposable
    {
        /// <summary>
        /// The directory name is tied to port 8200, the port given to AgentHost below.
        /// </summary>
        public readonly string TapDir = Path.Combine(Path.GetTempPath(), "brilerix-tap-test-8200");
        public readonly AgentHost Host;

        public TapAndAgentFixture()
        {
            string app = Path.Combine(TapDir, "app");
            // Removing the whole directory clears message logs and storage from earlier runs, so
            // the assertions see only this run's files.
            if (Directory.Exists(TapDir))
            {
                Directory.Delete(TapDir, true);
            }
            Directory.CreateDirectory(app);
            File.Copy(Path.Combine(AgentHost.Repository, "tests/002_BrileRixAgentNS/webapp/Echo.asmx"), Path.Combine(app, "Echo.asmx"));
            // Declares the TeeFilter section so the TeeFilter element inserted into the BrileRix
            // group below is accepted.
            string section = "<section name=\"TeeFilter\" type=\"System.Configuration.NameValueSectionHandler, System, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089\" />";
            // Each Replace needs its search text to appear verbatim in the source web.config, and
            // a missing match leaves that part unchanged without error. The tap module is added
            // directly after the httpModules tag, ahead of the agent's module, and the agent's
            // storage directory is moved under TapDir.
            File.WriteAllText(Path.Combine(app, "web.config"), File.ReadAllText(Path.Combine(AgentHost.Repository, "002_BrileRixAgentNS/webapp/web.config"))
                .Replace("<sectionGroup name=\"BrileRix\">", "<sectionGroup name=\"BrileRix\">" + section)
                .Replace("<BrileRix>", "<BrileRix><TeeFilter><add key=\"com.brilerix.storageDir\" value=\"" + TapDir + "\" /></TeeFilter>")
                .Replace("key=\"storageDirectory\" value=\"BrileRixDefault\"", "key=\"storageDirectory\" value=\"" + Path.Combine(TapDir, "storage") + "\"")
                .Replace("<httpModules>", "<httpModules><add name=\"BrileRixTeeFilter\" type=\"BrileRix.TeeFilter.TeeFilterModule, BrileRix\" />"));
            // Passing app makes the script serve this directory instead of the default test
            // webapp.
            Host = new AgentHost("inServer", "8200", "9200", app);
        }

        public void Dispose()
        {
            Host.Dispose();
        }
    }

    public class TapAndAgentTests : IClassFixture<TapAndAgentFixture>
    {
        private readonly TapAndAgentFixture Fixture;

        public TapAndAgentTests(TapAndAgentFixture fixture)
        {
            Fixture = fixture;
        }

        [Fact]
        public void BothSeeTheRequestAndTheTapRecordsTheAgentsAnswer()
        {
            // The management call and the Echo call each pass through the tap, giving it two
            // requests and two responses to record.
            Assert.Contains("getAgentInfoResponse", Fixture.Host.Management("<ap:getAgentInfo xmlns:ap=\"" + AgentHost.AMF + "\"/>"));
            Assert.Contains("echo: tapped", Fixture.Host.Soap(Fixture.Host.BaseUrl + "/Echo.asmx",
                "<echo xmlns=\"urn:test:echo\"><text>tapped</text></echo>", "urn:test:echo/echo"));

            // Every file in MessageLogs is decoded as UTF-8 and joined into one string, so the
            // checks do not depend on how the tap splits messages across files.
            string log = string.Concat(Directory.GetFiles(Path.Combine(Fixture.TapDir, "MessageLogs")).Select(f => Encoding.UTF8.GetString(File.ReadAllBytes(f))));
            Assert.Contains("<ap:getAgentInfo ", log);
            Assert.Contains("<ap:getAgentInfoResponse ", log);
            Assert.Contains("<text>tapped</text>", log);
            Assert.Contains("echo: tapped", log);
        }

        [Fact]
        public void AResponseWithNoBytesForTheTapPassesWithoutAnError()
        {
            // ASP.NET writes its 404 page for "/" past the response filter: the tap holds no bytes.
            HttpWebRequest request = (HttpWebRequest) WebRequest.Create(Fixture.Host.BaseUrl + "/");
            // The request is sent with no body.
            Assert.Contains("The resource cannot be found.", BrileRix.Tests.Awpx.PageAppFixture.Send(request, null));
            // The agent's context logs are the .txt files under brilerix in the host's run
            // directory, whose name is built from port 8200 the same way AgentHost builds it.
            string contextLog = string.Concat(Directory.GetFiles(Path.Combine(Path.GetTempPath(), "brilerix-agent-test-8200", "brilerix"), "*.txt").Select(File.ReadAllText));
            // The test passes only if no context log records a failed response for the tap.
            Assert.DoesNotContain("\"T\" response failed", contextLog);
        }
    }
}
