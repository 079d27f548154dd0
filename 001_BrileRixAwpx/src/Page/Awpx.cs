using System;
using System.Text;
using System.Resources;

using BrileRix.Protocol;
using BrileRix.Util.Text;
using Logger=BrileRix.Logging.Logger;


namespace BrileRix.Awpx.Page {
    /// <summary>
    /// Describes a redirected request (i.e., either an http forward or a redirect). 
    /// </summary>
    abstract public class AwpxForward { 
    
        /// <summary>Class to hold a url parameter entry</summary>
        internal class UrlParamEntry { 
            public string Name;
            public string Value;
            public UrlParamEntry(String name, String value) { Name=name; Value=value; } 
        }

        BrileRix.Framework.Util.IJList ParamEntries = new BrileRix.Framework.Util.JLinkedList();
        String AbsoluteUrl=null;
        String Ref=null;
        bool Redirect=false;
        bool RequestPreserved=false;
        
        /// <summary>
        /// Initialize the forward.
        /// </summary>
        /// <param name="absoluteUrl">the relative or absolute URL to forward to or redirect to</param>
        /// <param name="redirect">if true, then redirect (send a 302), else, forward</param>
        protected internal AwpxForward(String absoluteUrl, bool redirect) { 
            AbsoluteUrl=absoluteUrl;
            Redirect = redirect;
            // The URL is stored before the null check, but the throw still stops construction, so
            // no forward ever holds a null URL.
            if(AbsoluteUrl == null) 
                throw new NullReferenceException("Cannot forward to a null URL");
        } // ctor 
    

        /// <summary>
        /// Returns the URL to redirect or forward to
        /// </summary>
        public virtual String GetUrl() { 
            return AbsoluteUrl;
        }


        /// <summary>
        /// If true, redirect to this URL-- if false, do a pageHandler forward 
        /// </summary>
        public virtual bool IsRedirect() { 
            return Redirect;
        }


        /// <summary>
        /// Specify if this request should be a forward or a redirect
        /// </summary>
        /// <param name="redirect">if true, then redirect, if false, then forward</param>
        public virtual void SetRedirect(bool redirect) { 
            Redirect = redirect;
        }


        /// <summary>
        /// Returns true if this request is configured to preserve the incoming request, including any query parameters.
        /// </summary>
        public virtual bool IsRequestPreserved() { 
            return RequestPreserved;
        }


        /// <summary>
        /// Specify if this request will preserve the incoming request, including 
        /// query parameters (URL Parameters).
        /// @since 2.6
        /// </summary>
        /// <param name="requestPreserved">if true, then the original request will be preserved in the URL output</param>
        public virtual void SetRequestPreserved(bool requestPreserved) { 
            RequestPreserved = requestPreserved;
        }


        /// <summary>
        /// Get the redirect/forward URL (including any parameters and refs)
        /// </summary>
        public virtual String GetForwardUrl() { 
            String url = GetUrl();

            // Parameters are appended in the order they were added; adding the same name twice
            // appends it twice.
            for(BrileRix.Framework.Util.IJIterator iter=ParamEntries.Iterator(); iter.HasNext(); ) {
                UrlParamEntry entry = (UrlParamEntry)iter.Next();
                url = Utils.AwpxHtmlUtils.AddUrlParameter(url, entry.Name, entry.Value);
            }
            // The ref is applied after all parameters so the anchor ends up after the query
            // string; a null Ref leaves the URL without one.
            url = Utils.AwpxHtmlUtils.SetUrlRef(url, Ref);
            return url;
        }


        /// <summary>
        /// Add a Url Parameter to the redirected URL. This parameter will be 
        /// encoded when the URL is output.
        /// </summary>
        /// <param name="name">the name of the parameter (unencoded)</param>
        /// <param name="value">the unencoded value of the parameter (unencoded)</param>
        public virtual void AddParameter(String name, String value) { 
            // Names and values are kept unencoded here; encoding happens only when GetForwardUrl
            // builds the URL.
            ParamEntries.Add(new UrlParamEntry(name, value));
        }


        /// <summary>
        /// Specify the Url (hot-spot) Ref for this URL.
        /// </summary>
        /// <param name="ref">the ref without the "#" (null if no ref is desired)</param>
        public virtual void SetRef(String @ref) { 
            Ref = @ref;
        }


        /// <summary>
        /// Returns the string representation of the forward. This method is mainly intended for debugging.
        /// </summary>
        public override String ToString() { 
            StringBuilder ret = new StringBuilder();

            // GetForwardUrl is rebuilt on every call, so this output shows the parameters and ref
            // as they are now.
            ret.Append("forward").Append("{url=[").Append(GetForwardUrl()).Append("]").Append(" redirect=[").Append(BrileRix.Framework.Lang.StringSupport.ValueOf(Redirect)).Append("]");

            return ret.ToString();
        }


    }


    /// <summary>
    /// Describes a redirected request (i.e., either an http forward or a redirect) that points to 
    /// a specific PageHandlerDefinition.
    /// </summary>
    abstract public class AwpxForwardToPageHandler : AwpxForward {


