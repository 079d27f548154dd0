using System;
using BrileRix.AgentNS;
using BrileRix.AgentNS.Subscribe;
using BrileRix.Framework;
using BrileRix.Framework.Util;
using BrileRix.Instruments;
using static BrileRix.Instruments.InstrumentElement;
using BrileRix.Logging;
using BrileRix.Util.Text;
using BrileRix.Xmlaccess.Intrinsics;
using BrileRix.Xmlaccess.Xml;
using BrileRix.Xmlaccess.XPath;

namespace BrileRix.Monitoring
{
    /// <summary>
    /// Facility for exposing web service instruments. This facility has
    /// built-in instruments (instrument instance count, management URL,
    /// management enabled) and holds the instruments and snapshot buffers
    /// the agent is managing.
    /// </summary>
    public class MonitoringFacility: Facility,InstrumentHolder
    {
        private const string CLASS_LOCAL = "MonitoringFacility";
        private static readonly String CLASS_NAME =   "com.brilerix.agent.monitoring" + "." + BrileRix.Framework.Support.ToString(CLASS_LOCAL);
        private static Logger M_logger =  Logger.GetLogger(CLASS_NAME);
        private static TextManager Errors=Package.Errors;
    
    // A list of instruments the agent is managing, maps names to instruments.
    private InstrumentMap M_fdis;

    	// A list of named snapshot buffers the agent is managing, maps
    	// the buffer name to a snapshot buffer.
    	private IJMap M_fdsbs;
    	
    	private MessagingSystem M_system;
    	private SubscriptionModule M_subscribe;
    	private Backplane M_backplane;
    	
    	// The agent configurator from which the built-in instruments
    	// come.  This is needed to resolve references to
    	// subscription-based snapshot buffers.
    	private MonitoringConfigurer M_configurer=null;
    	private AgentConfig M_agentConfig=null;
    	/** Create a new monitoring facility */
        public MonitoringFacility():
            base(MonitoringConstants.FACILITY_NAME, MonitoringConstants.FACILITY_DESC,
	     MonitoringConstants.FACILITY_VER) {

            // The maps are created here rather than in Initialize, so AddInstrument and
            // AddSnapshotBuffer work as soon as the facility is constructed and Getfdis and
            // Getfdsbs never return null.
            _AP_Init();
	        }

        /** Initialize the monitoring facility.  Registers the request
	    handlers and adds the built-in instruments.  */
	
		public  override void Initialize(Backplane bp) {
	        bool isLoggable = M_logger.IsLoggable(Level.FINE);
	        if(isLoggable) {
	            	M_logger.Fine("initializing monitoring facility");    
	        }     
	       
	        M_backplane=bp;
	        M_system=bp.GetMessagingSystem();
	        MonitoringRequestAction rqAction = new MonitoringRequestAction();
	        
	        // All five request names share one MonitoringRequestAction instance, which receives
	        // every list, show, set, type listing and buffer fetch request.
	        M_system.RegisterMessageHandler("listInstruments", rqAction);
	        M_system.RegisterMessageHandler("showInstruments", rqAction);
	        M_system.RegisterMessageHandler("setInstruments", rqAction);
	        M_system.RegisterMessageHandler("listInstrumentTypes", rqAction);
	        M_system.RegisterMessageHandler("fetchFromSnapshotBuffer", rqAction);

	        // The instrument type manager is primed before the built-in instruments are created
	        // and added.
	        InstrumentTypeManager.Prime();
	        
	        // Built-in instruments are added with share set to false, so each gets the noshare
	        // keyword as well as the facility keyword.
	        AddInstrument(new Counter(M_indexedInstrumentCntName,
				 M_indexedInstrumentCntDesc,
				 M_indexedInstrumentCntIndexNames),
			"http://namespace.brilerix.com/amf", false);

	        AddInstrument(new TextInstrument(ManagementURLName,ManagementURLDesc),
			"http://namespace.brilerix.com/amf", false);

	        AddInstrument(new Condition(MgmtEnabledName,MgmtEnabledDesc,
				   new string[] {MgmtEnabledIndex}),
			"http://namespace.brilerix.com/amf", false);
        }

        /**
	* Initialization complete, so exit synchronization with backplane.
	*/
	public override void InitializationComplete() {
	    // The subscribe module is looked up only after initialization completes, so GetSubscribe
	    // returns null until InitializationComplete has run.
	    M_subscribe=(SubscriptionModule)M_backplane.GetModule("com.brilerix.subscribe");
	    // Query functions are installed once all modules are initialized; each pairs a descriptor
	    // with its executor.
	    FunctionManager.InstallFunction(new GetInstrumentDesc(), 
				     new GetInstrumentExec());
	    FunctionManager.InstallFunction(new FetchFromBufferDesc(),
				     new FetchFromBufferExec());
	    FunctionManager.InstallFunction(new HasBufferChangedDesc(), 
				     new HasBufferChangedExec());
	}

	/**
	* Return the version of the general monitoring instruments
	* implementation.  NOT the version of the Amp Facility.
	*/
	public override String GetVersion() {
	    // This is the version of the monitoring instruments, separate from FACILITY_VER passed to
	    // the base constructor.
	    return "1.0";
	}

