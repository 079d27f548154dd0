/*
 * Builds normalized paths and URLs from servlet requests, using ServletDriver's static AgentType
 * and BrilerixPrefix, so Init must have set both before any call. GetPathInfo is the base for
 * GetRelativeURL and GetContainerURL. GetRequestURL, and GetPathInfo when in-server, pass their
 * result through ReplaceProtectedManagementHack, so protected and plain management addresses come
 * out the same. GetFullRequestURL adds the query string to GetRequestURL's result.
 */
using System;
using BrileRix.Framework.Lang;
using BrileRix.Framework.Servlet;
using StringBuilder = BrileRix.System_Mappings.StringBuilder;

namespace BrileRix.AgentNS.BackplaneNS.Servlet
{
public class ServletUtils
{

    /// <summary>
    /// Always starts with "/" when not null. In-server, the path is taken from the request URI from
    /// the first occurrence of BrilerixPrefix, and a protected management path is mapped to the
    /// plain management path.
    /// </summary>
    public static String GetPathInfo(IJHttpServletRequest request)
    {
        String rval = request.GetPathInfo();
        if (rval != null)
        {
            if (!rval.StartsWith("/"))
            {
                rval = "/" + rval ;
            }
            if (ServletDriver.AgentType == AgentType.IN_SERVER)
            {
                String url = request.GetRequestURI();
                // Uses the first occurrence of the prefix and drops the context path before it.
                // For example, URI "/app/brilerix/management" becomes "/brilerix/management". With
                // no match, the slash-prefixed path info stays.
                int index = url.IndexOf(ServletDriver.BrilerixPrefix);
                if (index != -1)
                {
                    rval = System_Mappings.String.substring(url, index);
                }
                rval = ReplaceProtectedManagementHack(rval);
            }
        }
        return rval;
    }

    public static String GetRelativeURL(IJHttpServletRequest request)
    {
        String rval = GetPathInfo(request);
        if (ServletDriver.AgentType == AgentType.IN_SERVER)
       {
            // In-server, only management paths keep the path info. Any other path, or a null one,
            // falls back to the full request URI with the context path. The check runs after the
            // protected path was rewritten, so protected management paths are kept too.
            if (!(rval !=null && rval.StartsWith("/brilerix/management")))
            {
                rval = request.GetRequestURI() ;
            }
        }

        return rval;
    }

    public static String GetFullRequestURL(IJHttpServletRequest request)
    {
        System.Text.StringBuilder buf = new System.Text.StringBuilder();
        StringBuilder.append(buf, GetRequestURL(request));

        // The "?" is added only when a query string exists. StartRequest compares this result with
        // Container.AboutToReadURL.
        String queryString = request.GetQueryString();
        if (queryString != null)
        {
            StringBuilder.append(buf, "?");
            StringBuilder.append(buf, queryString);
        }

        return(buf.ToString());
    }

    public static String GetRequestURL(IJHttpServletRequest request)
    {
        //level 2 servlet 2.2 bug... uses String
        String rval = JHttpUtils.GetRequestURL(request).ToString();

        rval = ReplaceProtectedManagementHack(rval);

        return rval;
    }

    public static String GetContainerURL(IJHttpServletRequest request)
    {
        String rval = GetRequestURL(request);
        String pathInfo = GetPathInfo(request);

        if (pathInfo != null)
        {
            // LastIndexOf cuts the path info off the end. For example, a URL ending in
            // "/app/brilerix/management" with path info "/brilerix/management" is cut to end at
            // "/app". If the path is not found, the whole URL is returned.
            int index = rval.LastIndexOf(pathInfo);
            if (index != -1)
            {
                rval = StringSupport.Substring(rval, 0, index);
            }
        }

        return (rval);
    }

    /// <summary>
    /// Only the first occurrence is rewritten, so protected and plain management URLs compare
    /// equal. For example, "/app/brilerix/protected/management/x" becomes
    /// "/app/brilerix/management/x".
    /// </summary>
    private static String ReplaceProtectedManagementHack(String url)
    {
        int indexOfProtectedManagement =
            url.IndexOf("/brilerix/protected/management");
        if (indexOfProtectedManagement != -1)
        {
            String beginning =
                StringSupport.Substring(url, 0, indexOfProtectedManagement);
            String rest = System_Mappings.String.substring(url,
                indexOfProtectedManagement +
                "/brilerix/protected/management".Length);
            System.Text.StringBuilder buf = new System.Text.StringBuilder() ;
            StringBuilder.append(buf, beginning);
            StringBuilder.append(buf, "/brilerix/management");
            StringBuilder.append(buf, rest);
            url = buf.ToString();
        }
        return url;
    }


} //class ServletUtils

}//Servlet
