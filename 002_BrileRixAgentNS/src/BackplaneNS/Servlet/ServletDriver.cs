using System;
using System.Threading;
using System.Web;
using BrileRix.AgentNS.Storage;
using BrileRix.AgentNS.Storage.Impl;
using BrileRix.Framework.IO;
using BrileRix.Framework.Lang;
using BrileRix.Framework.Net;
using BrileRix.Framework.Servlet;
using BrileRix.Logging;
using BrileRix.Util;
using BrileRix.Wsutility.Messaging.Service;
using BrileRix.Wsutility.Messaging.Transports.Http.Servlet;
using BrileRix.Wsutility.Trace;
using BrileRix.Wsutility.WsClientFacade;
using BrileRix.Xmlaccess;
using StringBuilder = BrileRix.System_Mappings.StringBuilder;
using Str = BrileRix.Framework.Support;

namespace BrileRix.AgentNS.BackplaneNS.Servlet
{
    /// <summary>
    /// Sets up logging and storage, builds the single backplane and decides which requests go to
    /// message processing. The backplane, messaging system, agent type, prefix and container are
    /// static, so one Init per process sets them for every instance.
    /// </summary>
    public class ServletDriver : ServletListener, IRunnable
    {
        public const string  STORAGE_DIRECTORY_PARAM = "com.brilerix.agent.storageDirectory";
        private const String BRILERIX_DEFAULT = "BrileRixDefault";
        internal const String CT_XML = "text/xml";

        /// <summary>
        /// SOAP envelope carrying an empty startupMessage element. Run posts it to the management
        /// URL so the agent is initialised by that round trip.
        /// </summary>
        private const String INITIAL_MESSAGE =
                "<?xml version=\"1.0\"?>\n"
              + "<soap:Envelope\n"
              + "         xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\">\n"
              + "<soap:Body>\n"
              + "<ap:startupMessage\n"
              + "       xmlns:ap=\"http://namespace.brilerix.com/amf\"/>\n"
              + "</soap:Body>\n</soap:Envelope>\n";

        /// <summary>
        /// Number of SOAP attempts Run makes, each after a 2 second sleep, before it falls back to
        /// a direct StartupAgent call. At 2 tries the fallback comes about 4 seconds after the
        /// thread starts, plus any call time.
        /// </summary>
        private const int INIT_MSG_TRIES = 2;

        internal static readonly String CLASS_NAME = ("com.brilerix.agent.backplane.servlet" + ("."+ "ServletDriver"));

        // Singleton logger
        static  Logger Logger = Logger.GetLogger(CLASS_NAME);

        /// <summary>
        /// 'The' backplane.  There must only be one instance of backplane.
        /// </summary>
        internal static StandardBackplane Backplane;

        /// <summary>
        /// 'The' messaging system.  There must only be one instance of
        /// messasging system. Just short cut to the backplane's, saves me
        /// from having to ask the backplane, every time I need it.
        /// </summary>
        internal static StandardMessagingSystem MessagingSystem;
        /// <summary>
        /// Default agent type. Init switches it to PROXY only when the agentType parameter is
        /// exactly "inProxy", and the match is case-sensitive.
        /// </summary>
        internal static AgentType     AgentType = AgentType.IN_SERVER;

        /** need synchronized, to protect these fields **/
        private bool   Initialized = false;

        /// <summary>
        /// Empty for the proxy agent and "/brilerix" in-server. DoGet's WSDL paths and
        /// ServletUtils.GetPathInfo are built on it, so it must be set by Init before any request
        /// arrives.
        /// </summary>
        internal static String BrilerixPrefix;

        /// <summary>
        /// Contains the servlet context.
        /// </summary>
        internal static ServletContainer Container;

        /// <summary>
        /// Read by Run on the background thread and passed to StartupAgent on the fallback path.
        /// </summary>
        private String M_mgmtUrl = null; // not null: send first management message later

        /// <summary>
        /// Property names built from CLASS_NAME plus "$" and the nested class name. The handlers
        /// read their levels from these names in the LogManager.
        /// </summary>
        private static readonly String LogHdrLevel = Str.ToString(CLASS_NAME) + "$ServletLogHandler.level";
        private static readonly String ConHdrLevel = Str.ToString(CLASS_NAME) + "$ServletConsoleHandler.level";

