/*
 * Serves traffic-log history requests that arrive as SOAP messages: Notify picks a helper from the
 * message body's child element, the helper writes a response or fault into its SOAP creator, and
 * the result is stored on the context. Reads find a named MessageHistoryHandler in the Handlers
 * map, walk its log bundle forward, backward or both ways from a start or end limit, filter
 * entries by an optional XPath constraint and pair each response entry with its request. Flush
 * requests and FlushAll sync handler history. The handler map is swapped whole: StartConfigSteps
 * opens a new map, AddNewHandler fills it, and ConfigurationComplete activates it, while
 * ConfigurationAbort drops it.
 */
using System;
using BrileRix;
using BrileRix.AgentNS;
using BrileRix.AgentNS.Log.Traffic;
using BrileRix.Util.Text;
using BrileRix.Xmlaccess;
using BrileRix.Xmlaccess.Xml;
using BrileRix.Framework.Util;
using BrileRix.Util.Logging;
using BrileRix.Xmlaccess.Intrinsics;
using BrileRix.Xmlaccess.Utils;
using BrileRix.Logging;
using BrileRix.Framework;
using BrileRix.Framework.IO;
using BrileRix.Framework.Lang;
using BrileRix.System_Mappings;

namespace BrileRix.AgentNS.Log.Traffic
{
	/// <summary>
	/// Registered as the message handler for both request names; the request helpers read its live
	/// handler map through their outer reference.
	/// </summary>
	public class MessageHistoryManager : BrileRix.AgentNS.Action
	{
		private const System.String CLASS_LOCAL = "MessageHistoryManager";
		private static readonly System.String CLASS_NAME;
		private static BrileRix.Logging.Logger M_logger;
		private static BrileRix.Util.Text.TextManager Errors;
		/// <summary>
		/// Live handlers keyed by log QName; requests and FlushAll read this map, and
		/// ConfigurationComplete replaces it as a whole.
		/// </summary>
		private BrileRix.Framework.Util.IJMap Handlers;
		/// <summary>
		/// Handlers collected during a configuration pass; null until StartConfigSteps runs and
		/// again after ConfigurationAbort.
		/// </summary>
		private BrileRix.Framework.Util.IJMap NewHandlers;
		private Facility Facility;
		/// <summary>
		/// Static, so each Initialize call replaces the slot for every instance.
		/// </summary>
		internal static Context.SlotIndex RequestSlot;
		
		
		public MessageHistoryManager():base("com.brilerix.logging.traffic Traffic Logging Request Message Handler")
		{
			// Starts empty so lookups and FlushAll work before the first configuration completes.
			Handlers = new BrileRix.Framework.Util.JHashMap();
		}
		public virtual void Initialize(Backplane bp, Facility facility)
		{
			MessagingSystem ms = bp.GetMessagingSystem();
			Facility = facility;
			// Both request names route to this object's Notify.
			ms.RegisterMessageHandler("readFromMessageHistory", this);
			ms.RegisterMessageHandler("flushMessageHistory", this);
			RequestSlot = BrileRix.AgentNS.Context.AllocateSlot("requestInfo", facility);
		}
		public virtual void StartConfigSteps(AgentConfig conf)
		{
			// Must run before AddNewHandler and ConfigurationComplete, which both use this map.
			NewHandlers = new BrileRix.Framework.Util.JHashMap();
		}
		public virtual void ConfigurationComplete(AgentConfig newConf)
		{
			BrileRix.Framework.Util.IJIterator it = Handlers.EntrySet().Iterator();
			// A handler absent from the new configuration has its bundle synced, so a later
			// bundle in its directory reads every entry it wrote.
			while (it.HasNext())
			{
				BrileRix.Framework.Util.IJMap_Entry entry = (BrileRix.Framework.Util.IJMap_Entry) it.Next();
				if (!NewHandlers.ContainsKey(entry.GetKey()))
					((MessageHistoryHandler) entry.GetValue()).FlushHistory();
			}
			it = NewHandlers.EntrySet().Iterator();
			
			// Each new handler is activated with the handler that held its name before, or with
			// null when the name is new.
			while (it.HasNext())
			{
				
				BrileRix.Framework.Util.IJMap_Entry entry = (BrileRix.Framework.Util.IJMap_Entry) it.Next();
				BrileRix.Xmlaccess.Xml.QName name = (BrileRix.Xmlaccess.Xml.QName) entry.GetKey();
				MessageHistoryHandler handler = (MessageHistoryHandler) entry.GetValue();
				MessageHistoryHandler oldHandler = (MessageHistoryHandler) Handlers.Get(name);
				handler.Activate(oldHandler);
			}
			// From here on requests see only the new set; handlers dropped from the configuration
			// were flushed above and are no longer reachable through this manager.
			Handlers = NewHandlers;
		}
		public virtual void ConfigurationAbort(AgentConfig newConf)
		{
			// Handlers is left untouched, so the previous configuration stays live.
			NewHandlers = null;
		}
		
