using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using BrileRix.Awpx.Framework.Platform;

namespace BrileRix.Tests.Awpx
{
    /// <summary>
    /// The test page application (webapp/: app.config naming TestModule, its pages), laid out and
    /// started with 001_BrileRixAwpx/webapp/start.sh (nginx in front of mono-fastcgi-server4 on
    /// 127.0.0.1, DriverServlet mapped in web.config), stopped at the end; or another page
    /// application with its own start script.
    /// </summary>
    public class PageAppFixture : IDisposable
    {
        public readonly string BaseUrl;
        private readonly string Script;
        private readonly string Run;
        private readonly string[] Settings;

        public PageAppFixture()
            : this("001_BrileRixAwpx/webapp/start.sh", "brilerix-awpx-test", "tests/001_BrileRixAwpx/webapp",
                   "/test/pages/Hello.xhtml?name=x", "Hello", "BRILERIX_PORT", "8101", "BRILERIX_FCGI_PORT", "9101")
        {
        }

        /// <summary>
        /// The application the start script (relative to the repository) lays out, with its files
        /// and settings (name, value ...; BRILERIX_PORT first), ready when the probe URL's page
        /// holds the expected text.
        /// </summary>
        protected PageAppFixture(string script, string run, string appFiles, string probe, string expected, params string[] settings)
        {
            string repo = Path.GetFullPath(Path.Combine(SourceDirectory(), "../.."));
            Script = Path.Combine(repo, script);
            Run = Path.Combine(Path.GetTempPath(), run);
            Settings = settings;
            BaseUrl = "http://127.0.0.1:" + settings[1];
            if (Directory.Exists(Run))
            {
                Shell("stop", "", "");
                Directory.Delete(Run, true);
            }
            // The test assembly (TestModule) lies beside BrileRix.dll in the test output folder and
            // is copied with it.
            Shell("start", Path.Combine(AppDomain.CurrentDomain.BaseDirectory, Path.GetFileName(typeof(DriverServlet).Assembly.Location)),
                  Path.Combine(repo, appFiles));
            for (int i = 0; i < 120; i++)
            {
                try
                {
                    if (Get(probe).Contains(expected))
                    {
                        return;
                    }
                }
                catch (WebException)
                {
                }
                Thread.Sleep(1000);
            }
            string log = File.ReadAllText(Path.Combine(Run, "fastcgi.log"));
            Dispose();
            throw new InvalidOperationException("The page application did not start: " + log);
        }

        private static string SourceDirectory([CallerFilePath] string path = "")
        {
            return Path.GetDirectoryName(path);
        }

        private void Shell(string command, string dll, string appFiles)
        {
            ProcessStartInfo start = new ProcessStartInfo("sh", Script + " " + command);
            start.UseShellExecute = false;
            start.EnvironmentVariables["BRILERIX_DLL"] = dll;
            start.EnvironmentVariables["BRILERIX_RUN"] = Run;
            for (int i = 0; i < Settings.Length; i += 2)
            {
                start.EnvironmentVariables[Settings[i]] = Settings[i + 1];
            }
            start.EnvironmentVariables["BRILERIX_APP_FILES"] = appFiles;
            using (Process p = Process.Start(start))
            {
                p.WaitForExit();
            }
        }

        /// <summary>Gets the application-relative URL; returns the body, whatever the status.</summary>
        public string Get(string url)
        {
            return Get(url, null);
        }

        /// <summary>Gets the URL for a browser that prefers the language (Accept-Language).</summary>
        public string Get(string url, string language)
        {
            HttpWebRequest request = (HttpWebRequest) WebRequest.Create(BaseUrl + url);
            if (language != null)
            {
                request.Headers.Add("Accept-Language", language);
            }
            return Send(request, null);
        }

        /// <summary>Posts the form fields (name, value, name, value ...) to the URL.</summary>
        public string Post(string url, params string[] fields)
        {
            StringBuilder body = new StringBuilder();
            for (int i = 0; i < fields.Length; i += 2)
            {
                body.Append(i == 0 ? "" : "&").Append(Uri.EscapeDataString(fields[i])).Append('=').Append(Uri.EscapeDataString(fields[i + 1]));
            }
            HttpWebRequest request = (HttpWebRequest) WebRequest.Create(BaseUrl + url);
            request.Method = "POST";
            request.ContentType = "application/x-www-form-urlencoded";
            return Send(request, Encoding.UTF8.GetBytes(body.ToString()));
        }

        /// <summary>Sends the request with the body, if any; returns the response text, whatever the status.</summary>
        internal static string Send(HttpWebRequest request, byte[] body)
        {
            request.Timeout = 120000;
            request.UserAgent = "BrileRix.Tests";
            if (body != null)
            {
                using (Stream s = request.GetRequestStream())
                {
                    s.Write(body, 0, body.Length);
                }
            }
            HttpWebResponse response;
            try
            {
                response = (HttpWebResponse) request.GetResponse();
            }
            catch (WebException e)
            {
                if (e.Response == null)
                {
                    throw;
                }
                response = (HttpWebResponse) e.Response;
            }
            using (response)
            using (StreamReader reader = new StreamReader(response.GetResponseStream()))
            {
                return reader.ReadToEnd();
            }
        }

        public void Dispose()
        {
            Shell("stop", "", "");
        }
    }
}
