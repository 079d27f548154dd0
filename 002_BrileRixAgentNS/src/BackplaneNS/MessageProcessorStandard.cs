/*
 * Processes one SOAP message exchange for an agent backplane. ProcessRequest matches the request
 * to a configured operation, builds a ContextStandard and runs the input-phase actions, then
 * returns a MessageProcessorState that says whether the message is DONE, must be forwarded, or
 * needs a response. A later ProcessResponse loads the reply into that same context, and
 * ProcessInternalResponse runs the output or fault phase and then the finish phase. Actions run
 * through ProcessPhaseActions and the static ProcessActions overloads, which RunNestedActions also
 * reuses for called action lists. Static instruments created by Initialize are shared by all
 * instances and updated only for managed messages, while instance fields carry the context from
 * ProcessRequest to ProcessResponse and ReportEndTime.
 */
using System.Xml;

using BrileRix.Framework;
using BrileRix.Framework.Lang;
using BrileRix.Framework.Text;
using BrileRix.Framework.Util;

using BrileRix.Logging;
using BrileRix.Instruments;
using BrileRix.Wsutility.Messaging;
using BrileRix.Wsutility.Messaging.Service;
using BrileRix.Wsutility.Messaging.Messages;

using BrileRix.Xmlaccess;
using BrileRix.Xmlaccess.Intrinsics;
using BrileRix.Xmlaccess.Soap;

using System;
using System.Threading;
using System.Diagnostics;


namespace BrileRix.AgentNS.BackplaneNS
{

public class MessageProcessorStandard : MessageProcessorImpl
{

	/***************************************** Instruments *****************/
	private const String RESPONSE_TIME_NAME = "ap:ResponseTime";
	private const String RESPONSE_TIME_DESC = "Average response time";
	
	private const String MESSAGE_COUNT_NAME    = "ap:MessageCount";
	private const String MESSAGE_COUNT_DESC    = "Number of messages";
	
	private const String RESPONSE_COUNT_NAME    = "ap:ResponseCount";
	private const String RESPONSE_COUNT_DESC    = "Number of responses";

	/// <summary>
	/// Namespace under which Initialize and AddComputedInstruments register every instrument.
	/// </summary>
	private const String MEASURE_NS = "http://namespace.brilerix.com/amf";


  private static readonly String CLASS_NAME = "com.brilerix.agent.backplane" + ".MessageProcessorStandard";
  /// <summary>
  /// MsgLogger traces whole messages and states; ActionLogger is handed to the action loops only
  /// when M_actionLog is set, so per-action FINEST lines appear only when that logger allows FINE.
  /// </summary>
  private static Logger MsgLogger = Logger.GetLogger("com.brilerix.agent.backplane" + ".MessageProcessing");
  private static Logger ActionLogger = Logger.GetLogger("com.brilerix.agent.backplane" + ".Actions");
  private static readonly BrileRix.Util.Text.TextManager TxtMgr = Package.Errors;
  
  /// <summary>
  /// These stay null unless Initialize ran at level 3 and found the monitoring facility; the
  /// Increment and ComputeResponseTime helpers check for null, so in that case counting is simply
  /// skipped.
  /// </summary>
  private static  Average ResponseTime;
  private static  Counter MessageCount;
  private static  Counter ResponseCount;
  
  /// <summary>
  /// Static, but each constructor re-reads it, so the most recently constructed processor decides
  /// action logging for every instance.
  /// </summary>
  private static bool M_actionLog = ActionLogger.IsLoggable(Level.FINE);

  internal StandardBackplane M_backplane;
  internal StandardMessagingSystem M_msgsys;
  internal ProtocolGroupList M_groupList;
  internal Protocol M_protocol;
  internal BrileRix.Wsutility.Messaging.Service.MessageListener M_listener;
  internal string M_path;
  internal Operation M_op;
  internal ContextStandard M_ctx;
  internal AgentConfigStandard M_config;
  internal ContextStandard.OpInfoDoc M_opinfoDoc;
  /// <summary>
  /// Set from the constructor's log argument; it gates the message-level tracing and LogState calls
  /// below.
  /// </summary>
  internal bool M_msgLog;
  /// <summary>
  /// Becomes true only for a matched non-core operation whose web service has management enabled;
  /// it gates the message count, response count and response time.
  /// </summary>
  internal bool M_managed = false;
  internal bool M_proxying;
  /// <summary>
  /// -1 means the finish-phase response time has not been computed yet; ComputeResponseTime() then
  /// falls back to end time minus request start time.
  /// </summary>
  internal long M_responseTimeMS = -1L;


