namespace BrileRix.Wsm.Model
{
    using System;
    using BrileRix.DataStore.Broker.Query;
    using BrileRix.DOM;
    using BrileRix.Framework;
    using BrileRix.Framework.IO;
    using BrileRix.Framework.Lang;
    using BrileRix.Framework.Util;
    using BrileRix.Logging;
    using BrileRix.Metadata;
    using BrileRix.Metadata.Impl;
    using BrileRix.System_Mappings;
    using BrileRix.System_Mappings.Xml_Mappings;
    using BrileRix.Util;
    using BrileRix.Xmlaccess;
    using BrileRix.Xmlaccess.Xml;
    
    /// <summary>
    ///  Provides the programmatic interface for managing the BrileRix Exception Manager model.
    /// </summary>
    public class ExceptionManager
    {
        private static Logger Lgr = Logger.GetLogger("com.brilerix.wsm.model.ExceptionManager");

        public const string EXM_NAMESPACE = "urn:com.brilerix.exm";

        public const string EXM_PREFIX = "exm";

        public const string WSIL_NAMESPACE = "http://schemas.xmlsoap.org/ws/2001/10/inspection/";

        public const string AP_PREFIX = "ap";

        public const string AP = "http://namespace.brilerix.com/amf";

        public const string SOAP_11_ENV_PREFIX = "soapenv";

        public const string SOAP_11_ENV = "http://schemas.xmlsoap.org/soap/envelope/";

        public const string SOAP_ENV_PREFIX = "soapenv";

        public const string SOAP_ENV = "http://schemas.xmlsoap.org/soap/envelope/";

        public const string WSDL_NAMESPACE = "http://schemas.xmlsoap.org/wsdl/";

        public const string BPELEXT_NAMESPACE = "http://namespace.brilerix.com/bpelext/";

        private JArrayList MApplications;

        private JArrayList MWebServices;

        private JArrayList MAgents;

        private OmPersistence MPersistence;

        private ModelFactory MModelFactory;

        private WebServiceFactory MWebServiceFactory;

        private string MArena;

        private ReadWriteLock MLock;

        public const string TAG_SERVICES = "web-services";

        public const string TAG_APPLICATIONS = "applications";

        /// <summary>
        ///  The NamespaceMap to use for XPath processing
        /// </summary>
        public static NamespaceMap SNsm;

        private int ApplicationIdHighWaterMark;

        public static NamespaceMap GetNsMap()
        {
            return (SNsm);
        }
        
        public ExceptionManager(string arena):base()
        {
            _AP_Init();
            MArena = arena;
            Init();
        }
        
        /// <summary>
        ///  Construct a instance with the given ModelFactory.
        /// </summary>
        /// <param name="modelFactory"></param>
        public ExceptionManager(string arena, ModelFactory modelFactory):base()
        {
            _AP_Init();
            this.MModelFactory = modelFactory;
            this.MArena = arena;
            Init();
        }
        
        /// <summary>
        /// Only used after unconditional load from DB,
        /// to clean up errors in case of bugs that
        /// allowed high id#s during previous transaction.
        /// </summary>
        public virtual void CorrectAppHighWaterMark()
        {
            // The loop only ever raises the mark, so a mark already above every loaded id is kept
            // as it is.
            for (int i = 0, ims = MApplications.Size(); i < ims; i++)
            {
                ApplicationDef appDef = (ApplicationDef) MApplications.Get(i);
                ApplicationIdHighWaterMark = System.Math.Max(ApplicationIdHighWaterMark,
                            appDef.GetIdNumber());
            }
        }
        
        public virtual string GetArena()
        {
            return (MArena);
        }
        
        public virtual ReadWriteLock GetLock()
        {
            return (MLock);
        }
        
        /// <summary>
        /// Initialize the ExceptionManager members.
        /// </summary>
        private void Init()
        {
            MLock = new ReadWriteLock(MArena);
            MApplications = new JArrayList();
            MWebServices = new JArrayList();
            MAgents = new JArrayList();
            if (MModelFactory == null) {
                MModelFactory = new ModelFactoryImpl();
            }
            MWebServiceFactory = new ExceptionManagerWebServiceFactory();
        }
        
        public virtual WebServiceFactory GetWebServiceFactory()
        {
            return (MWebServiceFactory);
        }
        
        public virtual ModelFactory GetModelFactory()
        {
            return (MModelFactory);
        }
        
        public virtual void SetModelFactory(ModelFactory modelFactory)
        {
            MModelFactory = modelFactory;
        }
        
        public virtual int GetAppHighWaterMark()
        {
            return (ApplicationIdHighWaterMark);
        }
        
        public virtual void SetAppHighWaterMark(int value)
        {
            ApplicationIdHighWaterMark = value;
        }
        
        public static NamespaceMap GetExmNamespaceMap()
        {
            return (SNsm);
        }
        
        /// <summary>
        ///  Answers the instances of ApplicationDef registered with the ExceptionManager
        /// </summary>
        /// <returns> array of ApplicationDefs.
        ///  </returns>
        public virtual IJList GetApplications()
        {
            // Sorting happens on every call and reorders the shared list in place; the caller gets
            // the live list rather than a copy.
            JCollections.Sort(MApplications);
            return MApplications;
        }
        
        /// <summary>
        /// Answers a list of applications that match the series of criteria.
        /// </summary>
        /// <param name="crit">criteria that must be met</param>
        /// <returns>the list of apps that match the criteria</returns>
        public virtual IJList GetApplications(Criterion crit)
        {
            JArrayList appList = new JArrayList();
            IJIterator iter = MApplications.Iterator();
            while (iter.HasNext())
            {
                ApplicationDef appDef = (ApplicationDef) iter.Next();
                if (appDef.MeetsCriteria(crit))
                {
                    appList.Add(appDef);
                }
            }
            return (appList);
        }
        
        /// <summary>
        ///  Set the <c>List</c> of applications associated with this model
        /// </summary>
        public virtual void SetApplications(IJList apps)
        {
            // A JArrayList is adopted as it is, so the caller and this model share it afterwards;
            // any other list type is copied into a new list.
            if (apps is JArrayList)
            {
                MApplications = ((JArrayList) apps);
            }
            else
            {
                MApplications = new JArrayList(apps.Size());
                IJIterator iter = apps.Iterator();
                while (iter.HasNext())
                {
                    ApplicationDef appDef = (ApplicationDef) iter.Next();
                    MApplications.Add(appDef);
                }
            }
        }
        
