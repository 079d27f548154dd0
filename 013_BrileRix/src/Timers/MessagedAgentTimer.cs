using System;
using System.Xml;

using BrileRix.Xmlaccess;
using BrileRix.Xmlaccess.Soap;
using BrileRix.Xmlaccess.Utils;
using BrileRix.Xmlaccess.Xml;

using BrileRix.AgentNS;
using BrileRix.DOM;
using BrileRix.Framework;
using BrileRix.Framework.Net;
using BrileRix.Framework.Lang;
using BrileRix.Framework.Util;
using BrileRix.Logging;
using BrileRix.Timerutil;
using BrileRix.Wsutility.WsClientFacade;

using Action = BrileRix.AgentNS.Action;

namespace BrileRix.Timers {
	//========================
	//         MessagedAgentTimer
	//========================
	
	/**
	 * this timer works by sending SOAP messages to a remote agent timer.  It expects
	 * to receive "alerts" from that timer, and in processing them, runs the 
	 * TimerAlert class associated with that timer.
	 * Agents which use this timer agent to implement scheduling must specify a 
	 * highwater agent in their management urls.
	 * @see PersistentAgentTimer
	 * @version 2.4
	 */
	
	public class MessagedAgentTimer : Action, AgentTimer {
		
		/// <summary>
		/// One process-wide instance created lazily by GetInstance under SSingletonLock;
		/// ClearInstance drops it so the next call builds a new one.
		/// </summary>
		private static MessagedAgentTimer SMessagedTimer = null;
		private static Object SSingletonLock = new Object();
		/// <summary>
		/// Pending requests keyed by timer id, shared by every instance, including per-config ones;
		/// all access locks on the map itself.
		/// </summary>
		private static JHashMap STimerHashMap = new JHashMap();
		private static Logger SLogger = Logger.GetLogger("com.brilerix.agent.timers.MessagedAgentTimer");
		
		private WebServiceClient MWsClient;
		private JUrl MTimerSvcURL;
		private JUrl MAgentURL;
		
		/// <summary>
		/// Finds the lastAlertTime element anywhere in the status response, using the "ap" prefix
		/// that StatusMessage binds to the amf namespace.
		/// </summary>
		private static readonly String LASTALERT_XPATH = "//" + "ap" + ":lastAlertTime";
		
		/**
		 * returns the singleton MessagedAgentTimer
		 * @return the singleton messaged agent timer
		 */
		
		public static MessagedAgentTimer GetInstance(MessagingSystem messSys) {
			// The lock ensures concurrent first callers share one instance and the handlers are
			// registered once; a later messSys argument is ignored once the instance exists.
			lock (SSingletonLock) { 				
				if (null == SMessagedTimer) {
					SMessagedTimer = new MessagedAgentTimer(messSys);
				}
			}
			return SMessagedTimer;
		}
		
		/**
		 * this method clears the instance of the singleton.  This is only used 
		 * for resetting the singleton for unit testing.
		 */
		
		public static void ClearInstance() {
			lock (SSingletonLock) { 				
				SMessagedTimer = null;
			}
		}
		
		/**
		 * 
		 * @param the messaging system to register with
		 */
		
		protected internal MessagedAgentTimer(MessagingSystem messSys) 
			: base ("com.brilerix.agent.timers Timer Alert Message Handler") {
			// Clear the fields before registering, since the messaging system may hand this object
			// messages from then on.
			_AP_Init();
			messSys.RegisterMessageHandler("timerAlert", this);
			messSys.RegisterMessageHandler("timerVirtualClockSet", this);
			messSys.RegisterMessageHandler("getTimers", this);
		}
		
		/**
		 * a constructor for generating the per-configuration version of the timer
		 * @param the Agent configuration
		 */
		protected internal MessagedAgentTimer(AgentConfig conf) : base ("com.brilerix.agent.timers Timer Alert Message Handler") {
			_AP_Init();
			// A per-config timer only takes alerts; virtual clock and getTimers messages stay with
			// the singleton.
			conf.RegisterMessageHandler("timerAlert", this);
		}
		