        /// <summary>
        /// Initialize a forward to the specified PageHandlerDefinition
        /// </summary>
        /// <param name="context">the request context so we can get the application base url from the context</param>
        /// <param name="pageHandlerDefinition">the PageHandlerDefinition to forward to</param>
        /// <param name="redirect">if true, then redirect (send a 302), else, forward</param>
        protected internal AwpxForwardToPageHandler(AwpxRequestContext context, Framework.Controller.PageHandlerDefinition pageHandlerDefinition, bool redirect) 
         : base( 
            Utils.AwpxHtmlUtils.MakeAbsoluteUrl(context, pageHandlerDefinition.GetPageConfig().GetModuleConfig().GetId(), pageHandlerDefinition.GetPageConfig().GetView()), redirect) { 
        }


        /// <summary>
        /// Add a parameter to the URL defined by the pageHandler and binding. This is used to e.g, forward with a parameter targeted
        /// at a pageHandler and binding.
        /// </summary>
        /// <param name="pageHandlerPath">the pageHandler path</param>
        /// <param name="binding">the parameter binding (param)</param>
        /// <param name="value">the value of the parameter</param>
        public virtual void AddBoundParameter(String pageHandlerPath, String binding, String value) { 
            // The parameter name is the encoded pageHandler path plus binding, so the target
            // handler can tell it apart from plain parameters of the same name.
            base.AddParameter(Utils.AwpxHtmlUtils.EncodeBinding(pageHandlerPath, binding), value);
        }


    }
}



namespace BrileRix.Awpx.Framework.Controller {

    using AwpxReflectionUtil = BrileRix.Awpx.Utils.AwpxReflectionUtil;
    using AwpxPageHandler = BrileRix.Awpx.Page.AwpxPageHandler;
    using AwpxException = BrileRix.Awpx.Utils.AwpxException;


    /// <summary>
    /// This class represents the pageHandler configuration. It contains the 
    /// registered event handlers (at pageHandler definition time) and other 
    /// information to drive the pageHandler.
    /// </summary>
    public class PageHandlerDefinition : Configurable { 

        RequestDriverInterface Driver=null;
        private String Id=null;
        BrileRix.Framework.Util.JHashMap RegisteredParamHandlers=new BrileRix.Framework.Util.JHashMap();
        BrileRix.Framework.Util.JHashMap RegisteredSubmitHandlers=new BrileRix.Framework.Util.JHashMap();
        BrileRix.Framework.Util.JHashMap TmHash=new BrileRix.Framework.Util.JHashMap();


        /// <summary>
        /// Initialize a pageHandlerDefiniton
        /// </summary>
        /// <param name="driver">the request driver for this application</param>
        public PageHandlerDefinition(RequestDriverInterface driver) { 
            Driver = driver;
        } // ctor


        /// <summary>
        /// Return the pageHandler config object of this pageHandler definition
        /// </summary>
        public virtual Config.PageConfig GetPageConfig() { 
            return(Config.PageConfig)GetConfig();
        }


        /// <summary>
        /// Initialize this class from the given configuration. Before this 
        /// class is functional, it must be init'd from a config one way or the other.
        /// </summary>
        /// <param name="config">The pageHandler config object</param>
        internal override void InitFromConfig(Config.ConfigBase config) { 
            base.InitFromConfig(config);
            Config.PageConfig pageConfig = (Config.PageConfig)config;
            Id = pageConfig.GetId();    // minor optim
            // Id must be set from the config before handler discovery, since discovery receives
            // this definition and ToString and Dump read Id.
            EventHandler.DiscoverHandlers(this, GetPageConfig().GetImplClass());
        }


        /// <summary>
        /// Actually perform the init for this pageHandler. We do this inside an method 
        /// so that all inits are "alike" (PATTERN).
        /// </summary>
        internal virtual void PerformInit() {
            GetLifecycleLogger().Entering(GetType().FullName, "performInit()", "Handler Implementation Class: " + GetPageConfig().GetImplClass());
            Init();
            GetLifecycleLogger().Exiting(GetType().FullName, "performInit()");
        } // performInit()


        /// <summary>
        /// This method is called to initialize instance variables. It should return having 
        /// fully initialized all instance variables.  If you override this method, don't 
        /// forget to call the super.  This method can later be called to "reset" the initial 
        /// logic of this class if need be.
        /// </summary>
        public sealed override void Init() {
            base.Init();
        }


