/*
 * A request message built on BasicTransportMessage that keeps its request values (web method, SOAP
 * action, path, URI, client address, identity and start time) in plain fields behind getters and
 * setters. The start time is stamped with the current time in milliseconds when the object is
 * built, and a subclass can replace it later. CopyHeadersFrom takes the URI, the base transport
 * headers, the path, the SOAP action and the method from another request. It leaves the client
 * address, identity and start time unchanged.
 */
using BrileRix.Framework.Lang;
using BrileRix.Wsutility.Messaging.Messages;

namespace BrileRix.Wsutility.Messaging.Basic
{
    public class BasicRequestMessage : BasicTransportMessage, RequestMessage
    {
        protected internal BasicRequestMessage()
        {
            // Stamped at construction, so an unset start time still holds the moment this object
            // was created.
            M_startTime = JSystem.CurrentTimeMillis();
        }

        public override string GetMessageTypeName()
        {
            return "BasicRequestMessage";
        }

        public virtual void CopyHeadersFrom(RequestMessage other)
        {
            // Assigns the field directly because SetRequestUri is not public; the other three
            // values go through their virtual setters, so subclass overrides of those setters run
            // during a copy.
            M_requestUri = other.GetRequestUri();
            base.CopyHeadersFrom(other);

            SetRequestPath(other.GetRequestPath());
            SetSoapAction(other.GetSoapAction());
            SetWebMethod(other.GetWebMethod());
            return;
        }


        //
        // <start implements="wsutility" interface="RequestMessage">
        public virtual WebMethod GetWebMethod()
        {
            return M_method;
        }

        public virtual void SetWebMethod(WebMethod method)
        {
            M_method = method;
        }

        public virtual string GetSoapAction()
        {
            return M_soapAction;
        }

        public virtual void SetSoapAction(string action)
        {
            M_soapAction = action;
        }

        public virtual string GetRequestPath()
        {
            return M_requestPath;
        }

        public virtual void SetRequestPath(string path)
        {
            M_requestPath = path;
        }

        public virtual string GetRequestUri()
        {
            return M_requestUri;
        }

        protected internal virtual void SetRequestUri(string uri)
        {
            M_requestUri = uri;
        }

        public override void DumpProperties(MessageFormatter fmt)
        {
            // MessageUtils.DumpRequestProperties writes media type, message id, web method, SOAP
            // action, request path and URI, and it skips each value that is null.
            MessageUtils.DumpRequestProperties(fmt, this);
        }

        public virtual RequestIdentity GetRequestIdentity()
        {
            return M_requestIdentity;
        }

        protected internal virtual void SetRequestIdentity(RequestIdentity identity)
        {
            M_requestIdentity = identity;
        }

        public virtual string GetClientAddress()
        {
            return M_clientAddr;
        }

        public virtual void SetClientAddress(string clientAddr)
        {
            M_clientAddr = clientAddr;
        }

        protected internal virtual void SetStartTimeMillis(long time)
        {
            M_startTime = time;
        }

        //
        // <end implements="wsutility" interface="RequestMessage">
        public virtual long GetStartTimeMillis()
        {
            return M_startTime;
        }

        /// <summary>
        /// Each field defaults to null, and the start time is set in the constructor.
        /// </summary>
        protected internal WebMethod M_method;
        protected internal string M_soapAction;
        protected internal string M_requestPath;
        protected internal string M_requestUri;
        protected internal string M_clientAddr;
        protected internal RequestIdentity M_requestIdentity;
        protected internal long M_startTime;
    }
}
