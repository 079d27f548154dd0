/*
 * Builds one web service registration from a configuration element. Configure reads the name, the
 * WSDL source, the listener, sender and SOAP address children. Initialize then loads the WSDL,
 * resolves a single service and port, checks the binding and indexes the binding's operations by
 * name. A WSDL load records the files it fetches into a new collection, and if a fresh load fails
 * it falls back to a copy kept in an older collection; both collections are held only while the
 * public constructor runs. Later, BuildRuntimeWebService compiles listener and sender
 * configuration, derives runtime URLs and registers either a UserWebService or, for an unmanaged
 * registration whose WSDL could not be read, an UninitializedWebService placeholder.
 */
using System;
using System.IO;
using System.Xml;

using BrileRix.Framework;
using BrileRix.Framework.Net;
using BrileRix.Framework.Util;

using BrileRix.AgentNS.Storage;

using BrileRix.Protocol;
using BrileRix.Util.Text;

using BrileRix.XmlSchema;
using BrileRix.Wsutility.Wsdl;
using BrileRix.Xmlaccess.Digester;
using BrileRix.Xmlaccess.Utils;
using BrileRix.Xmlaccess.Xml;
using BrileRix.Logging;
using BrileRix.AgentNS.BackplaneNS;
using StandardBackplane = BrileRix.AgentNS.BackplaneNS.StandardBackplane;

namespace BrileRix.AgentNS.BackplaneNS
{
    using DOM = BrileRix.Xmlaccess.Xml.DOM;
    /**
     * @class com.brilerix.agent.backplane:WebServiceRegistration
     *        WebServiceRegistration stores the information required to create a WebService.
     *        It collects data about a Web Service from a {@link com.brilerix.agent.backplane.WebServiceConfigurator WebServiceConfigurator}.
     *        When this information is complete, the configurator calls Initialize to
     *        load and validate a WSDL document, then create one or more WebServices.
     */
    internal class WebServiceRegistration : MessageEventObject {
        /** tag for an soap address element (service start point). */
        internal const string ADDRESS_TAG = "address";

        /** tag for wsdlSource. */
        internal const string WSDL_SRC_TAG = "wsdlSource";

        /// <summary>
        /// Fully qualified class name used both to obtain the logger and to build the message of
        /// the exception thrown by GetWSDLAddress.
        /// </summary>
        private static readonly string CLASS_NAME = "com.brilerix.agent.backplane"
                                                    + ".WebServiceRegistration";

        private static readonly TextManager M_txtMgr = Package.Errors;
        private static Logger M_logger = Logger.GetLogger(CLASS_NAME);

        /// <summary>
        /// Qualified name of the registration; set from the "name" attribute in Configure, or
        /// derived from the resolved service name in ReadWSDL when no name was configured.
        /// </summary>
        protected internal QName M_qname;

        protected internal string M_service;
        protected internal string M_port;
        protected internal string M_wsdl;
        protected internal UserPasswordCredentials M_credentials;

        /// <summary>
        /// The WSDL port chosen in ReadWSDL; it stays null, or is reset to null, whenever WSDL
        /// validation fails, and the later steps treat a null port as "not usable".
        /// </summary>
        protected internal Port M_wsdlPort;
        protected internal WSDLReader M_reader;
        /// <summary>
        /// The configuration element is kept until BuildRuntimeWebService so that SetRuntimeURLs
        /// can attach errors to it; it is cleared at the end of the build.
        /// </summary>
        private XmlElement M_configDoc;

        protected internal string M_targetNS;
        /// <summary>
        /// Service endpoint: taken from a soap:address child in the configuration if one is
        /// present, otherwise filled in from the WSDL port's address during ReadWSDL.
        /// </summary>
        protected internal string M_location;
        /// <summary>
        /// Path at which the service is exposed, from the "relativeURL" attribute or computed in
        /// SetRuntimeURLs.
        /// </summary>
        protected internal string M_runtimeURL;
        protected internal string M_wsdlRuntimeURL;

        protected internal ListenerConfig M_listenerConfig;
        protected internal SenderConfig M_senderConfig;

        /// <summary>
        /// Defaults to the SOAP protocol; GetWSDLPort replaces it only when a port is named
        /// explicitly in configuration.
        /// </summary>
        protected internal Protocol M_protocol = SOAPProtocol.GetInstance();
        /// <summary>
        /// Maps a bare WSDL operation name to its OperationExtension; filled by AddOperations and
        /// handed to the runtime web service.
        /// </summary>
        protected internal JHashMap M_nameToOpExtMap;

        protected internal bool M_managed;
        protected internal bool M_enabled;
        protected internal bool M_synthetic;
        protected internal bool M_initialized;
        /// <summary>
        /// Set only when an unmanaged registration fails to read its WSDL, so that
        /// BuildRuntimeWebService registers a placeholder instead of dropping the service.
        /// </summary>
        protected internal bool M_uninitOK;
        /// <summary>
        /// Copied from the listener configuration in Configure and passed to the runtime web
        /// service.
        /// </summary>
        private bool M_passive;

