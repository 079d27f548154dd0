/*
 * Adapts a message-layer response to a servlet response. A new message starts with status 200, a
 * text/html media type and a byte content cache. A handler calls GetHttpServletResponse to get a
 * Wrapper that records status, headers, cookies, content type and body on this message rather than
 * on the real response; its WrapperOutputStream writes into an in-memory byte buffer that backs
 * the message content. FlushChanges then copies status, headers, cookies, media type and the
 * buffered body to the real servlet response, or sends only an error if the wrapper recorded one.
 * SetOneWay instead sends an empty 200 reply at once and turns FlushChanges into a no-op.
 */
using System;
using BrileRix.Wsutility.Messaging.Messages;
using BrileRix.Framework.Util;
using BrileRix.Wsutility.Messaging.Service;
using BrileRix.Framework.Servlet;
using BrileRix.Framework;
using BrileRix.Framework.Net;
using BrileRix.Wsutility.Messaging.Transports;
using BrileRix.Protocol.Mime;
using BrileRix.System_Mappings;
using BrileRix.Framework.IO;
using BrileRix.Framework.Lang;

namespace BrileRix.Wsutility.Messaging.Transports.Http.Servlet
{

public class ServletResponseMessage : BrileRix.Wsutility.Messaging.Transports.Http.BasicHttpResponseMessage, BrileRix.Wsutility.Messaging.Messages.ListenerResponseMessage
    {
        /// <summary>
        /// Smallest buffer size the wrapper reports; Wrapper.SetBufferSize keeps this value unless
        /// asked for something larger.
        /// </summary>
        private const int DEFAULT_BUFFER_SIZE = 4096;
        internal MessageListener M_listener;
        internal IJHttpServletResponse M_servletResponse;
        internal bool M_isOneWay;
        internal Wrapper M_wrapper;
        /// <summary>
        /// Zero means not yet stamped; GetEndTimeMillis sets it on its first call and returns that
        /// same value afterwards.
        /// </summary>
        internal long M_endTime;
        /// <summary>
        /// Created on the first AddMessageCookie call and null until then, which is why
        /// FlushChanges checks it for null before looping.
        /// </summary>
        internal JArrayList M_cookies;
        /// <summary>
        /// Starts at -1 and changes only when Wrapper.SetContentLength stores a value; FlushChanges
        /// sends the real byte count instead.
        /// </summary>
        internal int M_len;

        public ServletResponseMessage(MessageListener listener, IJHttpServletResponse resp) : base() {
            {
                M_wrapper = null;
                M_endTime = 0;
                M_len = -1;
                M_servletResponse = resp;
                M_listener = listener;
                // Default content; GetHttpServletResponse and Wrapper.Reset replace it with a
                // cache over the wrapper's byte buffer.
                SetMessageContent(new BytesMessageContentCache());
                try {
                    SetMediaType(MessageUtils.CreateMediaTypeFrom("text/html"));
                }
                catch (MessageFormatException e)  {
                    // The media type string is fixed, so a parse failure means a broken
                    // environment rather than bad input and is raised as an invalid state.
                    throw new InvalidOperationException("Couldn't create text/html media type.");
                }
                SetHttpStatusCode(200);
            }
        }

        /// <summary>
        /// Writes an empty text/xml 200 reply straight to the real response and closes its stream,
        /// so nothing else can be sent on it; FlushChanges then does nothing.
        /// </summary>
        public virtual void  SetOneWay() {
            M_isOneWay = true;
            try {
                M_servletResponse.SetStatus(200);
                ((JHttpServletResponse)M_servletResponse).SetContentType(("text/xml; charset=UTF-8"));
                ((JHttpServletResponse)M_servletResponse).SetContentLength(0);
                JServletOutputStream sout = M_servletResponse.GetOutputStream();
                sout.Flush();
                sout.Close();
            }
            catch (System.IO.IOException e)  {
                // The reply could not be sent, so the flag is cleared and FlushChanges will later
                // send the full message as usual.
                M_isOneWay = false;
            }
        }

        public override long GetEndTimeMillis() {
            if (M_endTime == 0) {
                M_endTime = JSystem.CurrentTimeMillis();
            }
            return M_endTime;
        }

