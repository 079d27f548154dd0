/*
 * Serves the performance samples that the Flash widget asks for, as an XML response. OnEnter
 * registers the handler as its own renderer, and then Render does the work. Render reads the
 * request parameters into fields and parses the buffer id and the optional timestamp. It then
 * fetches the samples from the metrics of either an operation or a web service and writes them
 * with no-cache headers. Each failure is logged and answered with a small `<sample-error>` XML
 * document. The fields are overwritten at the start of each Render, and MakeLogText reads them, so
 * the log and error text always describe the request being served.
 */
using BrileRix.Awpx;
using BrileRix.Awpx.Page;
using BrileRix.Framework;
using BrileRix.Framework.IO;
using BrileRix.Framework.Lang;
using BrileRix.Framework.Util;
using System;
using System.Security;
using System.Xml.Schema;
using BrileRix.Logging;
using BrileRix.Products.Deved.Model;
using BrileRix.Products.Deved.Ui.Common;
using BrileRix.Products.Deved.Ui.Framing;
using BrileRix.Products.Deved.Ui.Model;
using BrileRix.Products.Deved.Ui.Util;
using BrileRix.Products.Deved.Ui.Ws;

namespace BrileRix.Products.Deved.Ui.Flash
{
    /// <summary>
    /// Rendering Handler for the metrics spawned by Flash
    /// </summary>
    [Serializable]
    public class FlashPerformancePageHandler : AwpxPageHandler, AwpxRenderer
    {
        public new const String HANDLER_NAME = "FlashPerformancePageHandler.awpx";

        private String TimestampString;
        private String WebServiceId;
        private String OperationId;
        private String BufferIdStr;
        private String ShowWhat;

        private int BufferId = 0;
        private long Timestamp = 0L;

        #region Construction and Initialization
        /// <summary>
        /// Default/basic constructor
        /// </summary> 
        public FlashPerformancePageHandler()
            : base()
        {
        }

        public override AwpxForward OnEnter()
        {
            base.OnEnter();
            // Registering this object as the renderer is what routes the request to Render below;
            // the method returns no forward.
            SetRenderer(this);
            return null;
        }

        public virtual void SetPageHandler(AwpxPageHandler pPageHandler) { }

        public virtual AwpxPageHandler GetPageHandler()
        {
            return this;
        }
        #endregion

        public virtual void Render(AwpxRequestContext rc)
        {
            TimestampString = rc.GetRawParameter("timestamp");
            WebServiceId = rc.GetRawParameter("webServiceId");
            OperationId = rc.GetRawParameter("operationId");
            BufferIdStr = rc.GetRawParameter("bufferId");
            ShowWhat = rc.GetRawParameter("showWhat");

            try
            {
                // Every exception from parsing or from the buffer-name lookup takes the severe
                // path, so a missing or non-numeric bufferId ends the request here.
                BufferId = JInteger.ParseInt(BufferIdStr);
                String bufferName = KomUtils.GetBufferName(BufferId);
            }
            catch (Exception e)
            {
                LogSevereErrorAndReturn(rc, GetTextOrKey("error.label.flashInteractionError"), "Invalid bufferId [" + BufferIdStr + "] in Flash widget", e);
                return;
            }

            // The timestamp is optional: when it is absent, Timestamp keeps its current field
            // value, which is 0 on a new instance. Only a FormatException is caught here, so any
            // other exception from parsing propagates.
            if (TimestampString != null)
            {
                try
                {
                    Timestamp = JLong.ParseLong(TimestampString);
                }
                catch (FormatException e)
                {
                    LogSevereErrorAndReturn(rc, GetTextOrKey("error.label.flashInteractionError"), "Invalid timestamp [" + TimestampString + "] in Flash widget", e);
                    return;
                }
            }

            KomMetrics metrics = null;
            String samples = null;
            if (DevedLogger.IsFinest())
            {
                DevedLogger.GetLogger().Finest("Getting Metrics Samples for " + MakeLogText());
            }
            // An operationId takes precedence over webServiceId; if operationId is absent, the web
            // service branch runs with WebServiceId even when that is null too.
            if (OperationId != null)
            {
                try
                {
                    KuiOperation kuiOperation = KuiModel.GetOperation(OperationId);
                    metrics = kuiOperation.GetOperation().GetMetrics(BufferId);
                    samples = metrics.GetSamples(Timestamp);
                }
                catch (Exception e)
                {
                    // A failing lookup counts as a minor error; it is logged only at Finest level,
                    // but the client still receives the error XML.
                    LogMinorErrorAndReturn(rc, GetTextOrKey("error.label.getOperationMetrics", new string[] { OperationId }), e);
                    return;
                }
            }
            else
            {
                try
                {
                    KuiWebService kuiWebService = KuiModel.GetWebService(WebServiceId);
                    metrics = kuiWebService.GetWebService().GetMetrics(BufferId);
                    samples = metrics.GetSamples(Timestamp);
                }
                catch (Exception e)
                {
                    LogMinorErrorAndReturn(rc, GetTextOrKey("error.label.getWebServiceMetrics", new string[] { WebServiceId }), e);
                    return;
                }
            }
            if (DevedLogger.IsFinest())
            {
                DevedLogger.GetLogger().Finest("Got Metrics Samples for " + MakeLogText() + "\n" + samples);
            }
            AwpxResponse response = rc.GetResponse();
            response.SetContentType("text/xml");
            /* No caching at all */
            response.AddHeader("Pragma", "no-cache");
            response.AddHeader("Cache-Control", "no-cache");
            AwpxResponseWriter writer = response.GetWriter();
            // A null sample string leaves the body empty, but the content type is still text/xml.
            if (samples != null)
            {
                writer.Write(samples);
            }
            writer.Flush();
        }

