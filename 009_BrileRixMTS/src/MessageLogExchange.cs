/*
 * Replays one logged HTTP request and its logged response through a MessageProcessor. The
 * constructor turns the request log entry into a request message and pairs it with an empty
 * placeholder response for the input phase. Run then drives the processor's states on the assigned
 * thread. When a response is needed, Run blocks on this object's monitor until another thread
 * calls SetResponseIfMatch with a matching log entry, or until the timeout or an interrupt makes
 * it build a SOAP fault response instead. Once the processor is DONE or must forward, the
 * listener's bookmark moves to the last message id and the exchange removes itself from the
 * processing manager. ResponseFromMsgLog is the state the two threads share, and it is written and
 * read under lock(this).
 */
using System;
using System.Text;
using Package = BrileRix.MTS.Package;
using MsgLogEntry = BrileRix.MsgLog.MessageLogEntry;
using BasicHttpRequestMessage = BrileRix.Wsutility.Messaging.Transports.Http.BasicHttpRequestMessage;
using BasicHttpResponseMessage = BrileRix.Wsutility.Messaging.Transports.Http.BasicHttpResponseMessage;
using MessageConversionException = BrileRix.Wsutility.Messaging.MessageConversionException;
using MessageListener = BrileRix.Wsutility.Messaging.Service.MessageListener;
using MessageProcessor = BrileRix.Wsutility.Messaging.Service.MessageProcessor;
using MessageProcessorState = BrileRix.Wsutility.Messaging.Service.MessageProcessorState;
using BasicRequestMessage = BrileRix.Wsutility.Messaging.Basic.BasicRequestMessage;
using BasicResponseMessage = BrileRix.Wsutility.Messaging.Basic.BasicResponseMessage;
using ListenerRequestMessage = BrileRix.Wsutility.Messaging.Messages.ListenerRequestMessage;
using ListenerResponseMessage = BrileRix.Wsutility.Messaging.Messages.ListenerResponseMessage;
using Message = BrileRix.Wsutility.Messaging.Messages.Message;
using MessageContent = BrileRix.Wsutility.Messaging.Messages.MessageContent;
using RequestIdentity = BrileRix.Wsutility.Messaging.Messages.RequestIdentity;
using RequestMessage = BrileRix.Wsutility.Messaging.Messages.RequestMessage;
using ResponseMessage = BrileRix.Wsutility.Messaging.Messages.ResponseMessage;
using SenderResponseMessage = BrileRix.Wsutility.Messaging.Messages.SenderResponseMessage;
using BytesMessageContentCache = BrileRix.Wsutility.Messaging.Messages.BytesMessageContentCache;
using TransportMessage = BrileRix.Wsutility.Messaging.Messages.TransportMessage;

namespace BrileRix.MTS
{
	public class MessageLogExchange : BrileRix.Framework.Lang.IRunnable
	{
		
		private const System.String CLASS_LOCAL = "MessageLogExchange";
		
		/// <summary>
		/// Logger name formed from a fixed dotted prefix plus the local class name.
		/// </summary>
		private static readonly System.String CLASS_NAME = "com.brilerix.agent.mts" + "." + CLASS_LOCAL;
		
		private static BrileRix.Logging.Logger Logger = BrileRix.Logging.Logger.GetLogger(CLASS_NAME);
		
		private static BrileRix.Util.Text.TextManager Errors = Package.Errors;
		
		private static readonly System.String NL = BrileRix.Framework.Lang.JSystem.GetProperty("line.separator");
		
		/// <summary>
		/// Result codes returned by WaitForResponse, one per way the wait can end.
		/// </summary>
		private const int GOT_RESPONSE = 1;
		
		private const int TIMED_OUT = 2;
		
		private const int INTERRUPTED = 3;
		
		/// <summary>
		/// Phase values stored in ExchangeState; they are internal so code elsewhere in the
		/// assembly can compare against them.
		/// </summary>
		internal const int START = 0;
		
