/*
 * Header page for an operation: on entry it records the operation id under the OperationHeader
 * token in the request trace when tracing is on, and it returns no forward.
 */
using BrileRix.Awpx.Page;
using BrileRix.Products.Deved.Ui.Common;
using BrileRix.Products.Deved.Ui.Error;
using BrileRix.Products.Deved.Ui.Model;
using BrileRix.Products.Deved.Ui.Ws;

namespace BrileRix.Products.Deved.Ui.Operation
{
  public class OperationHeaderPageHandler : OperationPageHandlerBase
  {
    public const string TRACE_TOKEN = "OperationHeader";
    
    public override AwpxForward OnEnter()
    {
      if (GetRequestContext().IsTrace()) {
        GetRequestContext().GetTrace().Add(TRACE_TOKEN, GetOperationId());
      }
      return null;
    }
  }
}
