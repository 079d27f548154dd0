/*
 * Decides which requests the filter handles and creates the processor for each one. It holds the
 * current configuration and message log writer, and reads and replaces them under one shared lock.
 * Requests whose path info ends in a control path always go to a TeeControlProcessor. Other
 * requests are handled only while the tee is on and their method and URI match the configured
 * lists. Those go to a TeeMsgProcessor bound to the configuration and writer in use at that
 * moment. Replacing the configuration rebuilds the path list, starts a new writer, resets the
 * on/off flag and persists the new settings.
 */
using System;
using System.IO;
using System.Web;

using BrileRix.Framework;
using BrileRix.Framework.Lang;
using BrileRix.Framework.Util;
using BrileRix.Framework.Servlet;
using BrileRix.MsgLog;


namespace BrileRix.TeeFilter {
    public class TeeDriver : IDriver {
        internal const String CT_TEXT_PLAIN = "text/plain";

        /// <summary>
        /// Matched by suffix against the request's path info, so these paths are recognised under
        /// any servlet mapping prefix.
        /// </summary>
        internal static readonly String[] TEE_CTRL_PATHS = {
            "/brilerix/teeControl",
            "/brilerix/msgCollector"
        };

        /// <summary>
        /// Static, so it is shared by every TeeDriver instance. It guards the TCfg, TLog,
        /// PathsArray and TeeAllPaths group.
        /// </summary>
        private static readonly Object CFG_LOCK = new Object();

        private TeeConfig TCfg;
        private MessageLogWriter TLog;
        private IJServletContext SCtx;
        private String ApplicationName;
        private FileStorage ApplicationStorage;
        private bool TeeOn;
        private bool TeeAllPaths;
        /// <summary>
        /// Copy of TCfg.PathsToTee, rebuilt by SetupSelf. Entries beginning with '!' exclude paths.
        /// </summary>
        private String[] PathsArray;

        public virtual TeeConfig GetTeeConfig() {
            lock (CFG_LOCK) {
                return TCfg;
            }
        }

        public virtual MessageLogWriter GetMessageLogWriter() {
            lock (CFG_LOCK) {
                return TLog;
            }
        }

        public virtual String GetAppName() {
            return ApplicationName;
        }

        public virtual FileStorage GetAppStorage() {
            return ApplicationStorage;
        }

        public virtual IJServletContext GetServletContext() {
            return SCtx;
        }

        public virtual bool IsTeeOn() {
            return TeeOn;
        }

        public virtual void SetTeeOn(bool teeOn) {
            // Flushes only when the tee goes from on to off. An IOException from the flush is
            // ignored, so turning the tee off does not fail.
            bool flushLogOnShutdown = (TeeOn && (!teeOn));
            TeeOn = teeOn;
            if (flushLogOnShutdown) {
                try {
                    lock (CFG_LOCK) {
                        TLog.FlushAndSync();
                    }
                } catch (IOException) {}
            }
        }

        public TeeDriver(IJServletContext svltContext, String appName) {
            SCtx = svltContext;
            // A null name becomes the empty string, so the storage lookup and messages never
            // receive null.
            ApplicationName = (appName == null) ? "" : appName;

            try {
                ApplicationStorage = FileStorage.GetBrileRixWebappFileStorage(SCtx, ApplicationName);
            } catch (IOException) {
                throw new HttpException("Can't find a directory to use for persistent storage. "
                    + "You need to set the \"com.brilerix.storageDir"
                    + "\" context parameter to a writable directory for the web application "
                    + Support.ToString(ApplicationName));
            }
            // Loads the configuration from storage. The false flag means it is not written back.
            SetupSelf(new TeeConfig(SCtx, ApplicationStorage), false);
        }

        private void SetupSelf(TeeConfig newCfg, bool writeCfg) {
            lock (CFG_LOCK) {
                TCfg = newCfg;

                // Example: ["/", "!/x"] first sets TeeAllPaths to true, then the '!' entry resets
                // it to false and stops the loop. Any exclusion therefore sends every request
                // through PathMatch, so the exclusion still applies.
                TeeAllPaths = false;
                PathsArray = (String[])TCfg.PathsToTee.ToArray(new String[0]);
                for (int i = 0; i < PathsArray.Length; i++) {
                    if (PathsArray[i].StartsWith("!")) {
                        TeeAllPaths = false;
                        break;
                    } else if (("/").Equals(PathsArray[i])) {
                            TeeAllPaths = true;
                    }
                }

                // A new writer is created and started for every configuration applied, and it
                // replaces the one TLog held before.
                TLog = TeeFilterStartupHelper.InitMsgLogWriter(TCfg);

                // The on/off state is reset from the configuration, so turning the tee on or off
                // at runtime does not survive a configuration change.
                TeeOn = TCfg.StartWithTeeOn;

                if (writeCfg) {
                    try {
                        TCfg.WriteToStorage();
                    } catch (Exception e) {
                        throw new HttpException("Error trying to persist the new \"T\" configuration: ", e);
                    }
                }
            }
        }

