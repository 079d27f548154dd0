/*
 * Adapts a servlet request into a request message that starts as a read-only view over a
 * ReadOnlyServletRequestMessage. CopyHeaders and CopyBody swap in a mutable
 * BasicHttpRequestMessage; CopyHeaders must run first, and afterwards one object holds both
 * headers and body. The nested Wrapper turns the message back into a servlet request. While the
 * matching mutable flag is false it passes calls to the original request; otherwise it answers
 * from the message. GetHttpServletRequest rebuilds the wrapper's parameter map from the current
 * query or form body before handing the wrapper out.
 */
using System;

using BrileRix.Framework.IO;
using BrileRix.Framework.Net;
using BrileRix.Framework.Servlet;
using BrileRix.Framework.Text;
using BrileRix.Framework.Util;
using BrileRix.Framework.Lang;
using BrileRix.Protocol.Mime;
using BrileRix.Wsutility.Messaging.Messages;
using BrileRix.Wsutility.Messaging.Packagings.Mime;
using BrileRix.Wsutility.Messaging.Service;

namespace BrileRix.Wsutility.Messaging.Transports.Http.Servlet {
    public class ServletListenerRequestMessage : CopyOnWriteHttpRequestMessage, ListenerRequestMessage, ServletRequestMessage {
        
        #region ServletListenerRequestMessage
        internal MessageListener M_listener;
        internal long M_startTime;
        /// <summary>
        /// Set by SetQueryString and never cleared. Wrapper.FlushChanges uses it to decide whether
        /// a GET query must be parsed again.
        /// </summary>
        internal bool M_queryChanged;
        internal Wrapper M_wrapper;

        public ServletListenerRequestMessage(MessageListener listener, IJHttpServletRequest req) : base(new ReadOnlyServletRequestMessage(req)) {
            M_wrapper = new Wrapper(this, req);
            M_listener = listener;
            // The start time is fixed here at construction and does not come from the read-only
            // message's lazy clock read.
            M_startTime = JSystem.CurrentTimeMillis();
        }

        /// <summary>
        /// Copies the current headers into a new BasicHttpRequestMessage and makes it the header
        /// source. The body source still points at the old message.
        /// </summary>
        protected internal override void CopyHeaders() {
            HttpRequestMessage copy = (HttpRequestMessage)M_headerMessage;
            BasicHttpRequestMessage mutable = new BasicHttpRequestMessage();
            mutable.CopyHeadersFrom(copy);
            M_headerMessage = mutable;
        }

        /// <summary>
        /// Requires CopyHeaders to have run first, because M_headerMessage is cast to
        /// BasicHttpRequestMessage. The body is copied into that same object, and both sources then
        /// refer to it.
        /// </summary>
        protected internal override void CopyBody() {
            HttpRequestMessage copy = (HttpRequestMessage)M_bodyMessage;
            BasicHttpRequestMessage mutable = (BasicHttpRequestMessage)M_headerMessage;
            mutable.CopyBodyFrom(copy);
            M_bodyMessage = M_headerMessage;
        }

        public virtual MessageListener GetMessageListener() {
            return M_listener;
        }
        #endregion

        #region from Message
        public override long GetStartTimeMillis() {
            return M_startTime;
        }
        #endregion

        #region from RequestMessage
        /// <summary>
        /// Records the change before delegating, so a later GetHttpServletRequest parses the
        /// parameters of a GET request again.
        /// </summary>
        public override void SetQueryString(string qString) {
            M_queryChanged = true;
            base.SetQueryString(qString);
        }

        /// <summary>
        /// Each call refreshes the wrapper's parameter map from the current query or body, then
        /// returns the same wrapper instance.
        /// </summary>
        public virtual IJHttpServletRequest GetHttpServletRequest() {
            M_wrapper.FlushChanges();
            return M_wrapper;
        }
        #endregion

        #region from HttpRequestMessage
        /// <summary>
        /// Does nothing. Unlike the read-only message, it does not check for modified content.
        /// </summary>
        public override void FlushChanges() { }
        #endregion

