using Microsoft.Web.Services;
using BrileRix.Framework.Servlet;
using BrileRix.Protocol.Mime;
using BrileRix.Wsutility.Messaging.Messages;

namespace BrileRix.Wsutility.Messaging.Transports.Http.Servlet
{
  /// <exclude>Internal; not part of the public API, may be removed from future releases.
  /// Do not use.</exclude>
  public interface ServletRequestMessage : HttpRequestMessage {

  	/// <exclude>Internal; not part of the public API, may be removed from future releases.
  	/// Do not use.</exclude>
    IJHttpServletRequest GetHttpServletRequest();
  }
}
