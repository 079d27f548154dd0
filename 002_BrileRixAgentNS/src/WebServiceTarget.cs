/*
 * Resolves, for an agent action, which web service client a message goes to and which HTTP session
 * it uses. It has three modes. Static mode fixes the service and operation at configuration time
 * and builds the client once, either in WsComplete or lazily on first use. Dynamic mode evaluates
 * XPath expressions against each request's Context to pick the service, the operation and the
 * endpoint kind. Legacy mode wraps a client built straight from a URI and SOAP action. Clients are
 * shared through a cache stored in the AgentConfig and keyed by operation extension and
 * direct/managed kind, so every target of one configuration reuses the same client for the same
 * operation.
 */
using System;
using System.Xml;
using BrileRix.Framework.Lang;
using BrileRix.Framework.Util;
using BrileRix.Framework.Text;
using BrileRix.Xmlaccess;
using BrileRix.Xmlaccess.Digester;
using BrileRix.Xmlaccess.Intrinsics;
using BrileRix.Xmlaccess.Utils;
using BrileRix.Xmlaccess.Xml;
using BrileRix.Protocol;
using BrileRix.Wsutility.Wsdl;
using BrileRix.Wsutility.Wsclient;
using BrileRix.Wsutility.WsClientFacade;
using BrileRix.Util.Text;
using BrileRix.Util;

namespace BrileRix.AgentNS {
    using DOM = BrileRix.Xmlaccess.Xml.DOM;
    public class WebServiceTarget
    {

		/// <summary>
		/// M_mode holds one of these values. GetWebServiceClient handles any value other than
		/// dynamic or legacy as static, including the 0 held before any Configure method has run.
		/// </summary>
		private const  int                   MODE_DYNAMIC = 1, MODE_STATIC = 2, MODE_LEGACY  = 3;
        /// <summary>
        /// Minimum gap, in the millisecond units of JSystem.CurrentTimeMillis, between two
        /// non-forced initialization attempts made through InitializeTargetWS on one instance.
        /// </summary>
        private const  long                  INIT_REQUEST_WAIT = 60000;

        /// <summary>
        /// Namespace that every configuration child element read by Configure must carry, for
        /// example webService, refExpr, operationName and useUnmanagedEndpoint.
        /// </summary>
        private const  string                WSBACKPLANE_URI = "http://namespace.brilerix.com/amf";
        /// <summary>
        /// Passed unchanged as the first two arguments of every TransportException that
        /// FindOrBuildWSC raises.
        /// </summary>
        private const  int                   TRANSPORT_SCHEME = 4, TRANSPORT_FAILURE = 268435456;

        /// <summary>
        /// Message catalog from which every error key used here is looked up, in ReportError calls
        /// and in exception message patterns.
        /// </summary>
        private static BrileRix.Util.Text.TextManager M_errors = BrileRix.AgentNS.Package.Errors;
        /// <summary>
        /// Only used to build CACHE_NAME, so the cache key is tied to this class name.
        /// </summary>
        private static readonly string CLASS_NAME = ("com.brilerix.agent" + ".WebServiceTarget");

        /// <summary>
        /// Base of the exceptions thrown while resolving a target at request time. It carries a
        /// fault code plus either a nested exception or a details string, and its message is the
        /// pattern formatted with its parameters.
        /// </summary>
        [Serializable]
        public  class WebServiceTargetException : System.Exception {
            internal string    M_faultCode;
            internal System.Exception   M_nested;
            internal string M_details;

            /// <summary>
            /// With this constructor M_details stays null, so reporting passes the nested exception
            /// instead of details.
            /// </summary>
            public  WebServiceTargetException(string faultCode, System.Exception t, string msg, object[] @params) 
                       : base(BrileRix.Framework.Text.JMessageFormat.Format(msg, @params)) {
                M_faultCode  = faultCode;
                M_nested     = t;

            }

            /// <summary>
            /// With this constructor M_nested stays null, so reporting falls into the details
            /// branch.
            /// </summary>
            public WebServiceTargetException(string faultCode, string msg, object[] @params,
                                             string details) 
                       : base(JMessageFormat.Format(msg, @params)) {
                M_faultCode  = faultCode;
                M_details = details;
            }

            public virtual System.Exception GetNested() {
                return M_nested;
            }

            /// <summary>
            /// Without a nested exception, the details text is appended straight after the message
            /// with no separator, because SetErrorStatus receives only one text here.
            /// </summary>
            public virtual void ReportAsError(Context ctx, Action owningAction) {
                if (M_nested != null) {
                    ctx.SetErrorStatus(owningAction, M_faultCode, M_nested, this.Message, null);
                }
                else {
                    ctx.SetErrorStatus(owningAction, M_faultCode, null, 
                                       BrileRix.Framework.Support.ToString(this.Message) + BrileRix.Framework.Support.ToString(M_details), null);
                }
            }

            /// <summary>
            /// Unlike ReportAsError, the no-nested branch passes the details as a separate final
            /// argument instead of joining them to the message.
            /// </summary>
            public virtual void ReportAsFault(Context ctx, Action owningAction) {
                if (M_nested != null) {
                    ctx.SetProcessingFault(owningAction, M_faultCode, M_nested, this.Message, null);
                }
                else {
                    ctx.SetProcessingFault(owningAction, M_faultCode, this.Message, null,
                                           M_details);
                }
            }
        }

        /// <summary>
        /// Thrown by Evaluate, EvaluateXPath and GetXPathQName when the configuration or the
        /// request data cannot produce a usable target.
        /// </summary>
        [Serializable]
        public  class UserCodingErrorException : WebServiceTargetException {
            public  UserCodingErrorException(string faultCode, System.Exception t, string msg, params object[] @params) 
              : base(faultCode, t, msg, @params) {}
        }

