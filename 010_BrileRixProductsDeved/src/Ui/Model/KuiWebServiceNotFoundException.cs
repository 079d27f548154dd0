/*
 * Exception that carries the identifier of a web service that could not be found, so code catching
 * it can report which one through GetWebServiceId.
 */
using System;

using BrileRix.Products.Deved.Ui.Common;

namespace BrileRix.Products.Deved.Ui.Model
{
  [Serializable]
  public class KuiWebServiceNotFoundException : KuiException
  {
    private string WebServiceId = null;
    
    public KuiWebServiceNotFoundException(string webServiceId)
    {
      WebServiceId = webServiceId;
    }
    
    public KuiWebServiceNotFoundException(string webServiceId, string text) : base(text)
    {
      WebServiceId = webServiceId;
    }
    
    public virtual string GetWebServiceId()
    {
      return WebServiceId;
    }
  }
}
