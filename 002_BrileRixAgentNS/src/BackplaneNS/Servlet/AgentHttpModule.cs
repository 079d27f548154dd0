using System;
using System.IO;
using System.Web;
using BrileRix.Framework.Lang;
using BrileRix.Framework.Servlet;
using BrileRix.Logging;
using BrileRix.Protocol.Mime;
using BrileRix.Wsutility.Messaging;
using BrileRix.Wsutility.Messaging.Messages;
using BrileRix.Wsutility.Messaging.Service;
using BrileRix.Wsutility.Messaging.Transports.Http;
using BrileRix.Wsutility.Messaging.Transports.Http.Servlet;
using BrileRix.Xmlaccess;

namespace BrileRix.AgentNS.BackplaneNS.Servlet
{
    /// <summary>
    /// The agent's ASP.NET front, registered as an IHttpModule in the web application's
    /// web.config. It creates the one ServletDriver on the first request (its parameters come from
    /// the BrileRix/Agent section through JServletContext), answers "?wsdl" GETs through DoGet,
    /// and hands every other request to StartRequest and the processor it returns: DONE writes the
    /// agent's answer, NEED_RESPONSE lets the application handle the request and feeds its
    /// response back through ProcessResponse, MUST_FORWARD lets the application handle it and
    /// reports the end time. The driver is destroyed when the application domain unloads.
    /// </summary>
    public class AgentHttpModule : IHttpModule
    {
        private static readonly Logger Logger = Logger.GetLogger(ServletDriver.CLASS_NAME + ".AgentHttpModule");
        private const string PROCESSOR_ITEM = "BrileRix.AgentNS.MessageProcessor";

        private static readonly object DriverLock = new object();
        private static ServletDriver Driver;

        public void Init(HttpApplication app)
        {
            app.PostAuthenticateRequest += OnAuthenticatedRequest;
            app.EndRequest += OnEndRequest;
        }

        public void Dispose()
        {
        }

        internal static ServletDriver GetDriver(HttpContext context)
        {
            lock (DriverLock)
            {
                if (Driver == null)
                {
                    ServletDriver driver = new ServletDriver();
                    string appName = context.Request.ApplicationPath.Trim('/');
                    driver.Init(new JServletContext(), appName.Length == 0 ? "ROOT" : appName);
                    AppDomain.CurrentDomain.DomainUnload += delegate { driver.Destroy(); };
                    Driver = driver;
                }
                return Driver;
            }
        }

        private void OnAuthenticatedRequest(object sender, EventArgs e)
        {
            HttpApplication app = (HttpApplication) sender;
            HttpRequest httpRequest = app.Context.Request;
            // Mono's System.Web reads the body through the request's filter once, when the input
            // stream is first made: the agent runs the request there, and the application reads
            // what the filter hands on, the request as the input actions left it.
            bool answered = false;
            RequestFilter filter = new RequestFilter(httpRequest.Filter, delegate(byte[] body) { answered = Service(app, app.Context, ref body); return body; });
            httpRequest.Filter = filter;
            httpRequest.InputStream.Position = 0;
            if (!filter.Done)
            {
                // A module before the agent (the traffic tap) made the input stream already, so the
                // filter is never read: the agent runs on that stream, and the application gets the
                // body as it came.
                MemoryStream original = new MemoryStream();
                httpRequest.InputStream.CopyTo(original);
                httpRequest.InputStream.Position = 0;
                byte[] body = original.ToArray();
                answered = Service(app, app.Context, ref body);
            }
            if (answered)
            {
                app.CompleteRequest();
            }
        }

        /// <summary>
        /// Runs one request through the agent; returns true when the agent has answered it, false
        /// when the application is to handle it; body is then the request the application gets.
        /// </summary>
        internal static bool Service(HttpApplication app, HttpContext context, ref byte[] body)
        {
            ServletDriver driver = GetDriver(context);
            HttpRequest httpRequest = context.Request;
            JHttpServletRequest request = new JHttpServletRequest(httpRequest, app, new MemoryStream(body));
            JHttpServletResponse response = new JHttpServletResponse(context.Response, app);

            if ("GET".Equals(httpRequest.HttpMethod) && driver.DoGet(request, response))
            {
                return true;
            }
            MessageProcessor processor = driver.StartRequest(request);
            if (processor == null)
            {
                return false;
            }
            ServletResponseMessage listenerResponse = new ServletResponseMessage(driver, response);
            MessageProcessorState state = processor.ProcessRequest(
                new ServletListenerRequestMessage(driver, request), listenerResponse);
            if (state == MessageProcessorState.DONE)
            {
                listenerResponse.FlushChanges();
                return true;
            }
            context.Items[PROCESSOR_ITEM] = processor;
            body = processor.GetRequest().GetMessageContent().GetBytesContent();
            if (state == MessageProcessorState.NEED_RESPONSE)
            {
                context.Response.Filter = new ResponseFilter(processor, context.Response);
            }
            return false;
        }