        public virtual void SetWebServices(JArrayList webServices)
        {
            this.MWebServices = webServices;
        }
        
        /// <summary>
        /// Return the list of web services being monitored.
        /// </summary>
        /// <returns>list of web services</returns>
        public virtual JArrayList GetWebServices()
        {
            return (MWebServices);
        }
        
        /// <summary>
        /// Create a copy of this ExceptionManager instance.
        /// Note that the agent is NOT cloned, as it would
        /// be bad to clone the connection to the repository.
        /// </summary>
        /// <returns>the new instance of ExceptionManager</returns>
        public virtual ExceptionManager CloneModel()
        {
            // The copy is produced by writing this model to XML and loading it back, so only what
            // PopulateDocument writes survives the round trip.
            System.Xml.XmlDocument doc = DocumentInstanceFactory.NewDocument();
            PopulateDocument(doc);
            // Going through the constructor without a factory means the copy always uses
            // ModelFactoryImpl, whatever factory this instance holds.
            ExceptionManager em = new ExceptionManager(this.GetArena());
            DocumentInstance di = DocumentInstanceFactory.Create(doc, false);
            di.Invalidate();
            em.LoadFromDocument(di);
            return (em);
        }
        
        /// <summary>
        /// Print out the model as text to the logger.
        /// </summary>
        public virtual void Dump()
        {
            Lgr.Info("===== APPLICATIONS ===================================================");
            for (int i = 0, ims = MApplications.Size(); i < ims; i++)
            {
                ApplicationDef appDef = (ApplicationDef) MApplications.Get(i);
                appDef.Dump("  ");
            }
            Lgr.Info("===== WEB SERVICES ===================================================");
            for (int i = 0, ims = MWebServices.Size(); i < ims;i++)
            {
                WebServiceDef wsDef = (WebServiceDef) MWebServices.Get(i);
                wsDef.Dump("  ");
            }
        }
        
        /// <summary>
        /// Find the WebServiceOperation instance in the AgentDef.  This
        /// method is used to link the operation associated with the application
        /// and the web service listing to be monitored.
        /// </summary>
        /// <param name="wsId">ID of web service</param>
        /// <param name="opName">name of operation (e.g. webservice:webservice:operation)</param>
        /// <returns>the web service operation from the agent
        ///          or null if not found</returns>
        public virtual WebServiceOperationDef FindWebServiceOperationDef(string wsId,
                    string opName)
        {
            // A null id or operation name makes the method return null without searching.
            if (wsId != null && opName != null)
            {
                for (int i = 0, ims = MWebServices.Size(); i < ims; i++)
                {
                    WebServiceDef wsDef = (WebServiceDef) MWebServices.Get(i);
                    // Web service ids are taken as unique: after the first service with a matching
                    // id, the search stops even if none of its operations matches.
                    if (wsDef.GetId().Equals(wsId))
                    {
                        IJCollection opDefs = wsDef.GetOperations();
                        IJIterator iter = opDefs.Iterator();
                        while (iter.HasNext())
                        {
                            WebServiceOperationDef opDef = (WebServiceOperationDef)iter.Next();
                            if (opDef.GetFullName().Equals(opName))
                            {
                                return (opDef);
                            }
                        }
                        break;
                    }
                }
            }
            return null;
        }
        
        /// <summary>
        /// Only used for unit tests, or DDL;
        /// load the ExceptionManager from the given file.
        /// </summary>
        public virtual void LoadFromFile(JFile f)
        {
            LoadFromFile(f, MModelFactory);
        }
        
        /// <summary>
        /// Only used for unit tests, or DDL;
        /// load the ExceptionManager from the given file.
        /// </summary>
        public virtual void LoadFromFile(JFile f, ModelFactory factory)
        {
            JFileInputStream fis = null;
            try
            {
                fis = new JFileInputStream(f);
            }
            catch (System.IO.FileNotFoundException t)
            {
                ThrowableSupport.printStackTraceToConsole(t);
                System.Exception throwable = new ExceptionManagerLoadError(t);
                // A freshly created wrapper is never the caught exception, so this check never
                // rethrows and the wrapped ExceptionManagerLoadError is always thrown.
                if (throwable == t) throw;
                throw throwable;
            }
            DocumentInstance di = null;
            try
            {
                // The second argument is passed as false, the same as in CloneModel.
                di = DocumentInstanceFactory.Create(fis, false);
            }
            catch (System.Xml.XmlException t)
            {
                ThrowableSupport.printStackTraceToConsole(t);
                System.Exception throwable = new ExceptionManagerLoadError(t);
                if (throwable == t) throw;
                throw throwable;
            }
            catch (System.IO.IOException t)
            {
                ThrowableSupport.printStackTraceToConsole(t);
                System.Exception throwable = new ExceptionManagerLoadError(t);
                if (throwable == t) throw;
                throw throwable;
            }
            LoadFromDocument(di);
        }
        
        /// <summary>
        ///  Load the entire model at once.
        /// </summary>
        /// <param name="di">The document containing the model to be loaded
        /// </param>
        public virtual void LoadFromDocument(DocumentInstance di)
        {
            // Services are loaded before applications, because ApplicationDef.ParseApplication
            // receives this manager and runs after the web services and agents of the document are
            // already in place.
            LoadServices(di);
            LoadApps(di);
        }
        
