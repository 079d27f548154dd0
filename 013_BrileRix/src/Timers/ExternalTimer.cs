/*
 * Runs timers on behalf of agents that cannot keep their own, driven by three incoming messages:
 * timer request, cancel and status. Initialize creates a single ExternalTimerAction, which
 * registers for those messages. ConfigProcessStep creates the shared LocalAgentTimer only when no
 * timer service URL is configured; without it every operation fails with "timer-svc-unavailable".
 * A request stores the caller's SOAP envelope and destination in the static SConfiged map and
 * schedules the timer. When the timer fires, TimerAlert stamps the alert time into the envelope
 * and queues a copy in SQueued. Each Run call sends one queued copy and drops the timer after
 * repeated consecutive failures.
 */
using System;
using System.Text;
using System.Xml;
using BrileRix.AgentNS;
using BrileRix.DOM;
using BrileRix.Framework;
using BrileRix.Framework.Lang;
using BrileRix.Framework.Net;
using BrileRix.Framework.Text;
using BrileRix.Framework.Util;
using BrileRix.Timerutil;
using BrileRix.Util.Text;
using BrileRix.Xmlaccess;
using BrileRix.Xmlaccess.Soap;
using BrileRix.Xmlaccess.Xml;
using WsClientFacade = BrileRix.Wsutility.WsClientFacade;
using SystemException = System.SystemException;

namespace BrileRix.Timers
{
public class ExternalTimer : Module, ExtensionConfig {	
	
	private const string CLASS_LOCAL = "ExternalTimer";
	private static readonly string CLASS_NAME = "com.brilerix.agent.timers"+"."+CLASS_LOCAL;
	private const string MODULE_NAME = "External Timer";
	private const string MODULE_DESC = "Handle outsourced timer requests for agents in restrictive containers";
	private const string MODULE_VERS = "1.0";
	
	private static BrileRix.Logging.Logger SLogger = BrileRix.Logging.Logger.GetLogger("com.brilerix.agent.timers.ExternalTimer");
	private static TextManager Errors = Package.Errors;

//NODOCS
	public ExternalTimer() : base(MODULE_NAME,MODULE_DESC,MODULE_VERS) {}
	
	public override void Initialize(BrileRix.AgentNS.Backplane bp) {
	  if (SLogger.IsLoggable(BrileRix.Logging.Level.FINE))
	    SLogger.Fine("initialzing external timer module");
	  // A second Initialize logs and returns without replacing the first instance or its action,
	  // so the message handlers are registered only once.
	  if (SExtTimer != null) {
	    SLogger.Severe("initialize: external timer already initialized");
	    return;
	  }
	  SExtTimer = this;
	  // Constructing the action registers it with the messaging system for all three operation
	  // names, so Initialize must run before any timer message can be handled.
	  SExtTimerAction = new ExternalTimerAction(bp.GetMessagingSystem());
	}

	public override void InitializationComplete() {}
	
	public override ExtensionConfig GetConfigurator() {
	  return this;
	}
	
	public override String GetName() {return MODULE_NAME;}
	public override String GetVersion() {return MODULE_VERS;}
	
	public virtual void StartConfigSteps(AgentConfig newConf) {}
	public virtual void EndConfigSteps(AgentConfig newConf) {}
	public virtual void ConfigReadStep(AgentConfig newConf, XmlNode configDoc,
	 ConfigStep step) {}
	
	/// <summary>
	/// The facility configurer's service URL decides which timer is used. With no URL, the local
	/// timer singleton is created once, under SAgentTimerLock. With a URL, SAgentTimer is left as
	/// it is.
	/// </summary>
	public virtual void ConfigProcessStep(AgentConfig conf, ConfigStep step) {
	  TimedActionsFacility.Configurer configuration =
	   (TimedActionsFacility.Configurer)conf.GetFacilityConfig(
	   "com.brilerix.timedActions");
	  JUrl svcLoc = configuration.GetTimerSvcURL();
	  if (svcLoc == null) {
	    lock(SAgentTimerLock) {
	      if (SAgentTimer == null)
	        SAgentTimer = LocalAgentTimer.GetInstance();
	    }
	  }
	}

