/*
 * Wraps an existing RequestMessage and delays copying it until the first write. Header-side reads
 * go to M_headerMessage and body-side reads go to M_bodyMessage, and both start as the wrapped
 * message. Every setter first calls MaybeCopyHeaders or MaybeCopyBody. These run the subclass's
 * CopyHeaders or CopyBody hook once and set a flag, and the write then goes to whatever the field
 * refers to after the hook. Subclasses supply FlushChanges, the client address, the identity and
 * the start time.
 */
namespace BrileRix.Wsutility.Messaging.Basic
{
	using RequestMessage = BrileRix.Wsutility.Messaging.Messages.RequestMessage;
	using MessageContent = BrileRix.Wsutility.Messaging.Messages.MessageContent;
    using MessageHeaderIterator = BrileRix.Wsutility.Messaging.Messages.MessageHeaderIterator;
    using MessagePartList = BrileRix.Wsutility.Messaging.Messages.MessagePartList;
    using MessageUtils = BrileRix.Wsutility.Messaging.Messages.MessageUtils;
    using MimeType = BrileRix.Protocol.Mime.MimeType;
    using RequestIdentity = BrileRix.Wsutility.Messaging.Messages.RequestIdentity;
    using Support = BrileRix.Framework.Support;
	public abstract class CopyOnWriteRequestMessage : RequestMessage
	{
		protected internal CopyOnWriteRequestMessage(RequestMessage message)
		{
			// Both fields share the wrapped message until a copy hook swaps one of them.
			M_headerMessage = message;
			M_bodyMessage = message;
		}

		public virtual string GetMessageTypeName()
		{
			// For example, a wrapped BasicRequestMessage gives
			// "CopyOnWriteRequestMessage(BasicRequestMessage)".
			return "CopyOnWriteRequestMessage(" + Support.ToString(M_headerMessage.GetMessageTypeName()) + ")";
		}

		public virtual MimeType GetMediaType()
		{
			return M_headerMessage.GetMediaType();
		}

		public virtual void SetMediaType(MimeType type)
		{
			// The copy must run before the write, or the change would land on the wrapped message.
			MaybeCopyHeaders();
			M_headerMessage.SetMediaType(type);
		}

		public virtual WebMethod GetWebMethod()
		{
			return M_headerMessage.GetWebMethod();
		}

		public virtual void SetWebMethod(WebMethod method)
		{
			MaybeCopyHeaders();
			M_headerMessage.SetWebMethod(method);
		}

		public virtual string GetSoapAction()
		{
			return M_headerMessage.GetSoapAction();
		}

		public virtual void SetSoapAction(string action)
		{
			MaybeCopyHeaders();
			M_headerMessage.SetSoapAction(action);
		}

		public virtual string GetRequestPath()
		{
			return M_headerMessage.GetRequestPath();
		}

		public virtual void SetRequestPath(string path)
		{
			MaybeCopyHeaders();
			M_headerMessage.SetRequestPath(path);
		}

		public virtual string GetRequestUri()
		{
			return M_headerMessage.GetRequestUri();
		}

		public virtual string GetMessageId()
		{
			return M_headerMessage.GetMessageId();
		}

		public virtual bool IsMultiPart()
		{
			return M_bodyMessage.IsMultiPart();
		}

		public virtual MessagePartList GetPartList()
		{
			return M_bodyMessage.GetPartList();
		}

		public virtual void SetPartList(MessagePartList parts)
		{
			// Replacing the part list copies the body, and that also copies the headers first.
			MaybeCopyBody();
			M_bodyMessage.SetPartList(parts);
		}

		public virtual object GetNativeMessage()
		{
			return M_bodyMessage.GetNativeMessage();
		}

		public virtual string GetMessageHeader(string name)
		{
			return M_headerMessage.GetMessageHeader(name);
		}

		public virtual void SetMessageHeader(string name, string value)
		{
			MaybeCopyHeaders();
			M_headerMessage.SetMessageHeader(name, value);
		}

		public virtual void AddMessageHeader(string name, string value)
		{
			MaybeCopyHeaders();
			M_headerMessage.AddMessageHeader(name, value);
		}

		public virtual MessageHeaderIterator GetMessageHeaders()
		{
			return M_headerMessage.GetMessageHeaders();
		}

		public virtual MessageContent GetMessageContent()
		{
			return M_bodyMessage.GetMessageContent();
		}

		protected internal void  MaybeCopyHeaders()
		{
			// The flag is set only after CopyHeaders returns, so if it throws, the next write
			// tries the copy again.
			if (!M_mutableHeaders)
			{
				CopyHeaders();
				M_mutableHeaders = true;
			}
			return ;
		}

		protected internal void  MaybeCopyBody()
		{
			if (!M_mutableBody)
			{
				// Headers are always copied before the body, so a body copy never leaves the
				// headers shared.
				MaybeCopyHeaders();
				CopyBody();
				M_mutableBody = true;
			}
			return ;
		}

		/// <summary>
		/// Hooks run at most once each while their flag stays false; the writes that follow go to
		/// M_headerMessage or M_bodyMessage, whichever the hook left there.
		/// </summary>
		protected internal abstract void  CopyHeaders();

		protected internal abstract void  CopyBody();

		public abstract void  FlushChanges();

		public virtual void  DumpProperties(MessageFormatter fmt)
		{
			MessageUtils.DumpRequestProperties(fmt, this);
		}

		public abstract string GetClientAddress();
		public abstract RequestIdentity GetRequestIdentity();
		public abstract long GetStartTimeMillis();

		/// <summary>
		/// Both flags start false, so the first write of each kind triggers its copy.
		/// </summary>
		protected internal bool M_mutableHeaders;
        protected internal bool M_mutableBody;
        protected internal RequestMessage M_headerMessage;
        protected internal RequestMessage M_bodyMessage;
    }
}