        protected internal AuthenticationReference M_authnRef;

        protected internal string M_myNS;
        protected internal StandardBackplane M_backplane;

        /// <summary>
        /// Stored WSDL files from an earlier load (the fallback source) and the collection that
        /// records files for this load; both are non-null only during the public constructor.
        /// </summary>
        private PersistentFileCollection M_oldWSDLCollection;
        private PersistentFileCollection M_newWSDLCollection;

        /// <summary>
        /// MessageEventStmt objects gathered by ApplyMsgEvt and merged into the runtime service
        /// only for managed registrations.
        /// </summary>
        private JArrayList MsgEvts;

        /*
         * Private Constructor used by both public constructors.
         */

        protected internal WebServiceRegistration(AgentConfig newConf,
                                                  bool managed, bool enabled,
                                                  bool noImplicitForward)
        {
            // Must run first, because the operation map and event list it creates are used by
            // every later step.
            InitializeInstanceFields();
            // The backplane must be a StandardBackplane; SetRuntimeURLs later reads its agent
            // type.
            M_backplane = (StandardBackplane) newConf.GetBackplane();
            M_managed = managed;
            M_enabled = enabled;
            // The noImplicitForward flag is kept as M_synthetic and later passed through to the
            // UserWebService.
            M_synthetic = noImplicitForward;
        }

        /**
         * Construct a WebService from configuration XML
         *
         * @param wsc  the WebServiceConfigurator managing the configuration
         * @param root an XmlElement to read from.
         * @throws SwitchAgentError if user tries to register JBI and Statistics web services
         */
        public WebServiceRegistration(WebServiceConfigurator wsConf,
                                      AgentConfig newConf, XmlElement configDoc,
                                      bool managed, bool enabled, bool noImplicitForward)
            : this(newConf, managed, enabled, noImplicitForward)
        {
            // The WSDL collections are borrowed from the configurator only for the load done by
            // Initialize below; they are released once the constructor finishes.
            M_oldWSDLCollection = wsConf.M_oldWSDLCollection;
            M_newWSDLCollection = wsConf.M_newWSDLCollection;
            M_configDoc = configDoc;
            // Configure must run before Initialize: it supplies M_wsdl, M_service, M_port and
            // M_credentials, which ReadWSDL relies on.
            Configure(newConf, configDoc);
            Initialize(newConf, configDoc);
            // After this point GetWSDLReader no longer records fetched files and has no stored
            // copy to fall back on.
            M_newWSDLCollection = null;
            M_oldWSDLCollection = null;
        }

        /*
         * FIND_WS-LOAD: For finding interesting lines related to the WebService load path.
         */
        /**
         * Initialize a previously configured WebService. Check for legal configuration.
         * @param root an XmlElement to read from.
         * @throws SwitchAgentError if WSDL cannot be found or checked.
         */
        internal virtual bool Initialize(BrileRix.Xmlaccess.Digester.Digester newConf, XmlElement configDoc)
        {
            // Idempotent: once the WSDL has been read successfully, repeated calls do nothing and
            // report success.
            if (M_initialized) return true;

            // ReadWSDL sets M_initialized only when every check passes. It returns true without
            // initializing when no reader could be built, because that error was already reported,
            // so the caller can see true while IsInitialized is false.
            bool retval = ReadWSDL(newConf, configDoc);
            if (!M_initialized) {
                return retval;
            }

            // Post-WSDL configuration and operation indexing both need M_wsdlPort, so they run
            // only after a fully successful read.
            ConfigurePostWSDL();
            // logic relies on wsdl
            AddOperations(newConf);

            return true;
        }


        /*
         * Get the location attribute. Used mostly by stats to suppress the creation of their web service.
         */
        public virtual string GetLocation()
        {
            return M_location;
        }

        /**
         * Get the Name of the web service. Same as the base class version, except that the
         *  name has the personalization namespace, if nec.
         */
        public override QName GetName()
        {
            // Before a name is known (no "name" attribute and no WSDL service read yet), a
            // placeholder name in the current namespace is returned instead of null.
            return (M_qname != null) ? M_qname : new QName(M_myNS, "-UNNAMED-");
        }

        /**
         * check if this was a managed web service (ie. track statistics, knows ops)
         * @return <code>true</code> if managed, <code>false</code> otherwise.
         */
        public virtual bool IsManaged()
        {
            return M_managed;
        }

        /**
         * Check if this configuration is inited with runtime requirements
         * @return <code>true</code> if yes, <code>false</code> if upon reconfig
         * WSDL is not prsent/accessible.
         */
        public virtual bool IsInitialized()
        {
            return M_initialized;
        }

        /*
         * Get the target URL of the web service (not the original value, but the value after our URL prefixing).
         * Used by both WSDL management and LoadBalancerManager.
         */
        public virtual string GetTargetURL()
        {
            // Returns the same value as GetLocation: the endpoint from configuration or from the
            // WSDL address.
            return M_location;
        }

