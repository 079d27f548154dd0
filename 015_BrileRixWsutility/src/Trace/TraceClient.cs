/*
 * Lets a client inspect and change logging on a remote agent over SOAP, and attach file or socket
 * log handlers to the agent's loggers. A client object is built with a URL and an optional login;
 * Initialize sets up the SOAP client and HTTP session and loads a bundled list of default traces.
 * Every request follows the same path: NewRequest opens an ap:traceLogger body, the caller writes
 * balanced elements, EndRequest closes it, and SendRequest returns the reply DOM. The caller then
 * checks the reply for its expected confirmation element or throws through UnexpectedReply. Socket
 * handlers also open a local listener whose background thread copies the agent's log lines into a
 * caller-supplied stream. Static maps, guarded by a lock on the TraceClient type, link handler
 * type names to the nested handler classes.
 */
using System;
using System.Threading;
using System.Xml;
using System.Xml.XPath;
using BrileRix.Framework;
using BrileRix.Framework.IO;
using BrileRix.Framework.Lang;
using BrileRix.Framework.Net;
using BrileRix.Framework.Util;
using BrileRix.Logging;
using BrileRix.Xmlaccess;
using BrileRix.Xmlaccess.Soap;
using BrileRix.Xmlaccess.Xml;
using BrileRix.Wsutility.WsClientFacade;
using Xml = BrileRix.Xmlaccess.Xml;
using NamespaceS = BrileRix.Xmlaccess.Xml.Namespace;

namespace BrileRix.Wsutility.Trace
{
    public class TraceClient
    {
	//Class types for filehandler and sockethandler
	public const String FILE_HANDLER_TYPE="FileHandler";
	/// <summary>
	/// These names are also written into ap:handlerType elements of requests, so the agent must
	/// recognise the same strings.
	/// </summary>
	public const String SOCKET_HANDLER_TYPE="SocketHandler";
	public const String UNKNOWN_HANDLER_TYPE="UnknownHandler";

	//Mapping of java classes to handler names.
	//Initialized in static body.
	private static readonly String AP_PFX="ap"+":";
	//Namespace names
	private static readonly String TRACE_LOGGER=AP_PFX+"traceLogger";
	/// <summary>
	/// Each name carries the ap: prefix, which NewRequest binds to NamespaceS.AP on the outer
	/// request element.
	/// </summary>
	private static readonly String LOGGER=AP_PFX+"logger";
	private static readonly String NAME=AP_PFX+"name";
	private static readonly String LEVEL=AP_PFX+"level";

	private static readonly String LOGGER_LEVEL_SET=AP_PFX+"loggerLevelSet";
	private static readonly String GET_LOGGERS=AP_PFX+"getLoggers";
	private static readonly String LOGGER_LIST=AP_PFX+"loggerList";
	private static readonly String GET_HANDLERS=AP_PFX+"getHandlers";
	private static readonly String HANDLER_LIST=AP_PFX+"handlerList";
	private static readonly String HANDLER=AP_PFX+"handler";
	private static readonly String HANDLER_TYPE=AP_PFX+"handlerType";
	private static readonly String HASH_CODE=AP_PFX+"hashCode";
	private static readonly String INIT=AP_PFX+"init";
	private static readonly String PARAM=AP_PFX+"param";
	private static readonly String VALUE=AP_PFX+"value";
	private static readonly String LOGGERS=AP_PFX+"loggers";
	private static readonly String HANDLER_CREATED=AP_PFX+"handlerCreated";
	private static readonly String HANDLER_ADDED=AP_PFX+"handlerAdded";
	private static readonly String REMOVE_HANDLER=AP_PFX+"removeHandler";
	private static readonly String HANDLER_REMOVED=AP_PFX+"handlerRemoved";
	private static readonly String HANDLER_NOTFOUND=AP_PFX+"handlerNotFound";
	private static readonly String LOGGER_NOTFOUND=AP_PFX+"loggerNotFound";
	private static readonly String COUNT=AP_PFX+"count";
	private static readonly String LIMIT=AP_PFX+"limit";

		
	//How soon to kick in a new file
	private static int FILEHANDLER_LIMIT=1000000;
	
	//How many rolled-over files to keep
	private static int FILEHANDLER_COUNT=2;
	
	private SOAPClient Ws;
	private HTTPSession Session;