        /// <summary>
        /// Return an instance of page handler for this pageHandler definition 
        /// </summary>
        /// <param name="context">the context associated with this request</param>
        /// <param name="factory">the pageHandler factory that is instantiating this request</param>
        /// <param name="name">the name</param>
        internal virtual AwpxPageHandler GetPageHandlerInstance(Page.AwpxRequestContext context, PageHandlerFactory factory, String name) {
            try { 
                Config.PageConfig pageConfig = GetPageConfig();
                // A new handler instance is created on every call; only the definition is shared,
                // so per-request state set just below never leaks between requests.
                AwpxPageHandler pageHandler = (AwpxPageHandler)BrileRix.Framework.Lang.JClassLoader.NewInstance(pageConfig.GetImplClass());
                pageHandler.SetHandlerName(name);
                pageHandler.SetHandlerFactory(factory);
                pageHandler.SetRequestContext(context);
                pageHandler.SetPageHandlerDefinition(this);
                // A renderer is set only when the configured view is a tagged page URL; otherwise
                // the handler keeps whatever renderer it has by default.
                if (pageConfig.GetView() != null && Framework.Common.AwpxFrameworkUtils.IsAwpxTaggedPageUrl(pageConfig.GetView()))
                    pageHandler.SetRenderer(new Page.AwpxTaggedPageRenderer());
                return pageHandler;
            }
            catch (Exception ex) { 
                // TranslateException may return the same exception or a different one; a bare
                // throw keeps the original stack trace when nothing was translated, and only a
                // translated exception is thrown as new.
                Exception trans = Framework.Common.AwpxFrameworkUtils.TranslateException(ex);
                if (trans == ex)
                    throw;
                else
                    throw trans;
            }
        } // getPageHandlerInstance()


        /// <summary>
        /// Return the pageHandler's ID
        /// </summary>
        internal virtual String GetId() { 
            return Id;
        }


        /// <summary>
        /// Return true if there is a submit handler registered for the given action
        /// </summary>
        /// <param name="action">the name of the action associated with the submit</param>
        public virtual bool IsRegisteredSubmitHandler(String action) { 
            return RegisteredSubmitHandlers.ContainsKey(action);
        }


        /// <summary>
        /// Return true if there is a param handler registered for the given binding
        /// </summary>
        /// <param name="binding">the name of the binding (which is invariably the name of a parameter in the request)</param>
        public virtual bool IsRegisteredParamHandler(String binding) { 
            return RegisteredParamHandlers.ContainsKey(binding);
        }


        /// <summary>
        /// Returns the String representation of the object.  This method is mainly intended for debugging.
        /// </summary>
        public override String ToString() { 

            StringBuilder ret = new StringBuilder();

            ret.Append("pageHandlerDefinition ID=[").Append(Id).Append("]").Append(" class=[").Append(GetPageConfig().GetImplClass()).Append("]").
                Append(" moduleName=[").Append(GetPageConfig().GetModuleConfig().GetId()).Append("]");
            String view=GetPageConfig().GetView();
            if (view != null)
                ret.Append(" view=[").Append(view).Append("]");

            return ret.ToString();
        }


        /// <summary>
        /// Dump this object into the StringBuilder passed. The passed buffer is filled with the 
        /// dump
        /// </summary>
        internal virtual void Dump(StringBuilder ret, bool htmlFormat) {
            Framework.Common.AwpxFrameworkUtils.Append(ret, "pageHandler ID", Id, htmlFormat);
        } // dump()


        /// <summary>
        /// Register an instance method (in the implementation class) to 
        /// handle parameter binding
        /// </summary>
        /// <param name="binding">the name of the parameter (as the binding)</param>
        /// <param name="handlerMethodName">the name of the method in the pageHandler implementation class</param>
        protected internal virtual void RegisterParamHandler(String binding, String handlerMethodName) { 
            EventHandler handler = EventHandler.GetParamHandler(GetPageConfig().GetImplClass(), handlerMethodName);
            if (handler == null)
                throw new AwpxException("Param Handler method [" + handlerMethodName + "] not found in class " + GetPageConfig().GetImplClass());
            // Registering the same binding twice replaces the earlier handler; the method is
            // looked up first so an unknown method name throws and leaves the existing
            // registration unchanged.
            RegisteredParamHandlers.Put(binding, handler);
        }


        /// <summary>
        /// Register an instance method (in the implementation class) to 
        /// handle summission based on a action.
        /// </summary>
        /// <param name="action">the name of the submit action</param>
        /// <param name="handlerMethodName">the name of the method in the pageHandler implementation class</param>
        protected internal virtual void RegisterSubmitHandler(String action, String handlerMethodName) { 
            EventHandler handler = EventHandler.GetSubmitHandler(GetPageConfig().GetImplClass(), handlerMethodName);
            if (handler == null)
                throw new AwpxException("Submit Handler method [" + handlerMethodName + "] not found in class " + GetPageConfig().GetImplClass());
            // Same replace-on-duplicate rule as param handlers, keyed by action name; a missing
            // method throws before anything is stored.
            RegisteredSubmitHandlers.Put(action, handler);
        }


        /// <summary>
        /// Return the EventHandler associated with the binding (which is invariably parameter name) or null if none found
        /// </summary>
        /// <param name="binding">the binding name</param>
        internal virtual EventHandler FindParamHandler(String binding) { 
            return (EventHandler)RegisteredParamHandlers.Get(binding);
        }


        /// <summary>
        /// Return the EventHandler associated with the action or null if none found
        /// </summary>
        /// <param name="action">the submit action</param>
        internal virtual EventHandler FindSubmitHandler(String action) { 
            return (EventHandler)RegisteredSubmitHandlers.Get(action);
        }