        /*
         * Get the URL that is the WSDL docuement that describes me.
         */
        public virtual string GetTargetWSDL()
        {
            return M_wsdl;
        }

        /*
         * 	Get the service name for this web service. No namespace.
         */
        public virtual string GetService()
        {
            return M_service;
        }

        /*
         * 	Get the port name for this web service. No namespace.
         */
        public virtual string GetPort()
        {
            return M_port;
        }

        /*
         *  Get the target namespace of the WSDL document for this web service.
         */
        public virtual string GetTargetNamespace()
        {
            return M_targetNS;
        }

        /*
         *  Get the wsdl url for this web service.
         */
        public virtual string GetWsdlURL()
        {
            return M_wsdl;
        }

        /**
         * Get the WSDL Protocol for this registration
         * @return protocol for this registration
         */
        public virtual Protocol GetProtocol()
        {
            return M_protocol;
        }


        /**
         * Get the operations map of this WebService Registration
         * @return JHashMap that holds mapping of opname->WSDL Op. Extension
         */
        internal override IJMap GetNameToOpMap()
        {
            return M_nameToOpExtMap;
        }

        #region configuration

        private void InitializeInstanceFields()
        {
            // Creates the collections that ApplyMsgEvt and AddOperations add to; called from the
            // protected constructor before any other field is touched.
            M_nameToOpExtMap = new JHashMap();
            MsgEvts = new JArrayList();
        }

        /**
             * Configure a web service from XML file marked with tag WEB_SVCS_TAG from conf file
             *
             * @param root an XmlElement to read from.
             *
             * @throws SwitchAgentError if user tries to register JBI and Statistics web services
             */
        protected internal virtual void Configure(AgentConfig newConf, XmlNode rootNode)
        {
            M_myNS = newConf.GetCurrentNS();
            XmlElement root = (XmlElement)rootNode;
            // The name is optional; without it the QName is derived later from the WSDL service
            // name.
            string name = XMLUtil.GetAttr(root, null, "name");
            if (name != null) {
                // The QName is built before the wildcard checks, so a rejected name still leaves
                // M_qname set; the early return then leaves M_wsdl null and ReadWSDL fails.
                M_qname = newConf.BuildDefinitionQName(name, false);
                // A bare "*" and any name containing "*" give different error messages; e.g. "*"
                // hits the first check and "orders*" the second.
                if (name.Equals("*")) {
                    newConf.ReportError(AgentConfig_Constants.ERROR, rootNode, null,
                                        M_txtMgr, "not-star-only");
                    return;
                }
                if (name.IndexOf("*") != -1) {
                    newConf.ReportError(AgentConfig_Constants.ERROR, rootNode, null,
                                        M_txtMgr, "nonpattern-star-only", name);
                    return;
                }
            }

            WSDLSource wsdlSource = null;
            M_senderConfig = null;
            // Child elements are classified by name in one pass; elements of any other kind are
            // ignored. If a kind appears more than once, the last listener, sender or address
            // element read wins.
            for (XmlElement elem = DOM.GetFirstChildElement(rootNode);
                 elem != null; elem = DOM.GetNextElement(elem)) {
                if (DOM.IsNodeNamed(elem, "http://namespace.brilerix.com/amf", WSDL_SRC_TAG)) {
                    // Only the first wsdlSource element is used; every further one is reported as
                    // an error and skipped.
                    if (wsdlSource != null) {
                        newConf.ReportError(AgentConfig_Constants.ERROR,
                                            elem, null,
                                            M_txtMgr, "multi-wsdl-source");
                    } else {
                        wsdlSource = ReadWSDLSource(newConf, elem);
                    }
                } else if (SenderConfig.MatchesTag(elem)) {
                    M_senderConfig = SenderConfig.Read(newConf, elem);
                    if (M_senderConfig != null){
                        // M_qname may still be null here when no name attribute was given; the
                        // sender config is attached to the port and authentication reference later
                        // in ConfigurePostWSDL.
                        M_senderConfig.SetServiceName(M_qname);
                    }
                } else if (ListenerConfig.MatchesTag(elem)) {
                    M_listenerConfig = ListenerConfig.Read(newConf, elem);
                    // The listener configuration keeps a back reference to this registration.
                    M_listenerConfig.SetWsReg(this);
                    M_passive = M_listenerConfig.IsPassive();
                } else if (DOM.IsNodeNamed(elem, "http://schemas.xmlsoap.org/wsdl/soap/", ADDRESS_TAG)) {
                    // An explicit soap:address in configuration takes precedence; ReadWSDL only
                    // uses the WSDL address when this stays null.
                    M_location = XMLUtil.GetAttr(elem, null, "location");
                }
            }

            // Without a wsdlSource the remaining fields stay null, and ReadWSDL then returns
            // false.
            if (wsdlSource == null) {
                newConf.ReportError(AgentConfig_Constants.ERROR, rootNode, null,
                                    M_txtMgr, "no-wsdl-source", name);
                return;
            }

            M_wsdl = wsdlSource.GetWSDL();
            M_service = wsdlSource.GetService();
            M_port = wsdlSource.GetPort();
            M_credentials = wsdlSource.GetCredentials();
            // The relative URL lives on the registration element itself, not on wsdlSource;
            // SetRuntimeURLs validates or computes it later.
            M_runtimeURL = XMLUtil.GetAttr(root, null, "relativeURL");
            // This authentication reference is for the service as a whole and is handed to the
            // sender config; the one read inside ReadWSDLSource only supplies credentials for
            // fetching the WSDL.
            M_authnRef = AgentAuthnUtils.ReadReference(newConf, root);
            M_logger.Log(Level.FINEST, "Authentication Definition "
                                       + Support.ToString(M_authnRef == null ? "not " : "")
                                       + "found for webService name \"{0}\"", GetName());
        }