		/**
		 * @param conf agent config holding the highwater agent URL
		 * @param timerSvcURL The desired timer service location, can be null in mocks inherited from pat
		 * @agentURL The URL of the specific agent, including extra path info(will be null for standalone(?))
		 * @return Returns this instance, or perhaps spins off a new one
		 */
		
		public virtual MessagedAgentTimer Configure(AgentConfig conf, JUrl timerSvcURL, JUrl agentURL) {
			bool isFiner = SLogger.IsLoggable(Level.FINER);
			
			MessagedAgentTimer retThis = null;
			// The first call adopts any URL, and repeat calls with the same URL reuse this
			// instance and its client. A different URL yields a new per-config timer, and this
			// instance stays unchanged.
			if (MTimerSvcURL == null || MTimerSvcURL.Equals(timerSvcURL)) {
				if (MWsClient == null) {
					// The client is built once, so it keeps pointing at the first URL.
					MWsClient = new WebServiceClient(timerSvcURL, null);
				}
				MTimerSvcURL = timerSvcURL;
				MAgentURL = agentURL;
				retThis = this;
			} else {
				if (isFiner) {
					SLogger.Finer("creating a per-config messaged timer");
				}
				retThis = new MessagedAgentTimer(conf);
				retThis.Configure(conf, timerSvcURL, agentURL);
			}
			
			if (isFiner) {
				// Both URLs are dereferenced here, so with FINER logging on, a null timerSvcURL or
				// agentURL throws.
				SLogger.Log(Level.FINER, "configured msg timer svc: {0} agent: {1}", timerSvcURL.ToString(), agentURL.ToString());
			}
			
			return retThis;
		}
		
		public override bool Equals (Object agentTimer) {
			bool retEq = false;
			if (agentTimer is MessagedAgentTimer)
			{
				MessagedAgentTimer ma = (MessagedAgentTimer) agentTimer;
				// Equality depends only on the timer service URL; it throws if this instance has
				// not been configured yet.
				retEq = MTimerSvcURL.Equals(ma.GetTimerSvcURL());
			}
			return retEq;
		}
		
		public override int GetHashCode() {
			return (MTimerSvcURL == null) ? 0 : MTimerSvcURL.GetHashCode();
		}
		
		/**
		 * just a getter of the URL to the external WSAA timer
		 * @return the external timer service URL
		 */
		
		public virtual JUrl GetTimerSvcURL() {
			return MTimerSvcURL;
		}
		
		/**
		 * this method queries the status of this timer's timer. 
		 * returns the last alert time reported by the external timer service.
		 * @param the timer id of the requested timer
		 * @return the timestamp of the timer's last alert
		 */
		
		public virtual long CheckTimer(String id) {
			bool isFiner = SLogger.IsLoggable(Level.FINER);
			TimerRequest aTReq = null;
			// 253402243200000 is the far-future sentinel that DiagResponse prints as "NEVER"; it
			// is returned when the id is unknown or no time is reported.
			long retTime = TimerConsts.NEVER_MILLIS;
			lock(STimerHashMap) {
				aTReq = (TimerRequest) STimerHashMap.Get(id);
			}
			
			// "sanity" is queried remotely even with no local request, so the service round trip
			// can be checked.
			if (aTReq != null || id.Equals("sanity")) {
				StatusMessage helper = new StatusMessage(id);
				if (isFiner) {
					SLogger.Finer("getting status for timer w/id: " + Support.ToString(id));
					if (SLogger.IsLoggable(Level.FINEST)) {
						SLogger.Log(Level.FINEST,"checking on remote timer, msg is {0}", helper.ToString());
					}
				}
				try {
					DocumentInstance response = SendReqToSvc(helper);
					// VerifySend has already thrown on a fault, so this check is a second guard on
					// the same response.
					if (SOAPFaultGrok.IsSOAPFault((XmlNode)response.GetDOM())) {
						throw new AgentTimerException("service-fault", (object[])null);
					}
					NodeIterator iter = XMLUtil.GetNodeIterator((XmlNode)response.GetDOM(), LASTALERT_XPATH);
					XmlElement lastAlertTimeElem = (iter != null) ? (XmlElement)iter.NextNode() : null;
					if (lastAlertTimeElem != null) {
						String lastAlertTimeString = XMLUtils.GetNodeString(lastAlertTimeElem);
						if (lastAlertTimeString != null) {
							retTime = JLong.ParseLong(lastAlertTimeString);
						}
					}
				} catch (FormatException) {
					SLogger.Severe("incorrectly formatted response to timerStatus");
				}
			}
			return retTime;
		}
		