        public override string GetMessageTypeName() {
            return ("ServletResponseMessage");
        }

        /// <summary>
        /// Each call discards the status and headers set so far (cookies are kept), installs a
        /// fresh byte buffer as the message content and builds a new Wrapper around it. A wrapper
        /// from an earlier call still writes to its own old buffer, which is no longer the message
        /// content.
        /// </summary>
        public virtual IJHttpServletResponse GetHttpServletResponse() {
            SetHttpStatusCode(200);
            M_headers.ClearHeaders();
            BytesMessageContentCache cache;
            JByteArrayOutputStream baos = new JByteArrayOutputStream();
            cache = new BytesStreamMessageContentCache(this, baos);
            SetMessageContent(cache);
            M_wrapper = new BrileRix.Wsutility.Messaging.Transports.Http.Servlet.ServletResponseMessage.Wrapper(this, M_servletResponse, baos);
            return M_wrapper;
        }

        public virtual void  AddMessageCookie(JCookie cookie) {
            if (M_cookies == null) {
                M_cookies = new JArrayList();
            }
            M_cookies.Add(cookie);
        }

        /// <summary>
        /// Status, headers, cookies, content type and length are all set before the body is
        /// written, because a servlet response commits its headers once output starts.
        /// </summary>
        public override void  FlushChanges() {
            if (M_isOneWay) {
            }
            else {
                // An error recorded through Wrapper.SendError replaces everything else: no
                // headers, cookies or body are sent, only the error.
                if (M_wrapper != null && M_wrapper.M_hasError) {
                    try {
                        M_wrapper.FlushError();
                    }
                    catch (System.IO.IOException e)  {
                        throw new MessageException("IOException updating the ServletResponse for a ServletResponseMessage : " + e);
                    }
                    return;
                }
                M_servletResponse.SetStatus(GetHttpStatusCode());
                MessageHeaderIterator i = GetMessageHeaders();
                while (i.Next()) {
                    string header = i.Name();
                    // These two headers come from the media type and the actual body size below,
                    // so copied values could conflict; e.g. a handler that set Content-Length to
                    // 10 but wrote 25 bytes still gets 25.
                    if (!(StringSupport.EqualsIgnoreCase(header, "content-type") || StringSupport.EqualsIgnoreCase(header, "content-length"))) {
                        M_servletResponse.AddHeader(i.Name(), i.Value());
                    }
                }
                for (int ii = 0; M_cookies != null && ii < M_cookies.Size(); ii++) {
                    JCookie c = (JCookie)M_cookies.Get(ii);
                    M_servletResponse.AddCookie(c);
                }
                ((JHttpServletResponse)M_servletResponse).SetContentType(GetMediaType().ToString());
                // The whole body is in memory, so the declared length is its exact byte count.
                byte[] mba = GetMessageContent().GetBytesContent();
                ((JHttpServletResponse)M_servletResponse).SetContentLength(mba.Length);
                try {
                    JServletOutputStream outStream = M_servletResponse.GetOutputStream();
                    outStream.Write(mba);
                    outStream.Close();
                }
                catch (System.IO.IOException e)  {
                    throw new MessageException("IOException updating the ServletResponse for a ServletResponseMessage : " + e);
                }
            }
        }

        /// <summary>
        /// Servlet response view handed to request handlers. Most calls only change the outer
        /// message; URL encoding, redirects and the final error go to the real response.
        /// </summary>
        internal class Wrapper : IJHttpServletResponse {
            private ServletResponseMessage M_outer;
            internal WrapperOutputStream M_stream;
            internal IJHttpServletResponse M_resp;
            internal JLocale M_locale;
            internal int M_bufferSize;
            internal bool M_committed;
            internal bool M_hasError;
            internal string M_errorString;

            internal Wrapper(ServletResponseMessage outer, IJHttpServletResponse resp, JByteArrayOutputStream strm) {
                M_outer = outer;
                {
                    M_committed = false;
                    M_hasError = false;
                    M_errorString = null;
                    M_bufferSize = BrileRix.Wsutility.Messaging.Transports.Http.Servlet.ServletResponseMessage.DEFAULT_BUFFER_SIZE;
                    M_resp = resp;
                    M_stream = new WrapperOutputStream(M_outer, strm);
                }
            }