		internal virtual void  AddNewHandler(BrileRix.Xmlaccess.Xml.QName name, MessageHistoryHandler handler)
		{
			NewHandlers.Put(name, handler);
		}
		
		public virtual MessageHistoryHandler GetMessageHistory(BrileRix.Xmlaccess.Xml.QName name)
		{
			// Returns null for a name that is not in the live map.
			return (MessageHistoryHandler) Handlers.Get(name);
		}
		
		public override System.String GetSynopsis()
		{
			return "readFromMessageHistory";
		}
		public override Action.Result Notify(Context ctx)
		{
			// Read once so the class-name lookup below runs only when FINE logging is on.
			System.Boolean loggable = M_logger.IsLoggable(BrileRix.Logging.Level.FINE);
			System.Xml.XmlNode message = ctx.GetMessageBody();
			if (message == null)
				throw new System.SystemException("MessageHistoryManager was sent a null message");
			
			MessagingHelper handler = null;
			
			System.Xml.XmlNode req;
			System.String failure;
			// Only the first matching child is used; the failure code chosen with each helper
			// labels the fault if GenerateResponse throws.
			if ((req = XMLUtil.GetChild(message, "http://namespace.brilerix.com/amf", "readFromMessageHistory")) != null)
			{
				
				handler = new ReadFromMessageHistory(this, ctx, (System.Xml.XmlElement) req);
				failure = "Server.readFromMessageHistoryFault";
			}
			else if ((req = XMLUtil.GetChild(message, "http://namespace.brilerix.com/amf", "flushMessageHistory")) != null)
			{
				
				handler = new FlushMessageHistory(this, ctx, (System.Xml.XmlElement) req);
				failure = "Server.flushMessageHistoryFault";
			}
			else
			{
				
				M_logger.Log(BrileRix.Logging.Level.SEVERE, "MessageHistoryManager was sent an invalid message");
				handler = new InvalidRequest();
				failure = "Client.invalidRequestFault";
			}
			
			if (loggable)
			{
				
				System.String name = handler.GetType().FullName;
				name = name.Substring(name.LastIndexOf('.'));
				M_logger.Log(BrileRix.Logging.Level.FINE, "Got traffic logging request", new System.Object[]{name});
			}
			
			try
			{
				// SoapFault resets the creator, so any partial response written before an
				// exception is replaced by the fault.
				handler.GenerateResponse();
			}
			catch (System.Threading.ThreadAbortException)
			{
				// Thread aborts are rethrown rather than turned into a fault.
				throw ;
			}
			catch (System.Exception t)
			{
				
				BrileRix.Framework.Lang.ThrowableSupport.printStackTraceToConsole(t);
				handler.SoapFault(failure, "Error in request", t);
			}
			
			// Sent whether the creator holds a response or a fault.
			handler.SendResponse(ctx);
			return Action.Result.STOP_PHASE;
		}
		
