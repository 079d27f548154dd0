/*
 * Configures and runs a monitoring action that checks whether web services respond, and reports
 * each outcome to an instrument. The constructor parses the action's XML in one of two layouts: a
 * legacy one (uri, soapAction, message, responseProcessing, target) or a newer one marked by an
 * availabilityTest child, with target and statusReporting. Configuration produces a PingTest
 * (message or port check) holding a PingTarget, plus a PingInstrument. WsComplete needs to run
 * before Notify so targets can resolve their services and "*" can expand into one target per
 * service. Each Notify then tests every target; each target calls back into the test, which tells
 * the instrument success or failure keyed by target name.
 */
namespace BrileRix.Monitoring {

using System;
using System.Xml;

using BrileRix.Util.Text;
using BrileRix.Framework.Util;
using BrileRix.Framework.Lang;
using BrileRix.Framework;
using BrileRix.DOM;
using BrileRix.Logging;

using BrileRix.Instruments;

using BrileRix.Xmlaccess;
using BrileRix.Xmlaccess.Xml;
using BrileRix.Xmlaccess.Utils;
using BrileRix.Xmlaccess.Digester;
using BrileRix.Xmlaccess.Intrinsics;
using BrileRix.AgentNS;

using BrileRix.Wsutility;
using BrileRix.Wsutility.Wsclient;
using BrileRix.Wsutility.WsClientFacade;

/// <summary>
/// An action that pings a WS target. The ping is made by sending a 
/// message to the target.
/// </summary>
public class PingAction : BrileRix.AgentNS.Action {

    /// <summary>
    /// Key under which the reply, or a fault document, is added to the context, so the
    /// success-condition XPath can read it.
    /// </summary>
    public const String CONTEXT_DOCUMENT_NAME = "pingResponse";

    /// <summary>
    /// Used when statusReporting gives no successValue or failureValue: a success passes 1 and a
    /// failure passes 0 to the instrument method. The legacy layout passes 0 and 1 explicitly
    /// instead.
    /// </summary>
    private const int SUCCESS_DEFAULT = 1;
    private const int FAILURE_DEFAULT = 0;

    static readonly String CLASS_NAME = @"com.brilerix.agent.monitoring" + ".PingAction";

    private static Logger         M_logger = Logger.GetLogger(CLASS_NAME);
    private static TextManager M_errors = Package.Errors;

    /// <summary>
    /// Local names of child elements, matched only in the amf namespace, and of attributes (type,
    /// instrumentName, webServiceName), which are read without a namespace.
    /// </summary>
    private const String AVAIL_TEST = "availabilityTest";
    private const String FAILURE_VAL = "failureValue";
    private const String INST_NAME = "instrumentName";
    private const String MESSAGE = "message";
    private const String PINGPORT = "pingPort";
    private const String RESPONSE_PROC = "responseProcessing";
    private const String SOAPACTION = "soapAction";
    private const String STATUS_REP = "statusReporting";
    private const String SUCCESS_COND = "successCondition";
    private const String SUCCESS_VAL = "successValue";
    private const String TARGET = "target";
    private const String TYPE = "type";
    private const String URI = "uri";
    private const String WSNAME = "webServiceName";

    /// <summary>
    /// Both are set during Configure or its parsers and may stay null when configuration reported
    /// errors.
    /// </summary>
    private PingInstrument M_pingInstrument;
    private PingTest M_pingTest;

    // This is the thing representing the thing that we have 
    // to send it to.
    internal abstract class PingTarget {
    	private PingAction _AP_this;
    	
        internal PingTarget( PingAction _AP_this ) {
			this._AP_this = _AP_this;
        }

        /// <summary>
        /// GetMultiple returns null when the target itself is to be tested, or an array of targets
        /// to test in its place. WsComplete resolves service settings once the agent configuration
        /// is loaded.
        /// </summary>
        public abstract String GetSynopsis();
        public abstract void Send(Context ctx, String message, PingMessageTest theTest, PingInstrument instrument );
        public abstract void PingPort(Context ctx, PingPortTest theTest, PingInstrument instrument);
        public abstract PingTarget[] GetMultiple();
        public abstract void WsComplete(AgentConfig conf);

        public virtual bool IsLocal() {
            return false;
        }
    }

    /// <summary>
    /// Target bound to one WebServiceTarget; a client and HTTP session are fetched from it on every
    /// Send or PingPort.
    /// </summary>
    internal class  PingWSTTarget : PingTarget {  

    	private PingAction _AP_this;
    	
        private WebServiceTarget M_target;