	/// <summary>
	/// Keyed by trace name and filled from the bundled resource. GetLoggers updates the levels of
	/// these shared objects in place, so the changes persist across calls.
	/// </summary>
	private JHashMap DefaultTraces;
	private static IJMap HandlerTypes;
	private static IJMap HandlerClasses;
	

	//################################################

	static TraceClient()
	{
		// The two maps are inverses: one goes from class full name to type name, the other from
		// type name to class. AddHandlerType keeps them in step.
		HandlerTypes=new JHashMap();
		HandlerTypes.Put(typeof(JavaLogFileHandler).FullName,FILE_HANDLER_TYPE);
		HandlerTypes.Put(typeof(JavaLogSocketHandler).FullName,SOCKET_HANDLER_TYPE);

		HandlerClasses=new JHashMap();
		HandlerClasses.Put(FILE_HANDLER_TYPE,typeof(JavaLogFileHandler));
		HandlerClasses.Put(SOCKET_HANDLER_TYPE,typeof(JavaLogSocketHandler));
	}
		
	//################################################
	
	public TraceClient(String url)
	{
		Initialize(url,null);
	}

	public TraceClient(String url,Login login)
	{
		Initialize(url,login);
	}
	
	private void Initialize(String url,Login login)
	{
		try
		{
			// Only this line and the Login calls can raise UriFormatException. Other failures
			// during login propagate unchanged and leave the object unusable.
			Ws=new SOAPClient(new JUrl(url),null);
			Session=new HTTPSession();
			if(login!=null)
			{
				// The session logs in first, and then the SOAP client takes that session, so later
				// Call requests go out already authenticated.
				Session.Login(login);
				Ws.SimpleLogin(Session);
			}
		}
		catch(UriFormatException uex) 
		{
			// Callers receive an ArgumentException that names the bad URL, in place of the
			// UriFormatException.
			Exception plainEx=new ArgumentException("Not valid URL "+ url);
			if(plainEx.Equals(uex))
				throw;
			else
				throw plainEx;
		}
			// The map is created before the resource is read, so even if loading fails GetLoggers
			// still has an empty map to iterate.
			DefaultTraces=new JHashMap();

		JInputStream istream=Util.Resources.GetResourceAsStream("com/brilerix/util/trace/TraceClient.xml",this.GetType());
		try
		{
				// Any failure while parsing the resource is only printed to the console. The
				// client then runs with fewer or no default traces.
				XmlNode top=DocumentInstanceFactory.Create(istream,false).GetDOM().DocumentElement;
				XmlNode tracetop=Xml.DOM.GetChild(top,NamespaceS.AP,"traces");
				if(tracetop!=null)
				{
				XmlNode[] children=Xml.DOM.GetChildren(tracetop,NamespaceS.AP,"trace");
				if(children!=null)
					for(int i=0;i<children.Length;i++)
					{
						String name=Xml.DOM.GetPathValue(children[i],NamespaceS.AP,"name");
						String description=Xml.DOM.GetPathValue(children[i],NamespaceS.AP,"description");
						// Default traces start with a null level and take a level only once
						// GetLoggers finds a matching logger on the agent.
						DefaultTraces.Put(name,new TraceLogger(name,null,description));
				}
				}
		}
		catch (Exception e)
		{
			ThrowableSupport.printStackTraceToConsole(e);
		}
	}

	//###################################################

	private SOAPCreator NewRequest()
	{
		// Every request built here must be closed by EndRequest after its body elements. Otherwise
		// the ap:traceLogger element and the envelope stay open.
		SOAPCreator Req=new SOAPCreator();
		Req.SoapHeader();
		Req.BeginElement(TRACE_LOGGER);
		Req.AddNamespaceAttr("ap",NamespaceS.AP);
		return Req;
	}
	
	private void EndRequest(SOAPCreator Req)
	{
		Req.EndElement();
		Req.SoapTrailer();
	}

	private void AddParam(SOAPCreator req,bool value)
	{
		// Params are positional: the agent sees only their order. The ap:value text is the plain
		// string form of the argument.
		req.BeginElement(PARAM);
		req.WriteElement(VALUE,new JBoolean(value).ToString());
		req.EndElement();
	}

	private void AddParam(SOAPCreator req,int value)
	{
		req.BeginElement(PARAM);
		req.WriteElement(VALUE,JInteger.ToString(value));
		req.EndElement();
	}