        /// <summary>
        /// Wraps a TransportException from FindOrBuildWSC and records which service and operation
        /// the endpoint was being built for.
        /// </summary>
        [Serializable]
        public  class EndpointException : WebServiceTargetException {
            internal    QName     M_wsName;
            internal    string     M_opName;

            public  EndpointException(QName   wsName, string opName, 
                                      string faultCode,
                                      System.Exception t, string msg, object[] @params) 
              : base(faultCode, t, msg, @params) {
                M_wsName = wsName;
                M_opName = opName;
            }

            public EndpointException(QName   wsName, string opName, string faultCode,
                                     string msg, object[] @params,
                                     string details) 
                                                   : base(faultCode, msg, @params, details) {
                M_wsName = wsName;
                M_opName = opName;
            }


            public  virtual QName GetWebServiceName() {
                return M_wsName;
            }

            public  virtual string GetOperationName() {
                return M_opName;
            }
        }

        /// <summary>
        /// Thrown when a target service still reports itself uninitialized after an initialization
        /// attempt. The details usually hold the digester's error list.
        /// </summary>
        [Serializable]
        public class UninitializedWSException : WebServiceTargetException {
            internal    QName     M_wsName;

            public UninitializedWSException(QName   wsName, string faultCode,
                                            System.Exception t, string msg, object[] @params) 
                                                          : base(faultCode, t, msg, @params) {
                M_wsName = wsName;
            }

            public UninitializedWSException(QName   wsName, string faultCode, string msg, 
                                            object[] @params,
                                            string details) 
                                                              : base(faultCode, msg, @params, details) {
                M_wsName = wsName;
            }

            public  virtual QName GetWebServiceName() {
                return M_wsName;
            }
        }




        private AgentConfig            M_config;
        /// <summary>
        /// Set by every Configure method. Configure itself chooses static or dynamic depending on
        /// whether any expression was compiled.
        /// </summary>
        private int                    M_mode;

        /// <summary>
        /// Literal service name. It is null when the service comes only from M_serviceExpr, and in
        /// legacy mode.
        /// </summary>
        private    QName     M_serviceName;
        private    XPathExpression    M_serviceExpr;
        /// <summary>
        /// WsComplete replaces this with the service registered in the config under M_serviceName,
        /// so a service given to ConfigureService is swapped for the configured one of the same
        /// name.
        /// </summary>
        private    WebService         M_service;

        private    string             M_operationName;
        private    XPathExpression    M_operationExpr;

        /// <summary>
        /// Literal flag. When M_useUnmanagedExpr is set, Evaluate overrides it for each request.
        /// </summary>
        private    bool               M_useUnmanaged;
        private    XPathExpression    M_useUnmanagedExpr;

        /// <summary>
        /// Read only by UseDirectEndpoint. It turns a direct endpoint into a preference rather than
        /// a requirement.
        /// </summary>
        private    bool               M_preferDirect;

        /// <summary>
        /// Set by ConfigureLegacyURI, and by WsComplete once an operation has been resolved.
        /// GetWebServiceClient in static mode retries initialization while this is false.
        /// </summary>
        private    bool               M_initialized;

        /// <summary>
        /// Time of the last initialization attempt. 0 means none, which lets the first attempt
        /// through. It is read and written under lock(this).
        /// </summary>
        private    long               LastInitRequest;
        /// <summary>
        /// Process-wide switch set by SetForceWsInit. While true, InitializeTargetWS ignores the
        /// retry window for every instance.
        /// </summary>
        private    static  bool               M_forceAll = false;

        /// <summary>
        /// Dynamic references are kept and evaluated per call in GetSession. Other references are
        /// turned into M_session by CompileAuthnRef and then set to null.
        /// </summary>
        private         AuthenticationReference  M_authnRef;

        /// <summary>
        /// Also used as a "not yet compiled" marker: CompileAuthnRef sets it to null after
        /// compiling, which makes later calls return early.
        /// </summary>
        private         SessionManager   M_sessionManager;
        /// <summary>
        /// Client for static and legacy modes. Dynamic mode never stores into it and returns a
        /// fresh lookup per request instead.
        /// </summary>
        private         WebServiceClient M_wsc;

        private    HTTPSession              M_session;


        /// <summary>
        /// Points to the config-wide cache. WsComplete sets it to null after building a client, and
        /// FindOrBuildWSC fetches it again when needed.
        /// </summary>
        private WSCCache M_cache;

        /// <summary>
        /// Key under which the cache is stored in the AgentConfig, so all targets sharing one
        /// config share one cache.
        /// </summary>
        private static readonly string CACHE_NAME = "urn:" + BrileRix.Framework.Support.ToString(CLASS_NAME) + ".WSCCache";

        /// <summary>
        /// Two maps of WebServiceClient keyed by OperationExtension, one for direct endpoints and
        /// one for managed ones. The same operation can therefore have one cached client of each
        /// kind. FindOrBuildWSC locks the instance around lookup and insert.
        /// </summary>
        internal class WSCCache
        {
            internal  JHashMap      M_direct;
            internal  JHashMap      M_managed;

            private WSCCache()
            {
                M_direct     = new JHashMap();
                M_managed    = new JHashMap();
            }