	public virtual void ConfigurationComplete(AgentConfig newConf) {}
	public virtual void ConfigurationAbort(AgentConfig newConf) {}

	// const locals
	private static readonly string[] 
	 SOperations = {"timerRequest","timerCancel","timerStatus"};
	/// <summary>
	/// These indexes select names from SOperations and are also used as opCode values in Notify, so
	/// they must match that array's order.
	/// </summary>
	private const int
	 TIMER_REQUEST = 0,
	 TIMER_CANCEL = 1,
	 TIMER_STATUS = 2;
	
	// statics for local agent timer
	private static LocalAgentTimer SAgentTimer;
	/// <summary>
	/// Guards every read and write of SAgentTimer. SetTimer takes SConfiged inside this lock, so
	/// any other code that needs both locks must take them in the same order.
	/// </summary>
	private static Object SAgentTimerLock = new Object();
	
	// record of timer configuration data for time querry/alert operations
	private static JHashMap SConfiged = new JHashMap();
	// send queue for alerts
	private static JLinkedList SQueued = new JLinkedList();

	// the module instance and its action
	private static ExternalTimer SExtTimer;
	private static ExternalTimerAction SExtTimerAction;

	// standard tracing/error code block
	private const int CONSECUTIVE_ERRS_THRESH = 7;
		
	// host agent notification action	

	public class ExternalTimerAction : BrileRix.AgentNS.Action, TimerAlert, BrileRix.Framework.Lang.IRunnable {
	    public ExternalTimerAction(MessagingSystem messSys) :
	     base(
	      "com.brilerix.agent.timers External Timer Action"){
		messSys.RegisterMessageHandler(SOperations[TIMER_REQUEST],
        		this);
		messSys.RegisterMessageHandler(SOperations[TIMER_CANCEL],
        		this);
		  messSys.RegisterMessageHandler(SOperations[TIMER_STATUS],
         		this);
	      } 

	      public override String GetSynopsis() { return "ExternalTimerAction";}

	      /// <summary>
	      /// The three operation children are looked up in a fixed order (request, cancel, status),
	      /// and the first one present wins. A null or non-element body, or a body with none of the
	      /// three, throws before any response is built. Every other failure, including a missing
	      /// id, is caught, answered with a SOAP fault and returned as PROCESSING_FAULT.
	      /// </summary>
	      public override BrileRix.AgentNS.Action.Result Notify(BrileRix.AgentNS.Context ctx) {
		if (SLogger.IsLoggable(BrileRix.Logging.Level.FINER))
		  SLogger.Finer("recieved timer request/cancel msg");
		XmlNode mycontext = ctx.GetMessageBody();
		if (mycontext == null || !(mycontext is XmlElement))
		  throw new SystemException("ExternalTimer passed null msg");
		// opCode is updated before each lookup, so inside the try it always names the operation
		// that was found, and the catch can index SOperations with it.
		int opCode = TIMER_REQUEST;
		XmlNode request = XMLUtil.GetChild(mycontext, "http://namespace.brilerix.com/amf",
		 SOperations[TIMER_REQUEST]);
		if (request == null) {
		  opCode = TIMER_CANCEL;
		  request = XMLUtil.GetChild(mycontext, "http://namespace.brilerix.com/amf",
		   SOperations[TIMER_CANCEL]);
		  if (request == null) {
		    opCode = TIMER_STATUS;
		    request = XMLUtil.GetChild(mycontext, "http://namespace.brilerix.com/amf",
		     SOperations[TIMER_STATUS]);
		  }
		}
		if (request == null || !(request is XmlElement))
		  throw new SystemException(
		   "ExternalTimer passed unknown/unexpected message");
		String timerId = XMLUtil.GetAttr((XmlElement) request,null,"id");
		ResponseMsg response = null;
		// Starts as a fault and becomes STOP_PHASE only when the chosen handler returns without
		// throwing.
		BrileRix.AgentNS.Action.Result actionResult = BrileRix.AgentNS.Action.Result.PROCESSING_FAULT;
		try {
		  if (timerId == null)
		    throw new ArgumentException("ExternalTimer: null timer id");
		  switch(opCode) {
		  case TIMER_REQUEST:
		    response = ProcessTimerReq(timerId,ctx, (XmlElement) request);
		    break;
		  case TIMER_CANCEL:
		    response = ProcessTimerCancel(timerId);
		    break;
		  case TIMER_STATUS:
		    response = ProcessTimerStatus(timerId,ctx);
		    break;
		  }
		  actionResult = BrileRix.AgentNS.Action.Result.STOP_PHASE;
		} catch (Exception e) {
		  SLogger.Severe("could not configure external timer "+
		   Support.ToString(e));
		  // Any response built before the exception is discarded. The fault reuses the operation
		  // name and the raw id, which may be null.
		  response = new ResponseMsg(
		    SOperations[opCode],timerId);
		  response.GenerateResponse(BrileRix.AgentNS.Action.Result.PROCESSING_FAULT,e);
		}
		if (SLogger.IsLoggable(BrileRix.Logging.Level.FINER)) {
		 SLogger.Log(BrileRix.Logging.Level.FINEST,"sending resonse, result: {0}, msg {1}",
		 actionResult, response);
		}
		response.SendResponse(ctx);
		return actionResult;
	      }