        /// <summary>
        /// The steps run in this order: logging is set up before anything logs, storage is attached
        /// to the container before the backplane is created, and the initial message is sent only
        /// after the backplane exists. A storage failure is logged and startup goes on without
        /// storage. A backplane failure is rethrown as an HttpException.
        /// </summary>
        public virtual void Init(IJServletContext ctx, String appName)
        {
            /*
            * Fetch the configuration from the context,
            * build the backplane instance and start it.
            */

            System.Text.StringBuilder banner = new System.Text.StringBuilder();

            String mBuild = null;

            SetUpLogger(ctx);
            String agentType = ctx.GetInitParameter("com.brilerix.agent.agentType");
            if (agentType != null && agentType.Equals("inProxy"))
            {
                AgentType = AgentType.PROXY;
                BrilerixPrefix = "";
                StringBuilder.append(banner, "BrileRix External Agent"); ;
            }
            else
            {
                BrilerixPrefix = "/brilerix";
                StringBuilder.append(banner, "BrileRix In-server Agent"); ;
            }

            // The value "BrileRixDefault", in any case, counts as unset. A null directory goes to
            // the container, which is then asked for the directory in GetStorage.
            String storageDirectory = ctx.GetInitParameter(STORAGE_DIRECTORY_PARAM);
            if (storageDirectory != null &&
                StringSupport.EqualsIgnoreCase(storageDirectory, BRILERIX_DEFAULT))
            {
                storageDirectory = null;
            }

            Container = new ServletContainer(ctx, AgentType, appName, storageDirectory);
            PersistentStorage storage;
            // Bug #16924.07
            // Startup was failing since it is unable to find persistent storage. 
            // Since persistent storage is not important to us in this case
            // I will just go ahead and not support persistent storage.
            try
            {
                storage = GetStorage(Container);
            }
            catch (ThreadAbortException tae)
            {
                // This condition is always true, so the abort is rethrown with its original stack
                // and never swallowed by the general catch below.
                if (tae == tae)
                {
                    throw;
                }

                throw tae;
            }
            catch (Exception gsException)
            {
                // Bug #16924.07 - The web application should still start.
                Logger.Log(Level.SEVERE,
                         "The BrileRix Servlet Agent wasn''t able to find " +
                         "a location to store persistent files. Persistent " +
                         "storage won''t be supported for this session. " +
                         "Exception : {0}\n{1}", new object[] { gsException, StackTrace.GetStackTrace(gsException) });
                // A null storage is passed on to Container.SetStorage, so the agent runs for this
                // session without persistent files.
                storage = null;
            }

            // The name is re-read from the container because the container may fill in a name when
            // none was passed.
            appName = Container.GetAppName();
            StringBuilder.append(banner, " \"");
            StringBuilder.append(banner, appName);
            StringBuilder.append(banner, "\" started:\n");

            StringBuilder.append(banner, "    build ");
            StringBuilder.append(banner, BrileRixBuild.BUILD_NUMBER);
            StringBuilder.append(banner, " of ");
            StringBuilder.append(banner, BrileRixBuild.BUILD_BRANCH);
            StringBuilder.append(banner, " (");
            StringBuilder.append(banner, BrileRixBuild.BUILD_LABEL);
            StringBuilder.append(banner, "/");
            StringBuilder.append(banner, BrileRixBuild.BUILD_CHANGELIST);
            StringBuilder.append(banner, ")");
            StringBuilder.append(banner, " on ");
            StringBuilder.append(banner, BrileRixBuild.BUILD_DATE);

            mBuild = (banner.ToString());

            Container.SetStorage(storage);
            String protectedURLPrefix = ctx.GetInitParameter("com.brilerix.agent.protectedURLPrefix");
            try
            {
                Backplane = StandardBackplane.Create(Container, protectedURLPrefix);
                MessagingSystem = Backplane.GetStandardMessagingSystem();
                // The banner is logged and printed only after the backplane starts, so it marks a
                // successful startup.
                Logger.Log(Level.INFO, mBuild);
                JSystem.Err.Println(mBuild);
            }
            catch (ThreadAbortException tae)
            {
                if (tae == tae)
                {
                    throw;
                }

                throw tae;
            }
            catch (Exception ex)
            {

                Exception caught = ex;
                Logger.Log(Level.SEVERE,
                          "Exception {0} during The BrileRix Agent startup\n {1}",
                          new object[]{ex, StackTrace.GetStackTrace(ex)}) ;
                Exception wrapped = new HttpException("eProxy error", ex);
                // A newly created exception never equals the caught one, so this always throws the
                // wrapping HttpException with the original as inner exception.
                if (wrapped == caught)
                {
                    throw;
                }
                else
                {
                    throw wrapped;
                }

            }

            /*
            * Send a message to the management service, after all of the
            * filters have been constructed.  Otherwise we will have a
            * race condition, as the first message will come in while the
            * the backplane/ServletDriver are being constructed. Moved here,
            * to make it work with in all app servers.
            */
            if (Backplane.GetManagementURL() != null)
            {
                // No management URL means no background thread. The first request's FirstMessage
                // in StartRequest then does the initialisation.
                SendInitialMessage(Backplane.GetManagementURL());
            }
        }