		internal const int REQ_READY = 1;
		
		internal const int PROCESSING_REQ = 2;
		
		internal const int WAITING_FOR_RESP = 3;
		
		internal const int RESP_READY = 4;
		
		internal const int PROCESSING_RESP = 5;
		
		internal const int DONE = 6;
		
		/// <summary>
		/// Run sets this to WAITING_FOR_RESP before blocking and to PROCESSING_RESP before handing
		/// the response to the processor; it is written outside any lock.
		/// </summary>
		internal int ExchangeState;
		
		/// <summary>
		/// Shared manager obtained from a static accessor; it supplies the response timeout and is
		/// told to drop this exchange when Run ends.
		/// </summary>
		private MTSExchangeProcessingManager MtsManager;
		
		private MessageLogListener Listener;
		
		private MessageProcessor Processor;
		
		private ListenerRequestMessage RequestFromMsgLog;
		
		/// <summary>
		/// Stays null until a matching response entry arrives, or until Run substitutes a fault
		/// after a timeout or interrupt; the null check decides both whether to wait and which
		/// message id becomes the bookmark.
		/// </summary>
		private SenderResponseMessage ResponseFromMsgLog;
		
		private ListenerResponseMessage ResponseUsedForInputPhase;
		
		/// <summary>
		/// Copied from the request entry and compared with each candidate response entry's exchange
		/// id in SetResponseIfMatch.
		/// </summary>
		private System.String ExchangeId;
		
		private System.Threading.Thread MtsThread;
		
		public MessageLogExchange(MessageLogListener msgListener, MessageProcessor msgProcessor, MsgLogEntry reqLogEntry)
		{
			ExchangeState = START;
			MtsManager = MTSExchangeProcessingManager.GetMtsManager();
			Listener = msgListener;
			Processor = msgProcessor;
			// Throws out of the constructor if the entry's protocol is not HTTP, so no exchange is
			// created for such an entry.
			RequestFromMsgLog = new LoggedRequestMsg(this, Listener, reqLogEntry);
			ResponseFromMsgLog = null;
			// Placeholder response passed to ProcessRequest, because the logged response is not
			// known yet during the request phase.
			ResponseUsedForInputPhase = new DummyResponseMsg(this);
			ExchangeId = reqLogEntry.GetExchangeId();
			MtsThread = null;
		}
		
		public virtual MessageProcessor GetProcessor()
		{
			return Processor;
		}
		
		public virtual long GetResponseTimeoutMillis()
		{
			return MtsManager.GetResponseTimeoutMillis();
		}
		
		public virtual System.String GetExchangeId()
		{
			return ExchangeId;
		}
		
		public virtual void  AssignMtsThread(System.Threading.Thread t)
		{
			MtsThread = t;
		}
		
		public virtual System.Threading.Thread GetAssignedMtsThread()
		{
			return MtsThread;
		}
		
		public virtual void  UnassignMtsThread()
		{
			MtsThread = null;
		}
		
		/// <summary>
		/// True only between AssignMtsThread and UnassignMtsThread; the caller owns that pairing,
		/// since Run itself never touches MtsThread.
		/// </summary>
		public virtual bool IsRunning()
		{
			return MtsThread != null;
		}
		