  internal MessageProcessorStandard(StandardMessagingSystem msgsys,
				StandardBackplane backplane,
				BrileRix.Wsutility.Messaging.Service.MessageListener listener,
				string path,
				AgentConfigStandard config,
                ProtocolGroupList groupList,
				bool log
				)
  {
      this.M_backplane = backplane;
      this.M_msgsys = msgsys;
      this.M_groupList = groupList;
      this.M_listener = listener;
      this.M_path = path;
      this.M_config = config;
      this.M_msgLog = log;

      M_actionLog = ActionLogger.IsLoggable(Level.FINE);
      // Proxying holds only for a PROXY backplane whose listener is not a NoProxyMessageListener,
      // so a proxy agent can still handle some listeners as a non-proxy.
      M_proxying =
          AgentType.PROXY == M_backplane.GetAgentType()
          && !(M_listener is NoProxyMessageListener);
  }
  


  /// <summary>
  /// Creates and registers the shared instruments, but only when level is 3 and the facility
  /// exists; the facility is cast to InstrumentHolder, so a facility of another type would throw
  /// here. Calling it again replaces the static instruments with new ones.
  /// </summary>
  internal static void Initialize(StandardBackplane bp, int level)
  {

    if (level == 3) {
      Facility fac = bp.GetFacility("com.brilerix.monitoring");
      if (fac != null)  {
         InstrumentHolder holder = (InstrumentHolder)fac;
		 ResponseCount = new Counter(RESPONSE_COUNT_NAME,RESPONSE_COUNT_DESC);
		 MessageCount  = new Counter(MESSAGE_COUNT_NAME,MESSAGE_COUNT_DESC);
		 ResponseTime  = new Average(RESPONSE_TIME_NAME,RESPONSE_TIME_DESC);
		 
		 holder.AddInstrument((Instrument)MessageCount,MEASURE_NS,true);
		 holder.AddInstrument((Instrument)ResponseCount,MEASURE_NS,true);
		 holder.AddInstrument((Instrument)ResponseTime,MEASURE_NS,true);

         AddComputedInstruments(holder);
      }
    }
  }