            /// <summary>
            /// The first call for a config creates and stores an empty cache. Later calls return
            /// the stored object, cast back to WSCCache.
            /// </summary>
            internal static WSCCache GetCache(AgentConfig config)
            {
                object cacheMap = config.GetConfigurationObject(CACHE_NAME);
                if (cacheMap == null) {
                    WSCCache newCache = new WSCCache();
                    config.PutConfigurationObject(CACHE_NAME, newCache);
                    return newCache;
                }
                else {
                    return (WSCCache) cacheMap;
                }
            }
            /// <summary>
            /// Returns null when nothing is stored for that operation and kind, which is
            /// FindOrBuildWSC's signal to build one.
            /// </summary>
            internal virtual WebServiceClient
                             GetWSC(OperationExtension opExt, bool direct) {
                if (direct) {
                    return (WebServiceClient) M_direct.Get(opExt);
                }
                else {
                    return (WebServiceClient) M_managed.Get(opExt);
                }
            }

            internal virtual void PutWSC(OperationExtension opExt, WebServiceClient wsc, bool direct) {
                if (direct) {
                    M_direct.Put(opExt, wsc);
                }
                else {
                    M_managed.Put(opExt, wsc);
                }
            }

        }

        /// <summary>
        /// The instance is unusable until one of the Configure methods has set M_config and M_mode.
        /// </summary>
        public  WebServiceTarget() 
        {
        }

        /// <summary>
        /// Sets up static mode from an already known service. The operation is not resolved and no
        /// client is built here; that happens in WsComplete or on the first GetWebServiceClient
        /// call. A null operationName later makes WsComplete pick the service's first operation.
        /// </summary>
        public  virtual    void     ConfigureService(AgentConfig conf, 
                                                     WebService webService, string operationName,
                                                     bool preferDirect) {
            if (conf == null)
                    throw new System.ArgumentException("conf can not be null.");
            if (webService == null)
                    throw new System.ArgumentException("webService can not be null.");

            M_config      = conf;
            M_mode        = MODE_STATIC;

            M_service     = webService;
            M_serviceName = webService.GetQName();

            M_operationName = operationName;
            M_preferDirect  = preferDirect;

            M_cache = WSCCache.GetCache(conf);
            M_sessionManager = SessionManager.GetSessionManager(conf);
        }
        
        /// <summary>
        /// Static setup used for forwarding. A null opExt leaves the operation name null, so
        /// WsComplete falls back to the first operation. Direct endpoints are always preferred, and
        /// the service's default authentication reference is used.
        /// </summary>
        public  virtual void
          ConfigureImplicitForward(AgentConfig conf, 
                                   WebService webService,
                                   OperationExtension opExt) {
            if (conf == null)
                    throw new System.ArgumentException("conf can not be null.");
            if (webService == null)
                    throw new System.ArgumentException("webService can not be null.");

            M_config = conf;
            M_mode   = MODE_STATIC;

            M_service     = webService;
            M_serviceName = webService.GetQName();
            M_operationName = (opExt == null ?
                               (string) null : 
                               ((NamedWSDLElement) opExt.GetOperation()).GetName());

            M_cache = WSCCache.GetCache(conf);

            M_preferDirect  = true;

            M_authnRef = M_service.GetDefaultAuthnReference();
            M_sessionManager = SessionManager.GetSessionManager(conf);
        }
        
        /// <summary>
        /// Builds the client immediately and marks the target initialized. GetWebServiceClient
        /// returns M_wsc as it is in legacy mode, so a client that failed to build comes back as
        /// null there.
        /// </summary>
        public virtual void ConfigureLegacyURI(AgentConfig conf, XmlNode where,
                                               string uri, string soapAction)
        {
            M_config = conf;
            M_mode = MODE_LEGACY;
            M_wsc = CreateLegacyClient(conf, where, uri, soapAction);
            M_sessionManager = SessionManager.GetSessionManager(conf);
            M_initialized = true;
        }
        
        /// <summary>
        /// A bad URI or SOAP action is reported as a configuration error against the given node,
        /// and null is returned instead of throwing.
        /// </summary>
        public static WebServiceClient CreateLegacyClient
               (AgentConfig conf, XmlNode where, string uri, string soapAction)
        {
            WebServiceClient wsc;
            try {
                WSEndpoint endpoint = WSClient.CreateEndpoint(uri, soapAction);
                wsc = new WebServiceClient(endpoint);
            }
            catch (TransportException te) {
                wsc = null;
                conf.ReportError(AgentConfig_Constants.ERROR, where, null,
                                 Package.Errors, "invalid-uri-based-endpoint-3", uri, 
                                 soapAction, te.Message);
            }
            return wsc;
        }

        /// <summary>
        /// Replaces whatever reference Configure read from the webService element. Call it before
        /// CompileAuthnRef runs, that is before WsComplete, or it has no effect on the compiled
        /// session.
        /// </summary>
        public virtual void ConfigureAuthnReference(AgentConfig conf, XmlNode parentElement) {
            M_authnRef = AgentAuthnUtils.ReadReference(conf, (XmlElement) parentElement);
        }

        /// <summary>
        /// Same as the three-argument form, with the operation element required.
        /// </summary>
        public  virtual    XmlElement Configure(AgentConfig conf, XmlElement root) {
            return Configure(conf, root, true);
        }