        /// <summary>
        /// Load and merge the Exception Manager model. Ignore any applications
        /// which have not changed the revision level. Return a list of
        /// added or changed applications.
        /// </summary>
        /// <param name="di"> DocumentInstance which conatins values
        /// </param>
        public virtual IJList LoadApps(DocumentInstance di)
        {
            // The previous applications are kept aside so that an entry whose id and version both
            // match the document can be reused as the same object instead of being parsed again.
            JArrayList oldApps = new JArrayList(MApplications);
            JArrayList newApps = new JArrayList();
            // The list is rebuilt from the document, so an application present before but absent
            // from the document is dropped from the model.
            MApplications.Clear();
            
            try
            {
                XPathExpression expr = XPathExpressionFactory.Create(
                            "//exm:environment/exm:applications", SNsm);
                System.Xml.XmlElement appsRoot = (System.Xml.XmlElement) di.Evaluate(expr,
                            di.GetDOM().DocumentElement).AsNodeSet().NextNode();
                if (appsRoot != null) {
                    // A missing highWaterMark attribute reads as "0", so ids are then counted up
                    // from the largest id seen during this load.
                    string hwm = DOM.GetAttr(appsRoot, null, "highWaterMark", "0");
                    try {
                        ApplicationIdHighWaterMark = JInteger.ParseInt(hwm);
                        Lgr.Fine("Current Application High Water Mark=" + ApplicationIdHighWaterMark);
                    } catch (System.FormatException fe) {
                        Lgr.Severe("Illegal Application Id High Water Mark ('" +
                                        Support.ToString(hwm) + "'); using 999");
                        // An unparsable mark falls back to 999, so ids handed out after that start
                        // at 1000 unless a loaded application already holds a larger id.
                        ApplicationIdHighWaterMark = 999;
                    }
                    
                    expr = XPathExpressionFactory.Create("exm:application", SNsm);
                    BrileRix.DOM.NodeIterator apps = di.Evaluate(expr, appsRoot).AsNodeSet();
                    System.Xml.XmlElement appRoot = (System.Xml.XmlElement) apps.NextNode();
                    while (appRoot != null) {
                        string idNumber = DOM.GetAttr(appRoot, null, "idNumber");
                        string version = DOM.GetAttr(appRoot, null, "version");
                        // An id that is missing, unparsable, zero or negative stays -1, and such
                        // an application is never matched against the old list and is always
                        // parsed again.
                        int id = - 1;
                        try {
                            int xx = JInteger.ParseInt(idNumber);
                            if (xx > 0) {
                                id = xx;
                            }
                        } catch (System.FormatException fe) {
                        }      // ignore this error
                        
                        bool unchanged = false;
                        // Only the first old application with a matching id is compared; the break
                        // below stops the search whether or not the versions agree.
                        if (id > 0) {
                            for (int i = 0, ims = oldApps.Size(); i < ims; i++) {
                                ApplicationDef oldApp = (ApplicationDef) oldApps.Get(i);
                                if (oldApp.GetIdNumber() == id) {
                                    // The version goes through the same rule as the id: anything
                                    // unparsable or not positive becomes -1, so an old application
                                    // whose version number is -1 counts as unchanged against such
                                    // a document.
                                    int v = - 1;
                                    try {
                                        int x = JInteger.ParseInt(version);
                                        if (x > 0) {
                                            v = x;
                                        }
                                    } catch (System.FormatException fe) {
                                    }
                                    // ignore for same reason as in id case
                                    if (oldApp.GetVersionNumber() == v) {
                                        Lgr.Fine("Application " + id +
                                                        " has not changed; not replaced");
                                        MApplications.Add(oldApp);
                                        unchanged = true;
                                    } else {
                                        Lgr.Fine("Application " + id +
                                                        " has changed; replacing");
                                    }
                                    break;
                                }
                            }
                        }
                        // The iterator has to advance before the continue, or the same element
                        // would be examined again forever.
                        if (unchanged) {
                            appRoot = (System.Xml.XmlElement) apps.NextNode();
                            continue;
                        }
                        // new application incl. (changed), so process DOM
                        ApplicationDef newApp = ApplicationDef.ParseApplication(di, appRoot, this);
                        // An application parsed with id 0 receives the next free id; with a mark
                        // of 5 it gets 6 and the mark becomes 6.
                        if (newApp.GetIdNumber() == 0) {
                            newApp.SetIdNumber(++ ApplicationIdHighWaterMark);
                            Lgr.Warning("Obsolete App " +
                                            Support.ToString(newApp.GetFullName()) +
                                            " assigned IdNumber=" + newApp.GetIdNumber());
                        }
                        MApplications.Add(newApp);
                        // The returned list holds only the applications parsed in this call, that
                        // is new or changed ones, and never those kept unchanged.
                        newApps.Add(newApp);
                        // The mark is raised to the largest id loaded so far, so later calls to
                        // CreateApplication or CloneApplication cannot hand out an id that is
                        // already taken.
                        ApplicationIdHighWaterMark = System.Math.Max(ApplicationIdHighWaterMark,
                                    newApp.GetIdNumber());
                    appRoot = (System.Xml.XmlElement) apps.NextNode();
                    }
                }
            }
            catch (System.Xml.Xsl.XsltException xe)
            {
                ThrowableSupport.printStackTraceToConsole(xe);
                System.Exception throwable = new ExceptionManagerLoadError(xe);
                if (throwable == xe) throw;
                throw throwable;
            }
            return newApps;
        }
        