	private void AddParam(SOAPCreator req,String value)
	{
		req.BeginElement(PARAM);
		req.WriteElement(VALUE,value);
		req.EndElement();
	}
	
	private void UnexpectedReply(XmlDocument doc)  
	{
		// Always throws, so callers can treat it as the end of their method even though they never
		// write a throw there.
		throw new TraceClientException("Received an unexpected reply from the agent:\n"+new DocumentPrettyPrinter(doc.DocumentElement));
	}

	//Send the SOAP request and return the body of the response
	//as an XML document.  Separated for possible introduction
	//of timeouts.
	private XmlDocument SendRequest(SOAPCreator req)
	{
		DocumentInstance response=null;
		// A null response gives a null document. Every public caller then skips its reply checks
		// and returns its empty, null or false result.
		response=Ws.Call(Session,req.ToString());

		XmlDocument result=null;
		if(response!=null)
			result=response.GetDOM();
		
		return result;
	}

	//################################################
	//public methods

	//<loggers> element => java.util.List of TraceLogger

	public virtual IJList GetLoggers()
	{
		// Defaults go first, in the map's iteration order, followed by agent-only loggers. For
		// example, defaults A and B with an agent reply of A:FINE and C:INFO give A (now FINE), B
		// (null level), C (INFO).
		JArrayList Loggers=new JArrayList();
		IJIterator it=DefaultTraces.Values().Iterator();
		while(it.HasNext())
		{
			TraceLogger def=(TraceLogger)it.Next();
			Loggers.Add(def);
		}
		IJList actualLoggers=GetKnownLoggers();
		it=actualLoggers.Iterator();
		
		//The SS can return logs that are known in the Java code,
		//but are currently used in the SS (e.g. they don't setLevel for things that
		//don't exist yet) so we need to make sure we have those also
		while(it.HasNext())
		{
			TraceLogger actual=(TraceLogger)it.Next();
			TraceLogger fromMap=(TraceLogger)DefaultTraces.Get(actual.GetName());
			if(fromMap!=null)
			{
				// The default object itself changes, not a copy, so DefaultTraces keeps the
				// agent's level for later calls.
				fromMap.SetLevel(actual.GetLevel());
			}
			else
			{
				Loggers.Add(actual);
			}
		}
		return Loggers;
	}

	public virtual IJList GetKnownLoggers()
	{
		SOAPCreator Req=NewRequest();

		Req.BeginElement(GET_LOGGERS);
		Req.EndElement();

		EndRequest(Req);

		JArrayList list=new JArrayList();

		XmlDocument doc=SendRequest(Req);
		if(doc!=null)
		{
			// SearchChild is given the document element, so the loggerList can appear under the
			// SOAP body wrappers. If it is missing, UnexpectedReply throws.
			XmlNode loggers=Xml.DOM.SearchChild(doc.DocumentElement,NamespaceS.AP,LOGGER_LIST);
			if(loggers!=null)
			{
				XmlNode[] logs=Xml.DOM.GetChildren(loggers,NamespaceS.AP,LOGGER);
				for(int i=0;i<logs.Length;i++)
				{
					XmlNode log=logs[i];
					{
						//Get logger name attribute
						String Name=Xml.DOM.GetPathValue(log,NamespaceS.AP,NAME);
						//Get logger level attribute
						String Level=Xml.DOM.GetPathValue(log,NamespaceS.AP,LEVEL);
						//If TraceEnabled isn't true, we get an "" here

						try
						{
							// An empty or absent level gives a logger with a null level. A level
							// that Parse rejects raises ArgumentException, and that logger is left
							// out of the list.
							if(Level==null || Level.Equals(""))
								list.Add(new TraceLogger(Name,null));
							else
								list.Add(new TraceLogger(Name,BrileRix.Logging.Level.Parse(Level)));
						}
						catch(ArgumentException e) 
						{
							//Ignore bad log level,
							//We don't know what to do with it..
						}
					}
				}
			}
			else
				UnexpectedReply(doc);
		}
		return list;
	}

	//Accepts either a de-serialized or
	//generic object.
	//Set the level for multiple loggers.
	//Each one which doesn't exist will be reported to you.
	//This is done in a batch for performance.
	public virtual void SetLogger(TraceLogger log)
	{
		if(log!=null)
		{
			JArrayList loggers=new JArrayList();
			loggers.Add(log);
			// A single logger is wrapped in a one-item list, so it still goes through the batch
			// request and its reply check.
			SetLoggers(loggers);
		}
	}
	