        /// <summary>
        /// Reads the webService configuration element. Each of service, operation and unmanaged
        /// flag may be given as a literal attribute or as an XPath child. Neither or both is
        /// reported as an error, and parsing then continues. The resulting mode is dynamic if any
        /// XPath was compiled. The webService element is returned, or null if it is absent.
        /// </summary>
        public virtual XmlElement Configure(AgentConfig conf, XmlElement root, 
                                            bool opRequired) {

            M_cache = WSCCache.GetCache(conf);
            M_config = conf;

            // Get the Web Service XPath or Name element
            XmlElement wsElem = (XmlElement) conf.GetRequiredChild(
                                    root, 
                                    WSBACKPLANE_URI,
                                    "webService", 
                                    "Web service reference");

            // Without a webService child there is nothing to read, so null is returned before any
            // field besides M_cache and M_config is set.
            if (wsElem == null)
                return null;

            // Get the Web Service name or XPath
            string      wsName    = DOM.GetAttr(wsElem, null, "ref");

            XmlElement  refExpr   = (XmlElement) DOM.GetChild(wsElem, 
                                    WSBACKPLANE_URI, "refExpr");
            
            if (wsName == null && refExpr == null) {
                conf.ReportError(AgentConfig_Constants.ERROR, root, null, M_errors,
                                 "no-web-service-specified");
            }
            else if (wsName != null && refExpr != null) {
                conf.ReportError(AgentConfig_Constants.ERROR, root, null, M_errors,
                                 "ambiguous-web-service-specified");
            }

            // The name is resolved to a QName in the scope of wsElem and recorded on the config as
            // a target service. This happens even when an ambiguity error was just reported.
            if (wsName != null) {
                M_serviceName = conf.BuildReferenceQName(wsName, wsElem);
                if (M_serviceName != null) 
                    conf.AddTargetWebService(M_serviceName);
            }

            // If we have an xpath, then handle it.
            if (refExpr != null) {
                 // When both ref and refExpr are present, both get stored. The static name is
                 // still set, so WsComplete resolves it and Evaluate uses M_service without
                 // evaluating the expression.
                 XmlElement xpath = (XmlElement)conf.GetRequiredChild(refExpr, WSBACKPLANE_URI, "xpath",  "XPath expression");

                 if (xpath != null) {
                     M_serviceExpr = conf.ParseXPathExpression(xpath);
                 }
            }

            // Get the operation name
            XmlElement opElem = (XmlElement) DOM.GetChild(wsElem, 
                                                          WSBACKPLANE_URI,
                                                          "operationName");
            // The result is discarded. The call is made only for what GetRequiredChild does about
            // a missing required child.
            if (opElem == null && opRequired) {
                conf.GetRequiredChild(wsElem,
                                      WSBACKPLANE_URI,
                                      "operationName", 
                                      "Web service operation");
            }
            
            if (opElem != null) {

                M_operationName = DOM.GetAttr(opElem, null, "value");
                XmlElement  opExpr    = (XmlElement) DOM.GetChild(
                                      opElem, WSBACKPLANE_URI, "valueExpr");

                // Both forms can be stored after an ambiguity error. Evaluate then evaluates the
                // expression only when the literal name is null, so the literal wins. For example,
                // value="op1" plus a valueExpr gives op1.
                if (M_operationName == null && opExpr == null) {
                    conf.ReportError(AgentConfig_Constants.ERROR, root, null,
                                     M_errors, "no-op-specified");
                } else if (M_operationName != null && opExpr != null) {
                    conf.ReportError(AgentConfig_Constants.ERROR, root, null, 
                                     M_errors, "ambiguous-op-specified");
                }
                
                if (opExpr != null) {
                    XmlElement xpath = (XmlElement) conf.GetRequiredChild(opExpr, 
                                                       WSBACKPLANE_URI,
                                                       "xpath", 
                                                       "XPath expression");
                    
                    if (xpath != null) {
                        M_operationExpr = conf.ParseXPathExpression(xpath);
                    }
                }
            }

            // Possible unmanaged endpoint
            XmlElement unmgElem = (XmlElement) DOM.GetChild(wsElem, 
                                                            WSBACKPLANE_URI,
                                                            "useUnmanagedEndpoint");
            if (unmgElem != null) {

                string unmgVal = DOM.GetAttr(unmgElem, null, "value");
                XmlElement unmgValExpr = (XmlElement) DOM.GetChild(
                                              unmgElem, 
                                              WSBACKPLANE_URI, "valueExpr");

                // Same either/or rule as for the service and operation above.
                if (unmgVal == null && unmgValExpr == null) {
                    conf.ReportError(AgentConfig_Constants.ERROR, root, null, 
                                     M_errors, "no-uue-specified");
                } else if (unmgVal != null && unmgValExpr != null) {
                    conf.ReportError(AgentConfig_Constants.ERROR, root, null, 
                                     M_errors, "ambiguous-uue-specified");
                }

                // The literal is converted with StringUtil.ToBoolean. Without this element
                // M_useUnmanaged keeps its default of false.
                if (unmgVal != null) {
                    M_useUnmanaged = StringUtil.ToBoolean(unmgVal);
                }

                if (unmgValExpr != null) {
                    XmlElement xpath = (XmlElement) conf.GetRequiredChild(unmgValExpr, 
                                                       WSBACKPLANE_URI,
                                                       "xpath", 
                                                       "XPath expression");
                    
                    if (xpath != null) {
                        M_useUnmanagedExpr = conf.ParseXPathExpression(xpath);
                    }
                }
            }

            // For example, a literal ref and a literal operation value give static mode, while a
            // refExpr alone, or a literal ref with an operation valueExpr, gives dynamic mode.
            M_mode = ((M_serviceExpr == null) && (M_operationExpr == null)
                          && (M_useUnmanagedExpr == null) ?
                     MODE_STATIC : MODE_DYNAMIC);

            // Read from the same webService element. M_session is not created here; that waits for
            // CompileAuthnRef in WsComplete.
            M_authnRef = AgentAuthnUtils.ReadReference(conf, wsElem);
            M_sessionManager = SessionManager.GetSessionManager(conf);
            return wsElem;
        }


        /// <summary>
        /// Turns a non-dynamic authentication reference into a fixed session once. It returns early
        /// when the reference was already compiled (manager set to null) or must be evaluated per
        /// request. Clearing both fields afterwards makes GetSession use M_session and makes
        /// repeated calls do nothing.
        /// </summary>
        private void CompileAuthnRef(AgentConfig conf) {
            if ((M_sessionManager == null) ||
                (M_authnRef != null && M_authnRef.IsDynamic())) {
                return;
            }
            AuthenticationDefinition authnDef = AgentAuthnUtils.Compile(conf, M_authnRef);
            M_session = M_sessionManager.GetSession(authnDef);
            M_authnRef = null;
            M_sessionManager = null;
        }