        /// <summary>
        /// Load the Exception Agent/Managed Service model.
        /// </summary>
        /// <param name="di"> DocumentInstance which conatins values
        /// </param>
        public virtual void LoadServices(DocumentInstance di)
        {
            // Agents and web services are replaced in full; the persistent store is only
            // overwritten when the document defines one, so an earlier store otherwise stays.
            MAgents.Clear();
            MWebServices.Clear();
            Lgr.Finer("Begin loadServices...");
            
            try
            {
                XPathExpression exprWebService = XPathExpressionFactory.Create(
                            "//exm:environment/exm:web-services/exm:web-service", SNsm);
                XPathExpression exprAgents = XPathExpressionFactory.Create(
                            "//exm:environment/exm:agents/exm:agent", SNsm);
                XPathExpression exprStore = XPathExpressionFactory.Create(
                            "//exm:environment/exm:persistentStore", SNsm);
                
                Lgr.Finer(" Examine 'agent' section");
                BrileRix.DOM.NodeIterator dniA = di.Evaluate(exprAgents,
                            di.GetDOM().DocumentElement).AsNodeSet();
                
                // Agents are read before web services because each web service looks up its agent
                // by the agentRef name in MAgents.
                System.Xml.XmlElement agent_element = (System.Xml.XmlElement) dniA.NextNode();
                while (agent_element != null) {
                    OmAgent agent = null;
                    try {
                        agent = MWebServiceFactory.NewAgentInstance(di, agent_element);
                    } catch (System.UriFormatException ume) {
                        // An agent with a malformed URL is logged and skipped, whereas a malformed
                        // web-service URL below aborts the whole load.
                        Lgr.Severe("Poorly formed agent url: " + Support.ToString(ume.Message));
                    }
                    if (agent != null) {
                        Lgr.Finer("  Agent WSDL URI=" + Support.ToString(agent.GetWsdlUrlString()));
                        MAgents.Add(agent);
                    }
                    
                    agent_element = (System.Xml.XmlElement) dniA.NextNode();
                }
                
                Lgr.Finer(" Examine 'web-service' section");
                BrileRix.DOM.NodeIterator dni = di.Evaluate(exprWebService,
                            di.GetDOM().DocumentElement).AsNodeSet();
                
                System.Xml.XmlElement ws_element = (System.Xml.XmlElement) dni.NextNode();
                while (ws_element != null) {
                    OmWebService service = null;
                    
                    string agentId = DOM.GetAttr(ws_element, null, "agentRef");
                    
                    try {
                        // When agentRef names no loaded agent, the lookup result is passed on to
                        // the factory as it is.
                        service = MWebServiceFactory.
                                    NewWebServiceInstance(di, ws_element,
                                    (OmAgent)OmUtil.GetNamedMetadata(agentId, MAgents));
                        MWebServices.Add(service);
                        Lgr.Finer("  Add WebService Name=" +
                                        Support.ToString(service.GetFullName()) +
                                        " WSDL URI=" + Support.ToString(service.GetWsdlUrl()));
                    } catch (System.UriFormatException ume) {
                        System.Exception throwable = new ExceptionManagerLoadError(ume);
                        if (throwable == ume) throw;
                        throw throwable;
                    }
                    
                    ws_element = (System.Xml.XmlElement) dni.NextNode();
                }
                
                Lgr.Finer(" check for persistent store definition");
                dni = di.Evaluate(exprStore,
                            di.GetDOM().DocumentElement).AsNodeSet();
                
                System.Xml.XmlElement store_element = (System.Xml.XmlElement) dni.NextNode();
                // Every persistentStore element that has a name replaces the previous one, so the
                // last such element in the document wins.
                while (store_element != null) {
                    string id = DOM.GetAttr(store_element, null, "name");
                    // A store element without a name attribute is ignored.
                    if (id != null) {
                        OmPersistence p = MWebServiceFactory.
                                    NewPersistentStore(di, store_element);
                        MPersistence = p;
                        Lgr.Finer("  set store to =" +
                                        Support.ToString(p.GetFullName()));
                    }
                    store_element = (System.Xml.XmlElement) dni.NextNode();
                }
            }
            catch (System.Xml.Xsl.XsltException xe)
            {
                ThrowableSupport.printStackTraceToConsole(xe);
                System.Exception throwable = new ExceptionManagerLoadError(xe);
                if (throwable == xe) throw;
                throw throwable;
            }
        }
        
        /// <summary>
        /// Write the model to the given file.
        /// </summary>
        public virtual void WriteToFile(JFile f)
        {
            System.Xml.XmlDocument doc = DocumentInstanceFactory.NewDocument();
            PopulateDocument(doc);
            DocumentPrettyPrinter pp = new DocumentPrettyPrinter(doc);
            try
            {
                // An IOException is printed and passed on to the caller, and the stream is not
                // closed when Write throws.
                JFileOutputStream output = new JFileOutputStream(f);
                output.Write(StringSupport.GetBytes(pp.ToString()));
                output.Close();
            }
            catch (System.IO.IOException t)
            {
                ThrowableSupport.printStackTraceToConsole(t);
                throw;
            }
        }
        
        /// <summary>
        /// When an agent is given, only that agent and the services whose agent has the same WSDL
        /// URL are written; it is also passed on to each application.
        /// </summary>
        public virtual System.Xml.XmlElement PopulateDocument(System.Xml.XmlDocument doc, AgentDef agent,
                    bool skipDisabledApps, bool skipVNodeCache)
        {
            // The root element comes first; then applications, services, agents and the persistent
            // store are appended to it in that order.
            System.Xml.XmlElement root = PopulateRoot(doc);
            PopulateAppsDocument(doc, root, agent, skipDisabledApps);
            PopulateSvcsDocument(doc, root, agent, skipVNodeCache);
            return (root);
        }
        
        public virtual System.Xml.XmlElement PopulateDocument(System.Xml.XmlDocument doc)
        {
            System.Xml.XmlElement root = PopulateRoot(doc);
            PopulateAppsDocument(doc, root, null, false);
            PopulateSvcsDocument(doc, root, null, false);
            return root;
        }
        
        private System.Xml.XmlElement PopulateRoot(System.Xml.XmlDocument doc)
        {
            System.Xml.XmlElement root = DOM.CreateElementWithNamespaceDecl(
                        doc, EXM_NAMESPACE, null, "environment");
            // The root element declares the exm namespace as the default, and its children are
            // created in that same namespace.
            DOM.AddNamespaceAttr(root, null, EXM_NAMESPACE);
            
            XmlNode.appendChild(doc, root);
            XmlNode.appendChild(root, doc.CreateComment("Generated by BrileRix Exception Management"));
            return root;
        }
        
        
        public virtual void PopulateAdminDocument(System.Xml.XmlDocument doc)
        {
            System.Xml.XmlElement root = PopulateRoot(doc);
            PopulateSvcsDocument(doc, root, null, false);
        }
        
        private void PopulateSvcsDocument(System.Xml.XmlDocument doc, System.Xml.XmlElement root,
                    AgentDef agent, bool skipVNodeCache)
        {
            PopulateServices(doc, root, agent, skipVNodeCache);
            PopulateAgents(doc, root, agent);
            if (MPersistence != null) {
                MPersistence.PopulateDocument(doc, root, EXM_PREFIX, EXM_NAMESPACE);
            }
        }
        
