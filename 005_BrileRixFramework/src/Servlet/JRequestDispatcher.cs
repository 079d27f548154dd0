/*
 * Sends a request on to the URL fixed at construction, through the ASP.NET server object reached
 * via the request's HttpApplication. Both methods cast the request to JHttpServletRequest, so any
 * other implementation throws InvalidCastException.
 */
namespace BrileRix.Framework.Servlet {
  using System;
  
  using BrileRix.Framework.IO;
  using BrileRix.Framework.Lang;
  using BrileRix.Framework.Util;
  using BrileRix.Framework.Net;
  using System.Web;

  /// <summary>
  /// Description of JRequestDispatcher.
  /// </summary>
  public class JRequestDispatcher : IJRequestDispatcher {
    private String url;

    
    
    public JRequestDispatcher(String _url) {
      url = _url;
    }
    
    public void Forward(IJHttpServletRequest ireq, IJHttpServletResponse resp) {
      JHttpServletRequest jreq = (JHttpServletRequest)ireq;

      HttpApplication app = jreq.GetApplication();

      HttpServerUtility server = app.Server;

      // Transfer ends the current request, and passing true keeps its form and query collections
      // for the target.
      server.Transfer(url, true);
    }

    public void Include(IJHttpServletRequest ireq, IJHttpServletResponse resp) {
      JHttpServletRequest jreq = (JHttpServletRequest)ireq;

      HttpApplication app = jreq.GetApplication();

      HttpServerUtility server = app.Server;

      server.Execute(url);
    }
  }
}