        private void ConfigurePostWSDL()
        {
            // A default sender config is created when none was configured, so the runtime always
            // has one to attach the resolved port and authentication to.
            if (M_senderConfig == null) {
                M_senderConfig = new SenderConfig();
            }
            M_senderConfig.SetPort(M_wsdlPort);
            M_senderConfig.SetAuthnRef(M_authnRef);
        }

        internal virtual WSDLSource ReadWSDLSource(AgentConfig conf, XmlElement elem)
        {
            string wsdl = null;
            string service = null;
            string port = null;
            UserPasswordCredentials credentials = null;
            // The wsdl attribute is required and GetRequiredAttr reports its absence; service and
            // port are optional and are resolved from the WSDL in GetWSDLService and GetWSDLPort
            // when missing.
            wsdl = conf.GetRequiredAttr(elem, null, "wsdl", "web service WSDL URI");
            service = XMLUtil.GetAttr(elem, null, "service");
            port = XMLUtil.GetAttr(elem, null, "port");
            AuthenticationReference a = AgentAuthnUtils.ReadReference(conf, elem);
            AuthenticationDefinition ad = AgentAuthnUtils.Compile(conf, a);
            // Only user/password definitions are used as WSDL fetch credentials; any other
            // compiled definition, or none, leaves credentials null.
            if (ad is UserPasswordCredentials) {
                credentials = (UserPasswordCredentials)ad;
            }
            return new WSDLSource(wsdl, service, port, credentials);
        }

        /// <summary>
        /// Holds the four values read from a wsdlSource element until Configure copies them into
        /// the registration.
        /// </summary>
        internal class WSDLSource
        {
            internal WSDLSource(String wsdl, String service, String port)
            {
                M_wsdl = wsdl;
                M_service = service;
                M_port = port;
            }

            internal WSDLSource(String wsdl, String service, String port,
                                UserPasswordCredentials credentials)
            {
                M_wsdl = wsdl;
                M_service = service;
                M_port = port;
                M_credentials = credentials;
            }

            internal virtual string GetWSDL()
            {
                return M_wsdl;
            }

            internal virtual string GetService()
            {
                return M_service;
            }

            internal virtual string GetPort()
            {
                return M_port;
            }

            internal virtual UserPasswordCredentials GetCredentials()
            {
                return M_credentials;
            }

            internal string M_wsdl;
            internal string M_service;
            internal string M_port;
            internal UserPasswordCredentials M_credentials;
        }

        protected internal virtual bool ReadWSDL(Digester newConf, XmlElement root)
        {
            // No WSDL URI means Configure failed or returned early; there is nothing to load.
            if (M_wsdl == null) {
                return false;
            }
            // GetWSDLReader reports its own errors and returns null on failure.
            M_reader = GetWSDLReader(newConf, root, M_wsdl, M_credentials);
            if (M_reader == null) {
                // Returns true although nothing was initialized: the failure is already reported,
                // and for unmanaged services M_uninitOK lets a placeholder be built later.
                return true;
            }

            // Service and port resolution each report their own errors and return null; either
            // failure stops validation here.
            Service wsdlService = GetWSDLService(newConf, root, M_reader);
            if (wsdlService == null) {
                return false;  // must have at least one valid service port.
            }

            M_wsdlPort = GetWSDLPort(newConf, root, wsdlService);
            if (M_wsdlPort == null) {
                return false;
            }

            // With no configured name the registration is named after the resolved service, e.g.
            // service "OrderService" in namespace N gives the QName {N}OrderService.
            if (M_qname == null) {
                M_qname = new QName(M_myNS, M_service);
            }

            // The protocol checks the port's binding; on rejection the port is cleared, so the
            // later steps treat the registration as unusable.
            if (!M_protocol.CheckBinding(newConf, M_qname.ToString(), root,
                                         M_wsdlPort.GetBinding())) {
                M_wsdlPort = null;
                return false;
            }

            // The target namespace is taken from the reader, i.e. from the top-level WSDL
            // document.
            M_targetNS = M_reader.GetTargetNamespace();

            // this is the Passive mode check
            if (M_location == null) {
                M_location = GetWSDLAddress();
                if (M_location == null) {
                    newConf.ReportError(AgentConfig_Constants.ERROR, root, null, M_txtMgr,
                                        "port-missing-address", M_service, M_wsdlPort.GetName());
                    M_wsdlPort = null;
                    return false;
                }
            }
            // Set only after every check has passed; Initialize and BuildRuntimeWebService depend
            // on this flag.
            M_initialized = true;
            return true;
        }