        /// <summary>
        /// Populate the document with all of the agents.
        /// </summary>
        private void PopulateAgents(System.Xml.XmlDocument doc, System.Xml.XmlElement root, AgentDef agent)
        {
            System.Xml.XmlElement element = XmlDocument.createElementNS(doc, EXM_NAMESPACE, "agents");
            // A newline text node is put before each section so the sections start on separate
            // lines.
            XmlNode.appendChild(root, doc.CreateTextNode("\n")); XmlNode.appendChild(root, element);
            IJIterator iter = MAgents.Iterator();
            while (iter.HasNext())
            {
                AgentDef adef = (AgentDef) iter.Next();
                // A null agent means no filtering and every agent is written.
                if (agent != null && !agent.GetWsdlUrlString().Equals(adef.GetWsdlUrlString())) {
                    continue;
                }
                adef.PopulateDocument(doc, element, EXM_PREFIX, EXM_NAMESPACE);
            }
        }
        
        /// <summary>
        /// Populate the document with all of the web services.
        /// </summary>
        private void PopulateServices(System.Xml.XmlDocument doc, System.Xml.XmlElement root,
                    AgentDef agent, bool skipVNodeCache)
        {
            System.Xml.XmlElement servicesNode = XmlDocument.createElementNS(doc, EXM_NAMESPACE, TAG_SERVICES);
            XmlNode.appendChild(root, doc.CreateTextNode("\n")); XmlNode.appendChild(root, servicesNode);
            for (int i = 0, ims = MWebServices.Size(); i < ims; i++)
            {
                WebServiceDef wsDef = (WebServiceDef) MWebServices.Get(i);
                if (agent != null &&
                            !wsDef.GetAgent().GetWsdlUrlString().Equals(agent.GetWsdlUrlString())) {
                    continue;
                }
                wsDef.PopulateDocument(doc, servicesNode, EXM_PREFIX, EXM_NAMESPACE, skipVNodeCache);
            }
        }
        
        /// <summary>
        /// Populate the document with all of the applications.
        /// </summary>
        public virtual void PopulateAppsDocument(System.Xml.XmlDocument doc)
        {
            System.Xml.XmlElement root = PopulateRoot(doc);
            PopulateAppsDocument(doc, root, null, false);
        }
        
        private void PopulateAppsDocument(System.Xml.XmlDocument doc, System.Xml.XmlElement root,
                    AgentDef agent, bool skipDisabledApps)
        {
            System.Xml.XmlElement appsNode = XmlDocument.createElementNS(doc, EXM_NAMESPACE, TAG_APPLICATIONS);
            // The high-water mark is saved with the applications so a later load can continue
            // numbering from it.
            XmlElement.setAttribute(appsNode, "highWaterMark",
                        JInteger.ToString(ApplicationIdHighWaterMark));
            XmlNode.appendChild(root, doc.CreateTextNode("\n")); XmlNode.appendChild(root, appsNode);
            for (int i = 0, ims = MApplications.Size(); i < ims; i++)
            {
                ApplicationDef appDef = (ApplicationDef) MApplications.Get(i);
                // Disabled applications are only left out when skipDisabledApps is true.
                if (!skipDisabledApps || !appDef.IsDisabled())
                {
                    appDef.PopulateDocument(doc, appsNode, agent);
                }
            }
        }
        
        /// <summary>
        /// Creates a new instance of an ApplicationDef and adds it to
        /// the list of active application.
        /// This operation will generate an unqiue application name
        /// and assign a unique applciationId to the instance.
        /// The new instance is returned.
        /// </summary>
        /// <returns>the newly created instance</returns>
        public virtual ApplicationDef CreateApplication()
        {
            // The new application is not added to the list here; the caller has to add it, and
            // until then its name could be handed out again.
            ApplicationDef appDef = new ApplicationDef();
            string preName = "NewCorrelation";
            string newName = preName;
            {
                int i = 1;
                // The first free name is used: "NewCorrelation", then "NewCorrelation1",
                // "NewCorrelation2" and so on.
                while (OmUtil.IsNameInList(newName, MApplications)) {
                    newName = Support.ToString(preName) + i;
                    i++;
                }
            }
            appDef.SetName(newName);
            // Every call consumes an id, even if the application is never added, so ids can have
            // gaps.
            appDef.SetIdNumber(++ ApplicationIdHighWaterMark);
            appDef.SetDescription("");
            return (appDef);
        }
        
        /// <summary>
        /// Creates a new instance of an ApplicationDef based
        /// on the given ApplicationDef instance.
        /// This operation will generate an unqiue application name
        /// and a new id number, and populate the new instance with
        /// the contents of the original instance.
        /// </summary>
        /// <returns>the newly created instance</returns>
        public virtual ApplicationDef CloneApplication(ApplicationDef originalApp)
        {
            if (originalApp == null) {
                return null;
            }
            
            // The clone is not added to the list here either; the caller has to add it.
            ApplicationDef appDef = originalApp.Clone(this);
            
            string postName = "_of_" + Support.ToString(originalApp.GetFullName());
            
            string preName = "Copy";
            
            // Names run "Copy_of_X", then "Copy1_of_X", "Copy2_of_X" and so on until one is free.
            string newName = Support.ToString(preName) + Support.ToString(postName);
            {
                int i = 1;
                while (OmUtil.IsNameInList(newName, MApplications)) {
                    newName = Support.ToString(preName) + i + Support.ToString(postName);
                    i++;
                }
            }
            
            appDef.SetName(newName);
            appDef.SetIdNumber(++ ApplicationIdHighWaterMark);
            // The deploy time is cleared so the copy does not appear to have been deployed.
            appDef.SetLastDeployTime(null);
            
            // The fault condition copied from the original is deleted and a fresh one is added,
            // carrying over only the priority and the plan.
            if (originalApp.HasFaultCondition()) {
                ExceptionTemplate origFault = originalApp.GetFaultCondition();
                appDef.DeleteExceptionTemplate(origFault.GetFullName());
                ExceptionTemplate newFault = appDef.AddFaultCondition();
                newFault.SetPriority(origFault.GetPriority());
                newFault.SetPlan(origFault.GetPlan());
            }

            return (appDef);
        }
        
        /// <summary>
        /// Find and answer an enabled ApplicationDef by its full name.
        /// </summary>
        /// <param name="name">the full name of the application</param>
        /// <returns> the ApplicationDef if found, else null.
        ///  </returns>
        public virtual ApplicationDef GetApplication(string name)
        {
            ApplicationDef result = null;
            IJIterator iter = MApplications.Iterator();
            while (iter.HasNext())
            {
                ApplicationDef appDef = (ApplicationDef) iter.Next();
                // Only enabled applications match, so a disabled application with this name gives
                // null.
                if (appDef.GetFullName().Equals(name) &&
                            !appDef.IsDisabled())
                {
                    result = appDef;
                    break;
                }
            }
            return (result);
        }
        