        /// <summary>
        /// Wraps a WebServiceTarget that is already configured; a null target is rejected at once.
        /// </summary>
        internal PingWSTTarget (PingAction _AP_this, WebServiceTarget target) :
            base( _AP_this ) {
			this._AP_this = _AP_this;
			
            if ( target == null ) {
                throw new NullReferenceException("PingWSTTarget sender");
            }

            M_target = target;
        }

        /// <summary>
        /// Used while PingAllWSTarget.WsComplete expands "*", so the agent configuration is already
        /// loaded and the service is configured and completed immediately instead of in a later
        /// WsComplete pass.
        /// </summary>
        internal PingWSTTarget (PingAction _AP_this, AgentConfig conf, WebService ws) : base (_AP_this) {
			this._AP_this = _AP_this;
			
            M_target = new WebServiceTarget();
            M_target.ConfigureService(conf, ws, null, true);
            M_target.WsComplete( conf );
        }

        public override String GetSynopsis() {
            // A dynamic target has no fixed endpoint to describe, so a fixed phrase replaces its
            // synopsis.
            if (M_target.IsDynamic()) {
                return "with dynamic target";
            }
            else {
                return M_target.GetSynopsis();
            }
        }

        public override void WsComplete(AgentConfig conf) {
            M_target.WsComplete( conf );
        }

        /// <summary>
        /// Endpoint and uninitialized-service errors are reported and leave client and session
        /// null, so the test still runs against a fault document and the service name carried by
        /// the exception. Any other WebServiceTargetException is reported as a processing fault and
        /// unwinds to PingAction.Notify, which returns PROCESSING_FAULT.
        /// </summary>
        public override void Send(Context ctx, String message, PingMessageTest theTest, PingInstrument instrument) {

            WebServiceClient client;
            HTTPSession session;

            String wsname = null;
            DocumentInstance response = null;
            try {
                client = M_target.GetWebServiceClient(ctx, _AP_this);
                session = M_target.GetSession(ctx, _AP_this);
            }
            catch (WebServiceTarget.EndpointException e) {
                wsname = e.GetWebServiceName().ToString();
                e.ReportAsError(ctx, _AP_this);
                client = null; session = null;
            }
            catch (WebServiceTarget.UninitializedWSException e) {
                wsname = e.GetWebServiceName().ToString();
                e.ReportAsError(ctx, _AP_this);
                client = null; session = null;
            }
            catch ( WebServiceTarget.WebServiceTargetException e ) {
                e.ReportAsFault( ctx, _AP_this );
                throw new ReturnProcessingFaultException();
            }
            
            if (client == null || session == null) {
                // With no client or session there is nothing to send, so the test receives a fault
                // document built from a SOAPBrokerException with code 6.
                SOAPBrokerException e = new SOAPBrokerException( 6 );
                response = e.ToSoapFaultDocumentInstance();
            }
            else {
                wsname = client.GetTargetName();
                try {
                    WSMessage msg = client.CreateMessage( session );
                    msg.SetContentString( message );
                    WSMessage reply = client.Call( session, msg );
                    // A null reply reaches SendResult as a null document, which is still added to
                    // the context.
                    if ( reply == null ) {
                        response = null;
                    } else {
                        response = reply.GetContentDocumentOrFault();
                    }
                }
                catch (SOAPBrokerException e) {
                    // Broker errors while creating or sending become a fault document, not an
                    // exception, so the outcome is decided by the success condition like any other
                    // reply.
                    response = e.ToSoapFaultDocumentInstance();
                }
            }
            theTest.SendResult( ctx, response, wsname, instrument );
        }

        /// <summary>
        /// Same error handling as Send, but no message is sent: the outcome is IsPortAvailable on
        /// the session. If no client or session could be obtained, false is reported under the name
        /// from the exception.
        /// </summary>
        public override void PingPort(Context ctx, PingPortTest theTest, PingInstrument instrument) {
            WebServiceClient client = null;
            HTTPSession session;
            
            String targetName = null;
            
            try {
                client = M_target.GetWebServiceClient(ctx, _AP_this);
                session = M_target.GetSession(ctx, _AP_this);
            }
            catch (WebServiceTarget.EndpointException e) {
                targetName = e.GetWebServiceName().ToString();
                e.ReportAsError(ctx, _AP_this);
                client = null; session = null;
            }
            catch (WebServiceTarget.UninitializedWSException e) {
                targetName = e.GetWebServiceName().ToString();
                e.ReportAsError(ctx, _AP_this);
                client = null; session = null;
            }
            catch (WebServiceTarget.WebServiceTargetException e) {
                e.ReportAsFault( ctx, _AP_this );
                throw new ReturnProcessingFaultException();
            }

            if (client == null || session == null) {
                theTest.PingResult(ctx, false, targetName, instrument);
            }
            else {
                theTest.PingResult(ctx, client.IsPortAvailable(session), 
                    client.GetTargetName(), instrument);
            }
        }