	      /// <summary>
	      /// Called when a configured timer fires. It returns 0 for an id with no stored
	      /// configuration and 1 once an alert is queued. The stored envelope is changed in place:
	      /// its alertTime text is overwritten on every alert, and the deep copy queued below
	      /// carries the latest time.
	      /// </summary>
	      public virtual int TimerAlert(String id, JDate alertTime) {
		if (SLogger.IsLoggable(BrileRix.Logging.Level.FINER))
		  SLogger.Finer("got alert, queueing up msg for send to agent");
		ExtTimerConfiged configed = null;
		lock(SConfiged) {
		  configed =  (ExtTimerConfiged)SConfiged.Get(id);
		}
		if (configed == null) {
		  SLogger.Severe("java timer alerts nonconfiged ap timer "+
		   Support.ToString(id));
		  return 0;
		}
		XmlElement alertTimeNode = configed.GetAlertTimeElm();
		if (alertTimeNode != null) {
		  // get  the current alert time and replace the content of the 
		  // well known dom position with it
		  XMLDateTimeFormat fmt = new XMLDateTimeFormat();
		  string alertString = fmt.SimpleFormat(alertTime);
		  XmlText strAlertTime =
		   alertTimeNode.OwnerDocument.CreateTextNode(alertString);
		  // go to the first text node, replace it
		  XmlNode child = alertTimeNode.FirstChild;
		  // Only the first text child of alertTime is replaced, and other children are kept. If
		  // the element has no text child, the formatted time is appended.
		  while(child != null && BrileRix.DOM.NodeSupport.GetNodeType(child) != (int)XmlNodeType.Text)
		    child = child.NextSibling;
		  if (child == null)
		    alertTimeNode.AppendChild(strAlertTime);
		  else
		    alertTimeNode.ReplaceChild(strAlertTime,child);
		  if (SLogger.IsLoggable(BrileRix.Logging.Level.FINER))
		    SLogger.Log(BrileRix.Logging.Level.FINER,
		     "set {0} alert time to {1}",id,alertString);
		}
		// deep copy the response node
		XmlNode msg = configed.GetResponse().CloneNode(true);
		// queue up an alert for the send thread
		ExtTimerQueued queued = new ExtTimerQueued(
		      id,configed.GetWsClient(),msg);
		// TimerAlert only enqueues. Sending happens in Run, which removes one entry per call.
		lock(SQueued) {
		  SQueued.AddLast(queued);
		}
		return 1;
	      }
	      
