/*
 * Contract through which the filter decides whether to handle a request, obtains its per-request
 * processor, and writes error replies.
 */
using System;
using BrileRix.Framework.Servlet;


namespace BrileRix.TeeFilter {
    public interface IDriver {
        bool ShouldProcess(IJHttpServletRequest req);
        IMsgProcessor StartProcessing(IJHttpServletRequest req, IJHttpServletResponse resp);
        void BuildAndWriteErrorResponse(String what, int status, IJHttpServletResponse resp);
        void Destroy();
    }
}