        protected internal virtual void AddOperations(Digester newConf)
        {
            // Same condition as HasValidWSDL; without a complete WSDL setup no operations are
            // indexed.
            if (M_wsdl == null || M_reader == null || M_service == null || M_wsdlPort == null
                || M_qname == null) {
                return;
            }
            IJIterator opIter = GetWSDLOperations();
            while (opIter.HasNext()) {
                OperationExtension wsdlOp = (OperationExtension)opIter.Next();
                // The qualified name, e.g. "{N}Orders.getOrder", is used only for the log message;
                // the map below is keyed by the bare operation name.
                string opName = Support.ToString(GetName()) + "."
                                + Support.ToString(wsdlOp.GetOperation().GetName());
                if (M_logger.IsLoggable(Level.FINEST)) {
                    M_logger.Log(Level.FINEST, "found WSDL operation {0} for {1}", opName, M_qname);
                }
                M_nameToOpExtMap.Put(wsdlOp.GetOperation().GetName(), wsdlOp);
            }
        }

        #region Wsdl reading-here

        /// <summary>
        /// Returns a reader with no errors, either freshly loaded or rebuilt from a stored copy, or
        /// null after reporting why the WSDL could not be loaded.
        /// </summary>
        protected internal virtual BrileRix.Wsutility.Wsdl.WSDLReader GetWSDLReader(Digester conf,
                                                                                      XmlElement root,
                                                                                      string urlString,
                                                                                      UserPasswordCredentials credentials)
        {
            try {
                // Lets the backplane know which WSDL URL is about to be fetched; only done for
                // AgentConfig instances.
                if (conf is AgentConfig) {
                    AgentConfig aconf = (AgentConfig)conf;
                    ((StandardBackplane)aconf.GetBackplane()).AboutToReadWSDL(urlString);
                }
                WSDLReader reader = new WSDLReader();
                PersistentFileCollector collector = null;
                // When a new collection is present, the reader fetches through the collector's URI
                // finder so that every file read is recorded; the files are kept only if the load
                // succeeds.
                if (M_newWSDLCollection != null) {
                    collector =
                        M_newWSDLCollection.GetCollector(reader.GetCredentialFinder());
                    reader.SetUriFinder(collector.GetUriFinder());
                }
                reader.SetCredentials(credentials);
                reader.SetCollectSchema(true);
                UriFormatException use = null;
                IOException iox = null;
                WSDLReader.WSDLFileException wsdlError = null;
                Exception error = null;
                JUrl url = null;
                String absURL = urlString;
                try {
                    url = new JUrl(urlString);
                    // The normalized URL string is the key for the stored-copy lookup; if the URL
                    // cannot be parsed, the raw string is used instead.
                    absURL = url.ToString();
                    reader.Read(url);
                    // A read can end without an exception but with errors; that case also falls
                    // through to the stored-copy fallback.
                    if (!reader.HasErrors()) {
                        if (collector != null) {
                            collector.AcceptFiles();
                        }
                        return reader;
                    }
                } catch (UriFormatException x) {
                    use = x;
                    error = use;
                } catch (IOException x) {
                    iox = x;
                    error = iox;
                } catch (WSDLReader.WSDLFileException x) {
                    wsdlError = x;
                    error = wsdlError;
                }
                // Load failed. See if we have a stored copy.
                PersistentFile pf = null;
                // The fallback needs both the old collection and a stored top-level file for this
                // URL; otherwise the original failure is reported below.
                if (M_oldWSDLCollection != null) {
                    pf = M_oldWSDLCollection.GetTopLevelFile(absURL);
                }
                if (pf != null) {
                    WSDLReader storedReader = new WSDLReader();
                    // The stored reader resolves the same URL through the stored file's finder, so
                    // it reads the saved documents rather than the network.
                    storedReader.SetUriFinder(pf.GetFinder());
                    try {
                        storedReader.Read(new JUrl(urlString));
                        if (!storedReader.HasErrors()) {
                            string err;
                            // The warning carries the original exception if there was one,
                            // otherwise the fresh reader's error list.
                            if (error != null) {
                                err = error.ToString();
                            } else {
                                err = reader.GetErrors().ToString();
                            }
                            conf.ReportError(AgentConfig_Constants.WARNING, root, error,
                                             M_txtMgr, "wsdl-read-from-storage",
                                             urlString, err);
                            // The stored file is carried into the new collection so that it stays
                            // available for a later fallback.
                            M_newWSDLCollection.ImportTopLevelFile(pf);
                            return storedReader;
                        }
                    } catch (Exception) {
                        // go ahead and use "reader"
                    }
                }
                // The captured exception is rethrown so that the outer catch clauses report it
                // according to its type; the order matters only because at most one of them is
                // set.
                if (use != null) {
                    throw use;
                }
                if (iox != null) {
                    throw iox;
                }
                if (wsdlError != null) {
                    throw wsdlError;
                }
                // Reached when the fresh read produced errors without throwing and no stored copy
                // helped; the reader's own errors are reported.
                conf.ReportErrors(reader.GetErrors());
            } catch (UriFormatException exc) {
                conf.ReportError(AgentConfig_Constants.ERROR, root,
                                 null, M_txtMgr,
                                 "bad-wsdl-url", urlString, exc);
            } catch (IOException exc) {
                conf.ReportError(AgentConfig_Constants.ERROR, root,
                                 null, M_txtMgr,
                                 "bad-wsdl-io", urlString, exc);
            } catch (WSDLReader.WSDLFileException exc) {
                // For managed services a WSDL content error is an error; an AgentConfig reports it
                // as a partial configuration error.
                if (M_managed) {
                    if (conf is AgentConfig) {
                        AgentConfig aconf = (AgentConfig)conf;
                        aconf.ReportPartialConfigError(AgentConfig_Constants.ERROR,
                                                       root, null, M_txtMgr,
                                                       "bad-wsdl-read", exc.Message);
                    } else {
                        conf.ReportError(AgentConfig_Constants.ERROR,
                                         root, null, M_txtMgr,
                                         "bad-wsdl-read", exc.Message);
                    }
                } else {
                    conf.ReportError(AgentConfig_Constants.WARNING, root,
                                     null, M_txtMgr,
                                     "bad-wsdl-read-for-target", urlString, exc);
                    // An unmanaged registration only gets a warning and is marked so that
                    // BuildRuntimeWebService registers an UninitializedWebService.
                    M_uninitOK = true;
                }
            }
            return null;
        }

