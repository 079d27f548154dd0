/*
 * Page handler that exports one metrics buffer of an operation as spreadsheet data. Init reads the
 * buffer id from the navigation state and parses it. It then fetches that buffer's metrics from
 * the operation and wraps the samples in ExcelData. Each failure is rethrown as a full-page deved
 * exception with a localized label. For clients whose user agent contains Windows, it sets an
 * attachment file name and the Excel content type so the response is downloaded as a file. The
 * getters expose the samples and time range to the page, and MakeLink builds the URL that leads
 * here.
 */
using System;

using BrileRix.Awpx.Page;
using BrileRix.Awpx.Framework.Controller;
using BrileRix.Awpx.Framing;

using BrileRix.Framework;
using BrileRix.Framework.Util;
using BrileRix.Framework.Lang;

using BrileRix.Products.Deved.Ui.Error;
using BrileRix.Products.Deved.Ui.Model;
using BrileRix.Products.Deved.Ui.Common;
using BrileRix.Products.Deved.Model;

namespace BrileRix.Products.Deved.Ui.Operation
{
  public class OperationExcelPageHandler : OperationPageHandlerBase
  {
    public const string PARAM_BUFFER_ID = "bufferId";

    /// <summary>
    /// Parsed from the bufferId navigation attribute; it selects which metrics buffer of the
    /// operation is exported.
    /// </summary>
    private int BufferId;
    private KomMetrics Metrics;
    private ExcelData Data;
    
    public override void Init()
    {
      base.Init();
      AwpxRequestContext requestContext = GetRequestContext();
      
      string bufferId = GetNavigationStateAttribute(PARAM_BUFFER_ID);
      try {
        // A non-numeric value such as "abc" raises FormatException, which becomes an
        // internal-error page naming the bad value.
        BufferId = JInteger.ParseInt(bufferId);
      }
      catch (FormatException e) {
        Exception de = new TotalDisplayDevedException(this,
                                                      GetTextOrKey("error.label.internalError"), 
                                                      "Invalid bufferId [" + Support.ToString(bufferId) + "]",
                                                      e);
        if (de == e) {
          throw;
        }
        throw de;
      }
      
      try {
        // An unknown operation and an operation whose web service cannot be found get separate
        // messages, each including the operation id.
        Metrics = GetOperation().GetMetrics(BufferId);
      }
      catch (KuiOperationNotFoundException e) {
        Exception de = new TotalDisplayDevedException(this,
                                                      GetTextOrKey("error.label.operationNotFound", new string[] { GetOperationId() }), 
                                                      GetTextOrKey("error.label.getOperationMetrics", new string[] { GetOperationId() }),
                                                      e);
        if (de == e) {
          throw;
        }
        throw de;
      }
      catch (KuiWebServiceNotFoundException e) {
        Exception de = new TotalDisplayDevedException(this,
                                                      GetTextOrKey("error.label.webServiceNotFoundForOperation", new string[] { GetOperationId() }), 
                                                      "Cannot get Web Service for Operation [" + Support.ToString(GetOperationId()) + "]",
                                                      e);
        if (de == e) {
          throw;
        }
        throw de;
      }
      
      try {
        // Only sample set 0 of the metrics is exported; any failure while building the data is
        // reported as a metrics error.
        Data = new ExcelData(Metrics.GetSamples(0), BufferId);
      }
      catch (Exception e) {
        Exception de = new TotalDisplayDevedException(this,
                                                      GetTextOrKey("error.label.getOperationMetrics", new string[] { GetOperationId() }), 
                                                      "Getting metrics for Operation [" + Support.ToString(GetOperationId()) + "]",
                                                      e);
        if (de == e) {
          throw;
        }
        throw de;
      }
      
      // Only Windows user agents get the download headers; other clients receive the same data
      // without the attachment headers.
      if (requestContext.GetHeader("user-agent").IndexOf("Windows") >= 0)
      {
        AwpxTaggedPageRenderer renderer = (AwpxTaggedPageRenderer)GetRenderer();
        // The download file name is derived from the operation id by ExcelData.
        string filename = Data.MakeFilename(GetOperationId());
        renderer.SetHeader("Content-Disposition", "attachment; filename=" + Support.ToString(filename));
        renderer.SetContentType("application/vnd.ms-excel");
      }
    }
    
    /// <summary>
    /// Data is assigned only in Init, so these getters depend on Init having completed.
    /// </summary>
    public virtual IJCollection GetSamples()
    {
      return Data.GetSamples();
    }
    
    public virtual JDate GetStartTime()
    {
      return Data.GetStartTime();
    }
    
    public virtual JDate GetEndTime()
    {
      return Data.GetEndTime();
    }
    
    /// <summary>
    /// Builds a page-relative URL: for opId "op1" and bufferId "2", the framing navigator appends
    /// opid and bufferId parameters with those values to operation/OperationExcel.xhtml.
    /// </summary>
    public static string MakeLink(string opId, string bufferId)
    {
      string url = "operation/OperationExcel.xhtml";
      url = AwpxFramingNavigator.AddUrlParameter(url, PARAM_OP_ID, opId);
      url = AwpxFramingNavigator.AddUrlParameter(url, PARAM_BUFFER_ID, bufferId);
      return url;
    }
  }
}
