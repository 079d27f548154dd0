/*
 * Base for operation pages. It keeps the operation id in the navigation state under opid and uses
 * KuiModel to look up, by that id, the operation, its web service, their names and a link to the
 * service. Each getter reads the id again, so SetOperationId affects every later lookup.
 */
using BrileRix.Awpx.Page;
using BrileRix.Products.Deved.Ui.Model;
using BrileRix.Products.Deved.Ui.Ws;
using BrileRix.Products.Deved.Ui.Common;

namespace BrileRix.Products.Deved.Ui.Operation
{
  public class OperationPageHandlerBase : DevedPageHandler
  {
    public const string PARAM_OP_ID = "opid";
    
    public virtual string GetOperationId()
    {
      return GetNavigationStateAttribute(PARAM_OP_ID);
    }
    
    public virtual void SetOperationId(string operationId)
    {
      SetNavigationStateAttribute(PARAM_OP_ID, operationId);
    }
    
    /// <summary>
    /// Links to the main page of the web service that owns the current operation.
    /// </summary>
    public virtual string GetWebServiceLink()
    {
      KuiWebService ws = KuiModel.GetWebServiceFromOperation(GetOperationId());
      return WsMainPageHandler.MakeLink(ws.GetId());
    }
    
    public virtual string GetOperationName()
    {
      return KuiModel.GetOperationName(GetOperationId());
    }
    
    public virtual string GetWebServiceName()
    {
      KuiWebService ws = KuiModel.GetWebServiceFromOperation(GetOperationId());
      return ws.GetDisplayName();
    }
    
    public virtual KuiWebService GetWebService()
    {
      return KuiModel.GetWebServiceFromOperation(GetOperationId());
    }
    
    public virtual KuiOperation GetOperation()
    {
      KuiOperation op = KuiModel.GetOperation(GetOperationId());
      return op;
    }
  }
}