        #region from HttpMessage
        /// <summary>
        /// Returns the length of the current content bytes, which can differ from the servlet's
        /// declared length after edits. A conversion failure gives 0 instead of an exception.
        /// </summary>
        public override int GetContentLength() {
            try {
                return GetMessageContent().GetBytesContent().Length;
            }
            catch ( MessageConversionException ) {
                return 0;
            }
        }
        #endregion

        #region from RequestIdentity
        public override string GetClientAddress() { return M_wrapper.GetRemoteAddr(); }

        /// <summary>
        /// Returns the wrapper as the identity when a principal exists, and null otherwise.
        /// </summary>
        public override RequestIdentity GetRequestIdentity() {
            if ( M_wrapper.GetUserPrincipal() != null ) {
                return M_wrapper;
            }
            return null;
        }
        #endregion

        #region ServletListenerRequestMessage Nested Classes

        #region Wrapper
        internal class Wrapper : JHttpServletRequestWrapper, RequestIdentity {
            private ServletListenerRequestMessage M_outer;
            /// <summary>
            /// The original request, used in FlushChanges and BuildParamMap for its HTTP method.
            /// </summary>
            internal IJHttpServletRequest M_req;
            /// <summary>
            /// Null until FlushChanges finds a request worth parsing again. It maps each name to a
            /// string[] and, while non-null, takes over the parameter lookups.
            /// </summary>
            internal IJMap M_paramMap;
            internal WrapperInputStream M_stream;
            internal JBufferedReader M_reader;

            internal Wrapper(ServletListenerRequestMessage outer, IJHttpServletRequest req) : base(req) {
                M_outer = outer;
                M_req = req;
            }

            /// <summary>
            /// Once headers are mutable, parses the message header with the date-time format
            /// instance. A missing header gives -1, and unparsable text gives an ArgumentException.
            /// </summary>
            public override long GetDateHeader(string name) {
                if ( !M_outer.M_mutableHeaders ) {
                    return base.GetDateHeader(name);
                }
                string val = GetHeader(name);
                if ( val == null ) {
                    return -1;
                }
                JDate date;
                try {
                    date = JDateFormat.GetDateTimeInstance().Parse(val);
                }
                catch ( JParseException pe ) {
                    throw new ArgumentException("Error converting header to date : "
                                                + pe);
                }
                return date.GetTime();
            }

            public override string GetHeader(string name) {
                if (!M_outer.M_mutableHeaders) {
                    return base.GetHeader(name);
                }
                return M_outer.GetMessageHeader(name);
            }

            /// <summary>
            /// Collects every value whose header name matches the argument exactly under string
            /// Equals, in iterator order.
            /// </summary>
            public override IJEnumerator GetHeaders(string name) {
                if (!M_outer.M_mutableHeaders) {
                    return base.GetHeaders(name);
                }
                MessageHeaderIterator iter = M_outer.GetMessageHeaders();
                JArrayList set = new JArrayList();
                while ( iter.Next() ) {
                    if ( iter.Name().Equals(name) ) {
                        set.Add(iter.Value());
                    }
                }
                return new IteratorToEnumeration(set.Iterator());
            }

            /// <summary>
            /// The tree set drops duplicate names and yields them sorted; for example, headers B,
            /// A, B give A, B.
            /// </summary>
            public override IJEnumerator GetHeaderNames() {
                if (!M_outer.M_mutableHeaders) {
                    return base.GetHeaderNames();
                }
                MessageHeaderIterator iter = M_outer.GetMessageHeaders();
                JTreeSet set = new JTreeSet();
                while ( iter.Next() ) {
                    set.Add(iter.Name());
                }
                return new IteratorToEnumeration(set.Iterator());
            }

            public override int GetIntHeader(string name) {
                if (!M_outer.M_mutableHeaders) {
                    return base.GetIntHeader(name);
                }
                // A missing header gives -1. A non-numeric header goes straight to ParseInt.
                string val = GetHeader(name);
                if ( val == null ) {
                    return -1;
                }
                return JInteger.ParseInt(val);
            }

            /// <summary>
            /// Method and query string always come from the message, so edits show up whether or
            /// not the headers were copied.
            /// </summary>
            public override string GetMethod() { return M_outer.GetWebMethod().GetName(); }
            public override string GetQueryString() { return M_outer.GetQueryString(); }
            /// <summary>
            /// After the body is copied, the encoding comes from the message media type instead of
            /// the servlet.
            /// </summary>
            public override string GetCharacterEncoding() {
                if (!M_outer.M_mutableBody) {
                    return base.GetCharacterEncoding();
                }
                return MessageUtils.ReadExternalEncoding(M_outer.GetMediaType());
            }