		/**
		 * the setTimer method notifies the external service that a timer 
		 * needs to be set.  A timer request is stored locally.
		 * @param the id of the request
		 */
		
		public virtual void SetTimer(TimerRequest tReq) {
			bool isFiner = SLogger.IsLoggable(Level.FINER);
			RequestMessage helper = new RequestMessage(tReq, MAgentURL);
			// Stored before the send, so an alert that arrives while the call is still in progress
			// can find its request. If the send throws, the entry stays in the map.
			lock(STimerHashMap) {
				STimerHashMap.Put(tReq.TimerId(), tReq);
			}
			if (isFiner) {
				SLogger.Finer("setting msg timer for id: " + Support.ToString(tReq.TimerId()));
			}
			SendReqToSvc(helper);
		}
		
		/**
		 * the cancelTimer method notifies the external service that a timer 
		 * should be cancelled.
		 * @param the id of the request to cancel
		 */
		
		public virtual void CancelTimer(String id) {
			bool isFiner = SLogger.IsLoggable(Level.FINER);
			if (isFiner) {
				SLogger.Finer("cancelling timer w/id: " + Support.ToString(id));
			}
			CancelMessage helper = new CancelMessage(id);
			// Sent before the local removal; if the send throws, the request stays in the map.
			SendReqToSvc(helper);
			lock(STimerHashMap) {
				STimerHashMap.Remove(id);
			}
		}
		
		private DocumentInstance SendReqToSvc(SOAPCreator helper) {
			bool isFiner = SLogger.IsLoggable(Level.FINER);
			if (isFiner) {
				SLogger.Finer("sending timer request to external timer");
			}
			// A new HTTP session on every call, so no state is shared between requests.
			HTTPSession httpSession = new HTTPSession();
			DocumentInstance retRes;
			try {
				retRes = MWsClient.Call(httpSession, helper.ToString());
			} catch (Exception e) {
				SLogger.Severe("exception sending request to timer service" + e);
				AgentTimerException timerExc = new AgentTimerException("msg-send-failed", new object[] {e});
				// Never true, since timerExc is newly built; every failure is wrapped as
				// msg-send-failed with the cause as an argument.
				if (timerExc == e) {
					throw;
				} else {
					throw timerExc;
				}
			}
			VerifySend(retRes);
			return retRes;
		}
		
		/**
		 * implement the OASIS SOAP fault behaviour, ie- throw a nasty if messaging 
		 * results in a fault.
		 */
		
		private void VerifySend(DocumentInstance doc) {
			bool isFinest = SLogger.IsLoggable(Level.FINEST);
			SOAPFaultGrok fault = SOAPFaultGrok.CreateIfFault (doc.GetDOM ());
			if (fault != null) {
				if (isFinest) {
					SLogger.Log(Level.FINEST, "send resulted in a fault: {0}", doc.ToString ());
				}
				throw new AgentTimerException("ext-timer-set-failed", new object[] {MTimerSvcURL.ToString(), fault.GetString()});
			}
		}
		
		///////////////////////////////////////////////////////////////////////////
		
		/**
		 * support for get Agent class object synopsis.
		 * @return the synopsis of this timer
		 */
		
		public override String GetSynopsis() {
			return "MessageAgentTimer";
		}
		
		/**
		 * this method processes the remote timer's alert messages.  When one is 
		 * received, it gets the id of the associated timer, retrieves the timer stored 
		 * for that message id and calls the alert handling TimerAlert class.  Depending 
		 * on the remote timer's need, new alert messages may be sent.
		 * @param the message context
		 * @return the result of the message processing
		 */
		