	    /**
	     * Add an instrument to the facility.
	     * uri is the namespace that the instrument is a member of.
	     */
	    public virtual void AddInstrument(Instrument inst, String  uri,
				    bool share) {
	    bool isLoggable = M_logger.IsLoggable(Level.FINE);
	        if(isLoggable) {
	            	M_logger.Log(Level.FINE, Errors.GetText("adding-buildin-inst"), 
                        new object[] {inst, uri} 
                        );    
	        }     

		// Every instrument added through this method is marked as facility defined, whatever its
		// share flag.
		inst.AddKeyword(MonitoringConstants.FACILITY_DEFINED_INSTRUMENT);
		// Without share, the noshare keyword marks the instrument as not shared across agent
		// configuration generations.
		if(!share) {
		    inst.AddKeyword(MonitoringConstants.GENERATIONS_DONT_SHARE);
		}
		// The instrument is stored together with its namespace URI.
		M_fdis.Put(inst, uri);
	    }

    	// Looks up an instrument in the given agent configuration generation.
    	public virtual Instrument GetInstrument(QName name, Object generation) 
    	{
    	    // Any generation that is not an AgentConfig, including null, yields null rather than
    	    // an exception.
    	    if (!(generation is AgentConfig)) {
    	        return null;
    	    }
    	    
            AgentConfig agentConfig = (AgentConfig) generation;
            // The lookup goes through the monitoring configurer of the given generation, not
            // through M_fdis, so the result depends on that generation's document instance
            // manager.
            MonitoringConfigurer configurer = (MonitoringConfigurer)
                agentConfig.GetFacilityConfig("com.brilerix.monitoring");
            DocumentInstanceManager diManager = 
                configurer.GetDocumentInstanceManager();
            return diManager.GetInstrument(name);
	    }

	/**
	* Add an snapshot buffer to the facility.
	*/
	    public virtual void AddSnapshotBuffer(QName bufferName, 
	                                 SnapshotBufferHandler bufferHandle) {
	    bool isLoggable = M_logger.IsLoggable(Level.FINE);
	        if(isLoggable) {
	            	M_logger.Log(Level.FINE, Errors.GetText("adding-buildin-buffer"), 
                        new object[] {bufferName} 
                        );    
	        }     

		// Buffers are keyed by name; putting a name that already exists follows the map's own
		// replacement rule.
		M_fdsbs.Put(bufferName, bufferHandle);
	    }
	/**
	* Return a new ExtensionConfigurator instance that can be
	* used to construct one of these facilities from a DOM
	* element.  
	*/
	public override ExtensionConfig GetConfigurator() {
	    // Each call creates a fresh configurer bound to this facility; SetCurrentConfigurer
	    // records which one is current.
	    return new MonitoringConfigurer(this);
	}

	/**
	* Returns the messaging system instance for the agent.
	*/
	public virtual MessagingSystem GetMessageSystem() {
	    return M_system;
	}

	/**
	 * Accessor for the subscribe module.
	 * Needed for handling notifications from manager.
	 */
	public virtual SubscriptionModule GetSubscribe() {
	    return M_subscribe;
	}

	/**
	* For internal use, this is really package and subclass protected.
	*/
	public virtual InstrumentMap Getfdis() {
	    return M_fdis;
	}

	/**
	* For internal use, this is really package and subclass protected.
	*/
	public virtual IJMap Getfdsbs() {
	    return M_fdsbs;
	}


	// For internal use, these methods are really "package and
	// subclass protected".  These accessor methods are really only
	// intended for use during building of agent generations, for
	// keep the generation builder separate from the rest of the
	// implementation.

	/** For internal use, see comment above. */
	public virtual MonitoringConfigurer GetCurrentConfigurator() {
	    return M_configurer;
	}
	/** For internal use, see comment above. */
	public virtual void SetCurrentConfigurer(MonitoringConfigurer config) {
	    M_configurer=config;
	}
	/** For internal use, see comment above. */
	public virtual AgentConfig GetCurrentAgentConfig() {
	    return M_agentConfig;
	}
	/** For internal use, see comment above. */
	public virtual void SetCurrentAgentConfig(AgentConfig config) {
	    M_agentConfig=config;
	}


	// buildin instruments //
	public const string M_indexedInstrumentCntName = "ap:InstrumentInstanceCount";
	public const string M_indexedInstrumentCntLocalName =
	    "InstrumentInstanceCount";
	private  const string M_indexedInstrumentCntDesc =
	    "Number of instances in an indexed instrument";
	public static readonly string[] M_indexedInstrumentCntIndexNames;

	static MonitoringFacility()
        {
	
	    M_indexedInstrumentCntIndexNames=new string[] {M_indexedInstrumentCntIndexName};
        }
	    public const string M_indexedInstrumentCntIndexName =
	    "InstrumentName";

	public const string M_scalarInstrument =
	    "ScalarInstrument";

	// The name of the instrument that holds the managment URL.
	// Used by other parts of the agent to avoid rhe need for duplicating
	// the instrument name.
	internal  const string ManagementURLName = "ap:ManagementURL";
	/// <summary>
	/// The description is static and not readonly, unlike the other built-in descriptions, which
	/// are const.
	/// </summary>
	private static string ManagementURLDesc = "Agent management URL";

	// The name of the instrument that indicates whether this agent
	// should have management enabled.
	internal  const string MgmtEnabledName = "ap:ManagementEnabled";
	private  const string MgmtEnabledDesc = "Is management enabled for a web service";
	private  const string MgmtEnabledIndex = "serviceName";
	
	private void _AP_Init() {
M_fdis=new InstrumentMap();
M_fdsbs=new JHashMap();
M_configurer=null;
M_agentConfig=null;
}
	}
}