        private void LogMinorErrorAndReturn(AwpxRequestContext rc, String errorText, Exception e)
        {
            // Minor errors go to the Finest level, so they stay invisible unless verbose logging
            // is on.
            DevedLogger.GetLogger().Finest(errorText + "\n" + MakeLogText() + "\n" + e.ToString());
            ReturnError(rc, errorText, null, e);
        }

        private void LogSevereErrorAndReturn(AwpxRequestContext rc, String errorText, String severeDetails, Exception e)
        {
            DevedLogger.GetLogger().Severe(errorText + " -- " + severeDetails + "\n" + MakeLogText() + "\n" + e.ToString());
            ReturnError(rc, errorText, severeDetails, e);
        }

        private void ReturnError(AwpxRequestContext rc, String errorText, String severeDetails, Exception e)
        {
            AwpxResponse response = rc.GetResponse();
            response.SetContentType("text/xml");
            AwpxResponseWriter writer = response.GetWriter();
            writer.Write("<sample-error>");
            writer.Write("<message>");
            // Each piece of text is escaped, so characters such as < or & in a parameter or
            // exception message cannot break the XML the widget parses.
            writer.Write(SecurityElement.Escape(errorText));
            writer.Write("</message>");
            writer.Write("<detail>");
            if (severeDetails != null)
            {
                writer.Write(SecurityElement.Escape(severeDetails));
                writer.Write(" -- ");
            }
            // The detail holds the severe details followed by " -- " (when given), then the
            // parameter dump and the exception, e.g. "Invalid bufferId [x] in Flash widget --
            // showWhat=[...] ... -- Exception = ...".
            writer.Write(SecurityElement.Escape(MakeLogText() + " -- Exception = " + e));
            writer.Write("</detail>");
            writer.Write("</sample-error>");
            writer.Flush();
        }

        private String MakeLogText()
        {
            // The timestamp is shown both raw and as a JDate built from the parsed value, so an
            // unparsed timestamp appears next to the date for 0.
            return "showWhat=[" + ShowWhat +
                "] -- timestamp=" + TimestampString + "(" + new JDate(Timestamp) + ") -- webServiceId=" + WebServiceId +
                " -- operationId=" + OperationId + " -- bufferId=" + BufferIdStr;
        }

        #region Debug utilities (just-in-case)
        /// <summary>
        /// Dumps a dump of the model
        /// </summary>
        /// <returns>a dump of the model</returns>
        public virtual String DumpModel()
        {
            return KuiModel.Dump();
        }
        #endregion
    }
}