        /// <summary>
        /// Find and answer a ApplicationDef by its idNumber.
        /// </summary>
        /// <param name="id">unique id for app</param>
        /// <returns>the ApplicationDef if found, else null.
        /// </returns>
        public virtual ApplicationDef GetApplication(int id)
        {
            for (int i = 0, ims = MApplications.Size(); i < ims; i++)
            {
                ApplicationDef appDef = (ApplicationDef) MApplications.Get(i);
                if (appDef.GetIdNumber() == id)
                {
                    return (appDef);
                }
            }
            return (null);
        }
        
        /// <summary>
        /// Add a new application to the collection.
        /// </summary>
        /// <param name="appDef">the new ApplicationDef to be added
        /// </param>
        public virtual void AddApplication(ApplicationDef appDef)
        {
            MApplications.Add(appDef);
        }
        
        /// <summary>
        /// Add a list of applications to the collection.
        /// </summary>
        /// <param name="appList">the list of ApplicationDefs to be added
        /// </param>
        public virtual void AddApplications(IJList appList)
        {
            MApplications.AddAll(appList);
        }
        
        /// <summary>
        /// Remove the named application.
        /// </summary>
        /// <param name="appName">name of the ApplicationDef
        /// </param>
        public virtual void RemoveAppByName(string appName)
        {
            IJIterator iter = MApplications.Iterator();
            while (iter.HasNext())
            {
                ApplicationDef appDef = (ApplicationDef) iter.Next();
                // Only the first application with this name is removed.
                if (appDef.GetFullName().Equals(appName))
                {
                    iter.Remove();
                    break;
                }
            }
        }
        
        /// <summary>
        /// Remove the ApplicationDef with the given id number from the collection.
        /// </summary>
        /// <param name="idNumber">the id number of the application to be removed
        /// </param>
        public virtual void RemoveApplication(int idNumber)
        {
            IJIterator iter = MApplications.Iterator();
            while (iter.HasNext()) {
                ApplicationDef appDef = (ApplicationDef) iter.Next();
                if (appDef.GetIdNumber() == idNumber) {
                    iter.Remove();
                    break;
                }
            }
        }
        
        /// <summary>
        ///  Replace the ApplicationDef with the given instance.
        /// </summary>
        /// <param name="appDef">the new ApplicationDef to merged
        /// </param>
        public virtual void ReplaceApp(ApplicationDef appDef)
        {
            IJIterator iter = MApplications.Iterator();
            while (iter.HasNext())
            {
                ApplicationDef app = (ApplicationDef) iter.Next();
                if (app.GetIdNumber() == appDef.GetIdNumber())
                {
                    iter.Remove();
                    break;
                }
            }
            // The new instance is added at the end even when no application had its id, so this
            // also works as an add.
            MApplications.Add(appDef);
        }
        
        /// <summary>
        /// Creates a new instance of an ExceptionManagerTemplate based
        /// on the given ExceptionManagerTemplate instance.
        /// This operation will generate an unqiue exception template name
        /// and populate the new instance with the contents of the original
        /// instance.
        /// </summary>
        /// <param name="appname">name of the application under
        /// which the new exceptionTemplate is to be added.
        /// </param>
        /// <param name="copyExc">the exception Template to copy properties and
        /// triggers from (may be null, in which case the
        /// new instance wil just have defaults)
        /// </param>
        /// <returns> the newly created instance
        /// </returns>
        public virtual ExceptionTemplate CreateExceptionTemplate(string appname,
                    ExceptionTemplate copyExc)
        {
            // The parent has to be an enabled application with this name, or null is returned.
            ApplicationDef parentApp = GetApplication(appname);
            if (parentApp == null) {
                return null;
            }
            
            string preName;
            if (copyExc == null) {
                preName = "NewException";
            } else {
                preName = "Copy_of_" + Support.ToString(copyExc.GetFullName());
            }
            
            string newName = preName;
            // Names run "NewException", then "NewException1" and so on, checked only against the
            // templates of that application.
            for (int i = 1;
                        OmUtil.IsNameInList(newName, parentApp.GetExceptionTemplates());
                        i++) {
                newName = Support.ToString(preName) + i;
            }
            
            // The new template is not attached to the application here; the caller has to add it.
            ExceptionTemplate copyTo = new ExceptionTemplate(
                        parentApp.GetIdNumber(),
                        newName,
                        "");
            if (copyExc != null) {
                copyTo.SetDescription(StringSupport.CreateString(copyExc.GetDescription()));
                
                if (copyExc.GetNotification() != null) {
                    NotificationDef srcNotifyDef = copyExc.GetNotification();
                    // The email-set list is a new list, but the elements it holds are the same
                    // objects as in the source.
                    JArrayList copiedEmailSets = new JArrayList(
                                srcNotifyDef.GetEmailSets());
                    NotificationDef destNotifyDef = new NotificationDef(
                                srcNotifyDef.GetRule(),
                                srcNotifyDef.GetText(),
                                copiedEmailSets);
                    copyTo.SetNotification(destNotifyDef);
                }
                
                if ((copyExc.GetTriggerCondition() != null)) {
                    TriggerRuleDef copyFrom = copyExc.GetTriggerCondition();
                    TriggerRuleDef triggerDef = copyFrom.CopyTrigger();
                    // The copied trigger is pointed at the new template's name rather than the
                    // source template's.
                    triggerDef.SetExceptionTemplate(copyTo.GetFullName());
                    copyTo.AddTriggerCondition(triggerDef);
                }
                
                if (copyExc.GetPlan() != null) {
                    PlanDef planDef = new PlanDef(copyExc.GetPlan().GetActionList(),
                                copyExc.GetPlan().IsInline());
                    copyTo.SetPlan(planDef);
                }
                
                copyTo.SetPriority(copyExc.GetPriority());
            }
            return (copyTo);
        }
        