	      // run performs the actual msg send
	      public virtual void Run() {
	        if (SLogger.IsLoggable(BrileRix.Logging.Level.FINER))
		  SLogger.Finer("in run, sending msg to agent");
		// dequeue our msg or bail because we've no work
		ExtTimerQueued queued = null;
		lock(SQueued) {
		  // A null result is treated as an empty queue and only logged.
		  queued = (ExtTimerQueued)SQueued.RemoveFirst();
		}
		if (queued != null) {
		  // Each send uses a fresh HTTP session. The client, and so its consecutive-error count,
		  // belongs to the timer's configuration.
		  WsClientFacade.HTTPSession session =	new WsClientFacade.HTTPSession();
		  // send this alert
		  int consecErrs = queued.GetWsClient().TrackedCall(session,queued.GetMsg());
	          // if it's thresh consecutive errors, unset the timer
		  if (consecErrs > CONSECUTIVE_ERRS_THRESH) {
		    // The threshold is exceeded on the eighth consecutive failure (8 > 7). UnconfigTimer
		    // throws if no local timer exists, and in that case nothing is logged here.
		    UnconfigTimer(queued.GetId());
		    SLogger.Log(BrileRix.Logging.Level.SEVERE, 
		     "unset timer {0} too many consecutive failed attempts to alert",queued.GetId());
		  }
		}
		else
		  SLogger.Severe("external timer send thread found no message");
	      }
	      
	      /// <summary>
	      /// The timer's status is read under SAgentTimerLock, and the response is built after the
	      /// lock is released. Without a local timer the caller gets a fault; otherwise
	      /// CheckTimer's value is returned unchanged as lastAlertTime.
	      /// </summary>
	      private ResponseMsg ProcessTimerStatus(
	       String timerId, Context ctx) {
		bool isLoggable = SLogger.IsLoggable(BrileRix.Logging.Level.FINE);
		long lastStatus = -1;
		AgentTimerException agtExcep = null;
		lock(SAgentTimerLock) {
		  if (SAgentTimer == null)
	    	    agtExcep = new AgentTimerException("timer-svc-unavailable",(object[])null);
		  else
		    lastStatus = SAgentTimer.CheckTimer(timerId);
		}
		ResponseMsg response = null;
		if (agtExcep != null) {
		  response = new ResponseMsg(SOperations[TIMER_STATUS],timerId);
		  response.GenerateResponse(BrileRix.AgentNS.Action.Result.PROCESSING_FAULT, agtExcep);
		}
		else
		  response = new StatusResponse(timerId, lastStatus);
		return response;
	      }
	      
	      /// <summary>
	      /// timeStart is required. timeStop is optional, but if present it must parse, and
	      /// virtOffs defaults to 0. When an interval is present, it and the multiple attribute
	      /// make a repeating timer; otherwise the timer is single-shot. Any ArgumentException
	      /// thrown here reaches Notify's catch and becomes a fault response.
	      /// </summary>
	      private ResponseMsg ProcessTimerReq(
	       String timerId,Context ctx, XmlElement request) {
		bool isLoggable = SLogger.IsLoggable(BrileRix.Logging.Level.FINER);
	
		// parse the request
		String timeStart = XMLUtil.GetAttr(request, null, "timeStart");
		String timeStop = XMLUtil.GetAttr(request, null, "timeStop");		
		String interval = XMLUtil.GetAttr(request,null,"interval");
     		String virtOffs = XMLUtil.GetAttr(request,null,"virtOffs");
		// start mandatory
		XMLDateTimeFormat fmt = new XMLDateTimeFormat();
		JDate startTime = (timeStart == null) ? null : fmt.Parse(timeStart);
		if (startTime == null)
		  throw new ArgumentException("malformed start time");
		JDate stopTime = null;
		if (timeStop != null) {
		  stopTime = fmt.Parse(timeStop);
		  if (stopTime == null)
            	    throw new ArgumentException("malformed stop time");
		}
		long virtOffset = 0;
		if (virtOffs != null)
		  virtOffset = JLong.ParseLong(virtOffs);

		TimerRequest timer = null;
		if (interval != null) {
		  int units = TimerConsts.ParseClockUnit(interval);
		  string multiStr = XMLUtil.GetAttr(request, null, "multiple");
		  int mult = JInteger.ParseInt(multiStr);
		  timer = new TimerRequest(timerId,startTime,stopTime,
		   units,mult,this,virtOffset);
		}
		else
		  timer = new TimerRequest(timerId, startTime,this,virtOffset);
		if (isLoggable)
		  SLogger.Finer("external timer request is: "+
		   Support.ToString(timer.ToString()));

		// get the alert WS info
		XmlElement alertRequest = (XmlElement)XMLUtil.GetChild(request, 
		  "http://namespace.brilerix.com/amf","timerAlertRequest");
		if (alertRequest == null)
		  throw new ArgumentException("missing alertRequest");
		String destination = XMLUtil.GetAttr(alertRequest, null, "destination");
		JUrl destURL = null;
		try {
		  // Only a UriFormatException is translated into the "malformed URL" argument error.
		  destURL = new JUrl(destination);
		} catch (UriFormatException) {
		  throw new ArgumentException("malformed URL in "+
		   "request");
		}
		// The SOAP Envelope inside timerAlertRequest is stored by reference as the template for
		// every alert this timer sends.
		XmlNode soapReq = XMLUtil.GetChild(alertRequest, "http://schemas.xmlsoap.org/soap/envelope/","Envelope");
		if (soapReq == null)
		  throw new ArgumentException("missing soap response");
		// This may be null. TimerAlert then sends the envelope without changing any time.
		XmlElement alertTimeNode = FindCurTimeNode(soapReq);
		SetTimer(new ExtTimerConfiged(timer,soapReq,alertTimeNode, destURL));
		
		// return success
		return new RequestResponse(timerId);
	      }