		public virtual void FlushAll()
		{
			if (Handlers != null)
			{
				BrileRix.Framework.Util.IJIterator it = Handlers.Values().Iterator();
				
				while (it.HasNext())
				{
					
					MessageHistoryHandler handler = (MessageHistoryHandler) it.Next();
					// Errors from one handler are ignored so the remaining handlers still get
					// flushed.
					try
					{
						handler.FlushHistory();
					}
					catch (System.Exception)
					{
					}
				}
			}
		}
		static MessageHistoryManager()
		{
			CLASS_NAME = "com.brilerix.agent.log.traffic" + "." + Support.ToString(CLASS_LOCAL);
			M_logger = BrileRix.Logging.Logger.GetLogger(CLASS_NAME);
			Errors = BrileRix.AgentNS.Log.Traffic.Package.Errors;
			{
				int[] types = new int[2];
				types[0] = 2;
				types[1] = 3;
				// Entry type filter passed to the bundle's oldest, newest, near, following and
				// preceding lookups.
				TYPES = types;
			}
			// Shared resolver for constraint XPath expressions and for the variable names built
			// from entry properties.
			Namespace = new BrileRix.Xmlaccess.Xml.Namespace();
		}
		private static readonly int[] TYPES;
		private static BrileRix.Xmlaccess.Xml.Namespace Namespace;
		/// <summary>
		/// Used when the message body has neither recognised child; it always answers with a client
		/// fault.
		/// </summary>
		internal class InvalidRequest : MessagingHelper
		{
			public override void GenerateResponse()
			{
				System.String failure = "Client.invalidRequestFault";
				SoapFault(failure, "Unrecognized request", null);
			}
		}
		/// <summary>
		/// One instance per read request; ParseRequest fills the fields that DoRequest then uses.
		/// </summary>
		internal class ReadFromMessageHistory : MessagingHelper
		{
			private const System.String InvalidRequest = "Client.readFromMessageHistoryFault";
			private const System.String ProcessingError = "Server.readFromMessageHistoryFault";
			private MessageHistoryManager _AP_this;
			
			private Context Ctx;
			private System.Xml.XmlElement Req;
			private MessageHistoryHandler Handler;
			private LogBundle Bundle;
			private SearchParameters Search;
			private XPathExpression Constraints;
			
			internal ReadFromMessageHistory(MessageHistoryManager _AP_this, Context context, System.Xml.XmlElement request)
			{
				this._AP_this = _AP_this;
				Ctx = context;
				Req = request;
			}
			
			public override void GenerateResponse()
			{
				// A parse failure has already written a fault, so nothing more is done.
				if (!ParseRequest())
					return ;
				DoRequest();
			}
			
			/// <summary>
			/// Checks, in order, the log name, that a live handler exists for it, that its bundle
			/// exists, and the search element; constraints are optional, and a constraints element
			/// without an element child adds no filter. Returns false after writing a client fault,
			/// also for any exception while parsing.
			/// </summary>
			private bool ParseRequest()
			{
				try
				{
					System.Xml.XmlElement lognameelt;
					if ((lognameelt = (System.Xml.XmlElement) XMLUtil.GetChild(Req, "http://namespace.brilerix.com/amf", "trafficLogName")) == null)
					{
						SoapFault(InvalidRequest, "Error in request", new System.SystemException("Log name is not specified."));
						return false;
					}
					QName logname = new QName(XMLUtils.GetNodeString(lognameelt), lognameelt);
					// Looked up in the live map, so a handler still pending in an unfinished
					// configuration is not found.
					Handler = (MessageHistoryHandler) _AP_this.Handlers.Get(logname);
					if (Handler == null)
					{
						SoapFault(InvalidRequest, "Error in request", new System.SystemException("Unknown log " + Support.ToString(logname)));
						return false;
					}
					
					Bundle = Handler.GetLogBundle();
					if (Bundle == null)
					{
						SoapFault(InvalidRequest, "Error in request", new System.SystemException("The log " + Support.ToString(logname) + "is not initialized."));
						return false;
					}
					
					System.Xml.XmlElement searchelt;
					if ((searchelt = (System.Xml.XmlElement) XMLUtil.GetChild(Req, "http://namespace.brilerix.com/amf", "search")) == null)
					{
						SoapFault(InvalidRequest, "Error in request", new System.SystemException("Search parameters are not specified."));
						return false;
					}
					Search = new SearchParameters(searchelt);
					System.Xml.XmlElement constraintselt;
					System.Xml.XmlElement constraintsexpr;
					if ((constraintselt = (System.Xml.XmlElement) XMLUtil.GetChild(Req, "http://namespace.brilerix.com/amf", "constraints")) != null)
					{
						if ((constraintsexpr = XPathGenerator.GetFirstElementChild(constraintselt)) != null)
						{
							
							System.String expr = XPathGenerator.GetXPath(constraintsexpr);
							Constraints = XPathExpressionFactory.Create(expr, Namespace);
						}
					}
				}
				catch (System.Exception t)
				{
					SoapFault(InvalidRequest, "Error in request", t);
					return false;
				}
				return true;
			}
			
