/*
 * Presents an incoming servlet request as a read-only request message. Headers, method, query
 * string, client address and user identity are read live from the wrapped request, while the body
 * is read once in the constructor and held in a byte content cache. The setters for headers,
 * method, SOAP action, path and query string throw instead of changing anything. Multipart
 * detection and unpacking are worked out on first use and cached in fields, so later calls reuse
 * the same protocol and part list. FlushChanges only checks that the cached content was not
 * modified.
 */
using System;
using System.Web;
using BrileRix.Framework.Servlet;
using BrileRix.Protocol.Mime;
using BrileRix.Util;
using BrileRix.Wsutility.Messaging.Messages;
using BrileRix.Wsutility.Messaging.Packagings;
using BrileRix.Wsutility.Messaging.Packagings.Mime;

namespace BrileRix.Wsutility.Messaging.Transports.Http.Servlet {
    internal class ReadOnlyServletRequestMessage : ServletRequestMessage, RequestIdentity {
        private const string CLASS = "ReadOnlyServletRequestMessage";

        private IJHttpServletRequest M_req;
        /// <summary>
        /// Parsed from the request content type. Null when no media type could be made from it,
        /// which also means the constructor reads no body.
        /// </summary>
        private MimeType M_mediaType;
        private WebMethod M_method;
        /// <summary>
        /// Null until IsMultiPart first runs. After that it holds either the found protocol or the
        /// NullPackagingProtocol sentinel, which marks "not multipart" so the lookup is not
        /// repeated.
        /// </summary>
        private PackagingProtocol M_partProtocol;
        private MessagePartList M_parts;
        private BytesMessageContentCache M_content;
        /// <summary>
        /// Zero means not yet set; GetStartTimeMillis fills it on its first call.
        /// </summary>
        internal long M_startTime;

        public ReadOnlyServletRequestMessage(IJHttpServletRequest req) {
            M_req = req;
            string contentTypeStr = req.GetContentType();
            M_mediaType = MessageUtils.CreateMediaTypeFrom(contentTypeStr);
            M_method = WebMethod.ValueOf(req.GetMethod());

            // The request stream is read once here, up to the declared content length, and later
            // body access goes through M_content. Without a media type the body is skipped and the
            // content is an empty array.
            byte[] bytes;
            if (M_mediaType != null) {
                bytes = BytesMessageUtils.ReadBytes(req.GetInputStream(),
                                                    req.GetContentLength());
            }
            else {
                bytes = new byte[0];
            }
            M_content = new BytesMessageContentCache(bytes);
        }

        /// <summary>
        /// Throws InvalidOperationException if the cached bytes were changed, because this class
        /// has nothing that writes them back to the servlet request.
        /// </summary>
        public virtual void FlushChanges() {
            if ( M_content.IsModified() ) {
                throw new System.InvalidOperationException(CLASS
                                                           + "'s content was modified");
            }
        }

        #region from Message
        public virtual string GetMessageTypeName() { return CLASS; }
        #endregion

        #region from MimeMessage
        public virtual MimeType GetMediaType() { return M_mediaType; }
        
        public virtual void SetMediaType(MimeType type) {
            ObjectUtil.UnsupportedOperation(this);
        }
        #endregion

        #region from HttpMessage
        public virtual string GetMessageHeader(string name) {
            return M_req.GetHeader(name);
        }

        public virtual void AddMessageHeader(string name, string value) {
            throw ObjectUtil.UnsupportedOperation(this);
        }

        public virtual void SetMessageHeader(string name, string value) {
            throw ObjectUtil.UnsupportedOperation(this);
        }

        public virtual MessageHeaderIterator GetMessageHeaders() {
            return new ServletRequestHeaderIterator(M_req);
        }

        public virtual void AddMimeHeader(string name, string value) {
            throw ObjectUtil.UnsupportedOperation(this);
        }

        public virtual void SetMimeHeader(string name, string value) {
            throw ObjectUtil.UnsupportedOperation(this);
        }

        public virtual string GetMimeHeader(string name) {
            return HttpUtils.GetMimeHeaderValue(this, name);
        }

        public virtual MessageHeaderIterator GetMimeHeaders() {
            return new HttpMimeHeaderIterator(this);
        }