        /// <summary>
        /// Add a new ServiceAgent instance to the collection of agents.
        /// </summary>
        /// <param name="name">the name of the agent instance
        /// </param>
        /// <returns>the newly created AgentDef instance
        /// </returns>
        public virtual AgentDef CreateAgent(string name, string url)
        {
            // CreateAgent does not check for an existing agent with the same URL, unlike
            // CreateNotifier and AddAgents.
            AgentDef aDef = new AgentDef(name, url);
            aDef.SetURL(url);
            MAgents.Add(aDef);
            return (aDef);
        }

        public virtual NotifierDef CreateNotifier(string name, string url)
        {
            // An existing agent found under this URL is cast to NotifierDef, so it has to actually
            // be one.
            AgentDef aDef = FindAgent(url);
            if (aDef != null) {
                return (NotifierDef) aDef;
            }
            
            aDef = new NotifierDef(name, url);
            aDef.SetURL(url);
            MAgents.Add(aDef);
            return (NotifierDef) aDef;
        }
        
        /// <summary>
        /// Add a list of services to the collection of services.
        /// </summary>
        /// <param name="services">the list of ServiceDefs to be added
        /// </param>
        public virtual void AddServices(IJList services)
        {
            MWebServices.AddAll(services);
        }
        
        /// <summary>
        /// Answer the collection of Agent defintions.
        /// </summary>
        /// <returns>the list of AgentDefs
        /// </returns>
        public virtual JArrayList GetAgents()
        {
            return (MAgents);
        }
        
        /// <summary>
        /// Check whether an agent definition with the given URL exists.
        /// </summary>
        /// <param name="url">the url to locate the agent
        /// </param>
        /// <returns>true if the agent was found, else false.
        /// </returns>
        public virtual bool ContainsAgent(string url)
        {
            return (FindAgent(url) != null);
        }
        
        /// <summary>
        /// Find the AgentDef instance that has the same URL
        /// as the given URL
        /// </summary>
        public virtual AgentDef FindAgent(string url)
        {
            IJIterator iter = MAgents.Iterator();
            while (iter.HasNext())
            {
                AgentDef aDef = (AgentDef) iter.Next();
                if (aDef.IsSame(url))
                {
                    return (aDef);
                }
            }
            return (null);
        }
        
        /// <summary>
        /// Add a new service agent to the list of service agents
        /// </summary>
        /// <param name="agent">the instance of the agent to add to the collection
        /// </param>
        public virtual void AddAgent(AgentDef agent)
        {
            MAgents.Add(agent);
        }
        
        /// <summary>
        /// Add a new list of service agents to the list of service agents.
        /// </summary>
        /// <param name="newAgents">list of agents to add to the collection.
        /// </param>
        public virtual void AddAgents(IJList newAgents)
        {
            IJIterator iter = newAgents.Iterator();
            while (iter.HasNext())
            {
                AgentDef aDef = (AgentDef) iter.Next();
                // Agents whose URL is already in the model are skipped, which also catches
                // duplicates inside newAgents itself.
                if (!ContainsAgent(aDef.GetWsdlUrlString()))
                {
                    MAgents.Add(aDef);
                }
            }
        }
        
        /// <summary>
        /// Find the named agent returning null if it does not exist in the model
        /// </summary>
        /// <param name="name">for the agent that was editted.
        /// </param>
        public virtual AgentDef GetAgent(string name)
        {
            return (AgentDef) OmUtil.GetNamedMetadata(name, MAgents);
        }
        
        /// <summary>
        /// When an agent is deleted, this operation will remove all
        /// web services that are associated with the agent from the
        /// model.
        /// </summary>
        /// <param name="agent">the agent being deleted
        /// </param>
        public virtual void RemoveAgentServices(AgentDef agent)
        {
            // An agent without a URL removes nothing.
            if (agent.GetURL() == null) {
                return;
            }
            
            int ims = MWebServices.Size();
            // Iterating from the end keeps the indexes of entries not yet visited valid while
            // entries are removed.
            for (int i = ims - 1; i > - 1; i--) {
                WebServiceDef wsDef = (WebServiceDef) MWebServices.Get(i);
                if (wsDef.GetAgent().GetWsdlUrlString().Equals(agent.GetWsdlUrlString())) {
                    MWebServices.Remove(i);
                }
            }
        }
        
        /// <summary>
        /// Returns the current peristence mechanism.
        /// </summary>
        /// <returns>the store being used to persist application.
        /// </returns>
        public virtual OmPersistence GetPersistence()
        {
            return (MPersistence);
        }
        
        /// <summary>
        /// Set the current peristence mechanism.
        /// </summary>
        /// <param name="persistence">the persistence store to user.
        /// </param>
        public virtual void SetPersistence(OmPersistence persistence)
        {
            this.MPersistence = persistence;
        }
        
        /// <summary>
        /// Delete all services.
        /// </summary>
        public virtual void ClearServices()
        {
            MAgents.Clear();
            MWebServices.Clear();
        }
        
        /// <summary>
        /// Find the web service with the given id, returning null if it does not exist in the model
        /// </summary>
        /// <param name="id">the id of the web service
        /// </param>
        /// <returns>the WebServiceDef if found, else null
        /// </returns>
        public virtual WebServiceDef GetWebService(string id)
        {
            return (WebServiceDef) OmUtil.GetIdMetadata(id, MWebServices);
        }
        
        /// <summary>
        /// Find the web service with the given id among the services of the named agent,
        /// returning null if it does not exist in the model
        /// </summary>
        /// <returns>the WebServiceDef if found, else null
        /// </returns>
        public virtual WebServiceDef GetWebServiceForAgent(string id, string agent)
        {
            IJList agentServices = GetWebServicesForAgent(agent);
            return (WebServiceDef) OmUtil.GetIdMetadata(id, agentServices);
        }
        
        public virtual IJList GetWebServicesForAgent(string agentName)
        {
            IJList services = new JArrayList();
            IJIterator iter = MWebServices.Iterator();
            while (iter.HasNext()) {
                WebServiceDef serviceDef = (WebServiceDef) iter.Next();
                if (!serviceDef.GetAgent().GetFullName().Equals(agentName)) {
                    continue;
                }
                services.Add(serviceDef);
            }
            return (services);
        }
        