	public virtual void SetLoggers(IJList list)
	{
		if(list!=null)
		{
			// All loggers travel in one request. An empty list still sends a request with no
			// ap:logger elements.
			SOAPCreator Req=NewRequest();

			//Build the request
			for(int i=0;i<list.Size();i++)
			{
				TraceLogger curr=(TraceLogger)list.Get(i);
				String name=curr.GetName();
				String levelname;
				if(curr.GetLevel()!=null)
					levelname=curr.GetLevel().GetName();
				else
					levelname="null";
				Req.BeginElement(LOGGER);
				Req.WriteElement(NAME,name);
				Req.WriteElement(LEVEL,levelname);
				Req.EndElement();
			}
			EndRequest(Req);

			//Send the request,
			//throw an exception if we got back something
			//other than a confirmation or
			//the document is bad
			XmlDocument doc=SendRequest(Req);
			if(doc!=null)
			{
				XmlNode logLevelSet=Xml.DOM.SearchChild(doc.DocumentElement,NamespaceS.AP,LOGGER_LEVEL_SET);
				// Only the confirmation element is checked. Per-logger failures in the reply are
				// not read here.
				if(logLevelSet==null)
					UnexpectedReply(doc);
			}
		}
	}
	
	public virtual IJList GetActiveHandlers(String loggerName)
	{
		SOAPCreator Req=NewRequest();
		Req.BeginElement(GET_HANDLERS);
		Req.WriteElement(NAME,loggerName);
		Req.EndElement();
		
		EndRequest(Req);

		JArrayList list=new JArrayList();

		XmlDocument doc=SendRequest(Req);
		if(doc!=null)
		{
			XmlNode handlers=Xml.DOM.SearchChild(doc.DocumentElement,NamespaceS.AP,HANDLER_LIST);
			if(handlers!=null)
			{
				XmlNode[] hand=Xml.DOM.GetChildren(handlers,NamespaceS.AP,HANDLER);
				for(int i=0;i<hand.Length;i++)
				{
					XmlNode han=hand[i];
					{
						// All four values are read before the type check. Only file handlers also
						// carry count and limit elements.
						String type=Xml.DOM.GetPathValue(han,NamespaceS.AP,HANDLER_TYPE);
						String hash=Xml.DOM.GetPathValue(han,NamespaceS.AP,HASH_CODE);
						String level=Xml.DOM.GetPathValue(han,NamespaceS.AP,LEVEL);
						String name=Xml.DOM.GetPathValue(han,NamespaceS.AP,NAME);
						try
						{
							TraceHandler handler=null;
							if(type.Equals(FILE_HANDLER_TYPE))
							{
								// The handler's name becomes the filename of the TraceFileHandler,
								// so a handler listed this way reports the agent's name, not a
								// local path.
								handler=new TraceFileHandler(this,type,hash,Level.Parse(level),name);
								int count=0;
								int limit=0;
								try
								{
									count=JInteger.ParseInt(Xml.DOM.GetPathValue(han,NamespaceS.AP,COUNT));
									limit=JInteger.ParseInt(Xml.DOM.GetPathValue(han,NamespaceS.AP,LIMIT));
								}
								catch(FormatException e)
								{
									// If either number fails to parse, both revert to the
									// defaults, even if count had already parsed; for example
									// count 5 with an unreadable limit ends as count 2 and limit
									// 1000000.
									count=FILEHANDLER_COUNT;
									limit=FILEHANDLER_LIMIT;
								}
								((TraceFileHandler)handler).SetCount(count);
								((TraceFileHandler)handler).SetLimit(limit);
							}
							else
							{
								handler=new TraceHandler(this,type,hash,Level.Parse(level));
							}	
							// A handler whose level Parse rejects is never added. It raises
							// ArgumentException and is skipped, while the remaining handlers still
							// appear.
							list.Add(handler);
						}
						catch(ArgumentException e) 
						{
							//Ignore the bad level
						}
					}
				}
			}
			else
				UnexpectedReply(doc);
		}

		return list;
	}