	      /// <summary>
	      /// Returns the first node matching the ap:alertTime path from XMLUtil's iterator, or null
	      /// when no iterator is returned.
	      /// </summary>
	      private XmlElement FindCurTimeNode(XmlNode response) {
		NodeIterator iter =
		  XMLUtil.GetNodeIterator(response,
		   "//"+Support.ToString(
		    "ap")+":alertTime");
		XmlElement alertTimeNode =
		 iter!=null?(XmlElement)iter.NextNode():null;
		return alertTimeNode;
	      }

	      /// <summary>
	      /// An unknown id is still acknowledged, because UnconfigTimer only logs a missing record.
	      /// A missing local timer throws, and the caller receives a fault.
	      /// </summary>
	      private ResponseMsg ProcessTimerCancel(
	       String timerId) {
		bool isLoggable = SLogger.IsLoggable(BrileRix.Logging.Level.FINE);
		if (isLoggable)
		 SLogger.Log(BrileRix.Logging.Level.FINE,
		  "cancelling timer id: {0}",timerId);
		UnconfigTimer(timerId);
		return new CancelResponse(timerId);
	      }

	      //NODOCS
	      // sets the specified timer, replacing a preconfiged one
	      // with that id if one exists
	      private void SetTimer(ExtTimerConfiged setMe) {
		// Looks up the new configuration's id and then stores and schedules it.
		bool isLoggable = SLogger.IsLoggable(BrileRix.Logging.Level.FINE);
		ExtTimerConfiged oldTimer = null;
		String timerId = setMe.GetTimerId();
		if (isLoggable)
		  SLogger.Log(BrileRix.Logging.Level.FINE, 
		   "setting timer with id: {0}",timerId);
		// The new configuration is stored before scheduling, so a timer that fires right away
		// finds it. Put returns the previous entry for the id, if there was one.
		lock(SConfiged) {
		  oldTimer = (ExtTimerConfiged)SConfiged.Put(timerId,setMe);
		}
		lock(SAgentTimerLock) {
		  // Without a local timer, the new entry is removed again before throwing, so no
		  // configuration stays in the map without a scheduled timer.
		  if (SAgentTimer == null) {
		    lock(SConfiged) {
		      SConfiged.Remove(timerId);
		    }
		    throw new AgentTimerException("timer-svc-unavailable",(object[])null);
		  }
		  // The earlier timer with the same id is cancelled before the replacement is set.
		  if (oldTimer != null)
		    SAgentTimer.CancelTimer(timerId);
		  SAgentTimer.SetTimer(setMe.GetTimerRequest());
	        }
	      }

