/*
 * Provides a single shared converter for XML messages whose expected response type is text/xml. A
 * request's document comes from the message body, or from its first part when the message is
 * multipart, in which case the whole message is also stored as request attachments. Responses are
 * read through the base RespToCtx and then rejected if they are not XML. ContextToResponse writes
 * the response document either as the root of a multipart body built from the attachments or as
 * plain text/xml.
 */
using System;

using BrileRix.AgentNS.BackplaneNS;
using BrileRix.Protocol.Mime;
using BrileRix.Util.Text;
using BrileRix.Wsutility.Messaging;
using BrileRix.Wsutility.Messaging.Messages;
using BrileRix.Wsutility.Wsclient;
using BrileRix.Xmlaccess;
using BrileRix.Framework.Mail;

namespace BrileRix.AgentNS.BackplaneNS.Messaging
{
    public class XMLConverter : ConverterBase
    {
        private static readonly TextManager TxtMgr = Package.Errors;

        private static readonly MimeType XML_MT;

        public static readonly XMLConverter Instance;

        /// <summary>
        /// XML_MT must be assigned before Instance is created, because the constructor passes it to
        /// the base constructor, which throws on null. A format failure is rethrown as a
        /// SystemException.
        /// </summary>
        static XMLConverter()
        {
            try
            {
                XML_MT = new MimeType("text/xml");
            }
            catch(MimeTypeFormatException e)
            {
                throw new System.SystemException(e.ToString());
            }

            Instance = new XMLConverter();
        }

        /// <summary>
        /// The constructor is private, so Instance is the only object of this class.
        /// </summary>
        private XMLConverter() : base(XML_MT)
        {
        }

        /// <exception cref="MessageConversionException">Cannot obtain context object or web service message for other side.</exception>
        public override void RequestToContext(RequestMessage req, Context ctx)
        {
            DocumentInstance doc;

            // Obtain root document.
            if (req.IsMultiPart())
            {
                MessagePart mp = req.GetPartList().GetPart(0);
                doc = mp.GetMessageContent().GetDocumentContent();
                Attachments att = new Attachments(req);
                // Unlike the base MsgToCtx, a single-part request leaves the context's request
                // attachments as they were instead of setting them to null.
                ctx.SetRequestAttachments(att);
            }

            else
            {
                doc = req.GetMessageContent().GetDocumentContent();
            }

            ctx.Add("request", doc);
        }

        public override void ContextToRequest(Context ctx, RequestMessage req)
        {
            DocumentInstance doc = ctx.Get("request");
            Attachments att = ctx.GetRequestAttachments();

            // The document is written into the request only when the context holds no request
            // attachments.
            if (att == null)
            {
                req.GetMessageContent().SetDocumentContent(doc);
            }
        }

        /// <exception cref="MessageConversionException">Response message is not XML</exception>
        /// <exception cref="MessageConversionException">Cannot convert context object or response message to output suitable for other side.</exception>
        public override void ResponseToContext(ResponseMessage resp, Context ctx)
        {
            MimeType type = RespToCtx(resp, ctx);

            // RespToCtx has already stored a "response" document, which may be the non-XML
            // placeholder, before this check throws.
            if (!MimeHelper.IsXML(type))
            {
                throw new MessageConversionException(TxtMgr.GetFormatted("response-not-xml",
                    type.ToString()));
            }
        }

        /// <summary>Converts the response context into the response message.
        /// </summary>
        /// <exception cref="MessageConversionException">Cannot convert context object or response message to output suitable for other side.</exception>
        public override void ContextToResponse(Context ctx, ResponseMessage resp)
        {
            DocumentInstance doc = ctx.Get("response");
            
            // Without a response document the message is left untouched.
            if (doc != null)
            {
                Attachments att = ctx.GetResponseAttachments();
                string enc = doc.GetEncoding();
                
                if (att != null)
                {
                    try
                    {
                        // The document becomes the root part, and the message body is the
                        // serialized multipart bytes under the attachments' content type.
                        att.SetRootPart(doc);
                        resp.SetMediaType(MessageUtils.CreateMediaTypeFrom(att.GetContentType()));
                        resp.GetMessageContent().SetBytesContent(att.GetBytes());
                    }
                    
                    catch (System.IO.IOException e)
                    {
                        // IO and messaging failures during serialization are both reported as
                        // MessageConversionException.
                        throw new MessageConversionException(e.ToString());
                    }

                    catch (JMessagingException e)
                    {
                        throw new MessageConversionException(e.ToString());
                    }
                }
                
                else
                {
                    // The document's encoding is used only on this single-part path, where it goes
                    // into the text/xml media type.
                    resp.SetMediaType(MessageUtils.CreateMediaTypeFrom("text/xml", enc));
                    resp.GetMessageContent().SetDocumentContent(doc);
                }
            }
        }
    }
}
