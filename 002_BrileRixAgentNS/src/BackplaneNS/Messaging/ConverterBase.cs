/*
 * Moves message content between request or response messages and a Context that holds "request"
 * and "response" documents and their attachments. The public conversion methods hand off to
 * ReqToCtx, RespToCtx and CtxToResp, and the first two share MsgToCtx. When a message carries no
 * media type, the expected response type given at construction takes its place. For a multipart
 * message, the first part becomes the document and the whole message is wrapped as attachments.
 * Content that is not XML is replaced by a placeholder document whose root is a single
 * nonXMLResponse element.
 */
using System;

using BrileRix.AgentNS.BackplaneNS;
using BrileRix.Protocol.Mime;
using BrileRix.Util.Text;
using BrileRix.Wsutility.Messaging;
using BrileRix.Wsutility.Messaging.Messages;
using BrileRix.Xmlaccess;
using BrileRix.Wsutility.Wsclient;

namespace BrileRix.AgentNS.BackplaneNS.Messaging
{
    public abstract class ConverterBase : MessageConverter
    {
        private static readonly TextManager TxtMgr = Package.Errors;

        /// <summary>
        /// Fallback media type for responses in RespToCtx and CtxToResp. The constructor guarantees
        /// it is never null.
        /// </summary>
        internal MimeType M_expectedResponseType;

        public ConverterBase(MimeType expectedResponseType)
        {
            // Rejecting null here lets the response paths use this field as a fallback without
            // checking it.
            if (expectedResponseType == null) {
                throw new System.ArgumentException("Null \"expectedResponseType\" passed to " + Package.NAME + ".ConverterBase constructor.");
            }
            this.M_expectedResponseType = expectedResponseType;
        }

        /// <summary>
        /// The base class has no way to build a request from the context, so each subclass must
        /// supply one.
        /// </summary>
        public abstract void ContextToRequest(Context ctx, RequestMessage req);

		public virtual void RequestToContext(RequestMessage req, Context ctx)
        {
			ReqToCtx(req, ctx);
		}

        public virtual void ResponseToContext(ResponseMessage req, Context ctx)
        {
            RespToCtx(req, ctx);
        }

        public virtual void ContextToResponse(Context ctx, ResponseMessage resp)
        {
            CtxToResp(ctx, resp);
        }

        /// <summary>
        /// The expected type passed on is null, so a request without its own media type makes
        /// MsgToCtx throw.
        /// </summary>
        protected internal virtual MimeType ReqToCtx(RequestMessage resp, Context ctx)
        {
            return MsgToCtx(resp, ctx, true, null);
        }

        protected internal virtual MimeType RespToCtx(ResponseMessage resp, Context ctx)
        {
            return MsgToCtx(resp, ctx, false, M_expectedResponseType);
        }

        /// <summary>Converts the response context into the response message.</summary>
        /// <exception cref="MessageConversionException">Cannot convert context object or response message to output suitable for other side.</exception>
        protected internal virtual MimeType CtxToResp(Context ctx, ResponseMessage resp)
        {
            MessageContent cont = resp.GetMessageContent();
            MimeType type = resp.GetMediaType();

            DocumentInstance doc = null;
            Attachments a = null;

            // The agent's own (listener) response, which starts as text/html, or a message with no
            // media type takes the expected response type as its output format.
            if (type == null || resp is ListenerResponseMessage)
            {
                type = M_expectedResponseType;
            }

            // The document is read before the type check, but it is used only when the output type
            // is XML.
            doc = ctx.Get("response");

            a = ctx.GetResponseAttachments();
            
            // For a type that is not XML, the message content is left as it is, and the type
            // worked out above is still returned.
            if (MimeHelper.IsXML(type))
            {
                string enc = doc.GetEncoding();
                
                // The document's encoding is written into the value returned by MimeType.Copy, and
                // that value is then set as the message's media type ahead of the content.
                type = MimeType.Copy(type);
                MessageUtils.UpdateExternalEncoding(type, enc);

                resp.SetMediaType(type);

                resp.GetMessageContent().SetDocumentContent(doc);
            }

            return type;
        }

        /// <exception cref="MessageConversionException">Cannot obtain context object or web service message for other side.</exception>
        protected internal virtual MimeType MsgToCtx(Message msg, Context ctx, bool request, MimeType expectedType)
        {
            MessageContent cont = msg.GetMessageContent();
            MimeType type = msg.GetMediaType();
            Attachments a = null;
            DocumentInstance doc;
            Message part = msg;

            // A single-part message with no type of its own takes expectedType. It is null for
            // requests.
            if (type == null)
            {
                type = expectedType;
            }

            if (type == null)
            {
                // The message key is filled with "request" or "response" depending on which side
                // failed.
                throw new MessageException(TxtMgr.GetFormatted("unknown-type",
                    (request ? "request" : "response")));
            }

            if (msg.IsMultiPart())
            {
                // For multipart messages, the type and content of part 0 replace the message-level
                // values. The returned type is therefore the root part's type.
                part = msg.GetPartList().GetPart(0);
                a = new Attachments(msg);
                type = part.GetMediaType();
                cont = part.GetMessageContent();
            }

            if (MimeHelper.IsXML(type))
            {
                doc = cont.GetDocumentContent();
            }

            else
            {
                // Not XML, so a placeholder document stands in for the content
                System.Xml.XmlDocument newDoc = DocumentInstanceFactory.NewDocument();

                System.Xml.XmlElement root = BrileRix.Xmlaccess.Xml.DOM.CreateElementWithNamespaceDecl(newDoc,
                    "http://namespace.example/amf", "ap", "nonXMLResponse");
                newDoc.AppendChild(root);
                
                doc = DocumentInstanceFactory.Create(newDoc, false);
            }

            // The attachments are stored even when they are null, which happens for single-part
            // messages. This replaces any attachments the context held before.
            if (request)
            {
                ctx.SetRequestAttachments(a);
                ctx.Add("request", doc);
            }

            else
            {
                ctx.SetResponseAttachments(a);
                ctx.Add("response", doc);
            }

            return type;
        }
    }
}