        private Service GetWSDLService(Digester newConf, XmlElement root,
                                       WSDLReader reader)
        {
            Service wsdlService = null;
            // With no configured service, exactly one service with an HTTP SOAP binding must
            // exist; zero or several are reported as errors.
            if (M_service == null) {
                IJCollection serviceCollection =
                    reader.GetServices(SOAPBinding.HTTP_FILTER);
                IJIterator it = serviceCollection.Iterator();
                if (!it.HasNext()) {
                    newConf.ReportError(AgentConfig_Constants.ERROR, root,
                                        null, M_txtMgr,
                                        "no-soap-services", M_wsdl);
                    return null;
                }
                wsdlService = (Service)it.Next();
                if (it.HasNext()) {
                    string names = null;
                    // The names are collected again into a JTreeSet and listed as "(A, B)" in the
                    // error message.
                    serviceCollection = new JTreeSet(serviceCollection);
                    it = serviceCollection.Iterator();
                    while (it.HasNext()) {
                        if (names == null) {
                            names = "(";
                        } else {
                            names += ", ";
                        }
                        Service s = (Service)it.Next();
                        names += Support.ToString(s.GetName().GetOriginalName());
                    }
                    names += ")";
                    newConf.ReportError(AgentConfig_Constants.ERROR, root,
                                        null, M_txtMgr,
                                        "many-soap-services", M_wsdl, names);
                    return null;
                }
                string targetNS = wsdlService.GetName().GetNamespace();

                // The service name is stored in short form when it is in the WSDL's target
                // namespace, otherwise in full form. For example, with target namespace N, a
                // service in N is stored by its local name, while a service in another namespace M
                // is stored by its full name.
                if (targetNS == null ||
                    targetNS.Equals(reader.GetTargetNamespace())) {
                    M_service = wsdlService.GetName().GetLocalname();
                } else {
                    M_service = wsdlService.GetName().GetFullname();
                }

            } else {
                // A configured service name is looked up directly; unlike the automatic path, it
                // is not filtered by binding.
                wsdlService = reader.GetService(M_service);
                if (wsdlService == null) {
                    newConf.ReportError(AgentConfig_Constants.ERROR, root,
                                        null, M_txtMgr,
                                        "service-not-found", M_service);
                    return null;
                }
            }
            return wsdlService;
        }

