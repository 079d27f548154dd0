using System;
using BrileRix.Framework.Servlet;


namespace BrileRix.TeeFilter {
/**
 * Contract:
 * * init() must be called after constructor and before any other method
 * * processRequest() must be the next call after init(), though it may
 *   make no change or even output, depending on flags
 * * if mustReturnNow() returns true, only flushAndCloseOriginalResponse
 *   may be called
 * * if mustProcessResponse() returns true, only processResponse()
 *   may be called after init() or processRequest(), respectively
 *   The response must be returned to the caller of this method, with whatever
 *   changes are called for based on this instance's configuration.
 *   This instance also for now provides support for consolidated access logging.
 * * if mustProcessAfterResponse() returns true, only processAfterResponse()
 *   may be called after processResponse() and the results must be returned
 *   immediately to the caller of this method, with not further changes
 *   to the response or any output later in processing.
 */
    public interface IMsgProcessor {
        /// <summary>
        /// Called first, before any other method. ProcessRequest must be the next call.
        /// </summary>
        void Init(IJHttpServletRequest req, IJHttpServletResponse resp);
        IJHttpServletRequest GetOriginalRequest();
        IJHttpServletResponse GetOriginalResponse();
        void ProcessRequest();
        // This method will generally need to be called after processRequest() and
        // before getResponse() (if any)
        IJHttpServletRequest GetRequestForTarget();
        /// <summary>
        /// Request body bytes given to the target, which may differ from what the client sent.
        /// </summary>
        byte[] GetRequestBytesForTarget();
        IJHttpServletResponse GetResponseForTarget();
        bool MustReturnNow();
        bool MustProcessResponse();
        bool MustProcessAfterResponse();
        void ProcessResponse();
        /// <summary>
        /// The response is logged and written using these bytes in place of the ones captured.
        /// </summary>
        void ProcessResponse(byte[] alternateRespBytes);
        void ProcessAfterResponse();
        void FlushAndCloseOriginalResponse();
        /// <summary>
        /// May return null.
        /// </summary>
        String GetAndClearDisplayMsg();
    }

}