        /// <summary>
        /// Null tells PingTest.Test to test this target itself.
        /// </summary>
        public override PingTarget[] GetMultiple () {
            return null;
        }
    }

    /// <summary>
    /// Target made during "*" expansion for log-reading, synthetic and embedded services. It never
    /// contacts the service; it reports a fixed result, which that expansion always sets to true,
    /// under the service's full qualified name.
    /// </summary>
    internal class  PingStaticResultTarget : PingTarget {

    	private PingAction _AP_this;
    	
        private String M_targetName;
        private bool M_result;

        public PingStaticResultTarget(PingAction _AP_this, WebService ws, bool staticResult) :
                base( _AP_this ) {
			this._AP_this = _AP_this;
			
            M_targetName = ws.GetQName().GetFullname();
            M_result = staticResult;
        }

        public override String GetSynopsis() { return M_targetName; }

        public override void Send(Context ctx, String message, 
            PingMessageTest theTest, PingInstrument instrument) {

            // Static-result targets come only from "*" expansion and are not contacted, so a
            // message ping records their fixed result as a port test does.
            if (instrument != null) {
                instrument.Notify(M_result, M_targetName);
            }
        }

        public override void PingPort(Context ctx, PingPortTest theTest, 
            PingInstrument instrument) {

            // Goes through the test like a contacted target, so the instrument sees the fixed
            // result keyed by the same name.
            theTest.PingResult(ctx, M_result, M_targetName, instrument);
        }

        public override PingTarget [] GetMultiple () {
            return null;
        }

        /// <summary>
        /// Nothing to resolve; the name and result are fixed at construction.
        /// </summary>
        public override void WsComplete (AgentConfig conf) {
        }
    }

    // Has one or more target WS's in it.
    internal class  PingAllWSTarget: PingTarget {

    	private PingAction _AP_this;
    	
        /// <summary>
        /// Null until WsComplete runs; then holds one target per non-management service in the
        /// agent configuration.
        /// </summary>
        internal PingTarget [] M_targets;

        internal PingAllWSTarget (PingAction _AP_this) : base (_AP_this) {
			this._AP_this = _AP_this;
        }

        public override String GetSynopsis () {
            return "*";
        }

        public override void Send(Context ctx, String message, 
            PingMessageTest theTest, PingInstrument instrument) {

            // Reached only while GetMultiple still returns null, that is, before WsComplete;
            // afterwards PingTest.Test tests the member targets instead.
            throw new InvalidOperationException("PingAction - send called on PingAllWSTarget"); 
        }

        public override void PingPort(Context ctx, PingPortTest theTest, 
            PingInstrument instrument) {
            throw new InvalidOperationException("PingAction - pingPort called on PingAllWSTarget"); 
        }

        /// <summary>
        /// Rebuilds the target list on each call. Example: services A (management), B (synthetic)
        /// and C (proxied) give two targets: a static true result for B and a PingWSTTarget for C,
        /// while A is skipped.
        /// </summary>
        public override void WsComplete (AgentConfig conf) {
            IJCollection ao_s_unfiltered = conf.GetAllWebServices();
            JArrayList pings = new JArrayList();
            IJIterator iter = ao_s_unfiltered.Iterator();
            while (iter.HasNext()) {
                WebService ws = ((WebService)iter.Next());
                if (!ws.IsManagement())
                    switch (ws.GetManagementStyle()) {
                        case WebService_Constants.MGMT_STYLE_LOG_READING:
                        case WebService_Constants.MGMT_STYLE_SYNTHETIC:
                        case WebService_Constants.MGMT_STYLE_EMBEDDED:
                            // These styles get a fixed success without being contacted.
                            pings.Add( new PingStaticResultTarget(_AP_this, ws, true) );
                            break;
                        case WebService_Constants.MGMT_STYLE_REGISTERED:
                        case WebService_Constants.MGMT_STYLE_PROXIED:
                        // Registered, proxied and any unlisted style get a real target, configured
                        // and completed right away.
                        default:
                            pings.Add( new PingWSTTarget( _AP_this, conf, ws) );
                        break;
                    }
            }
            // ToArray fills the pre-sized array, giving a typed PingTarget array in list order.
            M_targets = new PingTarget[pings.Size()];
            M_targets = (PingTarget []) pings.ToArray( M_targets );
        }

        public override PingTarget [] GetMultiple () {
            return M_targets;
        }
    }