	public virtual TraceFileHandler AddFileHandler(String loggerName, String filename)
	{
		return AddFileHandler(loggerName,filename,false);
	}
	
	public virtual TraceFileHandler AddFileHandler(String loggerName, String filename, bool xmlFormatter)
	{
		//We're not taking limit and count here, so we'll use our defaults...
		return AddFileHandler(loggerName,filename,FILEHANDLER_LIMIT,FILEHANDLER_COUNT,xmlFormatter);
	}
	
	public virtual TraceFileHandler AddFileHandler(String loggerName, String filename, int limit, int count, bool xmlFormatter)
	{
		SOAPCreator Req=NewRequest();

		Req.BeginElement(HANDLER);
		Req.WriteElement(HANDLER_TYPE,FILE_HANDLER_TYPE);
		Req.BeginElement(INIT);
		// The four params go in the same order as the JavaLogFileHandler string constructor takes
		// them: pattern, limit, count, xmlFormatter.
		AddParam(Req,filename);
		AddParam(Req,limit);
		AddParam(Req,count);
		AddParam(Req,xmlFormatter);
		Req.EndElement();
		// The agent-side handler is always asked for level ALL, so filtering is left to the
		// loggers it is attached to.
		Req.WriteElement(LEVEL,"ALL");
		Req.BeginElement(LOGGERS);
		Req.WriteElement(NAME,loggerName);
		Req.EndElement();
		Req.EndElement();

		EndRequest(Req);
		XmlDocument doc=SendRequest(Req);
		
		if(doc!=null)
		{
			XmlNode h=Xml.DOM.SearchChild(doc.DocumentElement,NamespaceS.AP,HANDLER_CREATED);
			if(h!=null)
			{
				String type=Xml.DOM.GetPathValue(h,NamespaceS.AP,HANDLER_TYPE);
				String id=Xml.DOM.GetPathValue(h,NamespaceS.AP,HASH_CODE);
				String level=Xml.DOM.GetPathValue(h,NamespaceS.AP,LEVEL);
				try
				{
					// Type, id and level come from the reply. The filename, count and limit are
					// the values this call sent, not values read back.
					TraceFileHandler handler=new TraceFileHandler(this,type,id,Level.Parse(level),filename);;
					handler.SetCount(count);
					handler.SetLimit(limit);
					return handler;
				}
				catch(ArgumentException e)
				{
					//Ignore the bad level
				}
			}
			else
				UnexpectedReply(doc);
		}
		// Reached when the reply is null or its level cannot be parsed. In both cases the caller
		// gets null and no handler object.
		return null;
	}

	//Sets up our local listener and listens to it.
	public virtual TraceSocketHandler AddSocketHandler(String loggerName, JOutputStream output)
	{
		return AddSocketHandler(loggerName, output, false);
	}
	
	public virtual TraceSocketHandler AddSocketHandler(String loggerName, JOutputStream output, bool xmlFormatter)
	{
		SOAPCreator Req=NewRequest();

		String hostname;
		int port;

		//Set up listeners here so we know where
		//the java agent should report
		TraceSocketHandler ss=new TraceSocketHandler(this, output);
		// The listener has to be running, with its port known, before the request is built,
		// because the host and port are sent as params.
		try
		{
			//This starts the listener thread
			ss.Initialize();
		}
		catch(System.IO.IOException e) 
		{ 
			// Returns null before any request is sent, so the agent never learns of a listener
			// that failed to start.
			return null; 
		}
		
		hostname=ss.GetHostname();
		port=ss.GetPort();

		Req.BeginElement(HANDLER);
		Req.WriteElement(HANDLER_TYPE,SOCKET_HANDLER_TYPE);
		Req.BeginElement(INIT);
		//loggerName|hostname|port|xmlFormatter
		AddParam(Req,loggerName);
		AddParam(Req,hostname);
		AddParam(Req,port);
		AddParam(Req,xmlFormatter);
		Req.EndElement();
		//Always want the raw stream.
		//Form the HTML on the consumer-side
		Req.WriteElement(LEVEL,"ALL");
		Req.BeginElement(LOGGERS);
		Req.WriteElement(NAME,loggerName);
		Req.EndElement();
		Req.EndElement();
		
		EndRequest(Req);

		XmlDocument doc=SendRequest(Req);
		if(doc!=null)
		{
			XmlNode h=Xml.DOM.SearchChild(doc.DocumentElement,NamespaceS.AP,HANDLER_CREATED);
			if(h!=null)
			{
				String type=Xml.DOM.GetPathValue(h,NamespaceS.AP,HANDLER_TYPE);
				String id=Xml.DOM.GetPathValue(h,NamespaceS.AP,HASH_CODE);
				String level=Xml.DOM.GetPathValue(h,NamespaceS.AP,LEVEL);
				//Now we want to receive any serialized stream.
				try
				{
					// The handler was built before the agent assigned an id, so its type, id and
					// level are filled in only now, from the reply.
					ss.Set(type,id,Level.Parse(level));
					return ss;
				}
				catch(ArgumentException e) 
				{
					//Ignore the bad level, close the listener
					ss.Close();
				}
			}
			else
				UnexpectedReply(doc);
		}
		// Reached when the reply is null or its level was rejected; in the rejected case the
		// listener was closed above.
		return null;
	}

