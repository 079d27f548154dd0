/*
 * HTTP request message built on the basic request message. It adds a query string, MIME-header
 * views over the HTTP headers and writing to an output stream. MIME header reads go through
 * HttpUtils, which hides the encoding headers and supplies a MIME version, while MIME header
 * writes go straight to the message headers. WriteTo emits an HTTP/1.0 request head followed by
 * the content bytes.
 */
using System;
using System.IO;
using System.Text;
using BrileRix.Framework.IO;
using BrileRix.Framework.Lang;
using BrileRix.Logging;
using BrileRix.Protocol.Mime;
using BrileRix.Wsutility.Messaging.Basic;
using BrileRix.Wsutility.Messaging.Messages;
using BrileRix.Wsutility.Messaging.Packagings.Mime;
using StringBuilderMappings = BrileRix.System_Mappings.StringBuilder;

namespace BrileRix.Wsutility.Messaging.Transports.Http
{
    /// <summary>
    /// A basic implementation of
    /// <see cref="BrileRix.Wsutility.Messaging.Transports.Http.HttpRequestMessage">HttpRequestMessage</see>.
    /// </summary>
    public class BasicHttpRequestMessage : BasicRequestMessage, HttpRequestMessage
    {
        /// <summary>
        /// Kept apart from the request URI and copied by CopyHeadersFrom.
        /// </summary>
        protected internal string M_queryString;

        /// <summary>
        /// Only pending part-list changes are flushed, so a message without parts has nothing to do
        /// here.
        /// </summary>
        public override void FlushChanges()
        {
            if (M_parts != null)
            {
                M_parts.FlushChanges();
            }
        }

        public override string GetMessageTypeName()
        {
            return "BasicHttpRequestMessage";
        }

        public override void SetMediaType(MimeType type)
        {
            base.SetMediaType(type);
            // Keeps the Content-Type header in step with the media type; a null type passes a null
            // header value.
            string value = (type == null) ? null : type.ToString();
            SetMessageHeader(HttpUtils.CONTENT_TYPE, value);
        }

        public virtual string GetQueryString()
        {
            return M_queryString;
        }

        public virtual void SetQueryString(string q)
        {
            M_queryString = q;
        }

        public virtual string GetMimeHeader(string name)
        {
            return HttpUtils.GetMimeHeaderValue(this, name);
        }

        public virtual void AddMimeHeader(string name, string value)
        {
            AddMessageHeader(name, value);
        }

        public virtual void SetMimeHeader(string name, string value)
        {
            SetMessageHeader(name, value);
        }

        /// <summary>
        /// Iterates the message headers without Content-Encoding and Transfer-Encoding, ending with
        /// MIME-Version 1.0.
        /// </summary>
        public virtual MessageHeaderIterator GetMimeHeaders()
        {
            return new HttpMimeHeaderIterator(this);
        }

        public virtual void CopyHeadersFrom(HttpRequestMessage other)
        {
            base.CopyHeadersFrom(other);
            SetQueryString(other.GetQueryString());
        }

        public override void DumpProperties(MessageFormatter fmt)
        {
            HttpUtils.DumpHttpRequestProperties(fmt, this);
        }

        /// <summary>
        /// Output layout: "METHOD URI HTTP/1.0\r\n", then one "Name: Value\r\n" per message header,
        /// then a blank line, then the content bytes. For a method named POST, URI /svc and one
        /// Content-Type header the head is "POST /svc HTTP/1.0\r\nContent-Type: text/xml\r\n\r\n".
        /// </summary>
        public virtual void WriteTo(JOutputStream stream)
        {
            StringBuilder sb = new StringBuilder();

            //write out the request line
            StringBuilderMappings.append(sb, M_method.GetName());
            StringBuilderMappings.append(sb, " ");
            StringBuilderMappings.append(sb, M_requestUri);
            StringBuilderMappings.append(sb, " HTTP/1.0\r\n");

            //now write out all the message headers
            MessageHeaderIterator iter = GetMessageHeaders();
            // Every message header is written here, including the encoding headers that the MIME
            // view hides.
            while (iter.Next())
            {
                StringBuilderMappings.append(sb, iter.Name());
                StringBuilderMappings.append(sb, ": ");
                StringBuilderMappings.append(sb, iter.Value());
                StringBuilderMappings.append(sb, "\r\n");
            }

            //end of headers
            StringBuilderMappings.append(sb, "\r\n");

            string head = sb.ToString();

            byte[] buffer;
            try
            {
                // The head is encoded as ISO-8859-1, one byte per character.
                buffer = StringSupport.GetBytes(head, "ISO-8859-1");
            }
            catch (JUnsupportedEncodingException)
            {
                //shouldn't happen
                throw new InvalidOperationException("ISO-8859-1 is unsupported by this JVM!");
            }

            try
            {
                //now write out just the bootstraped message
                stream.Write(buffer);

                //now write out the message content
                buffer = M_content.GetBytesContent();
                // IO failures from either write are rethrown as MessageException with the cause in
                // the text.
                stream.Write(buffer);
            }
            catch (IOException e)
            {
                throw new MessageException("Failed to write message out to a stream:"+ e);
            }
        }

        /// <summary>
        /// Counts bytes by building the content's byte array, so a 3-byte body gives 3. No content,
        /// or a MessageException while converting, both give 0.
        /// </summary>
        public virtual int GetContentLength()
        {
            MessageContent content = GetMessageContent();
            if (content != null)
            {
                try
                {
                    byte[] buffer = content.GetBytesContent();
                    return buffer.Length;
                }
                catch (MessageException)
                {
                    return 0;
                }
            }
            else
            {
                return 0;
            }
        }
    }
}