        private Port GetWSDLPort(Digester newConf, XmlNode root,
                                 Service wsdlService)
        {
            Port wsdlPort = null;
            // The port is resolved the same way as the service: with none configured, exactly one
            // HTTP SOAP port must exist, and its name is then stored in M_port.
            if (M_port == null) {
                IJCollection portCollection =
                    wsdlService.GetPorts(SOAPBinding.HTTP_FILTER);
                IJIterator it = portCollection.Iterator();
                if (!it.HasNext()) {
                    newConf.ReportError(AgentConfig_Constants.ERROR, root,
                                        null, M_txtMgr,
                                        "no-soap-ports", M_wsdl, M_service);
                    return null;
                }
                wsdlPort = (Port)it.Next();
                if (it.HasNext()) {
                    string names = null;
                    it = portCollection.Iterator();
                    while (it.HasNext()) {
                        if (names == null) {
                            names = "(";
                        } else {
                            names += ", ";
                        }
                        Port p = (Port)it.Next();
                        names += Support.ToString(p.GetName());
                    }
                    names += ")";
                    newConf.ReportError(AgentConfig_Constants.ERROR, root,
                                        null, M_txtMgr,
                                        "many-soap-ports", M_wsdl, M_service,
                                        names);
                    return null;
                }
                // On the automatic path M_protocol keeps its default SOAP instance, which fits
                // because only HTTP SOAP ports were candidates.
                M_port = wsdlPort.GetName();
            } else {
                wsdlPort = wsdlService.GetPort(M_port);
                if (wsdlPort == null) {
                    newConf.ReportError(AgentConfig_Constants.ERROR,
                                        root,
                                        null, M_txtMgr, "port-not-found",
                                        M_port, M_service);
                    return null;
                }
                // An explicitly named port may use any binding, so the protocol is looked up from
                // the binding, and an unsupported binding is an error.
                M_protocol = Protocol.FindProtocol(wsdlPort.GetBinding());
                if (M_protocol == null) {
                    newConf.ReportError(AgentConfig_Constants.ERROR, root,
                                        null, M_txtMgr,
                                        "port-binding-not-supported",
                                        wsdlPort.GetBinding().GetBindingName(),
                                        M_port, M_service);
                    return null;
                }
            }
            return wsdlPort;
        }


        protected internal virtual IJIterator GetWSDLOperations()
        {
            // Without a resolved port an empty iterator is returned, so callers need no null
            // check.
            if (M_wsdlPort == null) {
                return new JArrayList().Iterator();
            }
            return M_wsdlPort.GetBinding().GetOperations().Iterator();
        }

        private string GetWSDLAddress()
        {
            // Only ReadWSDL calls this, after the port has been resolved; any other caller must
            // make sure M_wsdlPort is set first.
            if (M_wsdlPort == null) {
                throw new InvalidOperationException(Support.ToString(CLASS_NAME)
                                                    + ".getWSDLAddress called before wsdlPort set.");
            }
            AddressExtension addrExt = M_wsdlPort.GetAddress();
            // A port without an address extension yields null, which ReadWSDL reports as
            // "port-missing-address".
            if (addrExt == null) {
                return null;
            }
            return M_protocol.AddrGetLocation(addrExt);
        }

        internal virtual OperationExtension GetWSDLOpExt(string opName)
        {
            // Scans the binding's operations instead of M_nameToOpExtMap, so it works even before
            // AddOperations has run; the first operation whose name matches is returned, or null.
            for (IJIterator it = GetWSDLOperations(); it.HasNext(); ) {
                OperationExtension wsOp = (OperationExtension)it.Next();
                BrileRix.Wsutility.Wsdl.Operation op = wsOp.GetOperation();
                if (op.GetName().Equals(opName)) {
                    return wsOp;
                }
            }
            return null;
        }

        #endregion

        internal virtual void SetRuntimeURLs(Digester conf, XmlElement root)
        {
            // Without a name both URLs fall back to empty strings.
            if (M_qname == null) {
                M_runtimeURL = "";
                M_wsdlRuntimeURL = "";
            }

            // Proxy agents expose the service at their own relative path; other agent types serve
            // it at the path of the target location.
            if (M_backplane.GetAgentType() == AgentType.PROXY) {
                if (M_runtimeURL == null) {
                    M_runtimeURL =
                        M_listenerConfig.GenerateDefaultRelativeURL(M_qname.GetLocalname());
                    // Both the generated and the configured path are normalized to start with "/",
                    // e.g. "orders" becomes "/orders".
                    if (!M_runtimeURL.StartsWith("/")) {
                        M_runtimeURL = "/" + Support.ToString(M_runtimeURL);
                    }
                } else {
                    if (!M_runtimeURL.StartsWith("/")) {
                        M_runtimeURL = "/" + Support.ToString(M_runtimeURL);
                    }
                }
                // "/management" is reserved; the clash is reported but the value is not changed.
                if (M_runtimeURL.Equals("/management")) {
                    conf.ReportError(AgentConfig_Constants.ERROR, root, null, M_txtMgr,
                                     "relative-url-mgmt", GetName());
                }

                // The WSDL path comes from the listener configuration and may be null; only a
                // non-null value is prefixed with "/".
                M_wsdlRuntimeURL =
                    M_listenerConfig.GenerateWSDLRelativeURL(M_qname.GetLocalname(), M_runtimeURL);
                if (M_wsdlRuntimeURL != null && !M_wsdlRuntimeURL.StartsWith("/")) {
                    M_wsdlRuntimeURL = "/" + Support.ToString(M_wsdlRuntimeURL);
                }
            } else {
                if (M_runtimeURL == null) {
                    try {
                        JUrl url = new JUrl(GetLocation());
                        M_runtimeURL = url.GetPath();
                    } catch (UriFormatException x) {
                        conf.ReportError(AgentConfig_Constants.ERROR, root, null, M_txtMgr,
                                         "location-url-bad", GetName(), GetLocation(), x);
                        // If the location is not a valid URL, the error is reported and the whole
                        // location string is used as the path.
                        M_runtimeURL = GetLocation();
                    }
                    M_wsdlRuntimeURL = null;
                } else {
                    // A configured relativeURL is not allowed outside proxy mode; it is reported
                    // as an error and left as it is.
                    conf.ReportError(AgentConfig_Constants.ERROR, root, null, M_txtMgr,
                                     "relative-url-inserver", GetName());
                }
            }
        }