        public override String GetName()
        {
            return ("defaultListener");
        }

        /// <summary>
        /// Sets up the logger so that is logs to the web server and to a file
        /// if specified.
        /// </summary>
        internal virtual void SetUpLogger(IJServletContext ctx)
        {
            /*
            * 1) Fetch the logging level from the context (which was derived
            *    from a property
            * 1) Set the BrileRix Logger to the Logging level
            * 2) If there is a logging file in the context, then open the file
            *    and add it as the log output stream.
            * 3) Open a log to the web server
            */
            String level = ctx.GetInitParameter("com.brilerix.agent.agentLoggingLevel") ;
            // These stay null unless the agentLoggingLevel parameter gives a value. A null
            // logLevel leaves the "com.brilerix" logger level untouched.
            Level logLevel = null;
            Level consoleLevel = null ;
            LogManager manager = LogManager.GetLogManager() ;
            Logger brilerixLogger = Logger.GetLogger("com.brilerix") ;

            if (level != null && !StringSupport.EqualsIgnoreCase(level, BRILERIX_DEFAULT))
            {
                try
                {
                    logLevel = Level.Parse(level) ;
                    // A level set explicitly lets the console handler go down to ALL. The handler
                    // keeps only the lower of this and its current level.
                    consoleLevel = Level.ALL ;
                }
                catch (Exception)
                {
                    //init parameter string was bogus for some reason
                    logLevel = Level.INFO ;
                    // An unparseable level falls back to INFO, and the console keeps its
                    // configured level.
                    consoleLevel = null ;
                }
            }
            else
            {
                // With no parameter, INFO is forced only when the LogManager has no
                // "com.brilerix.level" property. Otherwise the configured level is left as it is.
                String tempLevel = manager.GetProperty("com.brilerix.level") ;
                if (tempLevel == null || tempLevel.Length == 0)
                    logLevel = Level.INFO ;
            }

            Exception exception = null ;
            String logFile = null ;
            //caught & reported outside of lock to avoid recursive logging deadlock
            lock (brilerixLogger) // lock on the brilerix logger name space.
            {
                // Stops records going to parent handlers. The handlers added below decide where
                // output goes.
                brilerixLogger.SetUseParentHandlers(false) ;
                                                  // We do not want logging to get
                                                  // sent to the webserver's log file.

                if (logLevel != null)
                {
                    Level existingLevel = brilerixLogger.GetLevel() ;
                    // A lower level is more verbose, so the more verbose of the existing and
                    // requested levels wins. For example, an existing FINE is kept over a
                    // requested INFO.
                    if (existingLevel != null && existingLevel.IntValue() < logLevel.IntValue())
                        logLevel = existingLevel;
                    brilerixLogger.SetLevel (logLevel) ;
                }

                Handler logHandler = null ;
                Handler consoleHandler = null ;

                Handler[] handlers = brilerixLogger.GetHandlers() ;

                for (int i = 0; handlers != null && i < handlers.Length; i++)
                {
                    // Handlers are matched by type name so a repeated Init on the shared logger
                    // does not attach duplicates.
                    if (handlers[i].GetType().FullName.Equals(
                        typeof(ServletConsoleHandler).FullName))
                        consoleHandler = handlers[i] ;

                    if (handlers[i].GetType().FullName.Equals(
                        typeof(ServletLogHandler).FullName))
                        logHandler = handlers[i] ;
                }
                // The web-server log handler is added once per logger and is never replaced, so a
                // later context's handler is not installed.
                if (logHandler == null)
                {
                    brilerixLogger.AddHandler(new ServletLogHandler(this, ctx));
                }
                
                logFile = ctx.GetInitParameter(
                    "com.brilerix.agent.agentLoggingFile");

                /*
                * Initialize the console and file handlers
                */
                bool setLoggingLevel = true;
                if (logFile != null
                    && !StringSupport.EqualsIgnoreCase(logFile, BRILERIX_DEFAULT))
                {
                    try
                    {
                        FileHandler fileHandler = new FileHandler(logFile, true);
                        fileHandler.SetFormatter(new AgentFormatter()) ;
                        fileHandler.SetLevel(Level.ALL) ;
                        brilerixLogger.AddHandler(fileHandler) ;
                        // A working log file replaces console output, so the console handler is
                        // neither created nor adjusted.
                        setLoggingLevel = false;
                    }
                    catch (ThreadAbortException tae)
                    {
                        if (tae == tae)
                        {
                            throw;
                        }

                        throw tae;
                    }
                    catch (Exception fileException)
                    {
                        // The failure is kept and logged after the lock is released. Logging here
                        // would go back through this same logger while it is locked.
                        exception = fileException ;  //report outside of lock to avoid recursive logging deadlock
                        setLoggingLevel = true; // try to set up console logging anyway
                    }
                }
                if (setLoggingLevel)
                {
                    //Just use console
                    if (consoleHandler != null) // handler exists
                    {
                        if (consoleLevel != null) // and we want to change it
                        {
                            Level currentLevel = consoleHandler.GetLevel() ;
                            // The console level is only ever lowered here, never raised.
                            if (consoleLevel.IntValue() < currentLevel.IntValue())
                                consoleHandler.SetLevel(consoleLevel) ;
                        }
                    }
                    else
                    {
                        // A null consoleLevel makes the handler read its level from properties,
                        // defaulting to SEVERE.
                        consoleHandler = new ServletConsoleHandler(this, consoleLevel) ;
                        brilerixLogger.AddHandler(consoleHandler) ;
                    }
                }
            } // end lock on the logger name space
            if (exception != null)
            {
                Logger.Log(Level.SEVERE, "The BrileRix agent wasn''t able to open "
                                         +"the logging file {0}. The agent will "
                                         +"log to the console.  Exception : {1}",
                                         new object[]{logFile, exception});
            }
        }