		/// <summary>
		/// Called from the listener's side for each response entry. It matches only when the
		/// exchange ids are equal and both listeners read the same log. On a match it builds the
		/// response message under the monitor and wakes any waiter; otherwise it returns false and
		/// changes nothing. A second match replaces the first response.
		/// </summary>
		public virtual bool SetResponseIfMatch(MessageLogListener msgListener, MsgLogEntry respLogEntry)
		{
			lock (this)
			{
				if (ExchangeId.Equals(respLogEntry.GetExchangeId()) && Listener.UsesSameLogAs(msgListener))
				{
					ResponseFromMsgLog = new LoggedResponseMsg(this, respLogEntry);
					// Must run while holding the monitor taken by lock(this), or waking the waiter
					// in WaitForResponse would fail.
					BrileRix.System_Mappings.Object.notifyAll(this);
					return true;
				}
			}
			return false;
		}
		
		
		public virtual void  Run()
		{
			LogStart();
			bool needsRequest = true;
			MessageProcessorState procState = Processor.GetState();
			// The loop ends normally when the processor reports DONE, or when MUST_FORWARD clears
			// needsRequest; any other state is rejected below.
			while (needsRequest && !procState.Equals(MessageProcessorState.DONE))
			{
				if (procState.Equals(MessageProcessorState.NEED_REQUEST))
				{
					procState = Processor.ProcessRequest(RequestFromMsgLog, ResponseUsedForInputPhase);
				}
				else if (procState.Equals(MessageProcessorState.NEED_RESPONSE))
				{
					ExchangeState = WAITING_FOR_RESP;
					// Timeout and interrupt are both turned into fault messages, so
					// ProcessResponse always receives a non-null response.
					switch (WaitForResponse())
					{
						
						case GOT_RESPONSE: 
							LogGotLoggedResponse();
							break;
						
						case TIMED_OUT: 
							ResponseFromMsgLog = new TimeoutFaultResponseMsg(this, this);
							break;
						
						case INTERRUPTED: 
							ResponseFromMsgLog = new InterruptedFaultResponseMsg(this, this);
							break;
						}
					ExchangeState = PROCESSING_RESP;
					procState = Processor.ProcessResponse(ResponseFromMsgLog);
				}
				else if (procState.Equals(MessageProcessorState.MUST_FORWARD))
				{
					needsRequest = false;
				}
				else
				{
					// The exchange deregisters before throwing, so the manager does not keep an
					// exchange whose Run has aborted.
					MtsManager.RemoveMsgExchange(this);
					throw new System.InvalidOperationException("Message Processor is in an illegal state: " + procState.ToString());
				}
			}
			LogDone();
			// The bookmark is moved only after the processor has finished, so an exchange that
			// throws never advances it.
			SetListenerBookmark();
			MtsManager.RemoveMsgExchange(this);
		}
		
		/// <summary>
		/// Takes the monitor before testing for a response. If SetResponseIfMatch already ran, it
		/// returns GOT_RESPONSE without waiting, so an early notification is not lost. Otherwise it
		/// waits once for the manager's timeout. For example, with a timeout of 30000 ms, a
		/// response set after 5 s returns GOT_RESPONSE, while no response within 30 s gives
		/// TIMED_OUT. Any wake-up with the response still null counts as TIMED_OUT.
		/// </summary>
		private int WaitForResponse()
		{
			int result;
			lock (this)
			{
				result = GOT_RESPONSE;
				if (ResponseFromMsgLog == null)
				{
					try
					{
						LogWaitingForResponse();
						BrileRix.System_Mappings.Object.wait(this, GetResponseTimeoutMillis());
						if (ResponseFromMsgLog == null)
						{
							result = TIMED_OUT;
						}
					}
					catch (System.Threading.ThreadInterruptedException)
					{
						// A response stored just before the interrupt still counts as
						// GOT_RESPONSE, because result keeps its initial value.
						if (ResponseFromMsgLog == null)
						{
							result = INTERRUPTED;
						}
					}
				}
			}
			return result;
		}
		