    /// <summary>
    /// Test that sends the configured message and decides success by evaluating an XPath condition
    /// against the reply.
    /// </summary>
    internal class  PingMessageTest : PingTest {

    	private PingAction _AP_this;
    	
        private String M_message;

        private XPathExpression M_successCondition;

        internal PingMessageTest (PingAction _AP_this, String message, XPathExpression successCond) : base (_AP_this) {
			this._AP_this = _AP_this;
			
            M_message = message;
            M_successCondition = successCond;
        }

        public override void DoTest (Context ctx, PingTarget target, PingInstrument instrument) {
        	
            // The target does the sending and calls back SendResult with the reply, letting one
            // test work with every target kind.
            target.Send(ctx, M_message, this, instrument);
        }

        /// <summary>
        /// The reply is put in the context before the condition is evaluated, since the condition
        /// reads it by name. Without a condition, available stays false, so every message ping
        /// records a failure. An XSLT error while evaluating is recorded as a processing fault and
        /// unwinds the action.
        /// </summary>
        public virtual void SendResult(Context ctx, DocumentInstance output, String targetName, 
            PingInstrument instrument) {

                ctx.Add(CONTEXT_DOCUMENT_NAME, output);

                bool available = false;
                if ( M_successCondition != null ) {
                    try {
                        available = ctx.Evaluate( M_successCondition ).AsBoolean();
                    }
                    catch ( System.Xml.Xsl.XsltException e ) {
                        ctx.SetProcessingFault( _AP_this, "Server.UnexpectedError", e, 
                            M_errors.GetText("err-processing-succCond0"), null );
                        throw new ReturnProcessingFaultException();
                    }
                }
            if (instrument != null) {
                instrument.Notify(available, targetName);
            }
        }
    }

    /// <summary>
    /// Test that only checks whether the target's port is reachable, with no message exchange.
    /// </summary>
    internal class  PingPortTest: PingTest {	

    	private PingAction _AP_this;
    	
        internal PingPortTest (PingAction _AP_this) : base (_AP_this) {
			this._AP_this = _AP_this;
        }

        public override void DoTest(Context ctx, PingTarget target, 
            PingInstrument instrument) {

                // The target performs the check and reports back through PingResult.
                target.PingPort(ctx, this, instrument);
        }


        /// <summary>
        /// Forwards the outcome unchanged; without an instrument the result is dropped.
        /// </summary>
        public virtual void PingResult(Context ctx, bool result, String targetName, 
            PingInstrument instrument) {

            if (instrument != null) {
                instrument.Notify(result, targetName);
            }
        }
    }

    /// <summary>
    /// Base of the two tests: holds the configured target and runs DoTest on it or on each target
    /// it expands to.
    /// </summary>
    internal abstract class  PingTest  {	

    	private PingAction _AP_this;
    	
        PingTarget M_target;

        /// <summary>
        /// Empty text when no target has been set, for instance after configuration errors.
        /// </summary>
        public virtual String GetSynopsis () { 
            if ( M_target == null ) {
                return "";
            }
            return M_target.GetSynopsis();
        }

        public abstract void DoTest( Context ctx, PingTarget target, PingInstrument instrument );

        public virtual void SetTarget (AgentConfig conf, PingTarget target) {
            M_target = target;
        }            

        /// <summary>
        /// Requires SetTarget to have been called. A null from GetMultiple means one test of the
        /// target itself; otherwise each member is tested in array order, and an empty array tests
        /// nothing and notifies no instrument.
        /// </summary>
        public virtual void Test( Context ctx, PingInstrument instrument ) {    

            PingTarget [] out_s = M_target.GetMultiple();
            if ( out_s == null ) {
                DoTest(ctx, M_target, instrument);
            } else {
                for ( int i = 0 ; i < out_s.Length ; i++ ) {
                    DoTest(ctx, out_s[i], instrument);
                }
            }
        }            

        /// <summary>
        /// Forwards completion to the target; does nothing while no target is set.
        /// </summary>
        public virtual void WsComplete(AgentConfig conf) {
            if (M_target != null) {
                M_target.WsComplete(conf);
            }
        }

        internal PingTest (PingAction _AP_this) {
			this._AP_this = _AP_this;
        }

    }

    /// <summary>
    /// Feeds ping outcomes into a one-argument instrument method: incrementBy on a Counter, or
    /// process on an Average when counterOnly is false.
    /// </summary>
    internal class  PingInstrument {
    
    	private PingAction _AP_this;
    	