            /// <summary>
            /// Allowed only while the body is still the original. Afterwards it throws
            /// InvalidOperationException.
            /// </summary>
            public override void SetCharacterEncoding(string encoding) {
                if (!M_outer.M_mutableBody) {
                    base.SetCharacterEncoding(encoding);
                    return;
                }
                throw new InvalidOperationException("ServletListenerRequestMessage.setCharacterEncoding called after content read.");
            }

            /// <summary>
            /// Always measures the current content bytes, whatever the mutable flags are. A
            /// conversion failure becomes a SystemException here, while the outer GetContentLength
            /// returns 0.
            /// </summary>
            public override int GetContentLength() {
                try
                {
                    return M_outer.GetMessageContent().GetBytesContent().Length; 
                }
                catch (MessageConversionException ce)
                {
                    throw new SystemException("Unexpected exception getting byte content : " + ce);
                }
            }

            public override string GetContentType() {
                if (!M_outer.M_mutableBody) {
                    return base.GetContentType();
                }
                return M_outer.GetMediaType().ToString();
            }
		
            /// <summary>
            /// Built once over the byte content returned at the first call and reused after that.
            /// GetReader wraps this same stream, so reading through one advances the other.
            /// </summary>
            public override JServletInputStream GetInputStream() {
                if ( M_stream == null ) {
                    M_stream = new WrapperInputStream(M_outer.GetMessageContent());
                }
                return M_stream;
            }

            /// <summary>
            /// Checks the original servlet method, not the message's web method. The map is rebuilt
            /// for a GET whose query changed, or for any form-urlencoded body; otherwise the
            /// existing map, null at first, is kept.
            /// </summary>
            internal virtual void FlushChanges() {
                MimeType mediaType = M_outer.GetMediaType();
                if ((M_req.GetMethod().Equals("GET") && M_outer.M_queryChanged)
                    || (mediaType != null 
                        && mediaType.IsType("application")
                        && mediaType.IsSubType("x-www-form-urlencoded"))) {
                    M_paramMap = BuildParamMap();
                }
            }

            /// <summary>
            /// Reads the query string for GET and the body text for other methods. A
            /// MessageException or a null result becomes an empty string, which gives an empty map.
            /// </summary>
            private IJMap BuildParamMap() {
                JHashMap map = new JHashMap();
                string query;
                if (M_req.GetMethod().Equals("GET")) {
                    query = GetQueryString();
                }
                else {
                    try {
                        query = M_outer.GetMessageContent().GetStringContent();
                    }
                    catch ( MessageException ) {
                        query = null;
                    }
                }
                if ( query == null ) {
                    query = "";
                }
                // Delimiters come back as tokens so the loop can tell names, "=" and "&" apart.
                // Example "a=1&b&c=&=x&a=2": a gets "1", b gets "", c gets "", the stray "=" is
                // skipped, x becomes a name with "", and the second a adds "2", so a maps to
                // ["1","2"].
                JStringTokenizer st = new JStringTokenizer(query, "=&", true);
                while (st.HasMoreTokens()) {
                    string name="", value="", token;
                    token = st.NextToken();
                    if (token.Equals("&") || token.Equals("=")) {
                        continue;
                    }
                    name = token;
                    if (st.HasMoreTokens()) {
                        // The token after a name, and the token after its "=", are consumed
                        // whatever they are. A delimiter in the value slot leaves the value empty.
                        token = st.NextToken();
                        if (token.Equals("=")) {
                            if (st.HasMoreTokens()) {
                                token = st.NextToken();
                                if (!token.Equals("&") && !token.Equals("=")) {
                                    value = token;
                                }
                            }
                        }
                    }
                    JArrayList set = (JArrayList)map.Get(name);
                    if ( set == null ) {
                        set = new JArrayList();
                        map.Put(name, set);
                    }
                    // Only values are URL-decoded; names are stored as they appear.
                    set.Add(JURLDecoder.Decode(value));
                }
                // Each list becomes a string[] so the parameter getters can cast map entries
                // directly.
                IJIterator keyIter = map.KeySet().Iterator();
                while ( keyIter.HasNext() ) {
                    string key = (string)keyIter.Next();
                    JArrayList values = (JArrayList)map.Get(key);
                    if ( values != null ) {
                        map.Put(key, values.ToArray(new string[values.Size()]));
                    }
                }
                return map;
            }

