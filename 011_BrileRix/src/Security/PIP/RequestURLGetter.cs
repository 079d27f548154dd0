/*
 * Declares how a request URL is obtained from an HTTP servlet request, as a StringBuilder.
 */
using System.Text;

using BrileRix.Framework.Servlet;

namespace BrileRix.Security.PIP
{
    public interface RequestURLGetter
    {
        StringBuilder GetRequestURL(IJHttpServletRequest hreq);
    }
}