        /// <summary>
        /// Persists the new configuration. A failure is rethrown as an IOException whose message is
        /// the HttpException's text.
        /// </summary>
        internal virtual void ChangeConfiguration(TeeConfig newCfg) {
            lock (this) {
                try {
                    SetupSelf(newCfg, true);
                } catch (HttpException e) {
                    throw new IOException(e.ToString());
                }
            }
        }

        public virtual bool ShouldProcess(IJHttpServletRequest req) {
            bool should = false;
            // Control requests are accepted even while the tee is off, so the tee can always be
            // switched back on.
            if (TeeControlCheck(req)) return true;

            if (TeeOn) {
                // Upper-cased so the comparison with HttpMethodsToTee is case-insensitive for the
                // incoming method.
                String method = req.GetMethod().ToUpper();
                lock (CFG_LOCK) {
                    if (TCfg.HttpMethodsToTee.Contains(method)) {
                        if (TeeAllPaths || PathMatch(req.GetRequestURI(), PathsArray, false)) {
                            should = true;
                        }
                    }
                }
            }
            return should;
        }

        public virtual bool TeeControlCheck(IJHttpServletRequest req) {
            String reqPath = req.GetPathInfo();
            return TeeControlCheck(reqPath);
        }

        public virtual bool TeeControlCheck(String reqPath) {
            return PathMatch(reqPath, TEE_CTRL_PATHS, true);
        }

        /// <summary>
        /// In prefix mode "/svc/" is trimmed to "/svc". It then matches "/svc" and "/svc/a" but not
        /// "/svcx", because the next character must be '/' or the end of the path. A matching '!'
        /// entry returns false at once, whatever its position in the list, so exclusions beat
        /// inclusions.
        /// </summary>
        private static bool PathMatch(String reqPath, String[] paths, bool endsWith) {
            bool retVal = false;
            if (reqPath != null) {
                for (int i = 0; i < paths.Length; i++) {
                    String path = paths[i];
                    bool negative;
                    if (path[0] == '!') {
                        negative = true;
                        path = path.Substring(1);
                    } else
                        negative = false;

                    if (path.EndsWith("/")) path = path.Substring(0, path.Length - 1);

                    if (endsWith) {
                        if (reqPath.EndsWith(path)) {
                            if (negative) return false;
                            retVal = true;
                        }
                    } else {
                        if (reqPath.StartsWith(path)) {
                            int pos = path.Length;
                            if ((reqPath.Length == pos) || ('/' == reqPath[pos])) {
                                if (negative) return false;
                                retVal = true;
                            }
                        }
                    }
                }
            }

            return retVal;
        }

        public virtual IMsgProcessor StartProcessing(IJHttpServletRequest req, IJHttpServletResponse resp) {
            IMsgProcessor procr = null;

            // The processor type is chosen and built under the lock, so it gets a TCfg and TLog
            // pair from the same configuration.
            lock (CFG_LOCK) {
                if (TeeControlCheck(req)) {
                    procr = new TeeControlProcessor(this, TLog);
                } else {
                    procr = new TeeMsgProcessor(TCfg, TLog);
                }
            }

            // Init is called here, before the processor is returned, so callers always get an
            // initialised processor as the IMsgProcessor contract requires.
            procr.Init(req, resp);

            return procr;
        }

        public virtual void BuildAndWriteErrorResponse(String what, int status, IJHttpServletResponse resp) {
            BuildResponse(StringSupport.GetBytes(what, "UTF-8"), status, CT_TEXT_PLAIN, resp);
        }

        internal static void BuildResponse(String what, String contentType, IJHttpServletResponse resp) {
            BuildResponse(StringSupport.GetBytes(what, "UTF-8"), (int)System.Net.HttpStatusCode.OK, contentType, resp);
        }

        internal static void BuildResponse(byte[] what, int status, String contentType, IJHttpServletResponse resp) {
            // The charset is always appended because every text is encoded as UTF-8. The content
            // length is the byte count, not the character count.
            resp.SetContentType(Support.ToString(contentType) + "; charset=UTF-8");
            resp.SetContentLength(what.Length);
            resp.SetStatus(status);
            JServletOutputStream outStr = resp.GetOutputStream();
            outStr.Write(what, 0, what.Length);
        }


        public virtual void Destroy() {
            lock (CFG_LOCK) {
                try {
                    TLog.End();
                } catch (IOException) {}
                TCfg = null;
            }
            ApplicationStorage = null;
            ApplicationName = null;
            SCtx = null;
        }
    }
}