        internal virtual string GetRuntimeURL()
        {
            return M_runtimeURL;
        }

        #endregion

        #region runtime compiling

        protected internal override void ApplyMsgEvt(MessageEventStmt msgEvt)
        {
            // Statements are only stored here; BuildRuntimeWebService merges them into the runtime
            // service later, and only if the registration is managed.
            MsgEvts.Add(msgEvt);
        }

        internal virtual void BuildRuntimeWebService(AgentConfigStandard conf,
                                                     OperationTable opTable,
                                                     JArrayList templates)
        {
            BuildRuntimeWebService(conf, opTable, templates, false);
        }

        internal virtual void BuildRuntimeWebService(AgentConfigStandard conf,
                                                     OperationTable opTable,
                                                     JArrayList templates,
                                                     bool replace)
        {
            // The condition is true only when the registration is not initialized and M_uninitOK
            // is set. For example, an unmanaged service whose WSDL failed to parse gets a
            // placeholder, while a managed one falls through and stops at the port check below
            // without registering anything.
            if (!(M_initialized || !M_uninitOK)) {
                WebService uninitWebService =
                    new UninitializedWebService(M_qname, this,
                                                M_managed, M_enabled);
                conf.AddWebService(uninitWebService, null);
                return;
            }
            // A registration that failed validation (no port) registers no service.
            if (M_wsdlPort == null) {
                return;
            }
            // The sender config is compiled before the listener config, because the listener's
            // Compile takes the sender config.
            if (M_senderConfig != null) {
                M_senderConfig.Compile(conf);
            }
            AgentMessageListenerManager listenerManager = conf.GetListenerManager();
            // A registration without its own listener config uses the listener manager's default
            // and becomes its owner.
            if (M_listenerConfig == null) {
                M_listenerConfig = listenerManager.GetDefaultListenerConfig();
                M_listenerConfig.SetWsReg(this);
            }

            M_listenerConfig.Compile(conf, M_senderConfig);
            // Must follow the listener setup, because proxy-mode URL generation calls the listener
            // config; M_configDoc is still the element to report errors against.
            SetRuntimeURLs(conf, M_configDoc);
            UserWebService webService =
                NewRuntimeWebService(conf, opTable);

            webService.PrepareForRuntime(conf);

            // Template statements are merged first and this registration's own message events
            // afterwards.
            if (M_managed) {
                // template listener config overrides, but not sender config
                if (templates != null) {
                    for (int i = 0; i < templates.Size(); ++i) {
                        TemplateConfiguration template =
                            (TemplateConfiguration)templates.Get(i);
                        MessageEventStmt mes =
                            new MessageEventStmt(conf, this, template);
                        webService.MergeOpsIn(mes);
                    }
                }
                for (int i = 0; i < MsgEvts.Size(); ++i) {
                    MessageEventStmt mes =
                        (MessageEventStmt)MsgEvts.Get(i);
                    webService.MergeOpsIn(mes);
                }
            }

            // Replace swaps out an existing registered service; otherwise the service is added as
            // new.
            if (replace) {
                conf.ReplaceWebService(webService);
            } else {
                conf.AddWebService(webService, null);
            }

            // Operations are added to the table only for managed services, after the service has
            // been registered.
            if (M_managed) {
                webService.AddOpsToTable(conf, opTable);
            }
            // The element is no longer needed once the runtime service exists; a later build
            // reports URL errors without it.
            M_configDoc = null;
        }

        internal virtual UserWebService NewRuntimeWebService(AgentConfigStandard conf,
                                                             OperationTable opTable)
        {
            // Hands every resolved value, including the operation map and the passive flag, to the
            // runtime service; the listener and sender configs are attached afterwards.
            UserWebService wsvc =
                new UserWebService(conf, M_qname,
                                   M_wsdlPort, M_runtimeURL, M_wsdlRuntimeURL,
                                   M_protocol,
                                   M_location,
                                   M_targetNS, M_wsdl, M_reader,
                                   M_nameToOpExtMap, opTable,
                                   M_passive,
                                   M_managed, M_enabled, M_synthetic);
            wsvc.SetListenerConfig(M_listenerConfig);
            wsvc.SetSenderConfig(M_senderConfig);
            return wsvc;
        }

        internal virtual bool HasValidWSDL()
        {
            // True only when ReadWSDL has resolved every part the runtime service needs; this is
            // the same test AddOperations uses as its guard.
            return (M_wsdl != null && M_reader != null && M_service != null && M_wsdlPort != null
                    && M_qname != null);
        }

        #endregion
    }
}