			private void  DoRequest()
			{
				BrileRix.Framework.Util.IJList searchResult = new BrileRix.Framework.Util.JArrayList();
				SoapHeader();
				// The mark lets the response element be closed after however many exchange
				// elements are written.
				int msgResponseMark = M_creator.BeginElement("ap" + ":readFromMessageHistoryResponse");
				M_creator.AddNamespaceAttr("ap", "http://namespace.brilerix.com/amf");
				M_creator.BeginElement("ap" + ":historyLimits");
				System.Int64 firstTime = Bundle.GetOldestEntryTime();
				// A time of 0 leaves the attribute out; the same holds for the newest time below.
				if (firstTime != 0)
				{
					M_creator.AddAttr("firstMessageTime", BrileRix.Framework.Lang.JLong.ToString(firstTime));
				}
				System.Int64 lastTime = Bundle.GetNewestEntryTime();
				if (lastTime != 0)
				{
					M_creator.AddAttr("lastMessageTime", BrileRix.Framework.Lang.JLong.ToString(lastTime));
				}
				M_creator.EndElement();
				
				try
				{
					int direction = Search.GetDirection();
					BrileRix.Framework.Util.IJList data = null;
					// Forward starts at the start limit or the oldest entry, backward at the end
					// limit or the newest; any other direction value reads both ways around the
					// start limit.
					if (direction == SearchParameters.DIR_FORWARD)
					{
						
						SearchParameters.Limit startLimit = Search.GetStart();
						BrileRix.Util.Logging.LogEntry first;
						System.Boolean inclusive;
						if (startLimit == null)
						{
							/* oldestEntry */
							first = Bundle.GetOldestEntry(TYPES);
							inclusive = true;
						}
						else if (startLimit.IsTimeLimit())
						{
							// An exclusive limit starts after its own millisecond.
							first = Bundle.GetLogEntryNear(startLimit.GetTime() + (startLimit.IsInclusive() ? 0 : 1), TYPES);
							// The entry found by time already lies inside the range, so it is
							// included.
							inclusive = true;
						}
						else
						{
							// An ID limit starts at that entry, and the limit decides whether the
							// entry itself is returned.
							first = Bundle.GetLogEntry(startLimit.GetId().ToString());
							inclusive = startLimit.IsInclusive();
						}
						
						// No starting entry leaves data null, so the response carries only
						// historyLimits.
						if (first != null)
						{
							
							int toGet = Search.GetMaxReturned();
							int toSearch = Search.GetMaxSearched();
							data = GoForward(first, Search, inclusive, toGet, toSearch);
						}
					}
					else if (direction == SearchParameters.DIR_BACKWARD)
					{
						
						SearchParameters.Limit endLimit = Search.GetEnd();
						BrileRix.Util.Logging.LogEntry last;
						System.Boolean inclusive;
						if (endLimit == null)
						{
							/* newestEntry */
							last = Bundle.GetNewestEntry(TYPES);
							inclusive = true;
						}
						else if (endLimit.IsTimeLimit())
						{
							// A time end limit looks up the first entry past the range (after its
							// time when inclusive, at its time when exclusive) and excludes it; if
							// there is none, the search begins at the newest entry.
							inclusive = false;
							last = Bundle.GetLogEntryNear(endLimit.GetTime() + (endLimit.IsInclusive() ? 1 : 0), TYPES);
							if (last == null)
							{
								/* newestEntry */
								last = Bundle.GetNewestEntry(TYPES);
								inclusive = true;
							}
						}
						else
						{
							last = Bundle.GetLogEntry(endLimit.GetId().ToString());
							inclusive = endLimit.IsInclusive();
						}
						
						if (last != null)
						{
							
							int toGet = Search.GetMaxReturned();
							int toSearch = Search.GetMaxSearched();
							data = GoBackward(last, Search, inclusive, toGet, toSearch);
						}
					}
					else
					{
						
						SearchParameters.Limit startLimit = Search.GetStart();
						BrileRix.Util.Logging.LogEntry reentry;
						// A time that finds no entry falls back to the newest entry.
						if (startLimit.IsTimeLimit())
						{
							reentry = Bundle.GetLogEntryNear(startLimit.GetTime(), TYPES);
							if (reentry == null)
							/* newestEntry */
								reentry = Bundle.GetNewestEntry(TYPES);
						}
						else
						{
							reentry = Bundle.GetLogEntry(startLimit.GetId().ToString());
						}
						
						if (reentry != null)
						{
							
							// Splits the result limit around the reentry entry: with maxReturned
							// 9, 4 are read backward and 5 forward (with 4: 1 and 3), the reentry
							// entry counted in the forward half; maxSearched 10 gives 5 per side.
							int toGet = (Search.GetMaxReturned() - 1) / 2;
							int toSearch = Search.GetMaxSearched() / 2;
							// Both halves get no SearchParameters, so the start and end limits
							// stop neither walk; the backward half excludes the reentry entry and
							// the forward list is appended to it.
							data = GoBackward(reentry, null, false, toGet, toSearch);
							/* NOTE: special case for search order both: inclusive of reentry */
							((BrileRix.Framework.Util.IJCollection) data).AddAll(GoForward(reentry, null, true, Search.GetMaxReturned() - toGet, toSearch));
						}
					}
					
					if (data != null)
					{
						// Exchanges are written in list order, each as its own exchange element.
						BrileRix.Framework.Util.IJIterator it = ((BrileRix.Framework.Util.IJCollection) data).Iterator();
						while (it.HasNext())
							Output((Exchange) it.Next());
					}
				 
					M_creator.EndElement(msgResponseMark);
					SoapTrailer();
				}
				catch (System.Exception t)
				{
					// The fault resets the creator, discarding the header and partial body already
					// written.
					SoapFault(ProcessingError, "Error processing request", t);
					return ;
				}
			}
			
