/*
 * HTTP request view over another HttpRequestMessage, where every header operation goes through
 * M_headerMessage cast to HttpRequestMessage. Reads use it directly. Each mutator first calls
 * MaybeCopyHeaders and then writes to whatever M_headerMessage refers to after that call. Content
 * length is left to subclasses.
 */
using BrileRix.Framework.Lang;
using BrileRix.Logging;
using BrileRix.Protocol.Mime;
using BrileRix.Wsutility.Messaging.Basic;
using BrileRix.Wsutility.Messaging.Messages;
using BrileRix.Wsutility.Messaging.Packagings.Mime;

namespace BrileRix.Wsutility.Messaging.Transports.Http
{
    public abstract class CopyOnWriteHttpRequestMessage : CopyOnWriteRequestMessage, HttpRequestMessage
    {
        protected internal CopyOnWriteHttpRequestMessage(HttpRequestMessage msg) : base(msg)
        {
        }

        public virtual string GetQueryString()
        {
            // The cast relies on M_headerMessage being an HttpRequestMessage, as the constructor
            // argument is.
            return ((HttpRequestMessage)M_headerMessage).GetQueryString();
        }

        public virtual void SetQueryString(string q)
        {
            MaybeCopyHeaders();
            ((HttpRequestMessage)M_headerMessage).SetQueryString(q);
        }

        public virtual void AddMimeHeader(string name, string value)
        {
            MaybeCopyHeaders();
            ((HttpRequestMessage)M_headerMessage).AddMimeHeader(name, value);
        }

        public virtual void SetMimeHeader(string name, string value)
        {
            MaybeCopyHeaders();
            ((HttpRequestMessage)M_headerMessage).SetMimeHeader(name, value);
        }

        public virtual string GetMimeHeader(string name)
        {
            return ((HttpRequestMessage)M_headerMessage).GetMimeHeader(name);
        }

        public virtual MessageHeaderIterator GetMimeHeaders()
        {
            return ((HttpRequestMessage)M_headerMessage).GetMimeHeaders();
        }

        public override void DumpProperties(MessageFormatter fmt)
        {
            // Dumps through this view, so the properties shown come from the current header
            // message.
            HttpUtils.DumpHttpRequestProperties(fmt, this);
        }

        public abstract int GetContentLength();
    }
}