		/// <summary>
		/// Returns the bare id unless FINER logging is on. In that case it appends the request and
		/// response debug sequence numbers, using -1 for a missing number or a non-logged message.
		/// For example, id X1 with request sequence 12 and no logged response yet gives "X1[seq:
		/// 12/-1]".
		/// </summary>
		private System.String FmtExchangeId()
		{
			System.String result = ExchangeId;
			if (Logger.IsLoggable(BrileRix.Logging.Level.FINER))
			{
				System.Text.StringBuilder b = new System.Text.StringBuilder(ExchangeId);
				long reqSeq = - 1;
				if (RequestFromMsgLog != null && (RequestFromMsgLog is LoggedRequestMsg))
				{
					reqSeq = ((LoggedRequestMsg) RequestFromMsgLog).GetDebugSeqNumber();
				}
				long respSeq = - 1;
				if (ResponseFromMsgLog != null && (ResponseFromMsgLog is LoggedResponseMsg))
				{
					respSeq = ((LoggedResponseMsg) ResponseFromMsgLog).GetDebugSeqNumber();
				}
				// The nested appends build "[seq: " + reqSeq + "/" + respSeq + "]" onto the id,
				// innermost call first.
				BrileRix.System_Mappings.StringBuilder.append(BrileRix.System_Mappings.StringBuilder.append(BrileRix.System_Mappings.StringBuilder.append(BrileRix.System_Mappings.StringBuilder.append(BrileRix.System_Mappings.StringBuilder.append(b, "[seq: "), reqSeq), "/"), respSeq), "]");
				result = b.ToString();
			}
			return result;
		}
		
		
		private void  LogStart()
		{
			if (Logger.IsLoggable(BrileRix.Logging.Level.FINE))
			{
				System.String msg = Errors.GetText("logged-msg-proc-starting", new System.Object[]{FmtExchangeId(), ((System.Object) Processor).GetType().FullName});
				Logger.Fine(msg);
			}
		}
		
		private void  LogWaitingForResponse()
		{
			if (Logger.IsLoggable(BrileRix.Logging.Level.FINE))
			{
				Logger.Fine(Errors.GetText("logged-msg-proc-waiting-for-response", ExchangeId));
			}
		}
		
		private void  LogGotLoggedResponse()
		{
			if (Logger.IsLoggable(BrileRix.Logging.Level.FINE))
			{
				System.String msg = Errors.GetText("logged-msg-proc-got-response", FmtExchangeId());
				Logger.Fine(msg);
				if (Logger.IsLoggable(BrileRix.Logging.Level.FINEST))
				{
					msg = Errors.GetText("logged-msg-proc-response-string", ResponseFromMsgLog);
					Logger.Finest(msg);
				}
			}
		}
		
		/// <summary>
		/// At FINEST it logs the content of the logged response, or of the placeholder when none
		/// arrived. Content is read only when its byte size is above zero, so empty content logs as
		/// an empty string, and a conversion failure is logged in place of the content.
		/// </summary>
		private void  LogDone()
		{
			if (Logger.IsLoggable(BrileRix.Logging.Level.FINE))
			{
				System.String msg = Errors.GetText("logged-msg-proc-done", FmtExchangeId());
				Logger.Fine(msg);
				if (Logger.IsLoggable(BrileRix.Logging.Level.FINEST))
				{
					ResponseMessage logged;
					if (ResponseFromMsgLog == null)
					{
						logged = ResponseUsedForInputPhase;
					}
					else
					{
						logged = ResponseFromMsgLog;
					}
					System.String content = "";
					MessageContent mc = logged.GetMessageContent();
					try
					{
						if (mc.GetBytesSize() > 0)
						{
							content = mc.GetStringContent();
						}
					}
					catch (MessageConversionException e)
					{
						content = "(MessageConversionException trying to get the response content: " + BrileRix.Framework.Support.ToString(e) + ")";
					}
					msg = Errors.GetText("logged-msg-proc-response-string", content);
					Logger.Finest(msg);
				}
			}
		}
		
		/// <summary>
		/// Prefers the response's message id over the request's. For a timeout or interrupt fault,
		/// the message id is the exchange id set in FaultResponseMsg, so the bookmark then becomes
		/// the exchange id rather than a log entry id.
		/// </summary>
		public virtual void  SetListenerBookmark()
		{
			if (ResponseFromMsgLog != null)
			{
				Listener.SetCurrentLogBookmark(((TransportMessage) ResponseFromMsgLog).GetMessageId());
			}
			else if (RequestFromMsgLog != null)
			{
				Listener.SetCurrentLogBookmark(((TransportMessage) RequestFromMsgLog).GetMessageId());
			}
		}
		
		
		/// <summary>
		/// Request message rebuilt from a log entry's ap: properties, its httpHeader: properties
		/// and its data bytes, with the log entry id as message id.
		/// </summary>
		internal class LoggedRequestMsg:BasicHttpRequestMessage, ListenerRequestMessage
		{
			public MessageListener GetMessageListener()
			{
				return MsgListener;
			}
			