        /// <summary>
        /// Reports the length declared by the servlet request, not the length of the bytes actually
        /// read.
        /// </summary>
        public virtual int GetContentLength() { return M_req.GetContentLength(); }
        #endregion

        #region from TransportMessage
        public virtual string GetMessageId() { return null; }
        #endregion

        #region from MessageContent
        /// <summary>
        /// Example: the first call on a plain body gets null from FindProtocol, stores the sentinel
        /// and returns false. A second call sees a non-null field, skips the lookup and again
        /// returns false.
        /// </summary>
        public virtual bool IsMultiPart() {
            bool ret = M_partProtocol != null;
            if (!ret) {
                M_partProtocol = PackagingFactory.FindProtocol(this);
                ret = M_partProtocol != null;
                if (!ret) {
                    M_partProtocol = NullPackagingProtocol.INSTANCE;
                }
            }
            return M_partProtocol != NullPackagingProtocol.INSTANCE;
        }

        /// <summary>
        /// Unpacks at most once, on the first call for a multipart message. For a non-multipart
        /// message it returns whatever SetPartList stored, or null.
        /// </summary>
        public virtual MessagePartList GetPartList() {
            if (IsMultiPart() && M_parts == null) {
                M_parts = M_partProtocol.Unpack(this);
            }
            return M_parts;
        }

        /// <summary>
        /// Replaces the cached part list without touching the body bytes.
        /// </summary>
        public virtual void SetPartList(MessagePartList parts) {
            M_parts = parts;
        }
        #endregion

        #region from RequestMessage
        public virtual object GetNativeMessage() { return M_req; }
        public virtual WebMethod GetWebMethod() { return M_method; }

        public virtual void SetWebMethod(WebMethod method) {
            throw ObjectUtil.UnsupportedOperation(this);
        }

        public virtual string GetSoapAction() { return M_req.GetHeader("SOAPAction"); }

        public virtual void SetSoapAction(string action) {
            throw ObjectUtil.UnsupportedOperation(this);
        }

        /// <summary>
        /// The path here and the URI below are fixed values, not taken from the servlet request.
        /// </summary>
        public virtual string GetRequestPath() { return "/"; }

        public virtual void SetRequestPath(string path) {
            throw ObjectUtil.UnsupportedOperation(this);
        }

        public virtual string GetRequestUri() { return "http://localhost/"; }

        public virtual string GetQueryString() {
            return M_req.GetQueryString();
        }

        public virtual void SetQueryString(string q) {
            throw ObjectUtil.UnsupportedOperation(this);
        }

        public virtual MessageContent GetMessageContent() { return M_content; }

        public virtual string GetClientAddress() {
            return M_req.GetRemoteAddr();
        }
        #endregion

        public virtual void DumpProperties(MessageFormatter fmt) {
            HttpUtils.DumpHttpRequestProperties(fmt, this);
        }

        #region from RequestIdentity
        public virtual IJHttpServletRequest GetHttpServletRequest() {
            return M_req;
        }

        /// <summary>
        /// Returns null when the request carries no principal.
        /// </summary>
        public virtual string GetUserName() {
            System.Security.Principal.IPrincipal principal = M_req.GetUserPrincipal();
            string name = null;
            if ( principal != null ) {
                name = principal.Identity.Name;
            }
            return name;
        }

        public virtual bool IsUserInRole(string role) {
            return M_req.IsUserInRole(role);
        }

        /// <summary>
        /// Returns this object as the identity only when a principal is present, and null
        /// otherwise.
        /// </summary>
        public virtual RequestIdentity GetRequestIdentity() {
            if ( M_req.GetUserPrincipal() != null ) {
                return this;
            }
            return null;
        }
        #endregion

        /// <summary>
        /// The first call records the current time, and later calls return that same value. A
        /// nonzero M_startTime that was assigned directly is returned unchanged.
        /// </summary>
        public virtual long GetStartTimeMillis() {
            if ( M_startTime == 0 ) {
                M_startTime = BrileRix.Framework.Lang.JSystem.CurrentTimeMillis();
            }
            return M_startTime;
        }
    } // end of class ReadOnlyServletRequestMessage
}