        /// <summary>
        /// Completes static setup after the whole configuration is loaded. Problems are reported on
        /// the config rather than thrown. If the service is not yet initialized, it returns without
        /// marking the target initialized, so GetWebServiceClient later retries initialization and
        /// calls this again. The client is built here only for direct or embedded services;
        /// otherwise it is left for GetWebServiceClient.
        /// </summary>
        public virtual void WsComplete(AgentConfig conf)
        {
            CompileAuthnRef(conf);
                // Verify Web Service and operation:
                    // must be static references
            if (M_serviceName == null) {
                // Dynamic service expressions are checked per request in Evaluate, so only the
                // authentication step above applies to them.
                return;
            }

            M_service = conf.GetWebService(M_serviceName);

            if (M_service == null) {
                conf.ReportError(AgentConfig_Constants.ERROR, null, null, M_errors,
                                 "unknown-web-service", M_serviceName);
            }
            else {
                if (!M_service.IsSendable()) {
                    conf.ReportError(AgentConfig_Constants.ERROR, null, null, M_errors,
                                     "target-no-endpoint", M_serviceName);
                }

                // An unmanaged flag given by expression is only known per request, so only the
                // literal flag can be checked here.
                if (M_useUnmanagedExpr == null) {
                    if (M_useUnmanaged &&
                        (! HasUnmanagedEndpoint(M_service, conf))) {

                        conf.ReportError(AgentConfig_Constants.ERROR, null, null, M_errors,
                                         "target-no-unmanaged-endpoint", M_serviceName);
                    }
                }

                // Returning before setting M_initialized keeps the target eligible for a retry in
                // GetWebServiceClient.
                if (!M_service.IsInitialized()) {
                    return;
                }

                OperationExtension        opExt = null;

                if (M_operationExpr == null) {
                    
                    if (M_operationName == null) {
                        // With no operation named, the first one listed is taken and its name
                        // stored. An empty list and a null first entry are handled the same way.
                        object[] operations = M_service.GetOperations().ToArray();

                        if (operations.Length == 0 || operations[0] == null) {
                            conf.ReportError(AgentConfig_Constants.ERROR, null, null, M_errors,
                                             "target-no-operations", M_serviceName);
                        }
                        else {
                            opExt = (OperationExtension) operations[0];
                            M_operationName = ((NamedWSDLElement) 
                                                           opExt.GetOperation()).GetName();
                        }
                    }
                    else {
                        opExt = M_service.GetOperation(M_operationName);

                        if (opExt == null) {
                            conf.ReportError(AgentConfig_Constants.ERROR, null, null, M_errors,
                                             "unknown-operation", M_serviceName, 
                                             M_operationName);
                            // Returns without setting M_initialized, so a wrong operation name
                            // keeps the target uninitialized.
                            return;
                        }
                    }
                }

                if (opExt != null) {

                    bool direct = UseDirectEndpoint(conf, M_service, M_useUnmanaged);
                    
                    // A managed, non-embedded service gets no client here. M_wsc stays null, and
                    // GetWebServiceClient builds one on first use.
                    if (direct || M_service.IsEmbedded(conf)) {

                        try {                               
                            M_wsc = FindOrBuildWSC(conf, M_service, opExt, direct);
                            // The cache reference is dropped once the client is held.
                            // FindOrBuildWSC fetches it from the config again if it is needed
                            // later.
                            M_cache = null;
                        }
                        catch (TransportException e) {
                            conf.ReportError(AgentConfig_Constants.ERROR, null, e, M_errors,
                                             "cannot-create-target-endpoint",
                                             M_serviceName, M_operationName, e.Message);
                        }
                    }

                    // Set even when building the client failed and was reported, in which case
                    // M_wsc is null and GetWebServiceClient tries to build it again.
                    M_initialized = true;

                }
            }
        }
        
        /// <summary>
        /// Static helper that accepts a null target and describes it as "none".
        /// </summary>
        public static string DescribeDestination(WebServiceTarget target) {
            if (target == null)
                return "none";
            return target.GetSynopsis();
        }

        /// <summary>
        /// After CompileAuthnRef has handled a non-dynamic reference, M_authnRef is null, and that
        /// null is what gets passed to GetSynopsis.
        /// </summary>
        public static string DescribeAuthnDef(WebServiceTarget target) {
            if (target == null)
                return "none";
            return AgentAuthnUtils.GetSynopsis(target.M_authnRef);
        }

        /// <summary>
        /// Attempts service initialization at most once per INIT_REQUEST_WAIT unless forced. For
        /// example, with a last attempt at t=1000, a call at t=30000 returns false without trying,
        /// because 29000 &lt; 60000. A call at t=61000 tries, because 60000 is not below the limit.
        /// A throttled false looks the same as a failed attempt, so callers re-check IsInitialized
        /// afterwards.
        /// </summary>
        private bool InitializeTargetWS(WebService targetWS,
                                        Digester  errors,
                                        bool      force) {

            if (targetWS == null)
                return false;
            lock (this) {
                long now = JSystem.CurrentTimeMillis();
                if (! M_forceAll && !force && 
                    (LastInitRequest != 0) &&
                    (now - LastInitRequest < INIT_REQUEST_WAIT)) {
                    return false; // we tried too recently.
                }
                else {
                    // The time is stamped before Initialize runs, so a failing attempt also starts
                    // the waiting period.
                    LastInitRequest = JSystem.CurrentTimeMillis();
                    return targetWS.Initialize(M_config, errors);
                }
            }

        }