        /// <summary>
        /// Return the registered submit handlers as a name=[value] String
        /// </summary>
        internal virtual String GetRegisteredSubmitHandlersAsText() { 
            return GetRegisteredHandlersAsText(RegisteredSubmitHandlers);
        }


        /// <summary>
        /// Return the registered param handlers as a name=[value] String
        /// </summary>
        internal virtual String GetRegisteredParamHandlersAsText() { 
            return GetRegisteredHandlersAsText(RegisteredParamHandlers);
        }


        /// <summary>
        /// Return the registered PARAM input names as an array, the return value cannot be null, must have 1 or more elements
        /// </summary>
        internal virtual String[] GetRegisteredParamHandlerInputNames() { 
            // The result is built from the registered param handlers map.
            return BrileRix.Util.StringUtil.MakeArray(RegisteredParamHandlers);
        }


        /// <summary>
        /// Return the names of the handlers (param and submit) as text in the name=[value] format, separated by char/space.
        /// </summary>
        /// <param name="registeredHandlers">the handler hash to dump</param>
        private String GetRegisteredHandlersAsText(BrileRix.Framework.Util.JHashMap registeredHandlers) { 
            StringBuilder ret = new StringBuilder("");

            BrileRix.Framework.Util.IJIterator iter = registeredHandlers.KeySet().Iterator();
            while(iter.HasNext()) { 
                String name = (String)iter.Next();
                // Each entry is written as name=[method] followed by two spaces, so the text
                // always ends with trailing spaces and is empty when nothing is registered.
                ret.Append(name).Append("=[").Append(((EventHandler)registeredHandlers.Get(name)).GetMethodName()).Append("]  ");
            } // while

            return ret.ToString();
        }


        //
        // text resourcing
        //
        // This method is mainly here so we can simply create a TextManager for 
        // a pageHandler on demand.  By default, we will return a TextManager 
        // that can handle both application level resources and various pageHandlers' 
        // specific resource.
        // 
        // PERFORMANCE:
        //
        // text resourcing is performance sensitive. We must create and return  
        // a text resourcer ultra-fast (< 5ms).  Since there will be many requests 
        // doing this at the same time, it's critical that we limit the amount of 
        // syncronization.  We strategically synchronize creation of "hashes" that 
        // hold the text managers, then we synchronize each hash (based on locale) 
        // quickly while we test for existence.
        // 
        // To implement a completely different text resourcing, you'll probably 
        // just neeed to override this method.
        // 

        /// <summary>
        /// Return a TextManager object for the current pageHandler 
        /// for the given RequestContext. The Locale of the above is used to
        /// obtain a particular instance of TextManager from the discovered PageHandler.
        /// @See RequestContext#getLocale()
        /// </summary>
        /// <param name="rc">the request context for this request</param>
        /// <param name="ph">the pageHandler for this request</param>
        public virtual TextManager GetTextManager(Page.AwpxRequestContext rc, PageHandlerBase ph) { 
            // The cache key is the locale's string form, so two locale objects that print the same
            // share one TextManager.
            String lcl = rc.GetLocale().ToString();
            TextManager ret = null;

            // One lock covers both the lookup and the creation for all locales of this definition,
            // so a given locale's TextManager is built at most once per definition; other locales
            // wait while one is being built.
            lock(TmHash) { 
                ret = (TextManager)TmHash.Get(lcl);
                if (ret == null) { 
                    Page.AwpxModule module = ph.GetModule();
                    Type cls = ph.GetType();
                    string phCls = cls.FullName;
                    TextManager appTm = module.GetTextManager(rc);
                    // Handler text resources are looked up under a base built from the module id,
                    // for example module "shop" gives "properties.shop.handlers", with the
                    // module's own TextManager passed as the parent.
                    String appBase = "properties." + module.GetId() + ".handlers";
                    // The text domain is the handler's simple class name, the part after the last
                    // dot: "Acme.Pages.LoginPage" gives "LoginPage". A name with no dot gives
                    // LastIndexOf -1, so the whole name is used.
                    String phTextDomain = phCls.Substring(phCls.LastIndexOf('.') + 1);

                    Utils.AwpxLoggerUtil.GetRequestLogger(rc.GetApplicationId()).Finest("Creating TextManager for PageHandler " + phCls + " and Locale " + lcl + ": Base=" + appBase + " Domain=" + phTextDomain);
                    Type assembly = cls; 
                    ret = TextManager.GetTextManager(appBase, phTextDomain, rc.GetLocale(), appTm, assembly);

                    // The cache is keyed only by locale, while the domain comes from the handler
                    // instance passed in; whichever handler first asks for a locale decides what
                    // TextManager every later caller gets for that locale.
                    TmHash.Put(lcl, ret);    // SYNC
                } // if
            } // SYNC

            return ret;
        } // getTextManager()


    } // class pageHandlerDefinition




    /// <summary>
    /// This class is used to register pageHandler definitions belonging to an application, 
    /// allowing them to be easily enumerated.
    /// </summary>
    public class PageHandlerDefinitionPool { 