			internal System.String GetLogEntryId()
			{
				return ReqEntry.GetId();
			}
			
			internal long GetDebugSeqNumber()
			{
				return DebugSeqNum;
			}
			
			private MessageListener MsgListener;
			
			private MsgLogEntry ReqEntry;
			
			private long DebugSeqNum;
			
			internal LoggedRequestMsg(MessageLogExchange _enclosing, MessageListener listener, MsgLogEntry ent):base()
			{
				this._enclosing = _enclosing;
				MsgListener = listener;
				ReqEntry = ent;
				// The protocol property defaults to "HTTP"; any value beginning with "HTTP" is
				// accepted, and anything else is logged as a warning and thrown.
				System.String requestProtocol = ReqEntry.GetProp("ap:protocol", "HTTP");
				if (!requestProtocol.StartsWith("HTTP"))
				{
					System.String errMsg = Errors.GetText("logged-protocol-not-http", new System.Object[]{ReqEntry.GetId(), listener.GetName(), requestProtocol});
					MessageLogExchange.Logger.Warning(errMsg);
					throw new BrileRix.MsgLog.MessageLogRuntimeException(errMsg);
				}
				// The debug sequence number is parsed only when FINER logging is on; a missing or
				// non-numeric value leaves -1.
				DebugSeqNum = - 1;
				if (MessageLogExchange.Logger.IsLoggable(BrileRix.Logging.Level.FINER))
				{
					System.String id = ReqEntry.GetProp("ap:debugSeqID");
					try
					{
						if (id != null)
						{
							DebugSeqNum = BrileRix.Framework.Lang.JLong.ParseLong(id);
						}
					}
					catch (System.FormatException)
					{
						DebugSeqNum = - 1;
					}
				}
				BytesMessageContentCache content = new BytesMessageContentCache();
				this.SetMessageContent(content);
				BrileRix.Wsutility.Messaging.WebMethod method = null;
				System.String methodStr = ReqEntry.GetProp("ap:method");
				// A missing method property means POST.
				if (methodStr == null)
				{
					method = BrileRix.Wsutility.Messaging.WebMethod.POST;
				}
				else
				{
					method = BrileRix.Wsutility.Messaging.WebMethod.ValueOf(methodStr);
				}
				System.String uri = ReqEntry.GetProp("ap:requestURL");
				System.String query = ReqEntry.GetProp("ap:queryString");
				System.String soapAction = ReqEntry.GetProp("ap:soapAction", "\"\"");
				BrileRix.Protocol.Mime.MimeType mt = null;
				// Both a missing media type and an unparseable one end up as text/xml.
				try
				{
					System.String mediaType = ReqEntry.GetProp("ap:mediaType", "text/xml");
					mt = new BrileRix.Protocol.Mime.MimeType(mediaType);
				}
				catch (BrileRix.Protocol.Mime.MimeTypeFormatException)
				{
					mt = new BrileRix.Protocol.Mime.MimeType("text", "xml");
				}
				System.String clientAddress = ReqEntry.GetProp("ap:clientAddress");
				RequestIdentity ident = new LoggedRequestIdentity(this._enclosing, ReqEntry);
				System.String time = ReqEntry.GetProp("ap:messageTime");
				long ms;
				// A missing message time uses the current clock; a present value is parsed without
				// a catch, so a parse failure leaves the constructor.
				if (time == null)
				{
					ms = BrileRix.Framework.Lang.JSystem.CurrentTimeMillis();
				}
				else
				{
					ms = BrileRix.Framework.Lang.JLong.ParseLong(time);
				}
				byte[] msg = null;
				try
				{
					msg = ReqEntry.GetData();
				}
				catch (System.IO.IOException exc)
				{
					throw new System.SystemException(exc.ToString());
				}
				// This id is what SetListenerBookmark later stores when no response was set.
				M_messageId = ReqEntry.GetId();
				this.SetRequestUri(uri);
				// The logged request URL serves as both the request URI and the request path.
				this.SetRequestPath(uri);
				if (query != null)
				{
					SetQueryString(query);
				}
				this.SetSoapAction(soapAction);
				this.SetMediaType(mt);
				this.SetWebMethod(method);
				if (clientAddress != null)
				{
					this.SetClientAddress(clientAddress);
				}
				if (ident != null)
				{
					this.SetRequestIdentity(ident);
				}
				this.SetStartTimeMillis(ms);
				// Headers are copied before the body bytes are placed into the content cache
				// created earlier.
				CopyHttpHeadersFromMessageLogEntry();
				content.SetBytesContent(msg);
			}
			