	//For now we can only remove file tracers (at least we know
	//how to close them on the client side)
	public virtual bool RemoveHandler(String loggerName,TraceHandler handler)
	{
		// Socket handlers are torn down only on this side: closing the local sockets sends no
		// request to the agent, and this branch always reports success.
		if( handler is TraceSocketHandler)
		{
			TraceSocketHandler ss=(TraceSocketHandler)handler;
			ss.Close();
			return true;
		}
		else
		{
			SOAPCreator Req=NewRequest();
			Req.BeginElement(REMOVE_HANDLER);
			Req.WriteElement(LOGGER,loggerName);
			// The agent finds the handler by the id it returned when the handler was created or
			// listed.
			Req.WriteElement(HASH_CODE,handler.GetId());
			Req.EndElement();
			EndRequest(Req);
			XmlDocument doc=SendRequest(Req);
			if(doc!=null)
			{
				// The reply is checked in a fixed order: removed gives true, not found gives
				// false, a missing logger throws, and anything else is unexpected.
				if(Xml.DOM.SearchChild(doc.DocumentElement,NamespaceS.AP,HANDLER_REMOVED)!=null)
					return true;

				if(Xml.DOM.SearchChild(doc.DocumentElement,NamespaceS.AP,HANDLER_NOTFOUND)!=null)
					return false;

				if(Xml.DOM.SearchChild(doc.DocumentElement,NamespaceS.AP,LOGGER_NOTFOUND)!=null)
					throw new TraceClientException("Could find the java logger "+loggerName);

				UnexpectedReply(doc);
			}
			return false;
		}
	}

	public static String GetHandlerType(Handler handler)
	{
		lock(typeof(TraceClient))
		{
			// The lookup uses the runtime type's full name, so subclasses of a registered class
			// count as unknown unless they are registered themselves.
			String type=(String)HandlerTypes.Get(handler.GetType().FullName);
			return type==null ? UNKNOWN_HANDLER_TYPE : type;
		}
	}

	public static Type GetClassForHandlerType(String handlerType)
	{
		lock(typeof(TraceClient))
		{
			// Returns null for a type name that was never registered.
			return (Type)HandlerClasses.Get(handlerType);
		}
	}

	public static void AddHandlerType(String type, Type handler)
	{
		lock(typeof(TraceClient))
		{
			// Registering an existing type name or class replaces the earlier entry in the
			// matching map.
			HandlerTypes.Put(handler.FullName,type);
			HandlerClasses.Put(type,handler);
		}
	}

//********************************************
//NESTED CLASS - TRACE LOGGER
//********************************************

	public class TraceLogger
	{
		private String Name;
		private Level Level;
		private String Description;

		/// <summary>
		/// A null level means the logger has no explicit level of its own; ToString shows it as
		/// "default", for example "A:default".
		/// </summary>
		public TraceLogger(String name, Level level)
		{
			Name=name;
			Level=level;
		}

		public TraceLogger(String name, Level level, String description)
			: this(name,level)
		{
			Description=description;
		}

		public virtual void SetName(String name)
		{
			Name=name;
		}

		public virtual String GetName()
		{
			return Name;
		}

		public virtual Level GetLevel()
		{
			return Level;
		}
		
		public virtual void SetLevel(Level level)
		{
			Level=level;
		}

		public virtual String GetDescription()
		{
			return Description;
		}
		
		public virtual void SetDescription(String description)
		{
			Description=description;
		}