        /// <summary>
        /// Uses the service name when there is one, adding the fixed operation or "/dynamic
        /// operation". Otherwise it uses the legacy client's URI, and failing that the text
        /// "dynamic target".
        /// </summary>
        public  virtual    string  GetSynopsis()      {
            if (M_serviceName != null) {
                if (M_operationName != null) {
                    return BrileRix.Framework.Support.ToString(M_serviceName) + "/" + BrileRix.Framework.Support.ToString(M_operationName);
                }
                else {
                    return BrileRix.Framework.Support.ToString(M_serviceName) + "/dynamic operation";
                }
            }
            if (M_wsc != null) {
                return M_wsc.GetURI();
            }

            return "dynamic target";
        }

        /// <summary>
        /// Only affects later UseDirectEndpoint calls. A client already stored in M_wsc or in the
        /// cache is kept as it is.
        /// </summary>
        public virtual void SetPreferDirect() {
            M_preferDirect = true;
        }

        public virtual bool IsInitialized() { return M_initialized; }

        public  virtual    bool IsDynamic()   { return M_mode == MODE_DYNAMIC; }
        public  virtual    bool IsLegacy()    { return M_mode == MODE_LEGACY;  }

        /// <summary>
        /// Returns the previous value so a caller can restore it. The type lock serializes
        /// concurrent changes.
        /// </summary>
        public static bool SetForceWsInit(bool init) {
            lock (typeof(WebServiceTarget)) {
                bool oldval = M_forceAll;
                M_forceAll = init;
                return oldval;
            }
        }

        /// <summary>
        /// Resolves the client for one request in dynamic mode. The service, operation and
        /// unmanaged flag each come from the literal when one is configured and otherwise from an
        /// XPath over the request context. The service is initialized if needed, and the client is
        /// then found or built through the shared cache. Failures are thrown as
        /// WebServiceTargetException subclasses.
        /// </summary>
        private WebServiceClient Evaluate(Context ctx, Action action) {

            if (M_mode != MODE_DYNAMIC)
                throw new System.InvalidOperationException("WebServiceTarget.evaluate called on "
                                                    + "non-dynamic target " + BrileRix.Framework.Support.ToString(this.GetSynopsis()));

            if (ctx == null)
                throw new System.InvalidOperationException

                   ("WebServiceTarget.evaluate called with null context."
                    + BrileRix.Framework.Support.ToString(this.GetSynopsis()));

            // Initialize variables
            WebService                service      = M_service;
            // Per-request results are kept in locals so one request's evaluation never changes the
            // instance fields shared by other requests.
            QName           serviceName  = M_serviceName;
            OperationExtension        opExt        = null;
            string                    operationName = M_operationName;

            bool                      useUnmanaged = M_useUnmanaged;
            
            AgentConfig               config       = ctx.GetConfig();
            
            // Evaluate web service reference 
            if (service == null) {
                if (M_serviceExpr == null) {
                    // if compile step failed, it is an error.
                    throw new UserCodingErrorException("Server.IllegalState", null,
                                                       "WebServiceTarget does not have a web service "
                                                       + "or a web service expression.", null);
                }
                else {
                    serviceName = GetXPathQName(ctx, M_serviceExpr,
                                                "webService", action);
                    if (serviceName == null)
                        return null;
                
                    service = config.GetWebService(serviceName);

                    if (service == null) {
                        throw new UserCodingErrorException("Client.IllegalDocument", null,
                                                           M_errors.
                                                           GetText("dyntarget-nowebservice"),
                                                           new object[] 
                                                           {ActionSynopsis(action),
                                                                serviceName,
                                                                M_serviceExpr});
                    }
                }
            }

            // Make sure that web service is initialized.
            if (! service.IsInitialized()) {
                // Initialization is throttled, so it may not be attempted at all. The service is
                // then looked up again by name and re-checked, and any messages the digester
                // collected are attached as exception details.
                string errorList = null;
                Digester errors = new StandardDigester();

                InitializeTargetWS(service, errors, false);

                service = config.GetWebService(serviceName);

                if ((service == null) || (! service.IsInitialized()))  {
                    if (errors.HasErrors() || errors.HasWarnings()) {
                        errorList = errors.GetErrorList().ToString();
                    }
                
                    throw new UninitializedWSException(service != null ? service.GetQName() : serviceName,
                                                       "Server.IlegalState", 
                                                       M_errors.
                                                       GetText("dyntarget-ws-uninitialized"),  
                                                       new object[] {ActionSynopsis(action), serviceName},
                                                       errorList);
                }
            }

            // Verify that it has an endpoint.
            if (! service.IsSendable()) {
                throw new UserCodingErrorException("Client.IllegalDocument", null,
                                                   M_errors.GetText("no-endpoint"),
                                       new object[] {ActionSynopsis(action), service.GetQName()});
            }

            // Evaluate operation name
            if (operationName == null && M_operationExpr != null) {
                // Reached only when no literal name was configured, so a literal always takes
                // precedence over the expression.
                XPathObject xpObj = EvaluateXPath(ctx, M_operationExpr, 
                                                  "operationName", action);
                operationName = xpObj.AsString();
            }
            
            if (operationName != null) {
                opExt = service.GetOperation(operationName);
            } 
            else { // we're going to just pick one.
                // Same fallback as WsComplete: the first listed operation is used, and an empty
                // list or a null first entry is an error.
                object[] operations = service.GetOperations().ToArray();
                if (operations.Length == 0 || operations[0] == null) {
                    throw new UserCodingErrorException("Client.IllegalDocument", null,
                                                       M_errors.GetText("dyntarget-no-operations"),
                                             new object[] {ActionSynopsis(action), service.GetQName()});
                }
                opExt = (OperationExtension) operations[0];
                operationName = ((NamedWSDLElement) opExt.GetOperation()).GetName();
            }

            if (opExt == null) {
                // The message key depends on whether the name came from an expression, so the
                // error can cite that expression.
                string msg = "dyntarget-nooperation";
                if (M_operationExpr != null) {
                    msg = "dyntarget-nooperation-expr";
                }

                throw new UserCodingErrorException("Client.IllegalDocument", null,
                                                  M_errors.GetText(msg),
                                                  new object[] {ActionSynopsis(action), service.GetQName(),
                                                      operationName, M_operationExpr});
            }

            // Evaluate unmanaged flag
            if (M_useUnmanagedExpr != null) {
                XPathObject xpObj = EvaluateXPath(ctx, M_useUnmanagedExpr,
                                                  "useUnmanagedEndpoint", action);
                // The per-request value replaces the literal flag for this call only.
                useUnmanaged = xpObj.AsBoolean();
            }                

            if (useUnmanaged && ! HasUnmanagedEndpoint(service, config)) {
                throw new UserCodingErrorException("Client.IllegalDocument", null,
                                                   M_errors.GetText("no-unmanaged-endpoint"), 
                                                   new object[] 
                                                   {service.GetQName(), ActionSynopsis(action)});
            }
            
            // Build WSC


            WebServiceClient wsc = null;

            // An unmanaged request forces a direct endpoint; otherwise M_preferDirect decides.
            // FindOrBuildWSC enforces that a direct endpoint exists.
            bool direct = UseDirectEndpoint(config, service, useUnmanaged);
            
            try {
                wsc = FindOrBuildWSC(config, service, opExt, direct);
            }
            catch (TransportException te) {
                // The transport failure is rethrown as an EndpointException that carries the
                // service and operation name and nests the original exception.
                Exception wrapped = 
                       new EndpointException(
                                             service.GetQName(), 
                                             operationName,
                                             "Client.IllegalDocument", 
                                             te,
                                             M_errors.GetText("target-noendpoint"),
                                             new object[] 
                                             {ActionSynopsis(action), service.GetQName(),
                                              operationName});
                if (wrapped == te) {
                    throw;
                }
                else {
                    throw wrapped;
                }
            }
            
            return wsc;
        }