        /// <summary>
        /// The method to call, the instrument, the numbers passed on success and failure, and
        /// whether a success resets the instrument instead.
        /// </summary>
        protected internal /* internal */ InstrumentMethod M_method;
        protected internal /* internal */ Instrument M_instrument;
        protected internal /* internal */ JInteger M_success;
        protected internal /* internal */ JInteger M_failure;
        protected internal /* internal */ bool M_resetOnSuccess;

        /// <summary>
        /// Problems are reported to the configuration instead of thrown. When no usable method name
        /// is found the constructor returns early, leaving the remaining fields unset. It then
        /// checks that the method exists, takes exactly one argument, and that an indexed
        /// instrument has exactly one index.
        /// </summary>
        public PingInstrument(PingAction _AP_this, AgentConfig conf, XmlNode root, DocumentInstanceManager docManager, QName instName,
             JInteger success, JInteger failure, bool counterOnly, bool resetOnSuccess) {
			this._AP_this = _AP_this;
			
            String methName = null;
            M_instrument = docManager.GetInstrument(instName);
            if (M_instrument == null) {
                conf.ReportError(AgentConfig_Constants.ERROR, root, null, "There is no instrument {0}.",
                    new System.Object[]{instName});
            }
            else if (M_instrument is Counter) {
                methName = "incrementBy";
            }
            else if (counterOnly) {
                conf.ReportError(AgentConfig_Constants.ERROR, root, 
                    null, "{0} is not a Counter instrument.", new System.Object[]{instName});
            }
            else if (M_instrument is Average ) {
                methName = "process";
            }
            else {
                conf.ReportError(AgentConfig_Constants.ERROR, root, 
                    null, M_errors, "ping-bad-instrument-type", instName,
                    M_instrument.GetInstrumentType().GetName());
            }
            
            if (methName == null) {
                return;
            }
            M_success = success;
            M_failure = failure;
            M_resetOnSuccess = resetOnSuccess;

            // Missing values get the defaults. Example: statusReporting with only failureValue 5
            // gives success 1 and failure 5.
            if (M_success == null) {
                M_success = new JInteger(SUCCESS_DEFAULT);
            }

            if (M_failure == null) {
                M_failure = new JInteger(FAILURE_DEFAULT);
            }

            if (M_instrument != null) {
                M_method = M_instrument.GetInstrumentType().FindMethod(methName);
                if (M_method == null) {
                    conf.ReportError(AgentConfig_Constants.ERROR, null, 
                        null, M_errors, "err-no-method", methName, M_instrument.GetInstrumentType().GetName());
                }
	            else if (M_method.GetNumArgs() != 1) {
		            conf.ReportError(AgentConfig_Constants.ERROR, null, 
                        null, M_errors, "parameter-mismatch", methName, new JInteger(1));
	            }

                // Exactly one index is required because Notify puts the target name into the first
                // index.
                if (M_instrument.IsAnIndexedInstrument()) {
		            int numIndexes = M_instrument.GetIndices().GetIndexNames().Length;
		            if (numIndexes != 1) {
			            conf.ReportError(AgentConfig_Constants.ERROR, null, 
                            null, M_errors, "ping-bad-index-count", instName, new JInteger( numIndexes ));
		            }
	            }
            }
        }

        /// <summary>
        /// For an indexed instrument the indices are copied, the first set to the target name, and
        /// the matching instance looked up; if none is found the outcome is logged and dropped.
        /// Legacy example: success 0, failure 1, reset on success, so each failure adds 1 and a
        /// success resets to zero, counting consecutive failures. Errors from the method call are
        /// logged and printed, not rethrown.
        /// </summary>
        public virtual void Notify(bool result, String targetName)  {
        	
            Instrument inst = M_instrument;
            
            if (M_instrument.IsAnIndexedInstrument()) {
                InstrumentIndices indices = new InstrumentIndices(M_instrument.GetIndices());
                indices.SetIndexValue(indices.GetIndexNames()[0], targetName);
                inst = M_instrument.FindInstrument(indices, true);
                if (inst == null) {
                    M_logger.Log(Level.SEVERE, "Indexed instrument not found.");
                    return;
                }
            }
            if (result && M_resetOnSuccess)
            	inst.Reset();
            else{
	            XPathObject [] args = new XPathObject [1];
	            args[0] = XPathObjectFactory.Create(result ?
	                M_success.DoubleValue() : M_failure.DoubleValue());
	            try {
	                M_method.Invoke(inst, args);
	            }
	            catch(Exception e) {
	                M_logger.Log(Level.SEVERE, "Exception invoking method in ping:" + Support.ToString(e.ToString()));
	                JSystem.Out.Println("**** " + Support.ToString(e));
	            }	
            }
 
        }        
    }