		public override Action.Result Notify(Context ctx) {
			bool isFiner = SLogger.IsLoggable(Level.FINER);
			XmlNode reqMsg = ctx.GetMessageBody();
			// Any outcome not set below is reported as a processing fault.
			Action.Result retRes = Action.Result.PROCESSING_FAULT;
						
			try {
				if (reqMsg == null) {
					throw new AgentTimerException("action-null-msg", (object[])null);
				}
				XmlNode req = null;
				
				//find request
				for (XmlNode child = reqMsg.FirstChild; child != null; child = child.NextSibling) {
					// Takes the last element child in the amf namespace, and other children are
					// skipped; this one element's local name selects the operation.
					if ("http://namespace.brilerix.com/amf".Equals(NodeSupport.GetNamespaceURI(child)) && child is XmlElement) {
							req = child;
					}
				} //find request
				
				if (req == null) {
					throw new AgentTimerException("action-unexp-msg", (object[])null);
				}
				
				if ("timerAlert".Equals(req.LocalName)) {
					retRes = ProcessAlertMsg(ctx, req);
				} else if ("timerVirtualClockSet".Equals(req.LocalName)) {
					retRes = ProcessClockSetMsg(ctx, req);
				} else if ("getTimers".Equals(req.LocalName)) {
					retRes = ProcessGetMsg(ctx, req);
				} else {
					throw new AgentTimerException("unknown-op-msg", new object[] {req.LocalName});
				}
				
			} catch (AgentTimerException e) {
				// Only AgentTimerException becomes a SOAP fault; other exceptions propagate to the
				// caller.
				retRes = ctx.SetProcessingFault("Client.InvalidDocument", e.Message);
			}
			return retRes;
		}

		private Action.Result ProcessGetMsg(Context ctx, XmlNode request) {
			bool isFiner = SLogger.IsLoggable(Level.FINER);
			
			XmlNode getTimerName = XMLUtil.GetChild(request, "http://namespace.brilerix.com/amf", "timerName");
			QName filterName = null;
			if (getTimerName != null) {
				try {
					filterName = new QName(XMLUtils.GetNodeString(getTimerName), getTimerName);
				}
				catch (QName.UnknownNamespaceException) {
					filterName = new QName(null, XMLUtils.GetNodeString(getTimerName));
				}
			}
			
			AgentConfig conf = ctx.GetConfig();
			
			// A null filter lists every timer; otherwise only the timer with that QName is listed.
			TimedActionsFacility.Configurer aTA = (TimedActionsFacility.Configurer) conf.GetFacilityConfig("com.brilerix.timedActions");
			
			DiagResponse response = new DiagResponse();
			
			// One clock reading for all records, so every virtualTime shown is computed from the
			// same instant.
			long systemTime = JSystem.CurrentTimeMillis();
			
			//for each timer, generate a record
			
			IJList timers = aTA.GetAllTimers();
			for (IJIterator iter = timers.Iterator(); iter.HasNext();) {
				ACFTimer timer = (ACFTimer) iter.Next();
				if (filterName == null || filterName.Equals(timer.GetName())) {
					response.AddTimer(timer, systemTime);
				}
			}
			
			response.SendResponse(ctx);
			
			return Action.Result.STOP_PHASE;
		}
		
		private Action.Result ProcessClockSetMsg(Context ctx, XmlNode request) {
			bool isFiner = SLogger.IsLoggable(Level.FINER);
		
			//get name arg
			XmlNode setTimerName = XMLUtil.GetChild(request, "http://namespace.brilerix.com/amf", "timerName");
			String setName = (setTimerName != null) ? XMLUtils.GetNodeString(setTimerName) : null;
			
			
			//get virtual clock
			XmlNode setClock = XMLUtil.GetChild(request, "http://namespace.brilerix.com/amf", "timerVirtualClock");
			if (setClock == null) {
				throw new AgentTimerException("no-time-value", (object[])null);
			}
			
			XMLDateTimeFormat timeFormat = new XMLDateTimeFormat();
			// Parse fills setValue in place; a null return means the text did not match the XML
			// date-time format.
			ScheduleDate setValue = new ScheduleDate(0, null);
			String timeString = XMLUtils.GetNodeString(setClock);
			
			if (timeFormat.Parse(timeString, setValue) == null) {
				throw new AgentTimerException("wrong-time-format", (object[])null);
			}
			
			AgentConfig conf = ctx.GetConfig();
			TimedActionsFacility.Configurer aTA = (TimedActionsFacility.Configurer) conf.GetFacilityConfig("com.brilerix.timedActions");
			
			QName timerName = null;
			// no name means all should be set
			if (setName != null) {
				try {
					// The name is resolved against the namespaces in scope on the timerName
					// element; an unknown prefix falls back to a name with no namespace.
					timerName = new QName(setName, setTimerName);
				}
				catch (QName.UnknownNamespaceException) {
					timerName = new QName(null, setName);
				}
			}
			// A null timerName sets the virtual clock on every timer, and the reply then reports
			// "all".
			aTA.SetVirtualClock(timerName, setValue);

			ResponseMsg helper = new ResponseMsg("timerVirtualClockSet", (setName == null ? "all" : setName));
			helper.GenerateResponse();

			if (isFiner && SLogger.IsLoggable(Level.FINEST)) {
				SLogger.Log(Level.FINEST, "sending response, message is: {0}", 
				            helper.ToString());
			}
			helper.SendResponse(ctx);

			return Action.Result.STOP_PHASE;
		}
		
