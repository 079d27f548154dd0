/*
 * Starts real agent web applications through a shell script and talks to them over HTTP in the
 * agent tests. AgentHostFixture builds two AgentHost instances as field initializers and disposes
 * them in the same order. Each AgentHost clears its temp run directory and runs the script with
 * "start", passing the built assembly, ports and application files as environment variables. It
 * then sends a pingAgent management request and throws if the reply lacks the okay marker. Soap,
 * Management and Get are the request helpers the tests use, and Dispose runs the script with
 * "stop".
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Runtime.CompilerServices;
using System.Text;
using BrileRix.AgentNS.BackplaneNS.Servlet;

namespace BrileRix.Tests.AgentNS
{
    /// <summary>
    /// Two agent web applications, started with 002_BrileRixAgentNS/webapp/start.sh: an in-server
    /// agent whose application holds the test web service Echo.asmx, and a proxy agent on another
    /// port.
    /// </summary>
    public class AgentHostFixture : IDisposable
    {
        /// <summary>
        /// Each host needs its own pair of HTTP and FastCGI ports, because its run directory and
        /// URLs are derived from the HTTP port.
        /// </summary>
        public readonly AgentHost InServer = new AgentHost("inServer", "8102", "9102");
        public readonly AgentHost Proxy = new AgentHost("inProxy", "8103", "9103");

        public void Dispose()
        {
            InServer.Dispose();
            Proxy.Dispose();
        }
    }

    /// <summary>
    /// One agent web application (nginx in front of mono-fastcgi-server4 on 127.0.0.1) with the
    /// built BrileRix.dll, stopped at the end.
    /// </summary>
    public class AgentHost : IDisposable
    {
        /// <summary>
        /// Namespace URI for management request elements; callers bind it to the "ap" prefix in the
        /// bodies they build.
        /// </summary>
        public const string AMF = "http://namespace.brilerix.com/amf";
        public readonly string BaseUrl;
        public readonly string ManagementUrl;
        private readonly string Script;
        private readonly string Run;
        private readonly string Port;
        private readonly string FcgiPort;

        /// <summary>
        /// When appFiles is null, the repository's test webapp directory is served;
        /// TapAndAgentFixture passes its own directory so it can supply a changed web.config.
        /// </summary>
        public AgentHost(string agentType, string port, string fcgiPort, string appFiles = null)
        {
            Port = port;
            FcgiPort = fcgiPort;
            string repo = Repository;
            Script = Path.Combine(repo, "002_BrileRixAgentNS/webapp/start.sh");
            // The run directory is keyed by the HTTP port, so hosts on different ports never share
            // it; port 8102 gives brilerix-agent-test-8102 under the temp path.
            Run = Path.Combine(Path.GetTempPath(), "brilerix-agent-test-" + port);
            // Deleting a leftover run directory first means the fastcgi.log read on a failed
            // start, and any logs tests scan later, come only from this run.
            if (Directory.Exists(Run))
            {
                Directory.Delete(Run, true);
            }
            BaseUrl = "http://127.0.0.1:" + port;
            // Only the exact agent type "inProxy" gets /management; every other type gets
            // /brilerix/management.
            ManagementUrl = BaseUrl + (agentType == "inProxy" ? "/management" : "/brilerix/management");
            // CodeBase is a URI, so Uri.LocalPath turns it into a file path to the assembly that
            // contains AgentHttpModule.
            Shell("start", agentType, new Uri(typeof(AgentHttpModule).Assembly.CodeBase).LocalPath,
                  appFiles ?? Path.Combine(repo, "tests/002_BrileRixAgentNS/webapp"));
            // start.sh returns once the application answers: its first request is served.
            if (!Management("<ap:pingAgent xmlns:ap=\"" + AMF + "\"/>").Contains("pingAgentOkay"))
            {
                // The FastCGI log from the run directory goes into the message, so a failed start
                // shows the server's own output.
                throw new InvalidOperationException("The agent's web application did not start: " + File.ReadAllText(Path.Combine(Run, "fastcgi.log")));
            }
        }

        /// <summary>
        /// The repository root is two levels above this source file's directory; it comes from the
        /// compile-time path, so it does not depend on the directory the tests run from.
        /// </summary>
        public static readonly string Repository = Path.GetFullPath(Path.Combine(SourceDirectory(), "../.."));

        /// <summary>
        /// The call passes no argument, so the compiler fills path with this source file's path.
        /// </summary>
        private static string SourceDirectory([CallerFilePath] string path = "")
        {
            return Path.GetDirectoryName(path);
        }

        /// <summary>
        /// Runs the script through sh with every setting passed as an environment variable, and
        /// blocks in WaitForExit until it returns; the exit code is not read, so a failed start
        /// shows up only through the ping that follows.
        /// </summary>
        private void Shell(string command, string agentType, string dll, string appFiles)
        {
            ProcessStartInfo start = new ProcessStartInfo("sh", Script + " " + command);
            start.UseShellExecute = false;
            start.EnvironmentVariables["BRILERIX_DLL"] = dll;
            start.EnvironmentVariables["BRILERIX_RUN"] = Run;
            start.EnvironmentVariables["BRILERIX_PORT"] = Port;
            start.EnvironmentVariables["BRILERIX_FCGI_PORT"] = FcgiPort;
            start.EnvironmentVariables["BRILERIX_AGENT_TYPE"] = agentType;
            start.EnvironmentVariables["BRILERIX_APP_FILES"] = appFiles;
            using (Process p = Process.Start(start))
            {
                p.WaitForExit();
            }
        }

        /// <summary>Posts a SOAP envelope holding body to the URL; returns the response text,
        /// whatever the status.</summary>
        public string Soap(string url, string body, string soapAction)
        {
            HttpWebRequest request = (HttpWebRequest) WebRequest.Create(url);
            request.Method = "POST";
            request.ContentType = "text/xml; charset=utf-8";
            // A null soapAction leaves the header out; otherwise the value is sent wrapped in
            // double quotes.
            if (soapAction != null)
            {
                request.Headers.Add("SOAPAction", "\"" + soapAction + "\"");
            }
            // body is pasted into the envelope as raw text, so callers pass well-formed XML
            // carrying its own namespace declarations.
            return BrileRix.Tests.Awpx.PageAppFixture.Send(request, Encoding.UTF8.GetBytes(
                "<soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\"><soap:Body>"
                + body + "</soap:Body></soap:Envelope>"));
        }

        /// <summary>
        /// Management requests carry no SOAPAction header and go to the URL chosen by agent type in
        /// the constructor.
        /// </summary>
        public string Management(string body)
        {
            return Soap(ManagementUrl, body, null);
        }

        /// <summary>
        /// Unlike Soap, this goes through WebClient.DownloadString, which throws a WebException on
        /// an error status.
        /// </summary>
        public string Get(string url)
        {
            using (WebClient client = new WebClient())
            {
                return client.DownloadString(url);
            }
        }

        public void Dispose()
        {
            // Stopping needs only the command and the run directory and ports set in Shell; the
            // agent type, assembly and application files are passed empty.
            Shell("stop", "", "", "");
        }
    }
}