        /// <summary>
        /// Returns the cached client for this operation and endpoint kind, or builds and caches
        /// one. Locking the config-wide cache makes the check, build and insert one step, so two
        /// targets asking for the same operation share one client. Every failure is raised as a
        /// TransportException.
        /// </summary>
        private WebServiceClient FindOrBuildWSC(AgentConfig config,
                                                WebService service,
                                                OperationExtension opExt,
                                                bool direct) {
            if (M_cache == null) {
                M_cache = WSCCache.GetCache(config);
            }
            lock (M_cache) {
                WebServiceClient wsc = M_cache.GetWSC(opExt, direct);
                if (null == wsc) {
                    // A direct client needs an unmanaged endpoint. A request that only set
                    // useUnmanaged ends here when the service has none.
                    if (direct && ! HasUnmanagedEndpoint(service, config)) {
                        throw new TransportException
                              (TRANSPORT_SCHEME,
                               TRANSPORT_FAILURE,
                               M_errors.
                               GetText("target-no-unmanaged-endpoint",
                                       new object[] {service.GetQName()}));
                    }

                    if (! service.IsSendable())
                        throw new TransportException
                              (TRANSPORT_SCHEME,
                               TRANSPORT_FAILURE, 
                               M_errors.GetText("target-no-endpoint",
                                                        new object[] {service.GetQName()}));

                    WSEndpoint endpoint;
                    // If direct is true, a direct endpoint is built. If direct is false and the
                    // service is not embedded, a direct endpoint is also built, but it is cached
                    // in the managed map. Only direct false with an embedded service gets a target
                    // endpoint.
                    if (direct || ! service.IsEmbedded(config)) {
                        endpoint = service.CreateDirectEndpoint(opExt);
                    }
                    else {
                        endpoint = service.CreateTargetEndpoint(opExt);
                    }

                    if (null == endpoint)
                        throw new TransportException
                              (TRANSPORT_SCHEME, 
                               TRANSPORT_FAILURE,
                               M_errors.GetText("no-endpoint-for-service",
                                                        new object[] {service.GetQName()}));

                    wsc = new WebServiceClient(endpoint, service.IsEmbedded(config), 
                                               service.GetQName().ToString());

                    // Stored under the kind requested, not the kind of endpoint built, so the same
                    // key is found on the next call.
                    M_cache.PutWSC(opExt, wsc, direct);
                }

                return wsc;
            }
        }