			/// <summary>
			/// Walks entries after first in batches from the bundle, stopping at the end limit when
			/// search is given, when toGet exchanges are collected, when toSearch entries have been
			/// examined, or when the bundle returns no more. Each batch asks only for the exchanges
			/// still missing: with toGet 5 and 2 found, the next fetch asks for 3.
			/// </summary>
			private BrileRix.Framework.Util.IJList GoForward(BrileRix.Util.Logging.LogEntry first, SearchParameters search, bool inclusive, int toGet, int toSearch)
			{
				BrileRix.Framework.Util.IJList result = new BrileRix.Framework.Util.JArrayList();
				if (toSearch <= 0)
					toSearch = System.Int32.MaxValue;
				int searched = 0;
				BrileRix.Util.Logging.LogEntry start = first;
				System.Boolean firstTime = true;
				System.Boolean finished = false;
				while (!finished)
				{
					BrileRix.Framework.Util.IJList look_results;
					// An inclusive start entry is examined alone on the first pass; later passes
					// fetch the entries after start.
					if (firstTime && inclusive)
					{
						BrileRix.Framework.Util.IJList single = new BrileRix.Framework.Util.JArrayList(1);
						single.Add(first);
						look_results = single;
					}
					else
					{
						look_results = Bundle.GetFollowingEntries(start, toGet - result.Size(), TYPES);
						if (look_results.Size() == 0)
						{
							break;
						}
					}
					// The last entry of the batch becomes the anchor for the next fetch.
					start = (BrileRix.Util.Logging.LogEntry) look_results.Get(look_results.Size() - 1);
					BrileRix.Framework.Util.IJIterator it = look_results.Iterator();
					while (it.HasNext())
					{
						BrileRix.Util.Logging.LogEntry entry = (BrileRix.Util.Logging.LogEntry) it.Next();
						if (search != null && IsAfter(entry, search))
						{
							finished = true;
							break;
						}
						if (Matches(entry))
						{
							Exchange ex = new Exchange(Bundle, entry);
							// Response entries whose recorded request cannot be found are skipped,
							// though they still count as searched.
							if (!ex.IsRequestMissing)
							{
								result.Add(ex);
								finished = result.Size() == toGet;
							}
						}
						searched++;
						if (searched >= toSearch)
							finished = true;
						
						if (finished)
							break;
					}
					
					firstTime = false;
				}
				return result;
			}
			