		public override String ToString()
		{
			return Support.ToString(Name)+":"+Support.ToString(Level==null ? "default" : Level.GetName());
		}
	}

//********************************************
//NESTED CLASSS JavaLogFileHandler and JavaLogSocketHandler
//********************************************
	
	public class JavaLogFileHandler : FileHandler
	{
		String Name;
		int Count;
		int Limit;
		
	/// <summary>
	/// All four arguments come in as strings and are parsed into the typed constructor, which lets
	/// a caller pass handler settings as plain text.
	/// </summary>
	public  JavaLogFileHandler(String pattern,String limit, String count, String xmlFormatter)
		: this(pattern,JInteger.ParseInt(limit),JInteger.ParseInt(count),JBoolean.ValueOf(xmlFormatter).BooleanValue())
	{
	}

	public JavaLogFileHandler(String pattern,int limit,int count,bool xmlFormatter)
		: base(pattern,limit,count)
	{
		Name=pattern;
		Count=count;
		Limit=limit;
		// The handler always passes every level, and the formatter is chosen only by the
		// xmlFormatter flag.
		this.SetLevel(Level.ALL);
		if(xmlFormatter)
			this.SetFormatter(new XMLFormatter());
		else
			this.SetFormatter(new SimpleFormatter());
	}

	public virtual String GetName()
	{
		return Name;
	}

	public virtual int GetCount()
	{
		return Count;
	}
	
	public virtual int GetLimit()
	{
		return Limit;
	}
}

	public class JavaLogSocketHandler : SocketHandler
	{
	internal String LoggerName;

	/// <summary>
	/// The second string argument is passed through unchanged as the host, and only the port and
	/// xmlFormatter are parsed.
	/// </summary>
	public  JavaLogSocketHandler(String pattern, String limit, String port, String xmlFormatter)
		:this(pattern,limit,JInteger.ParseInt(port),JBoolean.ValueOf(xmlFormatter).BooleanValue())
	{
	}

	public JavaLogSocketHandler(String loggerName, String host, int port, bool xmlFormatter)
		:base(host,port)
	{
		LoggerName=loggerName;
		this.SetLevel(Level.ALL);
		if(xmlFormatter)
			this.SetFormatter(new XMLFormatter());
		else
			this.SetFormatter(new SimpleFormatter());
	}

	/// <summary>
	/// Only codes 5 and 1 lead to any action, and then the handler detaches itself from the logger
	/// named LoggerName. Any other reported error is dropped without a trace.
	/// </summary>
	override protected void ReportError(String msg, Exception ex, int code)
	{
		//if we're closed...
		if(code==5 || code==1)
		{
			Logger java=Logger.GetLogger(LoggerName);;
			java.RemoveHandler(this);
		}
	}
}

//********************************************
//NESTED CLASS - TRACE HANDLER
//********************************************
	//An opaque handler with the ability
	//to assign tracing levels to it....
	//There is no distinction between an IDL
	//and a SDL handler, but the TraceClient
	//can create both types (IDL = java Handler, SDL=Agent stack object)
	//as well as remove them

	public class TraceHandler
	{
		/// <summary>
		/// The owning client is stored but not read by any member shown here.
		/// </summary>
		private TraceClient Owner;
		private String HandlerType;
		private String Id;
		private Level Level;
		
		public TraceHandler(TraceClient owner)
		{
			Owner=owner;
		}

		public TraceHandler(TraceClient owner, String handlerType, String id, Level level)
		{
			Owner=owner;
			HandlerType=handlerType;
			Id=id;
			Level=level;
		}

		public virtual String GetId()
		{
			return Id;
		}
		
		/// <summary>
		/// The setters are protected internal, so only subclasses and this assembly can change a
		/// handler's identity after it is built.
		/// </summary>
		protected internal virtual void SetId(String id)
		{
			Id=id;
		}

		public virtual Level GetLevel()
		{
			return Level;
		}

		protected internal virtual void SetLevel(Level level)
		{
			Level=level;
		}

		public virtual String GetHandlerType()
		{
			return HandlerType;
		}

		protected internal virtual void SetHandlerType(String handlerType)
		{
			HandlerType=handlerType;
		}