        BrileRix.Framework.Util.IJMap LookupByType=new BrileRix.Framework.Util.JHashMap();


        /// <summary>
        /// Constructs a PageHandlerDefinitionPool
        /// </summary>
        public PageHandlerDefinitionPool() { 
        }


        /// <summary>
        /// Returns the PageHandlerDefinition associated with the given PageHandler type. 
        /// If the particular PageHandlerDefinition can't be found, then null is returned.
        /// </summary>
        /// <param name="type">the PageHandler type (i.e., PageHandlerBase)</param>
        public virtual PageHandlerDefinition Get(Type type) { 
            return(PageHandlerDefinition)LookupByType.Get(type);
        }


        /// <summary>
        /// Puts a pageHandlerDefinition into the pool
        /// </summary>
        /// <param name="definition">the PageHandlerDefinition to place in the pool</param>
        public virtual void Put(PageHandlerDefinition definition) {
            // Definitions are keyed by implementation class, so putting a second definition for
            // the same class replaces the first.
            LookupByType.Put(definition.GetPageConfig().GetImplClass(), definition);
        }


        /// <summary>
        /// Returns the entire set of pageHandler definitions in this pool
        /// </summary>
        public virtual PageHandlerDefinition[] GetDefinitions() {
            // The array comes from the map's values, so its order follows the map, not insertion
            // order.
            return (PageHandlerDefinition[])LookupByType.Values().ToArray(new PageHandlerDefinition[0]);
        }


    } // class 




    /// <summary>
    /// Construct instances of objects needed by the framework
    /// </summary>
    public class PageHandlerFactory { 

        RequestDriverInterface Driver=null;
        ApplicationBase Application=null;

        PageHandlerDefinitionPool DefinitionPool=null;


        /// <summary>
        /// Construct an factory 
        /// </summary>
        /// <param name="app">the application we are generating these instances on behalf of</param>
        /// <param name="driver">the request driver</param>
        public PageHandlerFactory(ApplicationBase app, RequestDriverInterface driver) { 
            Application = app;
            Driver = driver;
            // The pool is created here through Reload, so GetDefinition can lock DefinitionPool
            // without a null check once the constructor has run.
            Reload();
        }


        /// <summary>
        /// Return the application we are generating instances on behalf of
        /// </summary>
        public virtual ApplicationBase GetApplication() { 
            return Application;
        }


        /// <summary>
        /// Return the application configuration
        /// </summary>
        public virtual Config.ApplicationConfig GetApplicationConfig() { 
            return(Config.ApplicationConfig)(Application.GetConfig());
        }


        /// <summary>
        /// Return the request driver
        /// </summary>
        public virtual RequestDriverInterface GetDriver() { 
            return Driver;
        }
    

        /// <summary>
        /// Instantiate a pageHandler with the given name
        /// </summary>
        /// <param name="context">the context associated with this request</param>
        /// <param name="name">the name</param>
        /// <param name="type">the pageHandler type</param>
        public virtual AwpxPageHandler Instance(Page.AwpxRequestContext context, String name, Type type) { 
            AwpxPageHandler pageHandler = null;
            try {
                PageHandlerDefinition pageHandlerDefinition = GetDefinition(context, type);
                Utils.AwpxLoggerUtil.GetRequestLogger(context.GetApplicationId()).Finer("Creating page handler instance: " + type.FullName);
                pageHandler = pageHandlerDefinition.GetPageHandlerInstance(context, this, name);

                return pageHandler;
            } 
            catch (Exception e) { 
                Exception trans = Framework.Common.AwpxFrameworkUtils.TranslateException(e);
                if (trans == e)
                    throw;
                else
                    throw trans;
            } 
        } // instance()


        /// <summary>
        /// Return the pageHandlerDefinition from the config for this pageHandlerFactory based on the type given (in the context of this app). 
        /// As an optimization, we pool the pageHandlerDefinitions.
        /// </summary>
        /// <param name="context">the context for this request</param>
        /// <param name="type">the pageHandler type (i.e., PageHandlerBase)</param>
        public virtual PageHandlerDefinition GetDefinition(Page.AwpxRequestContext context, Type type) { 
            PageHandlerDefinition pageHandlerDefinition;

            try {
                // The whole lookup-or-create runs under the pool lock, so two concurrent first
                // requests for one type build a single definition instead of two; the cost is that
                // every lookup for every type serializes on this one lock.
                lock(DefinitionPool) { 
                    pageHandlerDefinition = DefinitionPool.Get(type);
                    if (pageHandlerDefinition == null) { 
                        Utils.AwpxLoggerUtil.GetRequestLogger(context.GetApplicationId()).Finer("Instantiating page handler definition: " + type.FullName);
                        Config.PageConfig pageConfig = GetApplicationConfig().GetPageConfig(type);
                        if (pageConfig != null) { 
                            pageHandlerDefinition = new PageHandlerDefinition(Driver);
                            pageHandlerDefinition.InitFromConfig(pageConfig);
                            pageHandlerDefinition.PerformInit();
                            DefinitionPool.Put(pageHandlerDefinition);
                        }
                        else { 
                            if (context.IsTrace())
                                context.GetTrace().Add("pageHandler", "Page handler configuration for '"+ type.FullName +"' not found");
                            throw new AwpxException("No page configuration found: " + type.FullName);
                        }
                    }
                    else { 
                        Utils.AwpxLoggerUtil.GetRequestLogger(context.GetApplicationId()).Finer("Using page handler definition from pool: " + type.FullName);
                    } // if
                } // SYNC

                return pageHandlerDefinition;
            }
            catch (Exception e) {
                Exception trans = Framework.Common.AwpxFrameworkUtils.TranslateException(e);
                if (trans == e)
                    throw;
                else
                    throw trans;
            }
        } // getDefinition()