	      /// <summary>
	      /// Cancels with the local timer first and then removes the configuration. If there is no
	      /// local timer, it throws before touching SConfiged, so the entry remains. An id with no
	      /// record is only logged.
	      /// </summary>
	      private void UnconfigTimer(String id) {
		bool isLoggable = SLogger.IsLoggable(BrileRix.Logging.Level.FINER);
		ExtTimerConfiged oldTimer = null;
		lock(SAgentTimerLock) {
		  if (SAgentTimer == null)
	            throw new AgentTimerException("timer-svc-unavailable",(object[])null);
		  SAgentTimer.CancelTimer(id);
		}
		lock(SConfiged) {
		  oldTimer = (ExtTimerConfiged)SConfiged.Remove(id);
		}
		if (oldTimer == null) {
		  if (isLoggable)
		   SLogger.Log(BrileRix.Logging.Level.FINER,
		    "unconfig external timer had no record of {0}",id);
		}
	      }
	    } // external timer action

	    /// <summary>
	    /// Holds everything one configured timer needs to send alerts: the scheduled request, the
	    /// envelope template, the alertTime element inside that template, and a dedicated client
	    /// for the destination URL. Replacing a timer replaces its client, which resets the error
	    /// count.
	    /// </summary>
	    internal class ExtTimerConfiged {
	      private TimerRequest MTimerReq;
	      private XmlNode MRespNode;
	      private XmlElement MAlertTimeElm;
	      private TrackedWebSvcClient MWsClient;
	      
	      internal ExtTimerConfiged(TimerRequest tReq,XmlNode resp,
	       XmlElement alrtTime, JUrl url) {
		MTimerReq = tReq;
		MRespNode = resp;
		MAlertTimeElm = alrtTime;
		MWsClient = new TrackedWebSvcClient(url);
	      }
	      public virtual TrackedWebSvcClient GetWsClient() { 
		return MWsClient;
	      }

	      public virtual XmlElement 
	       GetAlertTimeElm() {
		return MAlertTimeElm;
	      }
	      public virtual TimerRequest GetTimerRequest() { 
		return MTimerReq;
	      }
	      public virtual String GetTimerId() { 
		return MTimerReq.TimerId();
	      }
	      public virtual XmlNode GetResponse() {
	        return MRespNode;
	      }
	    }
	    
	    /// <summary>
	    /// One pending alert. The message is a private deep copy, while the client is shared with
	    /// the timer's configuration.
	    /// </summary>
	    internal class ExtTimerQueued {
	      internal TrackedWebSvcClient MWsClient;
	      internal XmlNode MMsg;
	      internal String MId;
	      internal ExtTimerQueued(String id, 
		TrackedWebSvcClient wsClient, 
		XmlNode response) {
	        MId = id;
		MWsClient = wsClient;
		MMsg = response;
	      }
	      public virtual String GetId() {return MId;}
	      public virtual TrackedWebSvcClient GetWsClient() {
		return MWsClient;
	      }
	      public virtual XmlNode GetMsg() {
	        return MMsg;
	      }
	    }
	    //NODOCS
	    // responses for the various operations
	    // base
	    internal class ResponseMsg : MessagingHelper {
	      internal String MMethod;
	      internal String MTimerId;
	      public ResponseMsg(String op,String id) {
		MMethod = op;
	 	MTimerId = id;
	      }

	      public override void GenerateResponse(){
	        GenerateResponse(BrileRix.AgentNS.Action.Result.STOP_PHASE, null);
	      }
	      
	      /// <summary>
	      /// PROCESSING_FAULT produces a SOAP fault. Any other result produces an
	      /// "&lt;op&gt;Response" element in the amf namespace. StartResponse and CompleteResponse
	      /// bracket that element so subclasses can write content between them.
	      /// </summary>
	      public virtual void GenerateResponse(BrileRix.AgentNS.Action.Result stopOrFault, Exception t) {
		if (stopOrFault == BrileRix.AgentNS.Action.Result.PROCESSING_FAULT)
		  FaultResponse(t);
		else {
		  StartResponse();
		  CompleteResponse();
		}
	      }
	      
	      public virtual void StartResponse() {
		SoapHeader();
		M_creator.BeginElement(Support.ToString(MMethod)+"Response",
		 "http://namespace.brilerix.com/amf");
		// A missing id is written as the literal text "null".
		M_creator.AddAttr("id", MTimerId==null?"null":MTimerId);
		M_creator.AddAttr("xmlns:"+"ap",
		    "http://namespace.brilerix.com/amf");
	      }
	      public virtual void FaultResponse(Exception t) {
		StringBuilder buf = new StringBuilder(MMethod);
		if (t != null) {
		  buf.Append(" failed with: ");
		  buf.Append(t.ToString());
		}
		else
		  buf.Append(" failed with unknown cause");
		// A fault replaces the creator outright instead of writing inside a header, so
		// StartResponse and CompleteResponse must not be called after it.
		M_creator = SOAPCreator.CreateFault("Sender", buf.ToString());
	      }