        public virtual void Destroy()
        {
            // Throws if Init never created the backplane. The static fields are cleared for the
            // whole process.
            Backplane.Destroy();
            Backplane = null;
            MessagingSystem = null;
        }

        public virtual AgentType GetAgentType()
        {
            return AgentType;
        }

        /// <summary>
        /// Stores the URL and starts Run on its own thread so application server startup does not
        /// wait for the management service. A null URL does nothing.
        /// </summary>
        private void SendInitialMessage(String urlString)
        {
            //Fix for bug 5025.  
            //We needed to send a soap call to send the first message to
            //the mgmt system. Because we are no     longer getting back
            //initialization data from the firstMessage call in persistent
            //storage, we need to send the initialization via SOAP. We need
            //to do this because we don't want to hook up with the mgmt
            //system at start up.  That would cause delays in application server
            //start up.
            //The run() method of the ServletDriver sends out a message
            //as SOAP to the mgmt system. If the agent is still not
            //initialized after INIT_MSG_TRIES attempts, it is started
            //with a direct call.

            if (urlString == null)
                return;

            M_mgmtUrl = urlString;

            Thread thread = ThreadSupport.newRunnableThread(this);
            thread.Start();
        }

        /// <summary>
        /// Runs on the background thread. It tries the startup message up to INIT_MSG_TRIES times
        /// and then, if no request or response has initialised the agent, starts the agent
        /// directly. The Initialized flag under lock(this) makes sure only one of those paths does
        /// the initialisation.
        /// </summary>
        public virtual void Run()
        {
            /*
            * Open up a connection to the url
            * FirstMessage urlHash
            */
            JUrl url = null;
            try
            {
                url = new JUrl(M_mgmtUrl);
            }
            catch (UriFormatException e)
            {
                Exception caught = e;
                Logger.Log(Level.INFO, "BrileRix Agent:Exception in sendFirstMessage : "
                                        + Str.ToString(e)) ;

                Exception wrapped = new InvalidOperationException (
                        "BrileRix Agent:Exception in sendFirstMessage : "
                      + Str.ToString(e));
                // This comparison is never true, so a malformed URL always ends the thread with an
                // InvalidOperationException.
                if (wrapped == caught)
                {
                    throw;
                }
                else
                {
                    throw wrapped;
                }
            }

            HTTPSession S = new HTTPSession();
            WebServiceClient WSClient = new WebServiceClient(url, "");
            bool established = false;

            for (int i = 0; i < INIT_MSG_TRIES; i++)
            {
                DocumentInstance responseObj = null;
                try
                {
                    // The wait comes before every try, including the first, so the application
                    // server has time to come up.
                    Thread.Sleep(2000);// Wait for 2 secs before sending message.
                                          //Wait to let the app server come up.
                    Logger.Log(Level.INFO, "BrileRix Agent:sending initial message") ;
                    responseObj = WSClient.Call(S, INITIAL_MESSAGE);
                }
                catch (ThreadAbortException tae)
                {
                    if (tae == tae)
                    {
                        throw;
                    }

                    throw tae;
                }
                catch (Exception e)
                {
                    Logger.Log(
                             Level.INFO,
                             "BrileRix Agent:Exception sending initial message"
                              +  Str.ToString(e)) ;
                }
                // Initialized may have been set by StartRequest on a request thread, including the
                // request this message produces, so it is checked under the same lock.
                lock (this)
                {
                    if (Initialized)
                    {
                        established = true;
                        break;
                    }
                    if (responseObj != null)
                        Logger.Log(Level.INFO,
                                  "BrileRix Agent not initialized after " +
                                  "sending initial message.\n"
                                          + StringSupport.CreateString(responseObj.GetSource()));
                } //sync
            }
            if (!established)
            {
                //don't do this until we are are sure the management is
                //not running, because if started twice for some reason it will break
                lock (this)
                {
                    // Checked again because a request may have initialised the agent since the
                    // loop ended. Starting twice breaks the agent.
                    if (!Initialized)
                    {
                        Initialized = true;
                        Logger.Log(Level.INFO,
                                 "BrileRix Agent:initializing agent with "
                                 + "direct call.") ;
                        Backplane.StartupAgent(M_mgmtUrl);
                    }
                } //sync
            }
        }

