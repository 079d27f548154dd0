/*
 * Logs one HTTP exchange to the shared message log and passes the response through. Init wraps the
 * original request and response in a TeeExchangeWrapper, which supplies the body bytes and a debug
 * sequence number. ProcessRequest logs the request unless request and response are to be logged
 * together. ProcessResponse logs the response, and the request as well in consolidated mode, then
 * writes the bytes to the client. Writes to the log are locked on the writer, so two entries
 * logged together stay next to each other.
 */
using System;
using System.Text;
using System.Web;

using BrileRix.Framework;
using BrileRix.Framework.Util;
using BrileRix.Framework.Servlet;
using BrileRix.MsgLog;
using BrileRix.Util;
using BrileRix.Framework.Lang;

namespace BrileRix.TeeFilter {
    public class TeeMsgProcessor : IMsgProcessor {
        /// <summary>
        /// These headers are left out of the httpHeader entries. Content-type and SOAPAction are
        /// recorded separately as ap:mediaType and ap:soapAction.
        /// </summary>
        private static readonly string[] SPECIAL_HTTP_HEADERS = {
            "connection",
            "content-length",
            "content-type",
            "soapaction"
        };

        private static readonly int NUM_SPECIAL_HTTP_HEADERS = SPECIAL_HTTP_HEADERS.Length;

        private TeeConfig _tCfgInUse;
        private MessageLogWriter _tLogInUse;

        /*
         * The original and derived objects.
         */
        private ExchangeWrapper _exchange;
        private IJHttpServletRequest _origReq;
        private IJHttpServletResponse _origResp;

        /*
         * Assigned by logRequest()
         */
        private String _reqLogId;
        /// <summary>
        /// Taken when ProcessRequest starts, even in consolidated mode, where the request is logged
        /// only later.
        /// </summary>
        private long _reqMsgTime;
        private long _respMsgTime;



        public TeeMsgProcessor(TeeConfig tCfg, MessageLogWriter tLog) {
            _tCfgInUse = tCfg;
            _tLogInUse = tLog;
        }

        public virtual void Init(IJHttpServletRequest req, IJHttpServletResponse resp) {
            this._origReq = req;
            this._origResp = resp;

            this._exchange = new TeeExchangeWrapper(_origReq, _origResp);
        }

        public virtual IJHttpServletRequest GetOriginalRequest() {
            return _origReq;
        }

        public virtual IJHttpServletResponse GetOriginalResponse() {
            return _origResp;
        }

        public virtual void ProcessRequest() {
            // In consolidated mode the request is logged later by ProcessResponse, so both entries
            // go in under a single lock.
            _reqMsgTime = JSystem.CurrentTimeMillis();
            // handle the non-consolidated log configuration
            if (!_tCfgInUse.LogReqRespTogether) {
                lock (_tLogInUse) {
                    LogRequest();
                }
            }
        }

        public virtual void ProcessResponse() {
            // Logs and sends the body captured by the exchange unchanged.
            ProcessResponse(_exchange.GetResponseBytes());
        }

        public virtual void ProcessResponse(byte[] alternateRespBytes) {
            _respMsgTime = JSystem.CurrentTimeMillis();
            
            // The request is logged first so that _reqLogId is set before the response entry
            // refers to it.
            lock (_tLogInUse) {
                if (_tCfgInUse.LogReqRespTogether) {
                    LogRequest();
                }
                LogResponse(alternateRespBytes);
            }

            // The bytes written are the ones just logged, so the log matches what the client
            // receives.
            _exchange.WriteResponseBytes(alternateRespBytes);
        }

        public virtual void ProcessAfterResponse() {
        }

        public virtual IJHttpServletRequest GetRequestForTarget() {
            return _exchange.GetRequest();
        }

        public virtual byte[] GetRequestBytesForTarget() {
            return _exchange.GetRequestBytes();
        }

        public virtual IJHttpServletResponse GetResponseForTarget() {
            return _exchange.GetResponse();
        }

        public virtual bool MustReturnNow() {
            return false;
        }

        public virtual bool MustProcessResponse() {
            // Always true, so callers must always follow ProcessRequest with ProcessResponse.
            return true;
        }

        public virtual bool MustProcessAfterResponse() {
            return false;
        }

