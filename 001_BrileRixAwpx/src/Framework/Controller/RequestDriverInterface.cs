using BrileRix.Framework.Util;

using BrileRix.Awpx.Page;
using BrileRix.Awpx.Framework.View;
using BrileRix.Awpx.Framework.Common;

namespace BrileRix.Awpx.Framework.Controller 
{
  /// <summary>Request Driver interface.  The resposibility of a request driver is to read the
  /// AwpxRequestDriverContext (which contains info about a 'Driver' - which for
  /// a PageRequestDriver is a page), and to service that request.  The Context
  /// also contains the Page History (which is a stack of client states)
  /// </summary>
  public interface RequestDriverInterface 
  {
    /// <summary>
    /// Init and Destroy bracket the driver's life: Init is expected before requests are serviced
    /// and Destroy after the last one.
    /// </summary>
    void Init();
    void Destroy();

    /// <summary>
    /// The driver context is set before ServiceRequest, which reads the driver and the page history
    /// from it.
    /// </summary>
    void SetRequestDriverContext(AwpxRequestDriverContext context);
    AwpxRequestDriverContext GetRequestDriverContext();

    void ServiceRequest(RequestContext context);
    ApplicationBase GetApplication();
    TagEngine GetTagEngine();
    PageHandlerFactory GetPageHandlerFactory();
  }
}