        /// <summary>
        /// Returns null when the request should bypass message processing. That covers the
        /// container's AboutToReadURL request, and in-server requests whose relative URL has all
        /// processing disabled. The first other request does the one-time FirstMessage
        /// initialisation under lock(this), with the container URL taken from that request.
        /// </summary>
        public virtual MessageProcessor StartRequest(IJHttpServletRequest request)
        {
            if (Container.AboutToReadURL != null &&
                ServletUtils.GetFullRequestURL(request).Equals(Container.AboutToReadURL))
            {
                return null;
            }

            lock (this)
            {
                if (!Initialized)
                {
                    String containerURL = (ServletUtils.GetContainerURL(request));
                    Logger.Log(Level.INFO,
                             "BrileRix Agent:Starting initialization") ;
                    // The flag is set before FirstMessage runs, so if FirstMessage throws,
                    // initialisation is never retried by a later request or by Run's direct call.
                    Initialized = true; //mark as perfoming init, so nobody else
                                        //will
                    Logger.Log(Level.FINEST,
                             "ContainerURL is {0}",
                              containerURL);
                    Backplane.FirstMessage(containerURL);
                    Logger.Log(Level.INFO, "BrileRix Agent:Finished initialization") ;
                } //the first message has not been sent out.
            } //Synchronized
            String relativeURL = ServletUtils.GetRelativeURL(request);
            if (GetAgentType() ==
                AgentType.IN_SERVER && AllDisabled(relativeURL))
            {
                return null;
            }

            return MessagingSystem.StartRequest(this, ServletUtils.GetRelativeURL(request));
        }