        public virtual void FlushAndCloseOriginalResponse() {
            _exchange.Close();
        }

        /**
         * For now, always returns null.
         */
        public virtual String GetAndClearDisplayMsg() {
            return null;
        }

        private void LogRequest() {
            IJMap entry = new JHashMap();

            String val = null;

            val = JLong.ToString(_exchange.GetDebugSeqNum());
            if (val != null) entry.Put("ap:debugSeqID", val);

            val = _origReq.GetProtocol();
            if (val != null) entry.Put("ap:protocol", val);

            val = _origReq.GetMethod();
            if (val != null) entry.Put("ap:method", val);

            try {
                UriBuilder uriBuilder = new UriBuilder(JHttpUtils.GetRequestURL(_origReq).ToString());
                // The canonical URL's host goes through the configured HostMapper, so the log
                // holds the mapped host name.
                uriBuilder = UriCanonicalizer.Canonicalize(uriBuilder, true, false, true);
                uriBuilder.Host = _tCfgInUse.HostMapper.MapHost(uriBuilder.Host);
                val = uriBuilder.ToString();
            } catch (UriFormatException) {}
            if (val != null) entry.Put("ap:requestURL", val);

            val = _origReq.GetQueryString();
            if (val != null) entry.Put("ap:queryString", val);

            val = _origReq.GetHeader("SOAPAction");
            if (val != null) entry.Put("ap:soapAction", val);

            val = _origReq.GetContentType();
            if (val != null) entry.Put("ap:mediaType", val);

            val = _origReq.GetRemoteAddr();
            if (val != null) entry.Put("ap:clientAddress", val);

            val = JLong.ToString(_reqMsgTime);
            if (val != null) entry.Put("ap:messageTime", val);

            val = _origReq.GetRemoteUser();
            if (val != null) entry.Put("ap:userName", val);

            IJSet testRoles = _tCfgInUse.RolesToCheck;
            // Lists only the configured roles the user holds, joined by commas in set order. For
            // example, with roles {admin, ops}, a user in both gives "admin,ops". If the user
            // holds none of them, no ap:userRoles entry is added.
            if (testRoles != null && !testRoles.IsEmpty()) {
                StringBuilder roleBuf = new StringBuilder();
                IJIterator roleIter = testRoles.Iterator();
                while(roleIter.HasNext()) {
                    String testRole = (String)roleIter.Next();
                    if (_origReq.IsUserInRole(testRole)) {
                        if (roleBuf.Length > 0) {
                            roleBuf.Append(',');
                        }
                        roleBuf.Append(testRole);
                    }
                }
                
                val = roleBuf.Length > 0 ? roleBuf.ToString() : null;
                if (val != null) entry.Put("ap:userRoles", val);
            }

            IJEnumerator hdrNames = _origReq.GetHeaderNames();
            while (hdrNames.HasMoreElements()) {
                String hdrName = (String)hdrNames.NextElement();

                if (IncludeHttpHeader(hdrName)) {
                    String hdrVal = _origReq.GetHeader(hdrName);
                    entry.Put("httpHeader:" + Support.ToString(hdrName), hdrVal);
                }
            }

            // The id returned by the writer becomes the ap:requestID of the matching response
            // entry.
            _reqLogId = _tLogInUse.AddEntry("REQUEST", entry, _exchange.GetRequestBytes());
        }

        private void LogResponse(byte[] content) {
            IJMap entry = new JHashMap(1);
            
            String val = JLong.ToString(_exchange.GetDebugSeqNum());
            entry.Put("ap:debugSeqID", val);

            entry.Put("ap:requestID", _reqLogId);

            val = JLong.ToString(_respMsgTime);
            entry.Put("ap:messageTime", val);

            _tLogInUse.AddEntry("RESPONSE", entry, content);
        }

        private static bool IncludeHttpHeader(String hdrName) {
            for (int i = 0; i < NUM_SPECIAL_HTTP_HEADERS; i++) {
                String chkHdrName = SPECIAL_HTTP_HEADERS[i];
                // The length test rejects most names quickly. The names are then compared ignoring
                // case, so "Content-Length" is also excluded.
                if (chkHdrName.Length == hdrName.Length && StringSupport.EqualsIgnoreCase(chkHdrName, hdrName)) return false;
            }
            return true;
        }
    }
}