        /// <summary>
        /// Reload the page handler factory. This will recreate the pool
        /// </summary>
        public virtual void Reload() {
            // Replacing the pool object rather than clearing it means a thread already holding the
            // old pool's lock finishes against the old pool; definitions created there are dropped
            // and rebuilt on the next request.
            DefinitionPool = new PageHandlerDefinitionPool();
        }
    }   


} // namespace


namespace BrileRix.Awpx.Framework.Controller {

    using AwpxPageHandler = BrileRix.Awpx.Page.AwpxPageHandler;
    using PageConfig = Config.PageConfig;
    using ApplicationConfig = Config.ApplicationConfig;
    using ConfigLoader = Config.ConfigLoader;
    using AwpxException = Utils.AwpxException;
    using AwpxLoggerUtil=Utils.AwpxLoggerUtil;



    //
    // RequestDriver
    //
    


    /// <summary>
    /// This is the real request driver. The current ServlerRequestDriver is a container req handler. 
    /// This S/B renamed to PageRequestDriver because it is the driver for awp requests.
    /// </summary>
    public sealed class PageRequestDriver : RequestDriverInterface { 


        // ----------------------------- Constants ------------------------------


        /// <summary> Key that is set on the WebRequest's session if the pageHandler is to dumped. This affects many pageHandlers.</summary>
        public const String PARAMETER_SHOW_PAGE_HANDLER_INFO = "awpxPageHandlerInfo";

        /// <summary> Key that is set on the WebRequest's session if the pageHandler is to dumped. This affects many pageHandlers.</summary>
        public const String PARAMETER_SHOW_APPLICATION_INFO = "awpxApplicationInfo";

        /// <summary> Key that is set on the WebRequest's session if the pageHandler is to dumped. This affects many pageHandlers.</summary>
        public const String PARAMETER_SHOW_MODULE_INFO = "awpxModuleInfo";

        
        /// <summary> Key that is set on the WebRequest's session if the pageHandler is to dumped. This affects many pageHandlers.</summary>
        public const String PARAMETER_SHOW_TRACE = "awpxTrace";



        /// <summary>Name of an init parameter that can optionally be specified to override the default location of the app's config file</summary>
        public const String PROPERTY_APP_CONFIG_FILE_URL = "appConfigFileUrl";

        /// <summary>The default location of the application config file</summary>
        public const String DEFAULT_APP_CONFIG_FILE_URL = "/application/conf/app.config";


        // -------------------------------- State -------------------------------


        //
        // these variables are driver specific. they are initialized in the init() 
        // method.
        //
        private Page.AwpxRequestDriverContext Context=null;                    // the context associated with this driver
        private ApplicationBase               Application=null;                // called directly by middleware
        private Framework.View.TagEngine    TagEngine=null;                    // the application's tag engine
        private bool                          Initialized=false;               // if true, we are initialized 
        private PageHandlerFactory          PageHandlerFactory=null;           // the instance acquire


        /// <summary>
        /// Constructore
        /// </summary>
        public PageRequestDriver() { 
        } // ctor


        /// <summary>
        /// Set the driver's context. This is called prior to using the driver
        /// </summary>
        /// <param name="context">the request driver context object</param>
        public  void SetRequestDriverContext(Page.AwpxRequestDriverContext context) {
            Context=context;
        } // setContext()


        /// <summary>
        /// Get the RequestDriverContext (the object that the pageHandler has a reference to).  
        /// This object will contain all of the attributes of the driver that are agnostic 
        /// to the specific framework layer (e.g., Servlets in most cases).
        /// </summary>
        public  Page.AwpxRequestDriverContext GetRequestDriverContext() {
            return Context;
        } // getDrvierContext()


        /// <summary>
        /// Return the application associated with this driver
        /// </summary>
        public ApplicationBase GetApplication() { 
            return Application;
        } // getApplication()


        /// <summary>
        /// Return the application's Configuration, which is the root element 
        /// of the application's configuration. Alternatively, use getApplication().getConfig().
        /// </summary>
        public Config.ApplicationConfig GetApplicationConfig() { 
            return(Config.ApplicationConfig)(GetApplication().GetConfig());
        } // getApplicationConfig()