			/// <summary>
			/// Mirrors GoForward, fetching preceding entries from last and stopping at the start
			/// limit instead of the end limit.
			/// </summary>
			private BrileRix.Framework.Util.IJList GoBackward(BrileRix.Util.Logging.LogEntry last, SearchParameters search, bool inclusive, int toGet, int toSearch)
			{
				BrileRix.Framework.Util.IJList result = new BrileRix.Framework.Util.JArrayList();
				if (toSearch <= 0)
					toSearch = System.Int32.MaxValue;
				int searched = 0;
				BrileRix.Util.Logging.LogEntry start = last;
				System.Boolean firstTime = true;
				System.Boolean finished = false;
				while (!finished)
				{
					BrileRix.Framework.Util.IJList look_results;
					if (firstTime && inclusive)
					{
						BrileRix.Framework.Util.IJList single = new BrileRix.Framework.Util.JArrayList(1);
						single.Add(last);
						look_results = single;
					}
					else
					{
						look_results = Bundle.GetPrecedingEntries(start, toGet - result.Size(), TYPES);
						if (look_results.Size() == 0)
							break;
					}
					
					start = (BrileRix.Util.Logging.LogEntry) look_results.Get(look_results.Size() - 1);
					BrileRix.Framework.Util.IJIterator it = look_results.Iterator();
					while (it.HasNext())
					{
						BrileRix.Util.Logging.LogEntry entry = (BrileRix.Util.Logging.LogEntry) it.Next();
						if (search != null && IsBefore(entry, search))
						{
							finished = true;
							break;
						}
						if (Matches(entry))
						{
							Exchange ex = new Exchange(Bundle, entry);
							if (!ex.IsRequestMissing)
							{
								result.Add(ex);
								finished = result.Size() == toGet;
							}
						}
						searched++;
						if (searched >= toSearch)
							finished = true;
						
						if (finished)
							break;
					}
					firstTime = false;
				}
				
				// The list is built in the order the walk moves back from last, so it is reversed
				// before return.
				JCollections.Reverse(result);
				return result;
			}
			
			/// <summary>
			/// Evaluates the constraint against an empty document, with each entry property bound
			/// as a string variable named by its key through Namespace. With no constraint every
			/// entry matches; any evaluation error makes the entry not match.
			/// </summary>
			private System.Boolean Matches(BrileRix.Util.Logging.LogEntry entry)
			{
				if (Constraints == null)
					return true;
				
				try
				{
					System.Xml.XmlDocument doc = DocumentInstanceFactory.NewDocument();
					DocumentInstance instance = DocumentInstanceFactory.Create(doc, false);
					
					BrileRix.Framework.Util.IJMap metadata = entry.GetProperties();
					BrileRix.Framework.Util.IJMap variables = new BrileRix.Framework.Util.JHashMap();
					BrileRix.Framework.Util.IJIterator it = metadata.EntrySet().Iterator();
					while (it.HasNext())
					{
						BrileRix.Framework.Util.IJMap_Entry var = (BrileRix.Framework.Util.IJMap_Entry) it.Next();
						variables.Put(new QName((System.String) var.GetKey(), (BrileRix.Xmlaccess.NamespaceResolver) Namespace, (System.String) null), XPathObjectFactory.Create(var.GetValue().ToString()));
					}
					
					return instance.Evaluate(Constraints, doc, variables, (BrileRix.Xmlaccess.NamespaceResolver) null).AsBoolean();
				}
				catch (System.Exception)
				{
					return false;
				}
			}
			
			private System.Boolean IsBefore(BrileRix.Util.Logging.LogEntry entry, SearchParameters search)
			{
				SearchParameters.Limit startlimit = search.GetStart();
				// No start limit means no entry falls before the range.
				if (startlimit == null)
					return false;
				return startlimit.IsEntryBefore(entry);
			}
			
			private System.Boolean IsAfter(BrileRix.Util.Logging.LogEntry entry, SearchParameters search)
			{
				SearchParameters.Limit endlimit = search.GetEnd();
				// No end limit means the walk stops only on count, cap or end of bundle.
				if (endlimit == null)
					return false;
				return endlimit.IsEntryAfter(entry);
			}
			