    /// <summary>
    /// A reference takes its behaviour from the referenced action, so only a non-reference parses
    /// its own element.
    /// </summary>
    public PingAction(AgentConfig conf, XmlElement root, DocumentInstanceManager docManager) : 
        base( conf, root ) {
           
        if ( !IsAnyReference() ) {         
            Configure( conf, root, docManager );
        }
    }

    /// <summary>
    /// A reference describes itself through the action it resolves to.
    /// </summary>
    public override String GetSynopsis() {
        if ( IsAnyReference() ) {
            return Resolve().GetSynopsis();
        }
		return "ping " + Support.ToString( M_pingTest.GetSynopsis() );
    }

    /// <summary>
    /// Only a processing fault changes the result; a failed ping is just reported to the instrument
    /// and the phase continues.
    /// </summary>
    public override BrileRix.AgentNS.Action.Result Notify (Context ctx) {
        try {
            M_pingTest.Test( ctx, M_pingInstrument );
        }
        catch ( ReturnProcessingFaultException ) {
            return BrileRix.AgentNS.Action.Result.PROCESSING_FAULT;
        }

        return BrileRix.AgentNS.Action.Result.CONTINUE_PHASE;
    }

    /// <summary>
    /// Guarded because configuration errors can leave no test.
    /// </summary>
    public override void WsComplete (AgentConfig conf) {
        if (M_pingTest != null) {
            M_pingTest.WsComplete(conf);
        }
    }