			/// <summary>
			/// Copies every property whose key starts with "httpHeader:" as a message header,
			/// dropping HTTP_HEADER_PROP_PREFIX_LENGTH leading characters from the key; other
			/// properties are ignored.
			/// </summary>
			private void  CopyHttpHeadersFromMessageLogEntry()
			{
				BrileRix.Framework.Util.IJMap props = ReqEntry.GetProps();
				BrileRix.Framework.Util.IJIterator i = ((BrileRix.Framework.Util.IJCollection) props.KeySet()).Iterator();
				while (i.HasNext())
				{
					System.String key = ((System.String) i.Next());
					if (key.StartsWith("httpHeader:"))
					{
						System.String val = ((System.String) props.Get(key));
						key = BrileRix.System_Mappings.String.substring(key, BrileRix.MsgLog.MessageLogConstants_Constants.HTTP_HEADER_PROP_PREFIX_LENGTH);
						this.SetMessageHeader(key, val);
					}
				}
			}
			private MessageLogExchange _enclosing;
		}
		
		/// <summary>
		/// Empty-bodied response handed to the processor during the request phase; SetOneWay has no
		/// effect on it.
		/// </summary>
		internal class DummyResponseMsg:BasicHttpResponseMessage, ListenerResponseMessage
		{
			
			
			internal DummyResponseMsg(MessageLogExchange _enclosing):base()
			{
				this._enclosing = _enclosing;
				BytesMessageContentCache content = new BytesMessageContentCache();
				this.SetMessageContent(content);
			}
			
			public virtual void  SetOneWay()
			{
				/* do nothing */
			}
			private MessageLogExchange _enclosing;
		}
		