	      public virtual void CompleteResponse() {
		M_creator.EndElement();
		SoapTrailer();
	      }
	    }

	    //NODOCS
	    // cancellation ACK
	    internal class CancelResponse :
	     ResponseMsg {
	      /// <summary>
	      /// The body is generated in the constructor, so a new instance is ready to send.
	      /// </summary>
	      public CancelResponse(String id) : base(SOperations[TIMER_CANCEL],id) {
		GenerateResponse();
	      }
	    }

            // request ack
	    internal class RequestResponse :
	     ResponseMsg {
	      
	      public RequestResponse(String id) : base(SOperations[TIMER_REQUEST],id) {
		GenerateResponse();
	      }
	    }

	    // status probe response
	    internal class StatusResponse :
	     ResponseMsg {
	      /// <summary>
	      /// The acknowledgement carries one ap:lastAlertTime element holding the value passed in.
	      /// </summary>
	      public StatusResponse(String id, long lastAlertTime) :
	       base(SOperations[TIMER_STATUS],id) {
		GenerateResponse(lastAlertTime);
	      }
	      public virtual void GenerateResponse(long lastAlertTime) {
		StartResponse();
		M_creator.WriteElement(
		 "ap"+":lastAlertTime", JLong.ToString(lastAlertTime));
		CompleteResponse();
	      }
	    }


	    //NODOCS
	    // http envelope, call, check ws client, msg manip for
	    // web svc client
	    // per thread instance
	    internal class TrackedWebSvcClient :
	     WsClientFacade.WebServiceClient {

	      /// <summary>
	      /// Counts failed sends since the last success. It is read and written only under
	      /// MConsecErrsLock.
	      /// </summary>
	      private int MConsecErrs;
	      private Object MConsecErrsLock;
	      internal TrackedWebSvcClient(JUrl service) :
	       base(service,(string)null) {_AP_Init();}

	      // send the alert tracking consecutive errors
	      public virtual int TrackedCall(
		 WsClientFacade.Session session, XmlNode msg) {
		// A thrown exception or a SOAP fault reply increments the count, and any other reply
		// clears it and returns 0. A null result with no exception leaves the count unchanged and
		// also returns 0. For example, after seven failures an eighth returns 8.
		DocumentInstance result = null;
		int consecErrs = 0;
		try {
		  result = Call(session,msg);
		} catch (Exception e) {
		  SLogger.Severe("exception sending timer alert"+
		   Support.ToString(e));
		  consecErrs = IncrConsecErrs();
		}
		if (result != null) {
		  if (SOAPFaultGrok.IsSOAPFault(result.GetDOM()))
		    consecErrs = IncrConsecErrs();
		  else
		    ClearConsecErrs();
		}
		return consecErrs;
	      }

	      public virtual int GetConsecErrs() {
		int copyConsecErrs = 0;
		lock(MConsecErrsLock) {
		  copyConsecErrs = MConsecErrs;
		}
		return copyConsecErrs;
	      }

	      /// <summary>
	      /// The increment and the read happen under one lock, so the value returned is the one
	      /// this call produced.
	      /// </summary>
	      private int IncrConsecErrs() {
		int copyConsecErrs = 0;
		lock (MConsecErrsLock) {
		  MConsecErrs++;
		  copyConsecErrs = MConsecErrs;
		}
		return copyConsecErrs;
	      }

	      private void ClearConsecErrs() {
		lock(MConsecErrsLock) {
		  MConsecErrs = 0;
	        }
	      }

	      /// <summary>
	      /// Called from the constructor, so the lock exists before any tracked call uses it.
	      /// </summary>
	      private void _AP_Init() {
		MConsecErrs = 0;
		MConsecErrsLock = new Object();
	      }

	    } // web svc client
	  }
}
