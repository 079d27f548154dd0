using System;
using System.IO;

using BrileRix.Framework.Servlet;

namespace BrileRix.TeeFilter {
    /// <summary>
    /// The exchange of the "T": the target gets the original request, whose body stays readable
    /// after it has been copied for the log, and writes into the original response. When that
    /// response's output is a TeeFilterModule.ResponseCapture, the target's bytes are held there
    /// and go on to the client only through WriteResponseBytes.
    /// </summary>
    public class TeeExchangeWrapper : ExchangeWrapper {
        private byte[] RequestBytes;

        public TeeExchangeWrapper(IJHttpServletRequest req, IJHttpServletResponse resp) : base(req, resp) {
        }

        public override IJHttpServletRequest GetRequest() {
            return OrigReq;
        }

        public override byte[] GetRequestBytes() {
            if (RequestBytes == null) {
                Stream body = OrigReq.GetInputStream().NativeStream;
                long start = body.CanSeek ? body.Position : 0;
                // From the body's start: when request and response are logged together, the
                // application has read it by now.
                if (body.CanSeek) body.Position = 0;
                MemoryStream buf = new MemoryStream();
                body.CopyTo(buf);
                if (body.CanSeek) body.Position = start;
                RequestBytes = buf.ToArray();
            }
            return RequestBytes;
        }

        public override IJHttpServletResponse GetResponse() {
            return OrigResp;
        }

        private Stream ResponseStream() {
            return OrigResp.GetOutputStream().NativeStream;
        }

        public override byte[] GetResponseBytes() {
            TeeFilterModule.ResponseCapture capture = ResponseStream() as TeeFilterModule.ResponseCapture;
            return (capture == null) ? new byte[0] : capture.ToArray();
        }

        public override void WriteResponseBytes(byte[] bytes) {
            TeeFilterModule.ResponseCapture capture = ResponseStream() as TeeFilterModule.ResponseCapture;
            Stream dest = (capture == null) ? ResponseStream() : capture.Inner;
            if (bytes.Length > 0) dest.Write(bytes, 0, bytes.Length);
        }

        public override void Close() {
            TeeFilterModule.ResponseCapture capture = ResponseStream() as TeeFilterModule.ResponseCapture;
            Stream dest = (capture == null) ? ResponseStream() : capture.Inner;
            dest.Flush();
            dest.Close();
        }
    }
}