  ///**
  // * A Backplane calls this to process a request.  The processor
  // * should build the Context it will use and do any immediate
  // * processing that is required.
  // */
  //
  public override MessageProcessorState ProcessRequest(ListenerRequestMessage request,ListenerResponseMessage response)
  {
    
    // Both the per-processor flag and the logger level must allow it before the request is
    // formatted, so the formatting cost is paid only when the dump is written.
    if (M_msgLog && MsgLogger.IsLoggable(Level.FINEST)) {
        MsgLogger.Log(Level.FINEST, "****** Request before processRequest *****\n "
                      + Support.ToString(MessageFormatter.Format(request))
                      + "\n*********************");
    }
    base.ProcessRequest(request,response);

    // A null result means no configured operation matched this request.
    M_op = M_groupList.GetOperationFor(M_config, this, request,M_msgLog);
    
    // If the operation is one-way, and this is a transitively-proxying agent,
    // it is responsibility forward the request here without waiting for a response, even though
    // the request is not ours. The protocol layer will do this for us, based on the 
    // m_oneWay flag
    
    if (M_op != null &&  M_op.IsOneWay()) {
    	if (M_msgLog) {
            MsgLogger.Log(Level.FINEST,"Setting response to one-way.");
    	} 
        // The one-way mark is set before any early return, so even a forwarded or declined one-way
        // message gets no awaited response.
        response.SetOneWay();
    }
    
    if(M_op != null) {
      // Each matched managed request bumps the message count once; core operations and services
      // with management off are never counted.
      if(!M_op.IsCore() && M_op.GetWebService().IsManagementEnabled()) {
        M_managed = true;
        IncrementMessageCount();
      }	
      if (M_msgLog) {
         MsgLogger.Log(Level.FINEST,"Found operation {0} for {1}.",M_op.GetFullACFName(),M_path);
      }
    }


    // If we can't match this message with any operation in our configuration,
    // and we're a proxy agent, then we should just forward the request and
    // let the real agent at the endpoint URL try to match it. So, we never
    // generate any filter or notice actions at all during this message's
    // processing.
    
	// If we can't match this message with any operation in our configuration,
    // and we're not a proxy agent, then we assume that we should decline the
    // message.
    if (M_op == null  || M_op.GetActionStatus() == 0)  {
        if (M_proxying) {
            M_state = MessageProcessorState.DONE;
            XmlDocument doc;
            XmlElement envTag, bodyTag;
                DocumentInstance fault;
            // With no operation, the fault is a fresh SOAP envelope and body that the group list
            // fills in for this request; with an operation that lacks actions, a
            // Server.IllegalState fault names that operation.
            if (M_op == null) {
                doc = DocumentInstanceFactory.NewDocument();
                envTag = SOAP.CreateEnvelope(doc);
                bodyTag = SOAP.CreateBody(envTag);
                M_groupList.AddFaultTo(M_config, bodyTag, request);
                fault = DocumentInstanceFactory.Create(doc,false);
            } else {
                fault = XMLUtil.BuildFault("Server.IllegalState",
                                         "The proxy agent is missing the forwarding action for the operation "
                                         + Support.ToString(M_op.GetFullACFName()),null,(string) null);
            }
            SetResponseToFault(fault);
            MsgLogger.Log(Level.SEVERE,
                          "Fault generated trying to find operation for message {0}:\n{1}",
                          this.M_request.ToString(), StringSupport.CreateString(fault.GetSource()));
            // M_ctx is still null on this path, which is why ReportEndTime checks M_ctx before
            // saving a snapshot.
            return M_state;
        } else {
            if (M_op == null) {
                if (M_msgLog) {
                    MsgLogger.Log(Level.FINEST, "Couldn''t find operation for {0}", this.M_request.ToString());
                    // For a non-proxy, the same fault body as the proxy branch is built only to be
                    // logged to the match logger at FINE; nothing is sent back.
                    if (OperationTable.MatchLogger.IsLoggable(Level.FINE)) {
                        XmlDocument doc = DocumentInstanceFactory.NewDocument();
                        XmlElement envTag, bodyTag;
                        envTag = SOAP.CreateEnvelope(doc);
                        bodyTag = SOAP.CreateBody(envTag);
                        M_groupList.AddFaultTo(M_config, bodyTag, request);
                        DocumentInstance doc2 = DocumentInstanceFactory.Create(doc,false);
                        OperationTable.MatchLogger.Log(Level.FINE, StringSupport.CreateString(doc2.GetSource()));
                    }
                }
            }
            M_state = MessageProcessorState.MUST_FORWARD;
            return M_state;
        }
    }
    
    // "m_ctx" is created here from the m_config, because at least a "matched operation"
    // is guaranteed.
    
    M_ctx = new ContextStandard(M_config,1,request,response);
    // Records the request start time in the op info document; SetFinishPhaseInfo later uses it to
    // produce M_responseTimeMS.
    M_opinfoDoc = M_ctx.CreateOpInfo(M_op,request.GetStartTimeMillis());
    
    UserWebService webservice = M_op.GetWebService();

    if (webservice != null) {
      // ProcessActions reads this flag and skips every action that does not report
      // RunIfWSDisabled.
      M_ctx.SetManagementDisabled(!webservice.IsManagementEnabled());
    } 
    
    M_protocol = webservice != null ? webservice.GetProtocol() : null;
    
    // When building a context we may find that we don't have a complete configuration
    // (a non-core Action Configuration that the core one refers to can't be found with the
    // configuration request), or we could get an exception during context building, e.g. while
    // building XML documents.
    try {
        // A MessageException while loading the request is ignored, and processing continues with
        // whatever the context holds.
        RequestToContext(M_ctx);
    } catch(MessageException exc) { }
    
    // If we don't have a complete configuration, pass the mesage along unmolested.
    if (!M_config.IsFullyConfigured()  && !M_op.M_runWithoutConfig) {  
        M_backplane.TryToConfig(M_ctx);
        M_state = MessageProcessorState.DONE;
        UpdateResponse();  // so we don't get erroneous message logging downstream
        if (M_msgLog) {
            LogState("after backplane.tryToConfig");
        }
        return M_state;
    }
                    
    try {
        // ThreadAbortException is rethrown so that an abort is not turned into a fault; any other
        // exception becomes a Server.UnexpectedException fault, but only if no response document
        // has been built yet.
        M_config.BuildContext(M_ctx,M_msgLog);
    } catch(System.Threading.ThreadAbortException exc) {
    	Exception my = exc;
    	Exception thr = exc;
    	if (thr == my) {
    		throw ;
    	} else {
    		throw thr;
    	}
    } catch(Exception exc) {
        DocumentInstance responseDoc = M_ctx.Get("response");
        if (responseDoc == null) {
            String msg = "Unexpected exception \"" + Support.ToString(exc) + "\" while building context documents.";
            MsgLogger.Log(Level.SEVERE, msg, exc);
            M_ctx.SetProcessingFault(null, "Server.UnexpectedException", exc, msg, null);
        }
        M_state = MessageProcessorState.DONE;
        UpdateResponse();  // so we don't get erroneous message logging downstream
        if (M_msgLog) {
            LogState("after exception building context");
        }
        return M_state;
    }
    
    // Create the context action history, if necessary. We must delay until just before
    // we invoke the input actions, since the XML doucments for
    // context request and response must be built by Config.buildContext().
    // Creating it earlier results in the wrong fields being displayed in the TIP.
    if (M_config.DoActionHistory) {
        M_ctx.CreateActionHistory(M_ctx, M_op);
    }
    
    // Get the action for the input phase and execute it. 
    
    
    
    IJCollection phaseActions = M_op.GetPhaseActions(Phase.INPUT);
    
    // With no input actions the request is refreshed from the context and a response is always
    // awaited, whatever the operation's output status.
    if (phaseActions == null) {
        // Proxying agent
        if (M_msgLog) {
            MsgLogger.Log(Level.FINEST, "No input actions for operation {0}", M_op.GetFullACFName());
        }
        UpdateRequest();
        M_state = MessageProcessorState.NEED_RESPONSE;
        if (M_msgLog) {
            LogState("after no input actions");
        }
        return M_state;
    }
    
    // The branches below are checked in order. A fault finishes the message. CONTINUE_PHASE on a
    // proxy throws. A one-way operation then finishes on STOP_PHASE or CONTINUE_PHASE. A
    // STOP_PHASE (pivot) builds the response locally. A CONTINUE_PHASE forwards the request.
    Action.Result result = ProcessPhaseActions(M_ctx, phaseActions, M_actionLog ? ActionLogger : null);
    
    if (result == Action.Result.PROCESSING_FAULT) {
        if (M_actionLog) {
            MsgLogger.Log(Level.FINEST, "Processing fault while processing input actions for {0}", M_op.GetFullACFName());
        }

        SetProcessingDone();
        
    } else if (result == Action.Result.CONTINUE_PHASE && M_proxying) {
        throw new InvalidOperationException("Proxy agent did not have explicit forward for operation {0}" + Support.ToString(M_op.GetFullACFName()));
    } else if (M_op.IsOneWay()) {
        if (M_msgLog) {
            MsgLogger.Log(Level.FINEST, "Done with one-way operation {0}", M_op.GetFullACFName());
        }
        SetProcessingDone();        
    } else if (result == Action.Result.STOP_PHASE) {
        
       
        try {
            // A pivot turns the context into the response; the output or fault phase and the
            // finish phase then run here, with no remote reply.
            ContextToResponse(M_ctx);
        } catch(MessageException exc) {
            
            Exception my = exc;
            // The MessageException is replaced by a SystemException that carries its text, so the
            // caller sees a generic failure.
            Exception thr = new System.SystemException("Couldn't set response from context : " + Support.ToString(exc));
            if (thr == my) {
                throw ;
            } else {
                throw thr;
            }
        }
        ProcessInternalResponse();
        SetProcessingDone();
    } else if (result == Action.Result.CONTINUE_PHASE){
        UpdateRequest();
        // The same rule as SetResponseState: wait for a response only when the operation has
        // output and is not one-way, otherwise forward without waiting.
        if (M_op.GetActionStatus() == Operation.OP_HASOUTPUT && ! M_op.IsOneWay()) {
            M_state = MessageProcessorState.NEED_RESPONSE;
        } else {
            M_state = MessageProcessorState.MUST_FORWARD;
        }
    } else {
        throw new System.InvalidOperationException("Unknown Action Result " + Support.ToString(result));
    }
    if (M_msgLog) {
        LogState("done in processRequest");
    }
    return M_state;
}
  
/// <summary>
/// Writes the state at FINE; at FINEST it also dumps the request, plus the response once the state
/// is DONE, because earlier states have no final response yet.
/// </summary>
private void LogState(String where) {
    MsgLogger.Log(Level.FINE, "MessageProcessorState at " + Support.ToString(where) + " : " + Support.ToString(M_state));
    
    if (MsgLogger.IsLoggable(Level.FINEST)) {
        MsgLogger.Log(Level.FINEST, "****** Request *****\n "
                      + Support.ToString(MessageFormatter.Format(M_request))
                      + "\n*********************");
        if (M_state == MessageProcessorState.DONE) {
            MsgLogger.Log(Level.FINEST, "****** Response *****\n "
                          + Support.ToString(MessageFormatter.Format(M_response))
                          + "\n*********************");
        }
    }
}

/// <summary>
/// Same as LogState, but dumps only the response; ProcessResponse uses it around reply handling.
/// </summary>
private void LogResponse(String where) {
    MsgLogger.Log(Level.FINE, "MessageProcessorState at " + Support.ToString(where) + " : " + Support.ToString(M_state));
    if (MsgLogger.IsLoggable(Level.FINEST)) {
        MsgLogger.Log(Level.FINEST, "****** Response *****\n "
                      + Support.ToString(MessageFormatter.Format(M_response))
                      + "\n*********************");
    }
}

/// <summary>
/// Relies on M_ctx, M_op, M_protocol and M_opinfoDoc set by a ProcessRequest that reached action
/// processing; a message that ended early has no context to load the reply into.
/// </summary>
public override MessageProcessorState ProcessResponse(SenderResponseMessage response)
  {

LogResponse("start of processResponse");
    base.ProcessResponse(response);
    
    
		M_ctx.SetResponseMessage(response);
	    try {
    		// A failure to turn the reply into context documents is rethrown as a SystemException,
    		// so the output phases do not run on a half-loaded context.
    		ResponseToContext(M_ctx);
    	}catch(MessageException exc) {
    	
    		Exception my = exc;
    		Exception thr = new System.SystemException("Couldn't set context from response : " + Support.ToString(exc));
    		if (thr == my) {
    			throw ;
    		} else {
				throw thr;
			}
    	}
    		
        ProcessInternalResponse();
        SetProcessingDone();
LogResponse("end of processResponse");
    return M_state;
  }

// Something has decided that the message is done. We need to make sure
// all the values are updated.

public override MessageProcessorState ReportEndTime(long endTime) {
    base.ReportEndTime(endTime);
	if (M_managed)  {
	  IncrementResponseCount();
      if (M_ctx != null && M_msgsys.SavingContextSnapshots) {
          M_msgsys.SaveSnapshot(M_ctx);
      }
	  ComputeResponseTime(endTime);
	}
    M_state = MessageProcessorState.DONE;
    return M_state;
}

/// <summary>
/// The protocol decides from the context whether this is an output or a fault response. That choice
/// picks the phase actions and the fault flag passed to SetFinishPhaseInfo. Results from the output
/// or fault phase are ignored, so the finish phase runs even after a pivot or fault there.
/// </summary>
public virtual void ProcessInternalResponse() {
	bool fault = false;
	if (M_managed)  {
	   IncrementResponseCount();
	}
	IJCollection phaseActions;
    // Handle output or fault phases if they are configured.
    if (M_protocol.GetResponsePhase(M_ctx) == Protocol.RESP_OUTPUT) {
    	phaseActions = M_op.GetPhaseActions(Phase.OUTPUT); 
    }  else {
    	fault = true;
    	phaseActions = M_op.GetPhaseActions(Phase.FAULT); 
    }

    if(phaseActions != null)
        ProcessPhaseActions(M_ctx, phaseActions,(M_actionLog) ? ActionLogger : null);
    
    
    //
    // Set the finish phase variables.
    //
    M_responseTimeMS =  M_opinfoDoc.SetFinishPhaseInfo(M_response.GetEndTimeMillis(), fault);

	 phaseActions = M_op.GetPhaseActions(Phase.FINISH);
    if (phaseActions  != null) {
        ProcessPhaseActions(M_ctx, phaseActions, (M_actionLog) ? ActionLogger : null);
    }
}

/// <summary>
/// Runs every phase entry and, within it, every configuration's actions in order, stopping at the
/// first result other than CONTINUE_PHASE and returning it. An empty collection yields
/// CONTINUE_PHASE.
/// </summary>
internal virtual Action.Result ProcessPhaseActions(ContextStandard ctx,
			                            IJCollection phaseActions,
			                            Logger localLogger)
{
    ContextStandard.ActionHistoryDocument actionHistory = ctx.GetActionHistory();
    bool history = false;
    if (actionHistory != null) {
        history = true;
    }
    
    
    for(IJIterator phases = phaseActions.Iterator(); 
					phases.HasNext();) {
    	    ProcessingPhaseActions actions =
                (ProcessingPhaseActions)phases.Next();
			ctx.SetProcessingPhase(actions);
			// Each phase entry gets its own variable scope, named like "INPUT.main of
			// Orders.Place" from phase, subphase, service and operation names.
			String scopeName = JMessageFormat.Format("{0}.{1} of {2}.{3}",
			                       new object[] {
			                       actions.GetPhase(),
			                       actions.GetSubphaseName(),
			                       ctx.GetOpInfo().GetWebServiceName(),
			                       ctx.GetOpInfo().GetOperationName() });

			ctx.GetScopeManager().CreateScope(scopeName);
            if (history) {
                actionHistory.AddActionHistoryPhase(actions);
            }
			for(IJIterator configurations = actions.GetConfigurationActions().Iterator();
			   configurations.HasNext();) {
                ConfigurationActions configActions =
                    (ConfigurationActions)configurations.Next();
                if (history) {
                    actionHistory.AddActionHistoryConfiguration(configActions);
                }
   				ctx.SetCurrentConfigurationName(configActions.GetConfigurationName());
                // Selectors are always checked at this level, and no call is passed, so a Return
                // action here becomes a Server.Config fault.
                Action.Result result = ProcessActions(ctx, configActions.GetActions(),
                                        true, localLogger, actionHistory, null);
                if (result != Action.Result.CONTINUE_PHASE) {
                	return result;
                }
			}
    }
        
        return Action.Result.CONTINUE_PHASE;
}    

/// <summary>
/// Wraps the action loop for called action lists by pushing a scope with the call's name and return
/// variable and binding its arguments as variables. A RETURN_FROM_ACTION_LIST result counts as a
/// normal CONTINUE_PHASE inside a call, but as a configuration fault outside one.
/// </summary>
internal static Action.Result ProcessActions(ContextStandard ctx,
                                      IJCollection actions,
			                            bool checkSelectors,
			                            Logger localLogger,
                                        ContextStandard.ActionHistoryDocument actionHistory,
                                        ActionList.Call call)
{
    VariableScopeManager varMgr = ctx.GetScopeManager();
    if (call != null) {
        varMgr.PushScope(call.GetName(), call.GetReturnVar());
        IJIterator vars = call.GetVariables();
        if (vars != null) {
            while(vars.HasNext()) {
                IJMap_Entry entry = (IJMap_Entry)vars.Next();
                String varName = (String)entry.GetKey();
                XPathObject value = (XPathObject)entry.GetValue();
                varMgr.SetVariable(varName, value);
            }
        }
    }
    
    Action.Result result = ProcessActions(ctx, actions, checkSelectors,
                                          localLogger, actionHistory);
    if (result == Action.Result.RETURN_FROM_ACTION_LIST) {
        if (call == null) {
            return ctx.SetProcessingFault(null, "Server.Config",
                                          null, "Return action executed outside action list",
                                          null);
        } else {
            result = Action.Result.CONTINUE_PHASE;
        }
    } else if (call != null) {
        varMgr.PopScope();
    }
    return result;
}
                            
/// <summary>
/// Core loop. Each action may be skipped when management is disabled, is bracketed by StartAction
/// and EndAction, and is run only if its selector matches. A selector result of 0 means not
/// executed, a negative result means processing fault, and a positive result means dispatch.
/// </summary>
internal static Action.Result ProcessActions(ContextStandard ctx,
                                      IJCollection actions,
			                            bool checkSelectors,
			                            Logger localLogger,
                                        ContextStandard.ActionHistoryDocument actionHistory)
{
    long startNS = 0;
    bool verbose = false;
    if (actionHistory != null) {
        verbose = true;
    }
    
    
    bool isDisabled = ctx.IsManagementDisabled();
    
    IJIterator actionIter = actions.Iterator();
    for(;
    actionIter.HasNext();)
    {
        Action action = (Action)actionIter.Next();
// Check to see if this is a management processing action and management is disabled for
    // this web service. the action will only execute if the flag is set
        if (isDisabled && !action.RunIfWSDisabled()) { continue; }
        
        
        // Only non-internal actions get EXECUTED or NOT EXECUTED history entries, but pivots and
        // faults are recorded for any action whenever history exists.
        bool historyAction = verbose && !action.IsInternal();
        if (verbose) {
            startNS = JSystem.CurrentTimeMillis();
        }
        if (localLogger != null) {
            localLogger.Log(Level.FINEST, "Checking action {0}", action.GetName());
        }
        MessageSelector selector = action.GetSelector();
        
        // Without a selector, or when selectors are not checked, match stays 1 and the action is
        // always dispatched.
        int match = 1;
        ctx.StartAction();
        if(checkSelectors && selector != null) {
            match = selector.Matches(ctx, action);
        }
        if (match != 0) {
            if (localLogger != null) {
                localLogger.Log(Level.FINEST, "About to notify action {0}", action.GetName());
            }
            Action.Result actionResult;
            try {
                if (match < 0) {
                    actionResult = Action.Result.PROCESSING_FAULT;
                } else {
                    actionResult  = action.Dispatch(ctx);
                }			 
                ctx.EndAction();
                // A pivot in a phase that forbids it is only reported, and the loop goes on to the
                // next action instead of returning STOP_PHASE.
                if (actionResult == Action.Result.STOP_PHASE && 
                    !ctx.PhaseAllowsPivot()) {
                	ctx.ReportIllegalPivot(action);
                } else if (actionResult == Action.Result.STOP_PHASE || 
                           actionResult == Action.Result.PROCESSING_FAULT) {
                    if (verbose) {
                        actionHistory.AddActionHistory(ctx, action, startNS,
                                   "CAUSED PIVOT", selector, checkSelectors);
                    }
                    return actionResult;
                } else if (actionResult == Action.Result.RETURN_FROM_ACTION_LIST) {
                    return Action.Result.RETURN_FROM_ACTION_LIST;
                }
            } catch (System.Threading.ThreadAbortException exc) {
    	Exception my = exc;
    	Exception thr = exc;
    	if (thr == my) {
    		throw ;
    	} else {
    		throw thr;
    	}
            } catch (Exception exc) {
                ActionLogger.Log(Level.SEVERE,
                      "Unexpected exception \"{0}\" from action \"{1}\"\n{2}",
                      BrileRix.Util.ObjectUtil.ExcToString(exc),action.GetResolvedName(),
                      BrileRix.Util.StackTrace.GetStackTrace(exc));
                if (verbose) {
		            actionHistory.AddActionHistory(ctx, action, startNS,
					                       "CAUSED FAULT", selector, checkSelectors);
                }
                String msg = "Action " + Support.ToString(action.GetResolvedName())
			               + " threw exception";
			    ctx.SetProcessingFault(action, "Server.UnexpectedException", exc, msg, null);
			    return Action.Result.PROCESSING_FAULT;
            }
			if (historyAction) {
				actionHistory.AddActionHistory(ctx, action, startNS,
							                   "EXECUTED", selector, checkSelectors);
			}
        } else {
			if (historyAction) {
				// For a skipped action, EndAction is called only when history is kept, to close
				// the StartAction before the NOT EXECUTED entry is written.
				ctx.EndAction();
				actionHistory.AddActionHistory(ctx, action, startNS,
							                   "NOT EXECUTED", selector, checkSelectors);
			}
        }
    }
    
		return Action.Result.CONTINUE_PHASE;
}

/// <summary>
/// Entry point for actions that run other actions. The context must be a ContextStandard, or the
/// cast throws. History entries are nested under a new element for the duration, and no action
/// logger is passed.
/// </summary>
internal static Action.Result RunNestedActions(Context iCtx,
                                        bool checkMessageSelectors,
                                        JArrayList actions,
                                        ActionList.Call call)
{
    ContextStandard ctx = (ContextStandard)iCtx;
    
    
    ContextStandard.ActionHistoryDocument history = ctx.GetActionHistory();
    
    Action.Result result;
    
    XmlElement parent = null;
    bool verbose = false;
    
    if (history != null) {
    	parent = history.PushNestedActionHistory();
    	verbose = true;
    } 
    
    result  = ProcessActions(ctx,actions,checkMessageSelectors,null, history, call);

    if (verbose) {
        history.PopNestedActionHistory(parent);
    }
    return result;

}

/// <summary>
/// Example: an operation with OP_HASOUTPUT that is not one-way gives NEED_RESPONSE; a one-way
/// operation, or one without output actions, gives MUST_FORWARD.
/// </summary>
protected internal virtual void SetResponseState()
  {
    if (M_op.GetActionStatus() == Operation.OP_HASOUTPUT && !M_op.IsOneWay()) {
        M_state = MessageProcessorState.NEED_RESPONSE;
    } else {
        M_state = MessageProcessorState.MUST_FORWARD;
    }
  }
  
  
	private void IncrementMessageCount() {
		if (MessageCount != null) {
			MessageCount.Increment();
		}
	}

