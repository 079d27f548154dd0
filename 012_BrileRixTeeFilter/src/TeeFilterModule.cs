using System;
using System.IO;
using System.Web;

using BrileRix.Framework.Servlet;

namespace BrileRix.TeeFilter {
    /// <summary>
    /// The "T"-filter's start: an ASP.NET module that puts a TeeDriver in front of the web
    /// application. Registered in web.config (&lt;modules&gt; / &lt;httpModules&gt;) as
    /// "BrileRix.TeeFilter.TeeFilterModule, BrileRix"; its parameters, com.brilerix.storageDir
    /// among them, come from the web.config section BrileRix/TeeFilter. Control requests are
    /// answered here; a recorded request goes on to the application, and its response is captured
    /// by a response filter, logged and then sent on to the client.
    /// </summary>
    public class TeeFilterModule : IHttpModule {
        public const String CONFIG_SECTION = "BrileRix/TeeFilter";

        private static TeeDriver Driver;
        private static IJServletContext SCtx;

        public void Init(HttpApplication app) {
            app.BeginRequest += new EventHandler(OnBeginRequest);
        }

        public void Dispose() {
        }

        /// <summary>
        /// One driver serves every application instance of the web application; it is made at the
        /// first request, when the application's paths are known.
        /// </summary>
        private static TeeDriver GetDriver() {
            lock (typeof(TeeFilterModule)) {
                if (Driver == null) {
                    SCtx = new JServletContext(null, CONFIG_SECTION, false);
                    String appName = SCtx.GetServletContextName();
                    Driver = new TeeDriver(SCtx, appName);
                    SCtx.Log(TeeFilterStartupHelper.FormatStartMsg(appName, Driver.GetTeeConfig()));
                    AppDomain.CurrentDomain.DomainUnload += delegate { Driver.Destroy(); };
                }
                return Driver;
            }
        }

        private void OnBeginRequest(Object sender, EventArgs e) {
            HttpApplication app = (HttpApplication) sender;
            TeeDriver driver = GetDriver();
            IJHttpServletRequest req = new JHttpServletRequest(app.Request, app);
            if (!driver.ShouldProcess(req)) return;

            // A control request is answered straight into the response; a recorded one gets a
            // response whose output is the capture that becomes the response filter.
            ResponseCapture capture = driver.TeeControlCheck(req) ? null : new ResponseCapture(app.Response.Filter);
            IJHttpServletResponse resp = (capture == null)
                ? new JHttpServletResponse(app.Response, app)
                : new JHttpServletResponse(app.Response, app, capture);
            IMsgProcessor proc;
            try {
                proc = driver.StartProcessing(req, resp);
                proc.ProcessRequest();
            } catch (Exception ex) {
                SCtx.Log("\"T\" request failed: " + ex);
                driver.BuildAndWriteErrorResponse(ex.Message, 500, new JHttpServletResponse(app.Response, app));
                app.CompleteRequest();
                return;
            }
            LogDisplayMsg(proc);
            if (proc.MustReturnNow()) {
                proc.FlushAndCloseOriginalResponse();
                app.CompleteRequest();
            } else if (proc.MustProcessResponse()) {
                capture.Processor = proc;
                app.Response.Filter = capture;
            }
        }

        private static void LogDisplayMsg(IMsgProcessor proc) {
            String msg = proc.GetAndClearDisplayMsg();
            if (msg != null) SCtx.Log(msg);
        }

        /// <summary>
        /// The response filter of a recorded exchange: it holds what the application writes and,
        /// when ASP.NET closes it after the last write, has the processor log the response and
        /// pass it on to Inner, the stream towards the client.
        /// </summary>
        public class ResponseCapture : MemoryStream {
            public readonly Stream Inner;
            internal IMsgProcessor Processor;

            public ResponseCapture(Stream inner) {
                Inner = inner;
            }

            public override void Close() {
                if (Processor != null) {
                    IMsgProcessor proc = Processor;
                    Processor = null;
                    try {
                        proc.ProcessResponse();
                        if (proc.MustProcessAfterResponse()) proc.ProcessAfterResponse();
                        LogDisplayMsg(proc);
                    } catch (Exception ex) {
                        SCtx.Log("\"T\" response failed: " + ex);
                    }
                    Inner.Close();
                }
                base.Close();
            }
        }
    }
}