		public override String ToString()
		{
			// The result joins type, id and level name with colons, for example
			// "FileHandler:1234:ALL".
			return Support.ToString(HandlerType)+":"+Support.ToString(Id)+":"+Support.ToString(Level.GetName());
		}
	}
	
	public class TraceFileHandler : TraceHandler
	{
		private TraceClient Owner;
		private String Filename;
		/// <summary>
		/// Limit and count stay 0 until SetLimit and SetCount are called. The client methods that
		/// build these handlers call both.
		/// </summary>
		private int Limit;
		private int Count;

		public TraceFileHandler(TraceClient owner, String handlerType, String id, Level level,String filename)
			:base(owner,handlerType,id,level)
		{
			Owner=owner;
			Filename=filename;
		}
		
		public virtual String GetFilename()
		{
			return Filename;
		}

		public virtual int GetLimit()
		{
			return Limit;
		}

		public virtual void SetLimit(int limit)
		{
			Limit=limit;
		}

		public virtual int GetCount()
		{
			return Count;
		}
		
		public virtual void SetCount(int count)
		{
			Count=count;
		}
		
		public override String ToString()
		{
			return Support.ToString(base.ToString())+" "+Support.ToString(Filename);
		}
		
	}

	//The stream must be byte,
	//otherwise a stream cast exception is thrown
	//when we encounter flush(int type)...
	//But, we'll eventually want to read what we receive.
	public class TraceSocketHandler : TraceHandler, IRunnable
	{
		private TraceClient Owner;
		private JServerSocket Socket;
		private JSocket Ss;
		private String Hostname;
		private int Port;
		private JOutputStream OutputStream;
		
		/// <summary>
		/// At this point the handler has no type, id or level. Set supplies them once the agent has
		/// replied.
		/// </summary>
		public TraceSocketHandler(TraceClient owner, JOutputStream output)
			:base(owner)
		{
			Owner=owner;
			OutputStream=output;
		}

		public virtual void Set(String handlerType, String id, Level level)
		{
			SetHandlerType(handlerType);
			SetId(id);
			SetLevel(level);
		}

		internal virtual void Initialize()
		{
    			// The address string sent to the agent is the local host's address, and the
    			// listener is bound to that same address.
    			Hostname=JInetAddress.GetLocalHost().GetHostAddress();
			//port 0 is a wildcard, the system will choose the port for us.
			Socket=new JServerSocket(0,5,JInetAddress.GetLocalHost());
			// The accept loop runs on its own thread, so this method returns while Run waits for
			// the agent to connect.
			BrileRix.Framework.Lang.ThreadSupport.newRunnableThread(this).Start();
			//HACK - give the listener thread time to start
			try { Thread.Sleep(100); } catch(ThreadInterruptedException e) {}
			// The port is read from the bound socket after the sleep, and GetPort returns this
			// value.
			Port=Socket.GetLocalPort();
		}
		
		public virtual String GetHostname()
		{
			return Hostname;
		}
		
		public virtual int GetPort()
		{
			return Port;
		}

		/// <summary>
		/// Each field is nulled only after a successful close, so a second call skips sockets that
		/// are already closed. The caller's output stream is never closed here.
		/// </summary>
		public virtual void Close()
		{
			if( Ss!=null)
			{
				try
				{
					Ss.Close();
					Ss=null;
				}
				catch(System.IO.IOException e) {}
			}
			if(Socket!=null)
			{
				try
				{
					Socket.Close();
					Socket=null;
				}
				catch(System.IO.IOException e) {}
			}
		}
		
		public virtual void Run()
		{
			//we should only accept one request
			//from the java side.
			try
			{
				// This blocks until the agent connects. Closing Socket from another thread makes
				// Accept throw IOException, which ends the thread through the catch below.
				Ss=Socket.Accept();
				JBufferedReader br=new JBufferedReader(new JInputStreamReader(Ss.GetInputStream()));
				String line=br.ReadLine();
				while(line!=null)
				{
					// Each line has its terminator stripped by ReadLine, so a single '\n' is
					// written back and the stream is flushed after every line.
					OutputStream.Write(StringSupport.GetBytes(line));
					OutputStream.Write('\n');
					OutputStream.Flush();
					line=br.ReadLine();
				}
			}
			catch(System.IO.IOException e) {}
			// Reached on end of stream or on any IOException, so the sockets are released whenever
			// the copy loop stops for any reason.
			Close();
			
		}
	
	}
}
}