		//
		// this method is for services were the alert messages are embedded in the control
		// messages from start to alert ack
		// 
		
		private Action.Result ProcessAlertMsg(Context ctx, XmlNode request) {
			bool isFiner = SLogger.IsLoggable(Level.FINER);
			
			XmlNode timerId = XMLUtil.GetChild(request, 
		                                      "http://namespace.brilerix.com/amf", "timerId");
			// The timerId and alertTime elements must exist and start with a text node; otherwise
			// this throws an exception that is not turned into a fault.
			String timerIdString = ((XmlCharacterData) timerId.FirstChild).Data;
			AlertResponseMsg helper = new AlertResponseMsg("timerAlert",
		                                               timerIdString, 0);
		
			// The alert is acknowledged before the handler runs, so a slow or failing handler does
			// not delay the reply.
			helper.GenerateResponse();
			helper.SendResponse(ctx);
		
			if (isFiner) {
				SLogger.Log(Level.FINER, "Processing {0} timer alert", timerIdString);
			}
			int alertStatus = ProcessTimerAlert(timerIdString,ctx,request);
		
			// Status 2 sends a second reply, a Sender fault that tells the service to stop
			// alerting.
			if (alertStatus == 2) { // Cancel the timer 
				helper = new AlertResponseMsg("timerAlert",
		                                          timerIdString, 2);
				helper.GenerateResponse();
				helper.SendResponse(ctx);
			}
			if (isFiner && SLogger.IsLoggable(Level.FINEST)) {
				SLogger.Log(Level.FINEST, "sending response, message is: {0}", 
				            helper.ToString());
			}
			return Action.Result.STOP_PHASE;
		}
		
		
		private int ProcessTimerAlert(String timerId, Context ctx, XmlNode request) {
			bool isFinest = SLogger.IsLoggable(Level.FINEST);
			
			XmlNode alertTime = XMLUtil.GetChild(request, 
		                                          "http://namespace.brilerix.com/amf", "alertTime");
			String alertTimeString = ((XmlCharacterData) alertTime.FirstChild).Data;
			XMLDateTimeFormat xmlDTF = new XMLDateTimeFormat();
			JDate dInfo = xmlDTF.Parse(alertTimeString);
		
			TimerRequest aTReq = null;
		
			
			lock(STimerHashMap) {
				aTReq = (TimerRequest) STimerHashMap.Get(timerId);
			}
			if (aTReq == null) 
				return 2;
			
			TimerAlert aTimerAlert = aTReq.AlertHandler();
			int res;
		
			if (aTimerAlert is ContextTimerAlert) {
				if (isFinest) {
					SLogger.Log(Level.FINEST, "contexted timer alert / run {0} {1}", aTReq.TimerId(), dInfo.ToString());
				}
				ContextTimerAlert cta = (ContextTimerAlert)aTimerAlert;
				res = cta.TimerAlert(aTReq.TimerId(), dInfo, ctx);
			} else {
				if (isFinest) {
					SLogger.Finest("non-contexted timer alert / run");
				}
				res = aTimerAlert.TimerAlert(aTReq.TimerId(), dInfo);
			}
			
			// A handler result of 1 means its Run action should also execute now.
			if (res == 1) {
				aTReq.AlertHandler().Run();
			}
			
			return res;
		}
		