    /// <summary>
    /// Both layout flags are found before the child loop so every child can be checked against the
    /// layout no matter where availabilityTest or target appear. The loop collects settings,
    /// reporting elements that do not belong to the chosen layout, and the code after it assembles
    /// the test, target and instrument for that layout.
    /// </summary>
    private void Configure(AgentConfig conf, XmlElement root, DocumentInstanceManager docManager) {
    
        bool newStyle = false;
        bool newTargetStyle = false;
        
        String legacyURIText = null;
        WebServiceTarget legacyTarget = null;
        
        PingTarget target = null;
        
        bool hasAvailTest = false;
        bool hasSReporting = false;
        bool unknownWs = false;
        
        //ping's Result Instrument: counter name
        QName resultOut = null;
    
        String msg = null;
        
        XPathExpression successCondition = null;
        
        String soapAction = null;
        
        String localName;
        
        XmlNode hasATest = BrileRix.Xmlaccess.Xml.DOM.GetChild( root, "http://namespace.brilerix.com/amf",  AVAIL_TEST);
        if ( hasATest != null ) {
            newStyle = true;
        }
        
        XmlNode hasTarget = BrileRix.Xmlaccess.Xml.DOM.GetChild( root, "http://namespace.brilerix.com/amf",  TARGET);

        if ( hasTarget != null ) {
            newTargetStyle = true;
        }

        
        XmlNode kid = root.FirstChild;
        while (kid != null) {

            // Skips text, comments and elements outside the amf namespace.
            if ( NodeSupport.GetNodeType(kid) != NodeSupport.ELEMENT_NODE || 
                !"http://namespace.brilerix.com/amf".Equals(NodeSupport.GetNamespaceURI(kid)) ||        
                (null == (localName = kid.LocalName)) ) {
                    kid = kid.NextSibling;
                    continue;
            }

            XmlElement elm = (XmlElement) kid;
            // In the legacy layout a uri next to a target element is reported, but its text is
            // still read.
            if ( URI.Equals( localName ) ) {
                if ( newStyle ) {
                    MixedStyle( conf, elm, URI );
                } 
                else {
                    if ( newTargetStyle ) {
                        MixedTarget( conf, elm, URI );
                    }

                    //Legacy style:
                    legacyURIText = conf.GetRequiredText(elm, "HTTP URI endpoint");
                }
            }
            else if ( SOAPACTION.Equals( localName ) ) {
                if ( newStyle ) {
                    MixedStyle( conf, elm, SOAPACTION );
                }
                else {
                    if ( newTargetStyle ) {
                        MixedTarget( conf, elm, SOAPACTION );
                    }

                    //Legacy style:
                    soapAction = conf.GetRequiredText(elm, "SOAP-Action header");
                }
            }
            else if ( MESSAGE.Equals( localName ) ) {
                if ( newStyle ) {
                    MixedStyle( conf, elm, MESSAGE );
                }   
                else {
                    msg = (conf.GetRequiredText(elm, "ping message"));
                }
            }
            else if ( RESPONSE_PROC.Equals( localName ) ) {
                if ( newStyle ) {
                    MixedStyle( conf, elm, RESPONSE_PROC );
                }
                else {
                    XmlElement elCond = (XmlElement) conf.GetRequiredChild(elm, "http://namespace.brilerix.com/amf", 
                    SUCCESS_COND, "XPath success condition");
                    
                    if ( elCond != null ) {
                        successCondition = conf.ParseXPathExpression(elCond);
                    }
                    
                    // Counter 
                    XmlElement succElm = (XmlElement) conf.GetRequiredChild( elm, "http://namespace.brilerix.com/amf", "counter", 
                        "counter that counts successive failures");
                        
                    String counterName = conf.GetRequiredText( succElm, "success counter name" );
                    if (counterName != null) {
                        resultOut = conf.BuildReferenceQName( counterName, succElm );
                    }
                }
            }
            else if ( TARGET.Equals( localName ) ) {
                if ( newStyle ) {
                    String wsname = elm.GetAttribute(WSNAME);
                    if (wsname.Length == 0) {
                        unknownWs = false;
                    }
                    else if (wsname.Equals("*")) {
                        unknownWs = true;
                    }
                    else {
                        conf.ReportError(AgentConfig_Constants.ERROR, elm, null, M_errors, "ping-bad-wsname", wsname);
                        kid = kid.NextSibling;
                        continue;
                    }
                }

                if ( !unknownWs ) {
                    legacyTarget = new WebServiceTarget();
                    legacyTarget.Configure(conf, elm, !newStyle);
                }
            }
            else if ( AVAIL_TEST.Equals( localName ) ) {
                // The test is parsed here, but its target is attached after the loop, once all
                // target elements are seen.
                if ( newStyle ) {
                    this.M_pingTest = ParseAvailabilityTest(conf, elm);
                    hasAvailTest = true;
                } else {
                    MixedStyle( conf, elm, AVAIL_TEST );
                }
            }
            else if ( STATUS_REP.Equals( localName ) ) {
                if ( newStyle ) {
                    M_pingInstrument = ParseStatusReporting(conf, elm,  docManager);
                    hasSReporting = true;
                }   else {
                    MixedStyle( conf, elm, STATUS_REP );
                }             
            }
            
            kid = kid.NextSibling;
        }//end while 

        // Legacy assembly: without a target element a uri is needed; if neither is present,
        // GetRequiredChild reports the missing target.
        if ( !newStyle ) {
            if (!newTargetStyle) {
                if ( legacyURIText==null ) {
                    conf.GetRequiredChild(root, "http://namespace.brilerix.com/amf", TARGET, "target web service");
                }
                else {
                    legacyTarget = new WebServiceTarget();
                    legacyTarget.ConfigureLegacyURI(conf, root, legacyURIText, soapAction); 
                    legacyTarget.ConfigureAuthnReference(conf, root); 
                }
            }

            if (msg == null) {
                conf.GetRequiredChild(root, "http://namespace.brilerix.com/amf", MESSAGE, "ping message");
            }
        
            // Legacy reporting uses a counter only, adding 1 on failure and resetting on success.
            if ( (docManager != null) && (resultOut != null) ) {
                M_pingInstrument =  new PingInstrument( this, conf, root, docManager, resultOut, 
                    new JInteger(0), new JInteger(1), true, true);
            }
            
            //If there is a target 
            if ( legacyTarget != null ) {
                target = new PingWSTTarget( this, legacyTarget );
                M_pingTest = new PingMessageTest( this, msg, successCondition);
                M_pingTest.SetTarget( conf, target );
            }
        }
        else {
            //If it is a dynamic target, the WS has to be resolved before we can create a
            //real one
            if ( unknownWs ) {                
                target = new PingAllWSTarget(  this );
            }
            else if (legacyTarget != null) {
                target = new PingWSTTarget( this, legacyTarget);
            }
            else {
                conf.GetRequiredChild(root, "http://namespace.brilerix.com/amf", TARGET, "target web service");
            }
        
            // Either part can be null after errors that were already reported, so the target is
            // attached only when both exist.
            if ( (target != null) && (M_pingTest != null) ) {
                M_pingTest.SetTarget( conf, target );
            }

            //Check for tests etc.
            if (!hasAvailTest) {
                conf.ReportError( AgentConfig_Constants.ERROR, root, null, M_errors, "ping-availability-missing" );
            }

            if (!hasSReporting) {
                conf.ReportError( AgentConfig_Constants.ERROR, root, null, M_errors, "ping-reporting-missing" );
            }
        }

        // Applies to any configured WebServiceTarget, in either layout.
        if ( legacyTarget != null ) {
            legacyTarget.SetPreferDirect();
        }            
    }//end configure