	private void IncrementResponseCount() {
		if (ResponseCount != null) {
			ResponseCount.Increment();
		}
	}

	/// <summary>
	/// Uses the finish-phase figure when SetFinishPhaseInfo has run; otherwise uses response end
	/// minus request start, such as 1250 minus 1000 giving 250 ms.
	/// </summary>
	virtual internal void ComputeResponseTime() {
		if (M_managed && ResponseTime != null) {
			if (M_responseTimeMS != -1L) {
				ResponseTime.ProcessAmount(M_responseTimeMS);
			} else {
				ComputeResponseTime(M_response.GetEndTimeMillis());
			}
		}
	}
	virtual internal void ComputeResponseTime(long endTime) {
		if (M_managed && ResponseTime != null) {
			ResponseTime.ProcessAmount(endTime - M_request.GetStartTimeMillis());
		}
	}

	/// <summary>
	/// Copies context changes back into the request before forwarding; a MessageException leaves
	/// the request as it was.
	/// </summary>
	virtual internal void UpdateRequest() {
		// May have modified the context
		try {
			ContextToRequest(M_ctx);
		} catch (MessageException exc) { }
	}
	
	/// <summary>
	/// Copies the context into the response; a MessageException is ignored, so callers cannot tell
	/// that the response was not updated.
	/// </summary>
	virtual internal void UpdateResponse() {
		// May have modified the context
		try {
			ContextToResponse(M_ctx);
		} catch (MessageException exc) { }
	}
	