			/// <summary>
			/// Writes the response entry's properties as attributes and its ID as messageID, then
			/// the request body when one is paired, then the response body.
			/// </summary>
			private void  Output(Exchange exch)
			{
				BrileRix.Util.Logging.LogEntry msg = exch.Response;
				BrileRix.Framework.Util.IJMap metadata = msg.GetProperties();
				
				int mark = M_creator.BeginElement("ap" + ":exchange");
				BrileRix.Framework.Util.IJIterator it = metadata.EntrySet().Iterator();
				while (it.HasNext())
				{
					
					BrileRix.Framework.Util.IJMap_Entry entry = (BrileRix.Framework.Util.IJMap_Entry) it.Next();
					M_creator.AddAttr(entry.GetKey().ToString(), entry.GetValue().ToString());
				}
				M_creator.AddAttr("ap:messageID", msg.GetId().ToString());
				if (exch.Request != null)
					OutputMessage("ap:request", exch.Request);
				OutputMessage("ap:response", msg);
				M_creator.EndElement(mark);
			}
			private void  OutputMessage(System.String name, BrileRix.Util.Logging.LogEntry entry)
			{
				BrileRix.Framework.Util.IJMap metadata = entry.GetProperties();
				M_creator.BeginElement(name);
				M_creator.AddAttr("ap:timeReceived", ((System.String) metadata.Get("ap:messageTime")));
				System.String encoding = ((System.String) metadata.Get("ap:encoding"));
				try
				{
					// Decoded with the encoding stored in the entry's properties; if decoding
					// fails, the element is written with only its timeReceived attribute.
					System.String msgBody = BrileRix.Framework.Lang.StringSupport.CreateString(entry.GetData(), encoding);
					M_creator.WriteCDATA(msgBody);
				}
				catch (BrileRix.Framework.IO.JUnsupportedEncodingException)
				{
				}
				catch (System.IO.IOException)
				{
				}
				M_creator.EndElement();
			}
		}
		/// <summary>
		/// Flushes the named log's history and answers with an empty flushMessageHistoryResponse; a
		/// missing or unknown name gives a client fault, and an exception during the flush gives a
		/// server fault.
		/// </summary>
		internal class FlushMessageHistory : MessagingHelper
		{
			private const System.String InvalidRequest = "Client.flushMessageHistoryFault";
			private const System.String ProcessingError = "Server.flushMessageHistoryFault";
			private MessageHistoryManager _AP_this;
			
			private Context Ctx;
			private System.Xml.XmlElement Req;
			private MessageHistoryHandler Handler;
			
			internal FlushMessageHistory(MessageHistoryManager _AP_this, Context context, System.Xml.XmlElement request)
			{
				this._AP_this = _AP_this;
				Ctx = context;
				Req = request;
			}
			
			public override void GenerateResponse()
			{
				try
				{
					System.Xml.XmlElement lognameelt;
					if ((lognameelt = (System.Xml.XmlElement) XMLUtil.GetChild(Req, "http://namespace.brilerix.com/amf", "trafficLogName")) == null)
					{
						SoapFault(InvalidRequest, "Error in request", new System.SystemException("Log name is not specified."));
						return ;
					}
					QName logname = new QName(XMLUtils.GetNodeString(lognameelt), lognameelt);
					
					Handler = (MessageHistoryHandler) _AP_this.Handlers.Get(logname);
					if (Handler == null)
					{
						SoapFault(InvalidRequest, "Error in request", new System.SystemException("Unknown log " + Support.ToString(logname)));
						return ;
					}
					
					// Flushed before any output is written, so a failure here leaves only the
					// fault.
					Handler.FlushHistory();
					
					SoapHeader();
					M_creator.BeginElement("ap" + ":flushMessageHistoryResponse");
					M_creator.AddNamespaceAttr("ap", "http://namespace.brilerix.com/amf");
					M_creator.EndElement();
					SoapTrailer();
				}
				catch (System.Exception t)
				{
					SoapFault(ProcessingError, "Error processing request", t);
					return ;
				}
			}
		}
		/// <summary>
		/// Pairs a logged response entry with the request entry it answers.
		/// </summary>
		internal class Exchange
		{
			protected internal BrileRix.Util.Logging.LogEntry Request;
			
			protected internal BrileRix.Util.Logging.LogEntry Response;
			protected internal System.Boolean IsRequestMissing;
			
			internal Exchange(BrileRix.Util.Logging.LogEntry req, BrileRix.Util.Logging.LogEntry resp)
			{
				Request = req;
				Response = resp;
			}
			
			/// <summary>
			/// With no requestID property, Request stays null and IsRequestMissing stays false, so
			/// the response is still returned alone; an ID the bundle cannot find sets
			/// IsRequestMissing, and the walks skip that exchange.
			/// </summary>
			internal Exchange(LogBundle bundle, BrileRix.Util.Logging.LogEntry resp)
			{
				Response = resp;
				BrileRix.Framework.Util.IJMap metadata = Response.GetProperties();
				System.String rId = ((System.String) metadata.Get("ap:requestID"));
				if (rId != null)
				{
					Request = bundle.GetLogEntry(rId);
					IsRequestMissing = Request == null;
				}
			}
		}
	}
}
