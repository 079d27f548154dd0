/*
 * Loads the metrics samples of one web service for the buffer id held in the navigation state and
 * exposes them to the page as a spreadsheet export. Init reads the web service id and the bufferId
 * attribute, parses the id, asks the web service for its metrics and wraps their samples in
 * ExcelData, rethrowing each failure as a TotalDisplayDevedException with a localized label.
 * GetSamples, GetStartTime and GetEndTime all read Data, so they work only after Init has
 * succeeded. MakeLink builds the URL that carries both parameters back to this page.
 */
using System;
using BrileRix.Awpx.Framework.Controller;
using BrileRix.Awpx.Framing;
using BrileRix.Awpx.Handlers;
using BrileRix.Awpx.Page;
using BrileRix.Framework;
using BrileRix.Framework.Lang;
using BrileRix.Framework.Util;
using BrileRix.Products.Deved.Model;
namespace BrileRix.Products.Deved.Ui.Ws
{
	/// <summary>
	///   Navigation Object corresponding to Deved Web Service Excel page
	/// </summary>
	public class WsExcelPageHandler : WsPageHandlerBase
	{
		public const string PARAM_BUFFER_ID = "bufferId";
		private int BufferId;
		private KomMetrics Metrics;
		private Common.ExcelData Data;
		public override void Init()
		{
			base.Init();
			GetWebServiceId();
			AwpxRequestContext requestContext = GetRequestContext();
			string idString = GetNavigationStateAttribute(PARAM_BUFFER_ID);
			try
			{
				// A bufferId that ParseInt rejects with a FormatException ends the page with an
				// internal-error display; no default buffer id is substituted.
				BufferId = JInteger.ParseInt(idString);
			}
			catch (FormatException e)
			{
				throw new Ui.Error.TotalDisplayDevedException(this, GetTextOrKey("error.label.internalError"), "Invalid bufferId [" + Support.ToString(idString) + "]", e);
			}
			try
			{
				Metrics = GetWebService().GetMetrics(BufferId);
			}
			catch (Model.KuiWebServiceNotFoundException e)
			{
				throw new Ui.Error.TotalDisplayDevedException(this, GetTextOrKey("error.label.webServiceNotFound", GetWebServiceId()), GetTextOrKey("error.label.getWebServiceMetrics", GetWebServiceId()), e);
			}
			try
			{
				// The 0 passed to GetSamples is the sample period start time, so the samples are
				// not bounded by an earlier request.
				Data = new Ui.Common.ExcelData(Metrics.GetSamples(0), BufferId);
			}
			catch (Exception e)
			{
				throw new Ui.Error.TotalDisplayDevedException(this, GetTextOrKey("error.label.getWebServiceMetrics", GetWebServiceId()), "Getting metrics for WebService [" + Support.ToString(GetWebServiceId()) + "]", e);
			}
			// The attachment header and spreadsheet content type are set only when the user-agent
			// contains "Windows" (a case-sensitive match); other clients get the renderer's
			// default headers.
			if (requestContext.GetHeader("user-agent").IndexOf("Windows") >= 0)
			{
				AwpxTaggedPageRenderer renderer = (AwpxTaggedPageRenderer) GetRenderer();
				string filename = Data.MakeFilename(GetWebServiceId());
				renderer.SetHeader("Content-Disposition", "attachment; filename=" + Support.ToString(filename));
				renderer.SetContentType("application/vnd.ms-excel");
			}
		}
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
		/// The result is "ws/WsExcel.xhtml" with the web service id and then the buffer id appended
		/// by AddUrlParameter.
		/// </summary>
		public static new string MakeLink(string wsId, string bufferId)
		{
			string link = "ws/WsExcel.xhtml";
			link = AwpxFramingNavigator.AddUrlParameter(link, WsPageHandlerBase.PARAM_WS_ID, wsId);
			link = AwpxFramingNavigator.AddUrlParameter(link, PARAM_BUFFER_ID, bufferId);
			return link;
		}
	}
}