    /// <summary>
    /// Reports an element that belongs to the other layout.
    /// </summary>
    private void MixedStyle(AgentConfig conf, XmlElement elm, String tagName) {
	    conf.ReportError(AgentConfig_Constants.ERROR, elm, null, M_errors, "ping-mixed-styles", tagName);
    }

    /// <summary>
    /// Reports a legacy endpoint element given alongside a target element.
    /// </summary>
    private void MixedTarget(AgentConfig conf, XmlElement elm, String tagName) {
        conf.ReportError(AgentConfig_Constants.ERROR, elm, null, M_errors, "ping-target-elm-both", tagName);
    }

    // Parse the <availabilityTest> tag
    private PingTest ParseAvailabilityTest(AgentConfig conf, XmlElement root) {
    
        // The type attribute selects message or pingPort; when it is missing, null is returned and
        // no test is built. For message, the last message and successCondition children win, and a
        // missing message is not reported here.
        String type = conf.GetRequiredAttr(root, null, TYPE, "availabilityTest type attribute");
        
        if (type == null) {		
            return null;
        }
        
        if ( MESSAGE.Equals( type) ) {
            String message = null;
            XPathExpression successCondition = null;
            XmlNode kid = root.FirstChild;

            while ( kid != null ) {
                String tag;
                if ( NodeSupport.GetNodeType(kid) != NodeSupport.ELEMENT_NODE || 
                    !"http://namespace.brilerix.com/amf".Equals(NodeSupport.GetNamespaceURI(kid)) ||        
                    (null == (tag = kid.LocalName)) ) {
                    kid = kid.NextSibling;
                    continue;
                }
                XmlElement elm = (XmlElement) kid;
                if ( tag.Equals( MESSAGE ) ) {
                    message = conf.GetRequiredText(elm, "ping message");
                }
                else if ( tag.Equals (SUCCESS_COND) ) {
                    successCondition = conf.ParseXPathExpression((XmlElement)kid);
                }
                kid = kid.NextSibling;
            }
        return new PingMessageTest(this, message, successCondition);
    
        }
        else if ( PINGPORT.Equals( type) ) {
            return new PingPortTest(this);
        }
    
        // Any other type value is reported and yields no test.
        conf.ReportError(AgentConfig_Constants.ERROR, root, null, M_errors, "ping-bad-type", type);
        return null;
    }

    private PingInstrument ParseStatusReporting(AgentConfig conf, XmlElement elm, DocumentInstanceManager docManager) {

       // Reads instrumentName plus optional successValue and failureValue; an unreadable value is
       // ignored, and a later element overrides an earlier one. Values left null get the defaults
       // in PingInstrument.
       String instrumentName = conf.GetRequiredAttr(elm, null, INST_NAME, "statusReporting instrumentName attribute");
        
       QName inst = null;

       JInteger success = null;
       JInteger failure = null;  
            
       if ( instrumentName != null ) {
                inst = conf.BuildReferenceQName(instrumentName, elm);
       }

       XmlNode node = elm.FirstChild;
       while (node != null) {
            String tag;
            if ( NodeSupport.GetNodeType(node) != NodeSupport.ELEMENT_NODE || 
                !"http://namespace.brilerix.com/amf".Equals(NodeSupport.GetNamespaceURI(node)) ||        
                (null == (tag = node.LocalName)) ) {
                    node = node.NextSibling;
                    continue;
            }
            XmlElement elm2 = (XmlElement) node;
            if (SUCCESS_VAL.Equals( tag ) ) {
                JInteger tinteger = conf.GetIntegerText(elm2, "success value", false);
                if (tinteger != null) {
                    success = tinteger;
                }
            }
            else if ( FAILURE_VAL.Equals( tag ) ) {
                JInteger tinteger = conf.GetIntegerText(elm2, "failure value", false);
                if (tinteger != null) {
                    failure = tinteger;
                }
            }
            
            node = node.NextSibling;
        }

        // Without an instrument name no reporter is built; otherwise any instrument kind is
        // allowed and success does not reset it.
        if ( inst != null ) {
            return new PingInstrument(this, conf, elm, docManager, 
                inst, success, failure, false, false);
        } else {
            return null;
        }
    }

    /// <summary>
    /// Type label for this action.
    /// </summary>
    public virtual String GetAoType() {
        return "<ping>";
    }

    /// <summary>
    /// Unwinds from deep inside a test back to Notify after the fault has been recorded in the
    /// context, turning into a PROCESSING_FAULT result.
    /// </summary>
    [Serializable]
    internal class ReturnProcessingFaultException : SystemException {
        internal ReturnProcessingFaultException() {

        }
    }
}

}