        /// <summary>
        /// If true, the pageHandler factory support tracing requests.
        /// </summary>
        public bool GetTraceDefault() { 
            return((Config.ApplicationConfig)Application.GetConfig()).GetTrace();
        }


        /// <summary>
        /// Get the application's page framework tag engine
        /// </summary>
        public Framework.View.TagEngine GetTagEngine() {
            return TagEngine;
        }


        /// <summary>
        /// Get the pageHandler factory associated with this request driver
        /// </summary>
        public PageHandlerFactory GetPageHandlerFactory() { 
            return this.PageHandlerFactory;
        } // getPageHandlerFactory()


        /// <summary>
        /// This method checks to see if the application for this driver is 
        /// is "initialized";  If it is not, it initializes it.
        /// 
        /// NOTE:  It is known that there is an atomicity problem with this approach.
        /// </summary>
        private  void InitAppIfNecessary() { 
            Logger lifecycleLogger = Utils.AwpxLoggerUtil.GetLifecycleLogger();
            lifecycleLogger.Entering(this.GetType().FullName, "initAppIfNecessary()", new BrileRix.Framework.Lang.JBoolean(Initialized));
            // The check and the set of Initialized are not under a lock, so two threads arriving
            // before initialization completes can both run the whole sequence.
            if (!Initialized) { 

                // load the configuration file
                String appConfigFileUrl=GetRequestDriverContext().GetInitParameter(PROPERTY_APP_CONFIG_FILE_URL);
                // The init parameter overrides the location; without it the default path is used.
                if (appConfigFileUrl == null)
                    appConfigFileUrl = DEFAULT_APP_CONFIG_FILE_URL;
                lifecycleLogger.Config("Using configuration file URL '" + appConfigFileUrl + "'");
                BrileRix.Xmlaccess.DocumentInstance xmlConfig = Config.ConfigLoader.Load(GetRequestDriverContext(), appConfigFileUrl, false);

                System.Xml.XmlElement root=xmlConfig.GetDOM().DocumentElement;
                Config.ApplicationConfig appConfig = new Config.ApplicationConfig(GetRequestDriverContext(), xmlConfig, root);

                // Set environment dump option from the config settings for this application.
                Platform.EnvironmentDump.SetDoPrint(appConfig.GetEnvironmentDump());

                // The application is created from the class named in the config and must be an
                // ApplicationBase, or the cast throws.
                Application = (ApplicationBase)Configurable.Instance(appConfig.GetImplClass(), appConfig);
                if (lifecycleLogger.IsLoggable(BrileRix.Logging.Level.CONFIG)) { 
                    lifecycleLogger.Config("Application Configuration");
                    lifecycleLogger.Config(appConfig.ToFullString(""));
                }
                
                // The static root is set before PerformInit so the application's init can rely on
                // it.
                Application.SetStaticRoot(appConfig.GetStaticRoot());
                Application.PerformInit();
                // The factory needs the initialized application, and the tag engine needs the
                // factory, so these two lines must stay after PerformInit and in this order.
                PageHandlerFactory = new Controller.PageHandlerFactory(Application, this);
                
                // (re)create tag engine and handler registry
                TagEngine = new Framework.View.TagEngine(Application, GetRequestDriverContext(), PageHandlerFactory);
                
                // we've been initialized....
                Initialized=true;
            } // if 
            lifecycleLogger.Exiting(this.GetType().FullName, "initAppIfNecessary()");
        } // initAppIfNecessary()


        /// <summary>
        /// Performs the initialization for this request driver
        /// </summary>
        public void Init() {
            // The default log path is set before any logger is primed, so log output goes under
            // the context's temp directory.
            Utils.AwpxLoggerUtil.SetDefaultLogPath(GetRequestDriverContext().GetTempDir());
            // A lifecycle logger with no level yet is primed at INFO so startup is logged before
            // the application config sets levels.
            if (Utils.AwpxLoggerUtil.GetLifecycleLogger().GetLevel() == null) { 
                Utils.AwpxLoggerUtil.InitLogger("com.brilerix.awpx.lifecycle", BrileRix.Logging.Level.INFO, (String)null, true);  // prime the lifecycle logger to at least info for now so we will get some logging at a minimum.               
            }
            BrileRix.Logging.Logger lifecycleLogger = Utils.AwpxLoggerUtil.GetLifecycleLogger();
            lifecycleLogger.Entering(this.GetType().FullName, "init()", "" + new BrileRix.Framework.Util.JDate() + "\n\t" +BrileRixBuild.GetFullBuildString());
            try { 
                InitAppIfNecessary();
            }
            finally {
                lifecycleLogger.Exiting(this.GetType().FullName, "init()");
            } // try
        } // init()
        

        /// <summary>
        /// Peform the destroy requested by the application server (Servlet) container, 
        /// which is called when it fits. 
        /// </summary>
        public void Destroy() {
            Utils.AwpxLoggerUtil.GetLifecycleLogger().Entering(this.GetType().FullName, "destroy()");
            try { 
                Application.PerformDestroy();
                // Initialized is cleared only if PerformDestroy returns normally, but Application
                // is nulled in any case; after a failed destroy InitAppIfNecessary sees
                // Initialized true and will not rebuild the application.
                Initialized = false;
            }
            finally {
                Application = null;
                Utils.AwpxLoggerUtil.GetLifecycleLogger().Exiting(this.GetType().FullName, "destroy()");
            } // try
        } // destroy()