	/// <summary>
	/// The order is snapshot, response time, response update, then DONE; the response time is taken
	/// before the context is written back to the response.
	/// </summary>
	protected internal virtual void SetProcessingDone() {
        if (M_msgsys.SavingContextSnapshots) {
            M_msgsys.SaveSnapshot(M_ctx);
        }

	    ComputeResponseTime();
	    UpdateResponse();
		M_state = MessageProcessorState.DONE;
	}

/*****************************************INSTRUMENTATION***********************************/

private static void AddComputedInstruments(InstrumentHolder holder) {
	  // Registers one computed instrument whose value comes from ComputedFunctionImpl each time it
	  // is read.
	  Computed SineWaveInstrument = new Computed("ap:SineWave","Sine wave",6,null,
	    new MessageProcessorStandard.ComputedFunctionImpl());
	  holder.AddInstrument((Instrument)SineWaveInstrument,MEASURE_NS,true);
  }
  
  internal  class ComputedFunctionImpl : ComputedFunction {
    public virtual double ComputeValue() {
      // makes a new sine wave every minute based on the current time in millis
      double period = 60000.0; //millis
      double amplitude = 100.00;
      double curTime = JSystem.CurrentTimeMillis();
      // The angle makes one full turn every 60000 ms; for example, 75000 ms gives 15000 ms into
      // the period, an angle of pi/2 and a value of 100, and results always stay between -100 and
      // 100.
      double angle =  ((curTime % period) *  Math.PI * 2)/period;
      return Math.Sin(angle)*amplitude;
      
    }
    
    
    
    
  }
  
  



 public override string ToString() {
// doReturn is true only in the DONE state; an unmatched message shows "null-op".
return "SOAPProcessing(doReturn = " + Support.ToString(M_state==MessageProcessorState.DONE)
                         + ", op = " + Support.ToString(
                             M_op == null ? "null-op" : M_op.GetFullACFName())
                         + ")";
}


}
}