        /// <summary>
        /// Returns the client for this action. Dynamic mode resolves it per request, and legacy
        /// mode returns the prebuilt one. Static mode builds it once under lock(this), first trying
        /// to initialize the service and finish setup through WsComplete if that has not happened
        /// yet. The client then comes from the shared cache, so a client WsComplete already built
        /// is returned again.
        /// </summary>
        public virtual WebServiceClient GetWebServiceClient(Context ctx,
                                                               Action action) {
            
            if (M_mode == MODE_DYNAMIC) {
                return Evaluate(ctx, action);
            }
            else if (M_mode == MODE_LEGACY) {
                return M_wsc;
            }
            else {
                lock (this) {
                    if (M_wsc == null) {
                        string errorList = null;
                        if (! IsInitialized()) {
                            Digester errors = new StandardDigester();

                            // WsComplete is called only when an attempt was actually made and
                            // succeeded. A throttled attempt leaves the target uninitialized and
                            // leads to the exception below.
                            if (InitializeTargetWS(M_service, errors, false)) {
                                WsComplete(M_config);
                            }

                            if (!IsInitialized()) {
                                if (errors.HasErrors() || errors.HasWarnings()) {
                                    errorList = errors.GetErrorList().ToString();
                                }
                                throw new UninitializedWSException(M_service.GetQName(),
                                                                   "Server.IlegalState", 
                                                                   M_errors.GetText("target-ws-uninitialized"),  
                                                                   new object[] {ActionSynopsis(action), M_service.GetQName()},
                                                                   errorList);
                            }
                        }
                        
                        try {
                            // The operation name was fixed by configuration or by WsComplete's
                            // first-operation fallback.
                            OperationExtension opExt = M_service.GetOperation(M_operationName);
                            M_wsc = FindOrBuildWSC(M_config, M_service, opExt,
                                                   UseDirectEndpoint(M_config, M_service, M_useUnmanaged));
                        }
                        catch (TransportException te) {
                            // As in Evaluate, the transport failure is wrapped with the service
                            // and operation name and the original is nested.
                            Exception wrapped = 
                                   new EndpointException(
                                                         M_service.GetQName(), 
                                                         M_operationName,
                                                         "Client.IllegalDocument", 
                                                         te,
                                                         M_errors.GetText("target-noendpoint"),
                                                         new object[] 
                                                         {ActionSynopsis(action), M_service.GetQName(),
                                                          M_operationName});
                            if (wrapped == te) {
                                throw;
                            }
                            else {
                                throw wrapped;
                            }
                        }
                    }
                }
            }
            return M_wsc;
        }

        /// <summary>
        /// A reference still held at this point is evaluated for each call to pick the session.
        /// Otherwise the session precompiled by CompileAuthnRef is returned, which is null if none
        /// was compiled.
        /// </summary>
        public virtual HTTPSession GetSession(Context ctx, 
                                                            Action action) {
            HTTPSession session;
            if (M_authnRef != null) {
                AuthenticationDefinition authnDef = M_authnRef.Evaluate(ctx, action);
                session = M_sessionManager.GetSession(authnDef);
            }
            else {
                session = M_session;
            }
            return session;
        }

        /// <summary>
        /// Evaluates an expression in the request context. XSLT evaluation errors are rethrown as
        /// user coding errors naming the action, the expression and the configuration element it
        /// came from.
        /// </summary>
        private XPathObject EvaluateXPath(Context     ctx,
                                          XPathExpression expr, 
                                          string      containingElement, 
                                          Action action) {
            
            try {
                return ctx.Evaluate(expr);
            }
            catch (System.Xml.Xsl.XsltException e) {
                Exception wrapped = 
                       new UserCodingErrorException("Server.UnexpectedException", e,
                                                    M_errors.GetText("xpath-exception"), 
                                                    new object[] 
                                                    { ActionSynopsis(action),
                                                                 expr, 
                                                                 containingElement});
                if (wrapped == e) {
                    throw;
                }
                else {
                    throw wrapped;
                }
            }
        }

        /// <summary>
        /// Text used in error messages. A null action is shown as "UNKNOWN".
        /// </summary>
        private string ActionSynopsis(BrileRix.AgentNS.Action action) {
            if (action == null) {
                return "UNKNOWN";
            }
            else {
                return action.GetSynopsis();
            }
        }

        /// <summary>
        /// Evaluates the expression and turns the result into a QName. An ArgumentException maps to
        /// the xpath-qname-empty message. An unknown prefix maps to the xpath-qname-exception
        /// message, which includes the offending name and prefix.
        /// </summary>
        private QName           GetXPathQName(Context     ctx,
                                              XPathExpression expr, 
                                              string      containingElement, BrileRix.AgentNS.Action action) {
            
            XPathObject result = EvaluateXPath(ctx, expr, 
                                               containingElement, action);

            try {
                return new QName(result);
            }
            catch (System.ArgumentException e) {
                Exception wrapped = 
                       new UserCodingErrorException("Client.IllegalDocument", e,
                                                    M_errors.GetText("xpath-qname-empty"), 
                                                    new object[] 
                                                    { ActionSynopsis(action), 
                                                                 containingElement});
                
                if (wrapped == e) {
                    throw;
                }
                else {
                    throw wrapped;
                }
            }
            catch (QName.UnknownNamespaceException e) {
                Exception wrapped = 
                       new UserCodingErrorException("Client.IllegalDocument", e,
                                                    M_errors.GetText("xpath-qname-exception"), 
                                                    new object[] 
                                                    { ActionSynopsis(action),
                                                                 containingElement, 
                                                                 e.GetQname(), e.GetPrefix()});
                if (wrapped == e) {
                    throw;
                }
                else {
                    throw wrapped;
                }
            }
        }

        /// <summary>
        /// Synthetic and embedded services never count as having an unmanaged endpoint. Any other
        /// service has one exactly when it is sendable.
        /// </summary>
        public  virtual    bool HasUnmanagedEndpoint(WebService service,
                                                     AgentConfig conf) {

            if (service.IsSynthetic(conf) || service.IsEmbedded(conf)) {
                
                return false;
            }

            return service.IsSendable();
        }

        /// <summary>
        /// If useUnmanaged is set, this returns true without checking the service; FindOrBuildWSC
        /// then rejects a service that has no unmanaged endpoint. Otherwise it follows the
        /// preference only when it can be met. For example, with preferDirect true and an embedded
        /// service, this returns false and the managed client is used.
        /// </summary>
        public virtual bool UseDirectEndpoint(AgentConfig conf, WebService service,
                                              bool useUnmanaged) {
            if (useUnmanaged) {
                return true;
            }

            return M_preferDirect && HasUnmanagedEndpoint(service, conf);
        }
    }
}