        /// <summary>
        /// Handle application server based (servlet) request by passing it to a 
        /// request handler. Errors raised while handling it are logged.
        /// </summary>
        /// <param name="context">the request context for this request</param>
        public void ServiceRequest(RequestContext context) {
            // The id is read once so the entry log, the error log and the exit log all use the
            // same request logger.
            String appId = context.GetApplicationId();    // OPTIMIZATION
            Utils.AwpxLoggerUtil.GetRequestLogger(appId).Entering(this.GetType().FullName, "serviceRequest()");
            try { 
                try {
                    RequestHandler requestHandler = new RequestHandler(this, context);
                    requestHandler.Execute();
                } 
                catch (AwpxException e) { 
                    AwpxLoggerUtil.LogThrown(AwpxLoggerUtil.GetRequestLogger(appId), "Error handling service request", e);
                } 
            } finally { 
                Utils.AwpxLoggerUtil.GetRequestLogger(appId).Exiting(this.GetType().FullName, "serviceRequest()");
            } // try
        } // serviceRequest()


    } // PageRequestDriver


} // namespace



namespace BrileRix.Awpx.Page {


    // 
    // ParamHandlerEvent
    //
    //
    


    /// <summary>
    ///  This class represents a event containing a single parameter, used in conjuction 
    ///  with a parameter handler
    /// </summary>
    [Serializable]
    public class ParamHandlerEvent : BrileRix.Framework.Util.JEventObject { 

        private AwpxRequestParameter Parameter=null;
        private AwpxPageHandler Target=null;


        /// <summary>
        /// Initialize this event
        /// </summary>
        /// <param name="target">the target object the binding will be performed on</param>
        /// <param name="parameter">the actual parameter or null if the binding was missing in the request</param>
        /// <param name="binding">the binding name</param>
        protected internal ParamHandlerEvent(AwpxPageHandler target, AwpxRequestParameter parameter, String binding)
         : base(binding) { 
            Parameter=parameter;
            this.Target = target;
        }


        /// <summary>
        /// Return the binding Name of the parameter (or null if isMissing()).
        /// </summary>
        public virtual string GetBinding() { 
            return(string)GetSource();
        }


        /// <summary>
        /// Return the object that the binding is targeted for. This will return a non null if 
        /// @see #isMissing is true.
        /// </summary>
        public virtual AwpxPageHandler GetTarget() { 
            return Target;
        }   


        /// <summary>
        /// If true, then the binding for this event was missing in the request stream. 
        /// As such, we only have the binding, and want to give the handler a chance to notify 
        /// the end user if necessary.
        /// </summary>
        public virtual bool IsMissing() { 
            // A missing binding is represented only by a null parameter; the binding name itself
            // is still kept as the event source.
            return Parameter == null;
        }



        /// <summary>
        /// Return the actual request parameter (or null if isMissing())
        /// </summary>
        public virtual AwpxRequestParameter GetParameter() { 
            return Parameter;
        }


        /// <summary>
        /// Set the value of the bound field in the parameter to the request. This should only be 
        /// called if the parameter is bound.
        /// </summary>
        public virtual void SetBoundValue(Object value) { 
            // When the event is missing, GetParameter returns null and this line throws before the
            // bound check.
            if (!GetParameter().IsBound())
                throw new System.InvalidOperationException("Can't set bound value on unbound parameter");
            // The value is written through reflection onto the target handler's member named by
            // the binding.
            Utils.AwpxReflectionUtil.Set(GetTarget(), GetBinding(), value);
        }

        
        /// <summary>
        /// Return the String representation of this event. This method is mainly 
        /// intended for debugging.
        /// </summary>
        public override String ToString() { 
            StringBuilder ret = new StringBuilder();
            ret.Append("ParamHandlerEvent {binding=[").Append(GetBinding()).Append("]");
            // The target is printed only for a present, bound parameter; a present but unbound
            // parameter is also reported as isMissing=[true].
            if (!IsMissing() && GetParameter().IsBound())
                ret.Append(" target=[").Append(GetTarget().GetHandlerPath()).Append("]");
            else
                ret.Append(" isMissing=[true]");

            ret.Append(" values(s)=");
            if (!IsMissing()) { 
                String[] values = GetParameter().GetValues();
                // A present parameter can still have a null values array, which is printed as
                // *NULL* to tell it apart from an empty array that prints nothing.
                if (values == null)
                    ret.Append("*NULL*");
                else { 
                    for(int i=0; i<values.Length; i++) { 
                        if (i > 0)
                            ret.Append(",");
                        ret.Append("[").Append(values[i]).Append("]");
                    } // for
                } 
            }
            else
                ret.Append("*NULL*");

            ret.Append("}");

            return ret.ToString();
        }

    } // class paramHandlerEvent


} // namespace