        /// <summary>
        /// Find the applications that use the given operation def.
        /// </summary>
        /// <param name="opDef">the operation to be monitored
        /// </param>
        /// <returns>the list of applications using the operation
        /// </returns>
        public virtual JArrayList GetApplicationsforOperation(WebServiceOperationDef opDef)
        {
            JArrayList result = new JArrayList();
            // GetApplications() sorts the shared list as a side effect.
            IJIterator iter = GetApplications().Iterator();
            while (iter.HasNext()) {
                ApplicationDef appDef = (ApplicationDef) iter.Next ();
                if (appDef.IsInvisible() ||
                            appDef.GetWebServiceOperationData(opDef.GetWebServiceDef().GetId(),
                            opDef.GetFullName()) == null) {
                    continue;
                }
                // The result holds application names, not ApplicationDef objects; invisible
                // applications are left out.
                result.Add(appDef.GetFullName());
            }
            return (result);
        }
        
        /// <summary>
        /// Validate the model, returning descriptions of all errors.
        /// </summary>
        /// <param name="errors">that were found
        /// </param>
        public virtual void Validate(IJCollection errors)
        {
            IJIterator iter = MAgents.Iterator();
            while (iter.HasNext()) {
                AgentDef agentDef = (AgentDef) iter.Next();
                agentDef.Validate(this, errors);
            }
            iter = MWebServices.Iterator();
            while (iter.HasNext()) {
                WebServiceDef serviceDef = (WebServiceDef) iter.Next();
                serviceDef.Validate(this, errors);
            }
            iter = MApplications.Iterator();
            while (iter.HasNext()) {
                ApplicationDef appDef = (ApplicationDef) iter.Next();
                // Disabled applications are not validated, while all agents and services are.
                if (appDef.IsDisabled()) {
                    continue;
                }
                appDef.Validate(this, errors);
            }
        }
        
        /// <summary>
        /// Validate the model, calling Validate(Collection) and throwing
        /// an ValidationException for any collected errors.
        /// </summary>
        public virtual void Validate()
        {
            JArrayList errors = new JArrayList();
            Validate(errors);
            if (!errors.IsEmpty()) {
                System.Text.StringBuilder sb = new System.Text.StringBuilder();
                IJIterator iter = errors.Iterator();
                while (iter.HasNext()) {
                    // Each error is put on its own line after a line separator, so the message
                    // begins with a line break.
                    sb.Append(JSystem.GetProperty("line.separator"));
                    sb.Append((System.String) iter.Next());
                }
                throw new ValidationException("model validation failed with: " +
                            Support.ToString(sb));
            }
        }
        
        /// <summary>
        /// Set the list of agents for the model.
        /// </summary>
        /// <param name="agents">the new list of agents
        /// </param>
        public virtual void SetAgents(JArrayList agents)
        {
            MAgents = agents;
        }
        
        /// <summary>
        /// Clear the list of applications.
        /// </summary>
        public virtual void ClearApps()
        {
            MApplications.Clear();
        }
        
        /// <summary>
        /// Set the agents, web services and persistence store for this model.
        /// </summary>
        /// <param name="agents">the list of service agents to replace the existing list
        /// </param>
        /// <param name="webServices">the list of web services, with new service defs
        /// for the monitored services
        /// </param>
        /// <param name="persistence">the new persistence store to use
        /// </param>
        public virtual void SetServices(IJList agents, IJList webServices, OmPersistence persistence)
        {
            // Clear and AddAll keep the existing list objects, so lists handed out earlier by
            // GetAgents and GetWebServices see the new content.
            MAgents.Clear();
            MAgents.AddAll(agents);
            
            MWebServices.Clear();
            MWebServices.AddAll(webServices);
            this.MPersistence = persistence;
        }
        
        /// <summary>
        /// Given the name of an agent, remove all services for that agent
        /// then add the sevice defs from the given list.
        /// </summary>
        /// <param name="newWebServices">the list of services for the agent
        /// </param>
        /// <param name="aDef">the agent this list belongs
        /// </param>
        public virtual void ReplaceServices(IJList newWebServices, AgentDef aDef)
        {
            // The agent is set on the new services first, so the removal below matches by name and
            // AddServices then appends them.
            for (int i = 0, ims = newWebServices.Size(); i < ims; i++) {
                WebServiceDef def = (WebServiceDef) newWebServices.Get(i);
                def.SetAgent(aDef);
            }
            IJIterator iter = MWebServices.Iterator();
            while (iter.HasNext()) {
                WebServiceDef wsDef = (WebServiceDef) iter.Next();
                // Services are matched to the agent by full name here, whereas RemoveAgentServices
                // matches by WSDL URL.
                if (aDef.GetFullName().Equals(wsDef.GetAgent().GetFullName())) {
                    iter.Remove();
                }
            }
            AddServices(newWebServices);
        }
        // /////////////////////////////////////////////////////////////////////
        // Code section for model factory model.
        
        /// <summary>
        /// Simple default implementation of the ModelFactory.
        /// </summary>
        internal class ModelFactoryImpl : ModelFactory
        {
            public virtual ApplicationDef NewAppInstance()
            {
                return new ApplicationDef();
            }
            public virtual WSOpContextDef NewContextInstance(ApplicationDef appDef,
                        WebServiceOperationDef wsoDef)
            {
                return new WSOpContextDef(appDef, wsoDef);
            }
            internal ModelFactoryImpl()
            {
            }
        }
        
        /// <summary>
        /// The map lets XPath expressions resolve the exm, ap, soapenv, wsil and wsdl prefixes.
        /// </summary>
        static ExceptionManager()
        {
            SNsm = new NamespaceMap();

            SNsm.Add(EXM_PREFIX, EXM_NAMESPACE);
            SNsm.Add(AP_PREFIX, AP);
            SNsm.Add(SOAP_11_ENV_PREFIX, SOAP_11_ENV);
            SNsm.Add("wsil", WSIL_NAMESPACE);
            SNsm.Add("wsdl", WSDL_NAMESPACE);
        }
        
        private void _AP_Init()
        {
            // This runs before Init, which replaces a null factory with ModelFactoryImpl; the
            // second constructor sets its factory after this call, so the factory it receives is
            // kept unless it is null.
            MModelFactory = null;
        }
    }
}