        /// <summary>
        /// Answers "?wsdl" and "?wsdl&amp;arg" queries and returns true when it has written the
        /// response. The "wsdl" is case-insensitive. Any other query, "?wsdlx", or a trailing
        /// "wsdl&amp;" with nothing after it returns false.
        /// </summary>
        public virtual bool DoGet(IJHttpServletRequest request,
                         IJHttpServletResponse response)
        {
            /** Handle External WSDL Get **/
            String reqURL = ServletUtils.GetRequestURL(request);
            String reqURI = request.GetRequestURI();
            String ctxPath = request.GetContextPath();
            String qryStr = request.GetQueryString();
            String pathInfo = ServletUtils.GetPathInfo(request);

            Logger.Log(Level.FINEST,
                     "doGet() reqURL = {0}\n" +
                     "        reqURI = {1}\n" +
                     "        ctxPath = {2}\n" +
                     "        qryStr = {3}\n" +
                     "        pathInfo = {4}\n", new[] {reqURL, reqURI, ctxPath, qryStr, pathInfo}) ;
            if (qryStr != null && qryStr.Length >= "wsdl".Length)
            {
                String qrsSubstr = StringSupport.Substring(qryStr, 0, 4);
                String arg = "";
                if (!StringSupport.EqualsIgnoreCase(qrsSubstr, "wsdl"))
                    return false;
                if (qryStr.Length > 4)
                {
                    if (qryStr[4] != '&'
                        || qryStr.Length <= 5) // for wsdl&xxx
                        return false;
                    arg = System_Mappings.String.substring(qryStr, 5);
                }
                String soapAddress = null;
                String managementHack = BrilerixPrefix + "/management";
                String exmWsdlPath = BrilerixPrefix + "/management/ExM/vws";

                // && binds tighter than ||. This matches a proxy agent at its root (no path info,
                // or "/"), or a path equal to the prefix, and serves the whole WSDL.
                if (BrilerixPrefix.Length == 0 && (pathInfo == null || pathInfo.Equals("/")) ||
                    pathInfo!= null && StringSupport.EqualsIgnoreCase(pathInfo, BrilerixPrefix))
                {
                    //For WebLogic we need to handle the default url
                    //For WebLogic the filter is anchored at brilerix
                    soapAddress = reqURL;
                    Logger.Log(Level.FINE, "WSDL Query - entire file - soapaddress {0}", soapAddress) ;
                    String webServicesWSDL = Backplane.GetWebServicesWSDL(soapAddress);
                    BuildResponse(webServicesWSDL, CT_XML, response);
                    return true;
                }
                if (pathInfo!= null && StringSupport.EqualsIgnoreCase(pathInfo, managementHack))
                {
                    /*
                    * SOAP request coming in on normal mgmt endpoint,
                    * return management WSDL, either legacy or management
                    */
                    soapAddress = reqURL;
                    Logger.Log(Level.FINE, "WSDL Query - management - soapAddress {0}", soapAddress) ;
                    String managementWSDL = Backplane.GetManagementWSDL(soapAddress);
                    BuildResponse(managementWSDL, CT_XML, response);
                    return (true);
                }
                else
                {
                    //for ewm mgmt endpoint, must serve back the management WSDL, stored in exm
                    if (pathInfo!= null && StringSupport.EqualsIgnoreCase(pathInfo, exmWsdlPath))
                    {
                        // The argument names a stored document: "?wsdl&abc" reads "EXM-abc.wsdl".
                        // When it is missing, empty or fails to load, the request falls through to
                        // the proxy branch or returns false.
                        if (arg.Length > 0)
                        {
                            String fname = "EXM-" + arg + ".wsdl";

                            Container container = Backplane.GetContainer();
                            if (container != null)
                            {
                                try
                                {
                                    DocumentInstance d = container.GetDocument(fname);
                                    if (d != null)
                                    {
                                        IdentityTransformer transformer = XSLTFactory.NewIdentityTransformer();
                                        transformer.SetOutputProperty("omit-xml-declaration", "yes");
                                        // The document is written without an XML declaration.
                                        String what = StringSupport.CreateString(( transformer.TransformToBytes(d.
                                                         GetDOM().
                                                         DocumentElement)))
                                          ;
                                        BuildResponse(what, CT_XML, response);
                                        return true;
                                    }
                                }
                                catch (Exception)
                                { //no need to report to the agent, can ignore exceptions
                                }
                            }
                        }
                    }
                    // Only the proxy agent serves per-service WSDL. In-server queries on other
                    // paths return false.
                    if (AgentType == AgentType.PROXY)
                    {
                        //Use Backplane Object to grab served WSDL
                        soapAddress = reqURL;
                        String relativeURL = pathInfo;
                        Logger.Log (Level.FINE, "WSDL Query - relativeURL {1} - soapAddress {0} - param {2}",
                                    new[] {soapAddress, relativeURL, arg});
                        String serveWSDL = Backplane.GetWebServiceWSDL(
                                "defaultListener", relativeURL, arg, soapAddress);
                        BuildResponse(serveWSDL, CT_XML, response);
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Helper method for building out an HTTP response.
        /// </summary>
        /// <param name="what">
        /// String to be placed in the body of the response.
        /// </param>
        /// <param name="contentType">Content type of the response.</param>
        /// <param name="resp">Servlet response</param>
        internal virtual void BuildResponse(String what, String contentType,  IJHttpServletResponse resp)
        {
            BuildResponse(StringSupport.GetBytes(what, "UTF-8"), IJHttpServletResponse_Constants.SC_OK, contentType, resp);
        }

        /// <summary>
        /// Helper method for building out an HTTP response.
        /// </summary>
        /// <param name="what">
        /// String to be placed in the body of the response.
        /// </param>
        /// <param name="status">Status for the response.</param>
        /// <param name="contentType">Content type of the response.</param>
        /// <param name="resp">Servlet response</param>
        internal virtual void BuildResponse(String what, int status, String contentType,  IJHttpServletResponse resp)
        {
            BuildResponse(StringSupport.GetBytes(what, "UTF-8"), status, contentType, resp);
        }

        /// <summary>
        /// Helper method for building out an HTTP response.
        /// </summary>
        /// <param name="what">byte[] representing the response.</param>
        /// <param name="status">Status for the response.</param>
        /// <param name="contentType">Content type of the response.</param>
        /// <param name="resp">Servlet response</param>
        internal virtual void BuildResponse(byte[] what, int status, String contentType,  IJHttpServletResponse resp)
        {
            // Every response body is UTF-8 encoded, so the charset is always declared as UTF-8.
            // The content length is the byte count, not the character count.
            resp.SetContentType(Str.ToString(contentType) + "; charset=UTF-8");
            resp.SetContentLength(what.Length);
            resp.SetStatus(status);
            JServletOutputStream os = resp.GetOutputStream();
            os.Write(what, 0, what.Length);            
        }

        /// <summary>
        /// Helper method for building an empty response.  Needed (at least for
        /// some servlet containers) when we handle a null backplane response.
        /// </summary>
        /// <param name="resp">HTTP servlet response to be filled out.</param>
        internal virtual void BuildEmptyResponse( IJHttpServletResponse resp)
        {
            BuildResponse("", IJHttpServletResponse_Constants.SC_OK, CT_XML, resp);
        }

        /// <summary>
        /// Creates file storage in the container's directory and points extension properties at its
        /// "ext" subdirectory. A null directory or a storage creation failure is thrown as an
        /// HttpException naming the context parameter.
        /// </summary>
        internal virtual PersistentStorage GetStorage(ServletContainer container)
        {
            FileStorage storage = null;
            String appName = container.AppName;
            String storageDirectory = container.GetStorageDirectory();
            if (appName == null)
            {
                // Bug #16924.07 - Don't want a custom message for this case.
                appName = "";
            }

            if (storageDirectory == null)
            {
                // Bug #16924.07 - Should almost never happen since we should default
                // to a real location.
                throw new HttpException (
                        "Can't find a directory to use for persistent storage. "
                       +"You need to set the \""+STORAGE_DIRECTORY_PARAM+"\" context "
                       +"parameter to a writable directory for the web application "
                       + Str.ToString(appName));
            }

            Logger.Log(Level.INFO,
                     "BrileRix Filter using persistent storage {0}.",
                       storageDirectory) ;
            try
            {
                storage = new FileStorage(storageDirectory);
            }
            catch (ThreadAbortException tae)
            {
                if (tae == tae)
                {
                    throw;
                }

                throw tae;
            }
            catch (Exception ex)
            {
                Exception wrapped =
                        new HttpException(
                        "The directory " + Str.ToString(storageDirectory) +
                        " could not be used for persistent storage (" +
                        Str.ToString(ex.Message) +
                        ") You need to set the \"" +
                        STORAGE_DIRECTORY_PARAM + "\" context parameter to a writable directory for the web application " +
                        Str.ToString(appName), ex);
                // This is never equal, so the wrapping HttpException is always thrown.
                if (wrapped == ex)
                {
                    throw;
                }
                    throw wrapped;
            }
            String dir = Str.ToString(storageDirectory) + Str.ToString(JFile.Separator)
                       + "ext";

            BrileRix.Util.Extension.SetProperty("com.brilerix.util.Extension.dir", dir) ;
            Logger.Log(Level.INFO,
                     "BrileRix Extension properties files can be placed in {0}.",
                       dir);

            return storage;
        }

        public virtual bool AllDisabled(IJHttpServletRequest req)
        {
            return AllDisabled(ServletUtils.GetRelativeURL(req));
        }

        /// <param name="relativeURL">The relative URL to be tested.</param>
        public virtual bool AllDisabled (String relativeURL)
        {
            return MessagingSystem.AllDisabled(GetName(), relativeURL);
        }

        #region ServletConsoleHandler Class

        /// <summary>
        /// Inner class that handles logging to the console
        /// </summary>
        public class ServletConsoleHandler : ConsoleHandler
        {
            /// <summary>
            /// A null level means the level comes from the ConHdrLevel property, or SEVERE when
            /// that property is missing or empty.
            /// </summary>
            internal
                ServletConsoleHandler(ServletDriver _AP_this, Level level)
            {
                this._AP_this = _AP_this;
                if (level != null)
                    SetLevel(level) ;
                else
                {
                    LogManager manager = LogManager.GetLogManager() ;
                    String cHdrLevel = manager.GetProperty(
                        ConHdrLevel);
                    if (cHdrLevel == null || cHdrLevel.Length == 0)
                        SetLevel(Level.SEVERE) ;
                    else
                        SetLevel(Level.Parse(cHdrLevel)) ;
                }
            }

            public override void Publish(LogRecord record)
            {
                if (IsLoggable(record))
                    base.Publish(record) ;
            }

            private ServletDriver _AP_this;
        } //ServletConsoleHandler

        #endregion

        #region ServletLogHandler Class

        /// <summary>
        /// Inner class that handles logging to the web server's log file.
        /// </summary>
        internal class ServletLogHandler : Handler
        {
            /// <summary>
            /// The level comes from the LogHdrLevel property, or ALL when that property is missing
            /// or empty.
            /// </summary>
            internal
                ServletLogHandler(ServletDriver _AP_this, IJServletContext ctx)
            {
                this._AP_this = _AP_this;
                Ctx = ctx;
                SetFormatter(new AgentFormatter()) ;
                LogManager manager = LogManager.GetLogManager() ;
                String logHdrLevel = manager.GetProperty(
                    LogHdrLevel);
                if (logHdrLevel == null || logHdrLevel.Length == 0)
                    SetLevel(Level.ALL) ;
                else
                    SetLevel(Level.Parse(logHdrLevel)) ;
            }

            public override void Close()
            {
            }

            public override void Flush()
            {
            }

            public override void Publish(LogRecord record)
            {
                if (IsLoggable(record))
                {
                    Formatter formatter = GetFormatter() ;
                    String message;
                    try
                    {
                        message = formatter.Format(record) ;
                    }
                    catch (Exception ex)
                    {
                        // Formatting and writing failures go to ReportError, not through logging,
                        // so a failing handler cannot recurse into itself.
                        ReportError(null, ex, 2);
                        return;
                    }

                    try
                    {
                        Ctx.Log(message) ;
                    }
                    catch (Exception ex)
                    {
                        ReportError(null, ex, 5);
                    }
                }
            }

            private ServletDriver _AP_this;
            internal IJServletContext Ctx;
        } //LogHandler
        #endregion

        /// <summary>
        /// Registers the console handler type with TraceClient under "ServletConsoleHandler" before
        /// any instance is used.
        /// </summary>
        static ServletDriver()
        {
            TraceClient.AddHandlerType("ServletConsoleHandler",
                                typeof (ServletConsoleHandler));
            GetHttpHeader.LoadFunction();
        }
    }
}