		/// <summary>
		/// Response message rebuilt from a response log entry in the same way as the request, with
		/// the entry id as message id.
		/// </summary>
		internal class LoggedResponseMsg:BasicHttpResponseMessage, SenderResponseMessage
		{
			
			
			internal LoggedResponseMsg(MessageLogExchange _enclosing, MsgLogEntry ent):base()
			{
				this._enclosing = _enclosing;
				RespEntry = ent;
				DebugSeqNum = - 1;
				if (MessageLogExchange.Logger.IsLoggable(BrileRix.Logging.Level.FINER))
				{
					System.String id = RespEntry.GetProp("ap:debugSeqID");
					try
					{
						if (id != null)
						{
							DebugSeqNum = BrileRix.Framework.Lang.JLong.ParseLong(id);
						}
					}
					catch (System.FormatException)
					{
						DebugSeqNum = - 1;
					}
				}
				BytesMessageContentCache content = new BytesMessageContentCache();
				this.SetMessageContent(content);
				BrileRix.Protocol.Mime.MimeType mt = null;
				try
				{
					System.String mediaType = RespEntry.GetProp("ap:mediaType", "text/xml");
					mt = new BrileRix.Protocol.Mime.MimeType(mediaType);
				}
				catch (BrileRix.Protocol.Mime.MimeTypeFormatException)
				{
					mt = new BrileRix.Protocol.Mime.MimeType("text", "xml");
				}
				// -1 marks a missing status property, and in that case the HTTP status code is
				// left unset; a present value is parsed without a catch.
				int statCode = - 1;
				System.String stat = RespEntry.GetProp("ap:responseStatus");
				if (stat != null)
				{
					statCode = BrileRix.Framework.Lang.JInteger.ParseInt(stat);
				}
				long ms;
				System.String time = RespEntry.GetProp("ap:messageTime");
				if (time == null)
				{
					ms = BrileRix.Framework.Lang.JSystem.CurrentTimeMillis();
				}
				else
				{
					ms = BrileRix.Framework.Lang.JLong.ParseLong(time);
				}
				byte[] msg = null;
				try
				{
					msg = RespEntry.GetData();
				}
				catch (System.IO.IOException exc)
				{
					throw new System.SystemException(exc.ToString());
				}
				M_messageId = RespEntry.GetId();
				if (statCode != - 1)
				{
					this.SetHttpStatusCode(statCode);
				}
				this.SetMediaType(mt);
				// The logged message time, or now if absent, becomes the response end time.
				this.SetEndTimeMillis(ms);
				CopyHttpHeadersFromMessageLogEntry();
				content.SetBytesContent(msg);
			}
			
			private void  CopyHttpHeadersFromMessageLogEntry()
			{
				BrileRix.Framework.Util.IJMap props = RespEntry.GetProps();
				BrileRix.Framework.Util.IJIterator i = ((BrileRix.Framework.Util.IJCollection) props.KeySet()).Iterator();
				while (i.HasNext())
				{
					System.String key = ((System.String) i.Next());
					if (key.StartsWith("httpHeader:"))
					{
						System.String val = ((System.String) props.Get(key));
						key = BrileRix.System_Mappings.String.substring(key, BrileRix.MsgLog.MessageLogConstants_Constants.HTTP_HEADER_PROP_PREFIX_LENGTH);
						this.SetMessageHeader(key, val);
					}
				}
			}
			
			public virtual void  SetOneWay()
			{
			}
			
			internal long GetDebugSeqNumber()
			{
				return DebugSeqNum;
			}
			
			private MsgLogEntry RespEntry;
			
			private long DebugSeqNum;
			private MessageLogExchange _enclosing;
		}
		
		/// <summary>
		/// Synthetic SOAP fault response that stands in for a logged response that never arrived.
		/// The base constructor calls the abstract GetFaultMsg and GetFaultCode before any subclass
		/// constructor body runs, so those overrides may rely only on Exchange.
		/// </summary>
		internal abstract class FaultResponseMsg:BasicHttpResponseMessage, SenderResponseMessage
		{
			public abstract System.String GetFaultMsg();
			
			public abstract System.String GetFaultCode();
			