            /// <summary>
            /// Takes the first parsed value. A name missing from the map falls back to the original
            /// request's parameters.
            /// </summary>
            public override string GetParameter(string name) {
                if (M_paramMap != null) {
                    string[] set = GetParameterValues(name);
                    if ( set != null && set.Length > 0 ) {
                        return set[0];
                    }
                }
                return base.GetParameter(name);
            }

            /// <summary>
            /// With a map present, names come only from the map, even though GetParameter still
            /// falls back to the original request for other names.
            /// </summary>
            public override IJEnumerator GetParameterNames() {
                if (M_paramMap != null) {
                    return new IteratorToEnumeration(M_paramMap.KeySet()
                                                     .Iterator());
                }
                return base.GetParameterNames();
            }

            public override string[] GetParameterValues(string name) {
                if (M_paramMap != null) {
                    string[] set = (string[])(M_paramMap.Get(name));
                    if ( set != null ) {
                        return set;
                    }
                }
                return base.GetParameterValues(name);
            }

            public override IJMap GetParameterMap() {
                if (M_paramMap != null) {
                    return M_paramMap;
                }
                return base.GetParameterMap();
            }

            /// <summary>
            /// Created once over the shared input stream, without passing GetCharacterEncoding to
            /// the reader.
            /// </summary>
            public override JBufferedReader GetReader() {
                if (M_reader == null ) {
                    M_reader = new JBufferedReader(new JInputStreamReader(GetInputStream()));
                }
                return M_reader;
            }
		
		
            #region from RequestIdentity 
            /// <summary>
            /// Returns null when there is no principal.
            /// </summary>
            public virtual string GetUserName() {
                System.Security.Principal.IPrincipal principal = GetUserPrincipal();
                string name = null;
                if (principal != null)
                {
                    name = principal.Identity.Name;
                }
                return name;
            }
            #endregion
        } // end of Wrapper class
        #endregion

        #region WrapperInputStream
        /// <summary>
        /// Servlet input stream over the message's byte content. A conversion failure in the
        /// constructor surfaces as an IOException, and every stream call is passed to the
        /// byte-array stream.
        /// </summary>
        internal class WrapperInputStream : JServletInputStream {
            internal JInputStream M_delegate;
            
            internal WrapperInputStream(MessageContent content) {
                try {
                    M_delegate = new JByteArrayInputStream(content.GetBytesContent());
                }
                catch (MessageConversionException e) {
                    throw new System.IO.IOException("Error getting message content : "
                                             + e);
                }
            }

            public override int Available() {
                return M_delegate.Available();
            }
            public override void Close() { M_delegate.Close(); }
            public override void Mark(int i) { M_delegate.Mark(i); }
            public override bool MarkSupported() { return M_delegate.MarkSupported(); }
            public override int Read() { return M_delegate.Read(); }
            public override int Read(byte[] b) { return M_delegate.Read(b); }
            public override int Read(byte[] b, int off, int len) { return M_delegate.Read(b, off, len); }
            public override void Reset() { M_delegate.Reset(); }
            public override long Skip(long n) { return M_delegate.Skip(n); }
        } // end of class WrapperInputStream
        #endregion

        #region IteratorToEnumeration
        /// <summary>
        /// Adapts an iterator to the enumeration interface that the servlet methods return for
        /// header and parameter names.
        /// </summary>
        public class IteratorToEnumeration : IJEnumerator { 
            private IJIterator M_iter;
            public IteratorToEnumeration(IJIterator iter) {
                M_iter = iter;
            }

            public virtual bool HasMoreElements() { return M_iter.HasNext(); }
            public virtual object NextElement() { return M_iter.Next(); }
        } // end of IteratorToEnumeration
        #endregion

        #endregion Nested Classes
    } // end of class ServletListenerRequestMessage
}