            public virtual void  AddCookie(JCookie cookie) {
                M_outer.AddMessageCookie(cookie);
            }

            public virtual void  AddDateHeader(string name, long value) {
                // The value is milliseconds since the Unix epoch, formatted as an RFC 1123 date;
                // e.g. 0 gives "Thu, 01 Jan 1970 00:00:00 GMT".
                AddHeader(name, new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddMilliseconds(value).ToString("r", System.Globalization.CultureInfo.InvariantCulture));
            }

            public virtual void  AddHeader(string name, string value) {
                M_outer.AddMessageHeader(name, value);
            }

            public virtual void  AddIntHeader(string name, int value) {
                AddHeader(name, BrileRix.Framework.Lang.JInteger.ToString(value));
            }

            public virtual bool ContainsHeader(string name) {
                return (M_outer.GetMessageHeader(name) != null);
            }

            public virtual string EncodeRedirectUrl(string url) {
                return EncodeRedirectURL(url);
            }

            public virtual string EncodeRedirectURL(string url) {
                return M_resp.EncodeRedirectURL(url);
            }

            public virtual string EncodeUrl(string url) {
                return EncodeURL(url);
            }

            public virtual string EncodeURL(string url) {
                return M_resp.EncodeURL(url);
            }

            /// <summary>
            /// Only records the status and error flag; the error reaches the client when
            /// FlushChanges calls FlushError.
            /// </summary>
            public virtual void  SendError(int sc) {
                M_outer.SetHttpStatusCode(sc);
                M_hasError = true;
            }

            public virtual void  SendError(int sc, string msg) {
                M_outer.SetHttpStatusCode(sc);
                M_hasError = true;
                M_errorString = msg;
            }

            /// <summary>
            /// Acts on the real response immediately, not on the buffered message.
            /// </summary>
            public virtual void  SendRedirect(string location) {
                M_resp.SendRedirect(location);
            }

            public virtual void  SetDateHeader(string name, long value) {
                SetHeader(name, new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddMilliseconds(value).ToString("r", System.Globalization.CultureInfo.InvariantCulture));
            }

            public virtual void  SetHeader(string name, string value) {
                M_outer.SetMessageHeader(name, value);
            }

            public virtual void  SetIntHeader(string name, int value) {
                SetHeader(name, BrileRix.Framework.Lang.JInteger.ToString(value));
            }

            public virtual void  SetStatus(int sc) {
                M_outer.SetHttpStatusCode(sc);
            }

            /// <summary>
            /// The status message is dropped; only the code is kept.
            /// </summary>
            public virtual void  SetStatus(int sc, string sm) {
                SetStatus(sc);
            }
            
            /// <summary>
            /// Sends no bytes; it only marks the wrapper committed, after which Reset and
            /// ResetBuffer throw.
            /// </summary>
            public virtual void  FlushBuffer() {
                M_committed = true;
            }

            public virtual int GetBufferSize() {
                return M_bufferSize;
            }

            /// <summary>
            /// Fixed value, whatever content type has been set.
            /// </summary>
            public virtual string GetCharacterEncoding() {
                return "ISO-8859-1";
            }

            public virtual JLocale GetLocale() {
                if (M_locale == null) {
                    M_locale = JLocale.GetDefault();
                }
                return M_locale;
            }

            public virtual JServletOutputStream GetOutputStream() {
                return M_stream;
            }

            public virtual JPrintWriter GetWriter() {
                return M_stream.GetWriter();
            }

            public virtual bool IsCommitted() {
                return M_committed;
            }

            /// <summary>
            /// Clears status, headers and content on the message, and points the wrapper's stream
            /// at the new buffer, so later writes through it reach the new content.
            /// </summary>
            public virtual void  Reset() {
                if (M_committed) {
                    throw new InvalidOperationException("ServletResponse.reset can not be invoked on a committed ServletResponse");
                }
                // Cookies and locale are not cleared here.
                M_outer.SetHttpStatusCode(200);
                M_outer.M_headers.ClearHeaders();
                JByteArrayOutputStream baos = new JByteArrayOutputStream();
                M_outer.SetMessageContent(new BytesStreamMessageContentCache(M_outer, baos));
                // The stream object keeps its identity, so a handler still holding the result of
                // GetOutputStream writes into the new buffer; the writer is rebuilt because the
                // old one wraps the old buffer.
                M_stream.M_delegate = baos;
                M_stream.M_writer = new JPrintWriter(baos);
            }