			internal FaultResponseMsg(MessageLogExchange _enclosing, MessageLogExchange exch):base()
			{
				this._enclosing = _enclosing;
				// Exchange must be assigned before GetFaultMsg is called, because the overrides
				// read it to build the message text.
				Exchange = exch;
				// The exchange id serves as this message's id, since no log entry exists for it.
				M_messageId = Exchange.GetExchangeId();
				System.String msg = GetFaultMsg();
				MessageLogExchange.Logger.Fine(msg);
				System.Xml.XmlDocument doc = BrileRix.Xmlaccess.DocumentInstanceFactory.NewDocument();
				System.Xml.XmlElement elt = BrileRix.Xmlaccess.Soap.SOAP.CreateEnvelope(doc);
				elt = BrileRix.Xmlaccess.Soap.SOAP.CreateBody(elt);
				// Builds an envelope, then a body inside it, then a fault inside the body carrying
				// the subclass's code and message, with no actor and no detail.
				elt = BrileRix.Xmlaccess.Soap.SOAP.CreateFault(elt, GetFaultCode(), msg, (System.String) null, (System.Xml.XmlNode) null);
				BrileRix.Xmlaccess.DocumentInstance resp = BrileRix.Xmlaccess.DocumentInstanceFactory.Create(doc, false);
				BytesMessageContentCache content = new BytesMessageContentCache();
				this.SetMessageContent(content);
				this.SetMediaType(new BrileRix.Protocol.Mime.MimeType("text", "xml"));
				this.SetEndTimeMillis(BrileRix.Framework.Lang.JSystem.CurrentTimeMillis());
				try
				{
					content.SetDocumentContent(resp);
				}
				catch (MessageConversionException re)
				{
					throw new System.InvalidOperationException("Can't set the content of the response message:" + MessageLogExchange.NL + BrileRix.Framework.Support.ToString(re));
				}
			}
			
			protected internal MessageLogExchange Exchange;
			private MessageLogExchange _enclosing;
		}
		
		
		internal class TimeoutFaultResponseMsg:FaultResponseMsg
		{
			
			
			internal TimeoutFaultResponseMsg(MessageLogExchange _enclosing, MessageLogExchange exchange):base(_enclosing, exchange)
			{
				this._enclosing = _enclosing;
			}
			
			public override System.String GetFaultMsg()
			{
				// The message text names the formatted exchange id, the timeout in milliseconds
				// and the logged request URI.
				return Errors.GetText("response-timed-out", new System.Object[]{Exchange.FmtExchangeId(), BrileRix.Framework.Lang.JLong.ToString(Exchange.GetResponseTimeoutMillis()), Exchange.RequestFromMsgLog.GetRequestUri()});
			}
			
			public override System.String GetFaultCode()
			{
				return "Server.MessageLogReader.ResponseTimedOut";
			}
			private MessageLogExchange _enclosing;
		}
		
		
		internal class InterruptedFaultResponseMsg:FaultResponseMsg
		{
			
			internal InterruptedFaultResponseMsg(MessageLogExchange _enclosing, MessageLogExchange exchange):base(_enclosing, exchange)
			{
				this._enclosing = _enclosing;
			}
			
			public override System.String GetFaultMsg()
			{
				// The message text names the formatted exchange id and the logged request URI.
				return Errors.GetText("response-interrupted", new System.Object[]{Exchange.FmtExchangeId(), Exchange.RequestFromMsgLog.GetRequestUri()});
			}
			
			public override System.String GetFaultCode()
			{
				return "Server.MessageLogReader.ResponseInterrupted";
			}
			private MessageLogExchange _enclosing;
		}
		
		/// <summary>
		/// Identity taken from the entry's user name and comma-separated roles; for example,
		/// "admin,ops" yields the roles admin and ops, and a missing property yields no roles.
		/// </summary>
		internal class LoggedRequestIdentity:RequestIdentity
		{
			internal LoggedRequestIdentity(MessageLogExchange _enclosing, MsgLogEntry ent)
			{
				this._enclosing = _enclosing;
				UserName = ent.GetProp("ap:userName");
				UserRoles = new BrileRix.Framework.Util.JHashSet();
				System.String rolesStr = ent.GetProp("ap:userRoles");
				if (rolesStr != null)
				{
					BrileRix.Framework.Util.JStringTokenizer st = new BrileRix.Framework.Util.JStringTokenizer(rolesStr, ",");
					while (st.HasMoreTokens())
					{
						UserRoles.Add(st.NextToken());
					}
				}
			}
			
			public virtual System.String GetUserName()
			{
				return UserName;
			}
			
			public virtual bool IsUserInRole(System.String role)
			{
				return UserRoles.Contains(role);
			}
			
			private System.String UserName;
			
			private BrileRix.Framework.Util.IJSet UserRoles;
			private MessageLogExchange _enclosing;
		}
	}
}
