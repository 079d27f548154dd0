using System;
using System.Threading;

using BrileRix.Framework.Servlet;

namespace BrileRix.TeeFilter {
    /// <summary>
    /// One request/response exchange as a processor sees it: the request and response to hand the
    /// target, the bodies that pass through, and a sequence number that ties the logged response
    /// to its request.
    /// </summary>
    public abstract class ExchangeWrapper {
        private static long LastSeqNum = 0;

        protected IJHttpServletRequest OrigReq;
        protected IJHttpServletResponse OrigResp;
        private long DebugSeqNum;

        protected ExchangeWrapper(IJHttpServletRequest req, IJHttpServletResponse resp) {
            OrigReq = req;
            OrigResp = resp;
            DebugSeqNum = Interlocked.Increment(ref LastSeqNum);
        }

        public virtual long GetDebugSeqNum() {
            return DebugSeqNum;
        }

        public abstract IJHttpServletRequest GetRequest();
        public abstract byte[] GetRequestBytes();
        public abstract IJHttpServletResponse GetResponse();
        public abstract byte[] GetResponseBytes();
        public abstract void WriteResponseBytes(byte[] bytes);
        public abstract void Close();
    }
}