            public virtual void  ResetBuffer() {
                if (M_committed) {
                    throw new InvalidOperationException("ServletResponse.resetBuffer can not be invoked on a committed ServletResponse");
                }
            }

            /// <summary>
            /// Only raises the value; e.g. 1024 leaves 4096, while 8192 is stored. It affects only
            /// what GetBufferSize returns.
            /// </summary>
            public virtual void  SetBufferSize(int size) {
                if (size > BrileRix.Wsutility.Messaging.Transports.Http.Servlet.ServletResponseMessage.DEFAULT_BUFFER_SIZE) {
                    M_bufferSize = size;
                }
            }

            public virtual void  SetContentLength(int len) {
                M_outer.M_len = len;
            }

            /// <summary>
            /// A malformed type string is rethrown as an argument error.
            /// </summary>
            public virtual void  SetContentType(string type) {
                try {
                    M_outer.SetMediaType(new MimeType(type));
                }
                catch (MimeTypeFormatException e)  {
                    throw new System.ArgumentException("Error during HttpServletResponse.setContentType : " + e);
                }
            }

            public virtual void  SetLocale(JLocale loc) {
                M_locale = loc;
            }

            /// <summary>
            /// Uses the message's current status code, normally the one SendError set, and adds the
            /// message text only if one was given.
            /// </summary>
            public virtual void  FlushError() {
                int sc = M_outer.GetHttpStatusCode();
                if (M_errorString != null) {
                    M_resp.SendError(sc, M_errorString);
                }
                else {
                    M_resp.SendError(sc);
                }
            }
        }

        /// <summary>
        /// Print and Println go through the print writer and Write goes straight to the byte
        /// buffer; both paths end in the same buffer, which becomes the message content.
        /// </summary>
        internal class WrapperOutputStream : JServletOutputStream {
            private ServletResponseMessage M_outer;
            internal JByteArrayOutputStream M_delegate;
            internal JPrintWriter M_writer;

            internal WrapperOutputStream(ServletResponseMessage outer, JByteArrayOutputStream strm) {
                M_outer = outer;
                M_delegate = strm;
                M_writer = new JPrintWriter(M_delegate);
            }

            internal virtual JPrintWriter GetWriter() {
                return M_writer;
            }

            internal virtual byte[] ToByteArray() {
                return M_delegate.ToByteArray();
            }

            internal virtual int Size() {
                return M_delegate.Size();
            }

            public override void  Print(bool b) {
                M_writer.Print(b);
            }

            public override void  Print(char c) {
                M_writer.Print(c);
            }

            public override void  Print(double d) {
                M_writer.Print(d);
            }

            public override void  Print(float f) {
                M_writer.Print(f);
            }

            public override void  Print(int i) {
                M_writer.Print(i);
            }

            public override void  Print(long l) {
                M_writer.Print(l);
            }

            public override void  Print(string s) {
                M_writer.Print(s);
            }

            public override void  Println(bool b) {
                M_writer.Println(b);
            }

            public override void  Println(char c) {
                M_writer.Println(c);
            }

            public override void  Println(double d) {
                M_writer.Println(d);
            }

            public override void  Println(float f) {
                M_writer.Println(f);
            }

            public override void  Println(int i) {
                M_writer.Println(i);
            }

            public override void  Println(long l) {
                M_writer.Println(l);
            }

            public override void  Println(string s) {
                M_writer.Println(s);
            }

            /// <summary>
            /// Does nothing, so a handler closing the stream leaves the buffer open for
            /// FlushChanges to read later.
            /// </summary>
            public override void  Close() {
            }

            public override void  Flush() {
                M_delegate.Flush();
            }

            public override void  Write(byte[] b) {
                M_delegate.Write(b);
            }

            public override void  Write(byte[] b, int off, int len) {
                M_delegate.Write(b, off, len);
            }

            public override void  Write(int b) {
                M_delegate.Write(b);
            }
        }
    }
}