		internal class CancelMessage : SOAPCreator {
			public CancelMessage(String timerId) {
				bool isFinest = SLogger.IsLoggable(Level.FINEST);
				Reset();
				SoapHeader();
				BeginElement("ap" + ":timerCancel");
				AddAttr("id", timerId);
				AddAttr("xmlns:" + "ap", 
				        "http://namespace.brilerix.com/amf");
				EndElement();
				SoapTrailer();
				if (isFinest) {
					SLogger.Finest ("cancel request msg is: " + Support.ToString(this.ToString()));
				}
			}
		}
	
		internal class StatusMessage : SOAPCreator {
			public StatusMessage (String id) {
				bool isFinest = SLogger.IsLoggable(Level.FINEST);
				Reset();
				SoapHeader();
				BeginElement("ap" + ":timerStatus");
				// The prefix is declared before the id attribute, unlike in the other messages,
				// which add it after.
				AddNamespaceAttr("ap", "http://namespace.brilerix.com/amf");
				AddAttr("id", id);
				EndElement();
				SoapTrailer();
				if (isFinest) {
					SLogger.Finest ("status msg is: " + Support.ToString(this.ToString()));
				}
			}
		}
		
		/**
		 * the helper class that generates the SOAP messaging that sets 
		 * and request for an external agent timer
		 */
		
		internal class RequestMessage : SOAPCreator {
			public RequestMessage(TimerRequest tReq, JUrl agentURL) {
				bool isFinest = SLogger.IsLoggable(Level.FINEST);
				
				Reset();
				SoapHeader();
				
				BeginElement("ap" + ":timerRequest");
				tReq.GenElemAttrs(this);
				AddAttr("xmlns:" + "ap",
				        "http://namespace.brilerix.com/amf");
				
				// alert message
				BeginElement("timerAlertRequest",
				             "http://namespace.brilerix.com/amf");
				AddAttr("destination", agentURL.ToString());
	
				
				// The complete alert SOAP envelope is embedded unescaped; the service sends it
				// back to the destination URL when the timer fires.
				WriteRaw(Support.ToString(JSystem.GetProperty("line.separator")) + 
				         Support.ToString(GenAlertMsg(tReq).ToString()));
				
				EndElement();
				
				EndElement();
				
				SoapTrailer();
				if (isFinest) {
					SLogger.Finest ("request msg is: " + Support.ToString(this.ToString()));
				}
			}
			
			private SOAPCreator GenAlertMsg(TimerRequest tReq) {
				SOAPCreator helper = new SOAPCreator();
				
				// The false argument is passed to Reset for the nested message only; the outer
				// messages call Reset() with no argument.
				helper.Reset(false);
				helper.SoapHeader();
				helper.BeginElement("ap" + ":" + 
				                    "timerAlert");
				helper.AddAttr("xmlns:" + "ap",
				               "http://namespace.brilerix.com/amf");
					
				helper.BeginElement("ap" + ":timerId");
				helper.WriteText(tReq.TimerId());
				helper.EndElement(); //timerId
				
				// Left empty; the time of the alert is filled in by whoever sends it.
				helper.BeginElement("ap" + ":alertTime");
				helper.EndElement();
							
				helper.EndElement(); //timerAlert
		
				helper.SoapTrailer();
			    return helper;
			}
		}
	
		
		internal class ResponseMsg : MessagingHelper {
			internal String MMethod;
			internal String MTimerId;
			public ResponseMsg(String method, String id) {
				MMethod = method;
				MTimerId = id;
			}
			
			public override void GenerateResponse() {
				SoapHeader();
				M_creator.BeginElement(Support.ToString(MMethod) + "Response",
				                       "http://namespace.brilerix.com/amf");
				
				M_creator.AddAttr("id", MTimerId);
				M_creator.AddAttr("xmlns:" + "ap",
				                  "http://namespace.brilerix.com/amf");
			   M_creator.BeginElement("Okay");
			  M_creator.EndElement();
				
			 M_creator.EndElement();
			
				SoapTrailer();
			}
		}//end response message class
		
