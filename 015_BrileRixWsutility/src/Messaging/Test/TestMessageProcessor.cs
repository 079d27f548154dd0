/*
 * Test message processor that walks a request through a small state machine and tries to recognise
 * a SOAP request. ProcessRequest stores the request and response, runs the SOAP check, prints any
 * exception to the console instead of rethrowing it, and moves to NEED_RESPONSE. ProcessResponse
 * then moves to DONE. The SOAP check uses the media type to record in M_protocol whether the
 * POSTed body is SOAP 1.2 or SOAP 1.1.
 */
using System;
using System.Xml;
using BrileRix.Framework;
using BrileRix.Framework.IO;
using BrileRix.Framework.Lang;
using BrileRix.Logging;
using BrileRix.Protocol.Mime;
using BrileRix.Wsutility.Messaging.Messages;
using BrileRix.Wsutility.Messaging.Packagings.Mime;
using BrileRix.Wsutility.Messaging.Service;
using BrileRix.Wsutility.Messaging.Transports.Http;
using BrileRix.Xmlaccess.Xml;

namespace BrileRix.Wsutility.Messaging.Test
{
    using DOM = BrileRix.Xmlaccess.Xml.DOM;
    public class TestMessageProcessor : Service.MessageProcessor
    {
        /// <summary>
        /// Starts at NEED_REQUEST, and each Process call below sets the next state.
        /// </summary>
        private MessageProcessorState M_state = MessageProcessorState.NEED_REQUEST;
        private MessageTransactionState M_txn = MessageTransactionState.COMMIT;
        private TestService M_service;
        private MessageListener M_listener;
        private string M_requestPath;
        private RequestMessage M_request;
        private ResponseMessage M_response;
        /// <summary>
        /// Holds "SOAP-1.2", "SOAP-1.1" or null, and is reset at the start of each request.
        /// </summary>
        private object M_protocol;

        internal TestMessageProcessor(TestService service, MessageListener listener, string path)
        {
            M_service = service;
            M_listener = listener;
            M_requestPath = path;
        }

        public virtual MessageProcessorState GetState()
        {
            return M_state;
        }

        public virtual MessageTransactionState GetTransactionState()
        {
            return M_txn;
        }

        public virtual RequestMessage GetRequest()
        {
            return M_request;
        }

        public virtual ResponseMessage GetResponse()
        {
            return M_response;
        }

        public virtual MessageProcessorState ProcessRequest(ListenerRequestMessage request, ListenerResponseMessage response)
        {
            M_request = request;
            M_response = response;
            M_protocol = null;
            try
            {
                TrySoapRequest();
            }
            catch (Exception t)
            {
              // Any failure during the check is printed and swallowed, so the state still
              // advances.
              ThrowableSupport.printStackTraceToConsole(t);
            }

            M_state = MessageProcessorState.NEED_RESPONSE;
            return M_state;
        }

        /// <summary>
        /// Returns false for methods other than GET and POST, GET requests that are not HTTP
        /// messages, empty multipart lists, missing content and non-XML media types.
        /// </summary>
        private bool TrySoapRequest()
        {
            WebMethod method = M_request.GetWebMethod();
            if (method == WebMethod.GET)
            {
                if (!(M_request is HttpRequestMessage))
                {
                    return false;
                }

                HttpRequestMessage hmsg = (HttpRequestMessage)M_request;
                string uri = hmsg.GetQueryString();

            }
            else if (method == WebMethod.POST)
            {
                Message msg;
                // For multipart requests only the first part is inspected as the SOAP envelope.
                if (M_request.IsMultiPart())
                {
                    MessagePartList parts = M_request.GetPartList();
                    if (parts.Size() > 0)
                    {
                        msg = parts.GetPart(0);
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    msg = M_request;
                }

                MessageContent content = msg.GetMessageContent();
                if (content == null)
                {
                    return false;
                }

                MimeType type = msg.GetMediaType();
                // Tested before the general XML check, so a type that passes both is treated as
                // SOAP 1.2.
                if (type.IsType("application", "soap+xml"))
                {
                    string action = type.GetParam("action");
                    // Set before the envelope is read, so if reading throws the protocol stays
                    // "SOAP-1.2". In the 1.1 branch it is set afterwards and so stays null.
                    M_protocol = "SOAP-1.2";
                    XmlElement envelope = MessageUtils.GetElementContent(content);
                    DOM.IsNodeNamed(envelope, "http://www.w3.org/2003/05/soap-envelope", "Envelope");
                }
                else if (MimeHelper.IsXML(type))
                {
                    string action = M_request.GetSoapAction();
                    XmlElement envelope = MessageUtils.GetElementContent(content);
                    DOM.IsNodeNamed(envelope, "http://schemas.xmlsoap.org/soap/envelope/", "Envelope");
                    M_protocol = "SOAP-1.1";
                }
                else
                {
                    return false;
                }
            }
            else
            {
                return false;
            }

            return true;
        }

        public virtual MessageProcessorState ProcessResponse(SenderResponseMessage response)
        {
            M_state = MessageProcessorState.DONE;
            return M_state;
        }

        public virtual MessageProcessorState ReportEndTime(long endTime)
        {
            // Only valid from MUST_FORWARD. Any other state throws InvalidOperationException with
            // the current state in the message.
            if (M_state != MessageProcessorState.MUST_FORWARD)
            {
                throw new InvalidOperationException("reportEndTime called but state is not MUST_FORWARD. It is " + Support.ToString(M_state));
            }
            M_state = MessageProcessorState.DONE;
            return M_state;
        }
    }
}