        private void OnEndRequest(object sender, EventArgs e)
        {
            HttpContext context = ((HttpApplication) sender).Context;
            MessageProcessor processor = (MessageProcessor) context.Items[PROCESSOR_ITEM];
            if (processor != null && processor.GetState() == MessageProcessorState.MUST_FORWARD)
            {
                processor.ReportEndTime(JSystem.CurrentTimeMillis());
            }
        }

        /// <summary>
        /// The request's filter: the first read hands the body to Rewrite and reads back what it
        /// returns.
        /// </summary>
        internal class RequestFilter : MemoryStream
        {
            private readonly Stream Source;
            private readonly Func<byte[], byte[]> Rewrite;
            internal bool Done;

            internal RequestFilter(Stream source, Func<byte[], byte[]> rewrite)
            {
                Source = source;
                Rewrite = rewrite;
            }

            public override int Read(byte[] buffer, int offset, int count)
            {
                if (!Done)
                {
                    Done = true;
                    MemoryStream original = new MemoryStream();
                    Source.CopyTo(original);
                    byte[] bytes = Rewrite(original.ToArray());
                    Write(bytes, 0, bytes.Length);
                    Position = 0;
                }
                return base.Read(buffer, offset, count);
            }
        }

        /// <summary>
        /// The application's response as the response the agent's output phase works on.
        /// </summary>
        internal class ApplicationResponseMessage : BasicHttpResponseMessage, SenderResponseMessage
        {
            internal ApplicationResponseMessage(int status, string contentType, byte[] content)
            {
                SetHttpStatusCode(status);
                SetMediaType(MessageUtils.CreateMediaTypeFrom(contentType == null || contentType.Length == 0 ? "text/xml" : contentType));
                SetMessageContent(new BytesMessageContentCache(content));
            }
        }

        /// <summary>
        /// Collects what the application writes; when the response is flushed, the collected bytes
        /// go through the processor's response phases and what they leave is written instead.
        /// </summary>
        internal class ResponseFilter : Stream
        {
            private readonly MessageProcessor Processor;
            private readonly HttpResponse Response;
            private readonly Stream Sink;
            private readonly MemoryStream Collected = new MemoryStream();
            private bool Done;

            internal ResponseFilter(MessageProcessor processor, HttpResponse response)
            {
                Processor = processor;
                Response = response;
                Sink = response.Filter;
            }

            public override void Write(byte[] buffer, int offset, int count)
            {
                Collected.Write(buffer, offset, count);
            }

            public override void Flush()
            {
                if (Done || Collected.Length == 0)
                {
                    return;
                }
                Done = true;
                ApplicationResponseMessage message = new ApplicationResponseMessage(
                    Response.StatusCode, Response.ContentType, Collected.ToArray());
                byte[] bytes;
                try
                {
                    Processor.ProcessResponse(message);
                    bytes = message.GetMessageContent().GetBytesContent();
                    MimeType type = message.GetMediaType();
                    if (type != null)
                    {
                        Response.ContentType = type.ToString();
                    }
                }
                catch (Exception e)
                {
                    Logger.Log(Level.SEVERE, "Response processing failed: {0}", e);
                    // The application's response is not sent unprocessed: the agent answers with
                    // the fault, as for a request it fails on.
                    DocumentInstance fault = XMLUtil.BuildFault("Server.UnexpectedException",
                        "Unexpected exception \"" + e.Message + "\" while processing the response.", null, e);
                    bytes = fault.GetSource();
                    Response.StatusCode = 500;
                    Response.ContentType = "text/xml; charset=" + fault.GetEncoding();
                }
                Sink.Write(bytes, 0, bytes.Length);
                Sink.Flush();
            }

            public override void Close()
            {
                Flush();
                Sink.Close();
                base.Close();
            }

            public override bool CanRead { get { return false; } }
            public override bool CanSeek { get { return false; } }
            public override bool CanWrite { get { return true; } }
            public override long Length { get { return Collected.Length; } }
            public override long Position { get { return Collected.Position; } set { throw new NotSupportedException(); } }
            public override int Read(byte[] buffer, int offset, int count) { throw new NotSupportedException(); }
            public override long Seek(long offset, SeekOrigin origin) { throw new NotSupportedException(); }
            public override void SetLength(long value) { throw new NotSupportedException(); }
        }
    }
}