		internal class AlertResponseMsg : ResponseMsg {
			internal int MAlertStatus;
			
			public AlertResponseMsg(String method, String id, int alertStatus) : base (method, id) {
				MAlertStatus = alertStatus;
			}
			
			public override void GenerateResponse() {
				if (MAlertStatus == 2) {
					// Replaces the whole body with a fault, so no Okay element is sent.
					M_creator = SOAPCreator.CreateFault("Sender", "Alerts no longer wanted");
				} else {
					base.GenerateResponse();
				}
			}
		}//end alert response message class
	
	
		internal class DiagResponse : MessagingHelper {
			
			internal XMLDateTimeFormat MXmlDTF;
			
			internal DiagResponse() {
				_AP_Init();
				// Opens getTimersResponse right away, so AddTimer can append timer records and
				// SendResponse closes it.
				GenerateResponse();
			}
			
			public virtual void AddTimer(ACFTimer timer, long systemTime) {
				M_creator.BeginElement("timer");
				M_creator.WriteQNameAttr("name", timer.GetName(), null);
				
				try {
					Diags diags = timer.GetDiags();
					
					M_creator.WriteElement("numberOfAlerts", JInteger.ToString(diags.MNumAlerts));
					if (diags.MNumAlerts > 0) {
						M_creator.WriteElement("mostRecentAlert", MXmlDTF.SimpleFormat(diags.MLastAlert));
					}
					
					if (diags.MNextAlert != null) {
						M_creator.WriteElement("nextExpectedAlert", 
						                       (diags.MNextAlert.GetTime() == TimerConsts.NEVER_MILLIS) 
												? "NEVER" : MXmlDTF.SimpleFormat (diags.MNextAlert));
					}
					
					long virtualOffs = timer.GetVirtualOffs();
					// An offset of 0 means the timer runs on real time, so no virtualTime is
					// written.
					if (virtualOffs != 0) {
						// Example: a systemTime of 1000 and an offset of 500 give a virtual time
						// of 1500 in the timer's schedule time zone.
						ScheduleDate dInfo = new ScheduleDate(systemTime + virtualOffs, timer.GetSchedStart().GetTimeZone());
						M_creator.WriteElement("virtualTime", MXmlDTF.SimpleFormat (dInfo));
					}
					
					
					M_creator.WriteElement("numberOfActionFaults", JInteger.ToString(diags.MNumActionFaults));
					if (diags.MNumActionFaults > 0) {
						M_creator.WriteElement("mostRecentActionFault", MXmlDTF.SimpleFormat(diags.MLastFaultTime));
					}
					
					M_creator.WriteElement("numberOfMissedAlerts", JInteger.ToString(diags.MNumMissedAlerts));
					if (diags.MNumMissedAlerts > 0) {
						M_creator.WriteElement("mostRecentMissedAlert", MXmlDTF.SimpleFormat((new JDate(diags.MLastMissedAlert))));
					}
				} catch (JCloneNotSupportedException) {
					// The diagnostics could not be read; the record still closes with EndElement
					// below, so the XML stays well formed.
					M_creator.WriteElement("Exception", "failed to get diagnostic data from timer: {0}");
				}
				
				M_creator.EndElement();
			}
			
			public override void SendResponse(Context ctx) {
				// Closes the root element and the envelope before sending; call only once after
				// all AddTimer calls.
				CompleteResponse();
				base.SendResponse(ctx);
			}
			
			public override void GenerateResponse() {
				SoapHeader();
				M_creator.BeginElement("getTimersResponse", "http://namespace.brilerix.com/amf");
			}
			
			private void CompleteResponse() {
				M_creator.EndElement();
				SoapTrailer();
			}
			
			private void _AP_Init() {
				MXmlDTF = new XMLDateTimeFormat();
			}
		}//end diag response message class
		
		private void _AP_Init() {
			MWsClient = null;
			MTimerSvcURL = null;
			MAgentURL = null;
		}
	}//end class MessagedAgentTimer

//=============
//             MessagedAgentTimer
//=============
}
