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
    /// 127.0.0.1, DriverServlet mapped in web.config), stopped at the end.
    /// </summary>
    public class PageAppFixture : IDisposable
    {
        public readonly string BaseUrl = "http://127.0.0.1:8101";
        private readonly string Script;
        private readonly string Run;

        public PageAppFixture()
        {
            string repo = Path.GetFullPath(Path.Combine(SourceDirectory(), "../.."));
            Script = Path.Combine(repo, "001_BrileRixAwpx/webapp/start.sh");
            Run = Path.Combine(Path.GetTempPath(), "brilerix-awpx-test");
            if (Directory.Exists(Run))
            {
                Shell("stop", "", "");
                Directory.Delete(Run, true);
            }
            // The test assembly (TestModule) lies beside BrileRix.dll in the test output folder and
            // is copied with it.
            Shell("start", Path.Combine(AppDomain.CurrentDomain.BaseDirectory, Path.GetFileName(typeof(DriverServlet).Assembly.Location)),
                  Path.Combine(repo, "tests/001_BrileRixAwpx/webapp"));
            for (int i = 0; i < 120; i++)
            {
                try
                {
                    if (Get("/test/pages/Hello.xhtml?name=x").Contains("Hello"))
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
            start.EnvironmentVariables["BRILERIX_PORT"] = "8101";
            start.EnvironmentVariables["BRILERIX_FCGI_PORT"] = "9101";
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

        private static string Send(HttpWebRequest request, byte[] body)
        {
            request.Timeout = 120000;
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
