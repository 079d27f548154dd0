using System;
using System.Xml;
using BrileRix.AgentNS;
using BrileRix.AgentNS.Subscribe;
using BrileRix.DOM;
using BrileRix.Framework;
using BrileRix.Framework.Util;
using BrileRix.Instruments;
using static BrileRix.Instruments.InstrumentElement;
using BrileRix.Logging;
using BrileRix.Util.Text;
using BrileRix.Xmlaccess.Digester;
using BrileRix.Xmlaccess.Utils;
using BrileRix.Xmlaccess.Xml;

namespace BrileRix.Monitoring {

  /// Implements the point of access to the monitoring facility. The monitoring
  /// facility needs to register itself with the agent configuration machine
  /// inorder to have its configuration file read-in and the associate actions
  /// executed.
  /// <p> The monitoring facility configuration file will contains of instruments and
  /// instrument actions specification. At each step in the configuration machine, the monitoring
  /// configurer will parse the instrument definition building and preparing it for eventual
  /// monitoring activities. The configurer also has to deal with any record value specification
  /// the detail out how and what will happen for an instrument as time goes by in monitoring.
  public class MonitoringConfigurer : ExtensionConfig, PrepareContextDocumentCallBack {

    private const string CLASS_LOCAL = "MonitoringConfigurer";
    
    private static readonly string CLASS_NAME = String.Concat("com.brilerix.agent.monitoring", ".", CLASS_LOCAL);
    private static Logger M_logger = Logger.GetLogger(CLASS_NAME);
    private static TextManager Errors = Package.Errors;

    /// Indication of instrument element in the instrument control file definition.
    private static readonly string INSTRUMENT_XPATH = ".//" + "ap" + ":instruments" ;
    /// Indication of UpdateInstrument element in the instrument control file definition.
    private static readonly string UPDATE_INSTRUMENT_XPATH = ".//" + "ap" + ":updateInstrument" ;
    /// Indication of UpdateInstruments element in the instrument control file definition.
    private static readonly string UPDATE_INSTRUMENTS_XPATH = ".//" + "ap" + ":updateInstruments" ;
    /// Indication of Ping element in the instrument control file definition.
    private static readonly string PING_XPATH = ".//" + "ap" + ":ping" ;

    /// Indication of SnapshotBuffer element in the instrument control file definition.
    private static readonly string SNAPSHOT_BUFFER_XPATH = ".//" + "ap" + ":snapshotBuffer" ;

    /// Indication of RecordValue element in the instrument control file definition.
    private static readonly string RECORD_VALUE_XPATH = ".//" + "ap" + ":recordValue" ;

    /// Indication of Instrument ThresholdSet element in the instrument control file definition.
    private static readonly string INSTRUMENT_THRESHOLD_SET_XPATH = ".//" + "ap" + ":instrumentThresholdSet" ;
    /// Indication of instrument ThresholdMap element in the instrument control file definition.
    private static readonly string INSTRUMENT_THRESHOLD_MAP_XPATH = ".//" + "ap" + ":instrumentThresholdMapping" ; 


    /// Subscribe service.
    private SubscriptionModule M_subscribe;
    /// Reference pointer to MessagingSystem singleton type.
    private MessagingSystem M_system;
    /// Pointer to instruments map from facility instrument configuration t
    private InstrumentMap M_fdis;
    /// Pointer to Snapshot buffer infomation from facility instrument configuration.
    private IJMap M_fdsbs; 
    /// Temporary association mapping of instrument QName to the Dom Node for the instrument.
    /// This mapping is used so that the instrument configurator can deal with instruments
    /// in chucks (instrument definition separte sections) as opposed to assuming all instruments
    /// come under one section in the instrument definition file.
    private IJMap M_nodesMap;
    /// Temporary publisher instance to contains the XPath evaluation for instrument update
    /// information.
    private Publisher M_newPub;
    /// Pointer to the old publisher instance to hold sibscription information.
    private Publisher M_oldPub;
    /// Table of all snapshot buffers accessable.
    private JHashMap M_snapshotBuffers;
    /// Table of snapshot buffer configuration information.
    private JHashMap M_sbConfigurators;
    /// Table of record value configuration informatin.
    private JHashMap M_riConfigurators;
    /// Table of update instruments information.
    private JHashMap M_muConfigurators;

    /// Pointer to the monitoring facility object.
    private MonitoringFacility M_mFacility;
    /// Document and instrument instance to hold all instruments for monitoring activities.
    private DocumentInstanceManager M_docManager;

    /// Table of threshold configurations.
    private JHashMap M_thresholdSetConfig; 
    /// Table of instrument threshold set mappings.
    private IJMap M_instThresholdMapNodes; 

    /// Table of instruments to instrument update publisher.
    private IJMap M_instUpdatePublisher; 
    /// Table of instruments to instrument QName.
    private IJMap M_instQName;   

    /// Special instrument to indicate whether administration monitoring is enabled or not.
    private Condition M_mgmtEnabled;
    /// Special instrument to indicate the management URL value.
    private TextInstrument M_managementURL;

    /// Special instrument to indicate the total number of instrument instances.
    private Counter M_indexedInstrumentCnt;

    internal MonitoringConfigurer(MonitoringFacility mf) {
      _AP_Init();
      this.M_system = mf.GetMessageSystem();
      this.M_subscribe = mf.GetSubscribe();
      this.M_fdis = mf.Getfdis();
      this.M_fdsbs = mf.Getfdsbs();
      this.M_mFacility = mf;
    }


    #region Methods for ExtensionConfig interface
    /// Gets the name of the instance.
    /// Method is part of the ExtensionConfig interface.
    ///
    /// @return The name.
    public virtual string GetName() {
      return "com.brilerix.monitoring";
    }

    /// Get the version of the instance.
    /// Method is part of the ExtensionConfig interface.
    ///
    /// @return The version.
    public virtual string GetVersion() {
      return "0.1";
    }

    /// Starting configuration step.  Parsing and processing of instrument configuration
    /// occurs in 2 steps. In the reading of the instrument definition, the definition is
    /// read and parsed and in the processing step, the instrument processors are created.
    /// The creation of the instrument processors are generic and instrument do not refer to
    /// specific vendor specific types.
    /// Method is part of the ExtensionConfig interface.
    ///
    public virtual void StartConfigSteps(AgentConfig newConf) {

      //Single out the monitoring facility subscribe service.
      if ( this.M_subscribe != null ) {
        //Get the old service.
        this.M_oldPub = this.M_subscribe.GetPublisher("urn:brilerix.com/amf/publishers/instrumentUpdates");
        //Setup the new service.
        this.M_newPub = new Publisher("urn:brilerix.com/amf/publishers/instrumentUpdates");
      }//fi

      //Register the prepareContext interface.
      newConf.AddPriorGetContextDocumentCallback(this);
      //Setup to deal with aggregrating metric instances.
      InstrumentMap indexed = new InstrumentMap();
      //Setup to deal with master generic instruments.
      InstrumentMap master = new InstrumentMap();
      //Find all instruments as specified by the vendor partners.
      IJIterator fdisi = this.M_fdis.Iterator();
      //Iterate through all specified instruments.
      while ( fdisi.HasNext() ) {
        // Each facility instrument is copied into a fresh instance; unless it carries "noshare",
        // the new instance is built sharing the original.
        Instrument key = (Instrument)fdisi.Next();
        Instrument share = null;
        bool hasKeyword = key.HasKeyword("noshare");
        string uri = M_fdis.Get(key);
        if ( !hasKeyword ) {
          share = key;
        }//fi
        Instrument inst = key.GetInstrumentType().CreateInstrument(key.GetName(), key.GetDescription(), share);
        // With no shared original the new instance starts empty, so its state is copied over
        // explicitly.
        if ( share == null ) {
          inst.CopyFrom(key);
        }//fi
        if ( key.IsAnIndexedInstrument() ) {
          indexed.Put(inst, uri);        
        }
        else {
          master.Put(inst, uri);
        }//fi
        //Now check name for special ones.
        string name = inst.GetName();
        //Set instrument URI
        inst.SetURI(uri);
        // These three instruments are kept for ConfigurationComplete, which uses them without a
        // null check; a facility set lacking any of them fails there.
        if ( name.Equals("ap:InstrumentInstanceCount") ) {
          this.M_indexedInstrumentCnt = (Counter)inst;
        }
        else if ( name.Equals("ap:ManagementURL") ) {
          this.M_managementURL = (TextInstrument)inst;
        }
        else if ( name.Equals("ap:ManagementEnabled") ) {
          this.M_mgmtEnabled = (Condition)inst;
        }//fi
      }//elihw

      //Add all instruments to the document manager.
      M_docManager.AddInstrumentsToDoc(newConf, master, indexed);
      //Add the snapshot buffer information.
      M_snapshotBuffers.PutAll(M_fdsbs);
    }//method

    /// Configuration step to read the monitoring configuratino information.
    public virtual void ConfigReadStep(AgentConfig newConf, XmlNode configDoc,
                                       ConfigStep step) {
      // Checked once so the per-instrument debug text is only built when FINE logging is on.
      bool isLoggable = M_logger.IsLoggable(Level.FINE);

      //Setup to deal with aggregrating metric instances.
      InstrumentMap indexed = new InstrumentMap();
      //Setup to deal with master generic instruments.
      InstrumentMap master = new InstrumentMap();

      //Intialize to single out instrument element.
      NodeIterator nitr = newConf.GetNodeIterator(configDoc, INSTRUMENT_XPATH);
      XmlElement configNode = null;
      // Only the first instruments section found is processed.
      if ( nitr != null ) 
        configNode = (XmlElement)nitr.NextNode();
      if ( configNode != null ) {
        //Get all instruments
        XmlNodeList instList = configNode.GetElementsByTagName("instrument", "http://namespace.brilerix.com/amf");
        //Get the old document manager - note that because the Fork operation is employed
        //that new facility instance will not contain previous information.  By retrieving
        //the old instance, we have all the insturments we have already processed and therefore
        //it is erroneous to reprocess them.
        DocumentInstanceManager oldDocMgr = GetOldDocManager(newConf);
        //Initialize name duplication check set.
        JHashSet dups = new JHashSet();
        //Iterate through all instruments.
        for ( int i = 0; i < instList.Count; i++) {
          //Get an instance.
          XmlElement listElement = (XmlElement)instList.Item(i);
          InstrumentConfig cnf = new InstrumentConfig(newConf, listElement, M_oldPub, M_newPub);
          // A null result means the definition was rejected, and it is left out of every table
          // below.
          Instrument inst = cnf.ProcessInstrument(newConf, dups, M_docManager, oldDocMgr);
          if ( inst != null ) {
            // Despite the name, this is true when the instrument lacks the "user" keyword; only
            // those are added to the document here.
            bool isUserInstrument = !inst.HasKeyword("user");

            //Print out debug message.
            if ( isLoggable )
              M_logger.Log(Level.FINE, 
                           Errors.GetText("ConfiguredMsg",
                                          new object[] { (isUserInstrument ? "built-In" : "custom"),
                                                         inst.GetName()} ));

            if ( !isUserInstrument ) {
              if ( inst.IsAnIndexedInstrument() ) {
                indexed.Put(inst, cnf.GetURI());
              }
              else {
                master.Put(inst, cnf.GetURI());
              }//fi
            }
            //Put the XML node which contains the instrument definition in temporary inforamtion
            //for use later.
            M_nodesMap.Put(inst, listElement);
            //Update publisher.
            M_instUpdatePublisher.Put(inst, cnf.M_instUpdatePublisher);
            //QName.
            M_instQName.Put(inst, cnf.GetQName());
            //Set instrument URI
            inst.SetURI(cnf.GetURI());
          }//fi
        }//rof
      }//fi

      //Add all instruments to the document manager.
      M_docManager.AddInstrumentsToDoc(newConf, master, indexed);

      //following update instruments are allowed:
      //1. ping
      //2. updateInstrument
      //3. snapshotBuffer
      //4. recordValue

      //Now check to see whether the initial values are to be set applicate to this run
      //of the configuration.  All exceptions related to the evaluation and acting on the
      //contents of recordValue elements are handled at this level.

      //Find all update instrument section.
      NodeIterator UpdateInstrumentIter =
        newConf.GetNodeIterator(configDoc,UPDATE_INSTRUMENT_XPATH);
      if ( UpdateInstrumentIter != null ) {
        for (; ((configNode = (XmlElement)UpdateInstrumentIter.NextNode()) != null);) {
          // Actions are only registered here; the configuration machine runs them later.
          InstrumentAction ua = new InstrumentAction(newConf, configNode, M_docManager);
          newConf.RegisterAction(ua);
        }//rof
      }//fi


      //Find all ping section.
      NodeIterator pingIter =
        newConf.GetNodeIterator(configDoc,PING_XPATH);
      if ( pingIter != null ) {
        for (; ((configNode = (XmlElement)pingIter.NextNode()) != null);) {
          PingAction pa = new PingAction(newConf, configNode, M_docManager);
          newConf.RegisterAction(pa);
        }//rof
      }//fi


      // Check for the snapshot buffer information.
      NodeIterator snapShotBufferIter =
        newConf.GetNodeIterator(configDoc, SNAPSHOT_BUFFER_XPATH);
      if ( snapShotBufferIter != null) {
        for ( ; (configNode = (XmlElement)snapShotBufferIter.NextNode()) != null; ) {
          SnapshotBufferConfig sbc = new SnapshotBufferConfig(newConf, configNode);
          SnapshotBufferHandler s = sbc.GetSnapshotBuffer();
          // The first buffer with a given name wins; later ones are reported as errors and
          // dropped.
          if ( !M_sbConfigurators.ContainsKey(sbc.GetBufferName()) ) {
            if ( isLoggable ) {
              M_logger.Log(Level.FINE, Errors.GetText("ConfiguredBuffer", 
                                                      new object[] { sbc.GetBufferName() }));
            }//fi
            // A configuration that yields no handler is silently skipped, and its name stays free
            // for a later entry.
            if ( s != null ) { 
              this.M_sbConfigurators.Put(sbc.GetBufferName(), sbc);
              this.M_snapshotBuffers.Put(s.GetName(), s);
            }//fi
          }
          else {
            newConf.ReportError(AgentConfig_Constants.ERROR, 
                                configNode,
                                null, 
                                Errors,
                                "dup-ss-buffer",
                                new object[] { sbc.GetBufferName() } );
          }//fi
        }//rof
      }//fi


      //Deal with the recordValue.
      NodeIterator recordValueIter =
        newConf.GetNodeIterator(configDoc,RECORD_VALUE_XPATH);
      if ( recordValueIter != null) {
        for (; ((configNode = (XmlElement)recordValueIter.NextNode()) != null);) {
          // Buffers must already be read, since record values are given the buffer table at
          // construction.
          RecordValueAction rv = new RecordValueAction(newConf, 
                                                       configNode, 
                                                       M_docManager,
                                                       M_snapshotBuffers);
          newConf.RegisterAction(rv);
          // Keyed by action name, so a later record value with the same name replaces the earlier
          // one in the table.
          M_riConfigurators.Put(rv.GetName(), rv);
        }//rof
      }//fi

      //Deal with the updateInstruments
      NodeIterator updateInstrumentsIter =
        newConf.GetNodeIterator(configDoc,UPDATE_INSTRUMENTS_XPATH);
      if ( updateInstrumentsIter != null) {
        for (; ((configNode = (XmlElement)updateInstrumentsIter.NextNode()) != null);) {
          UpdateInstruments ui = new UpdateInstruments(newConf, configNode);
          newConf.RegisterAction(ui);
          M_muConfigurators.Put(ui.GetName(), ui);
        }//rof
      }//fi


      //Handle threhsolds ranges
      NodeIterator instrumentThresholdSetIter =
        newConf.GetNodeIterator(configDoc,INSTRUMENT_THRESHOLD_SET_XPATH);
      if ( instrumentThresholdSetIter != null ) {
        for (; ((configNode = (XmlElement)instrumentThresholdSetIter.NextNode()) != null);) {
          ThresholdSetConfig  tsc = new ThresholdSetConfig(newConf, configNode);
          // Threshold sets must be read before mappings, which resolve set names against this
          // table.
          M_thresholdSetConfig.Put(tsc.GetThresholdSetName(), tsc.GetThresholds());
        }//rof
      }//fi


      //Handle the threshold set mapping to instruments.
      NodeIterator instrumentThresholdMapIter =
        newConf.GetNodeIterator(configDoc,INSTRUMENT_THRESHOLD_MAP_XPATH);
      // A threshold set mapping that appears before its set in the document will not find it.
      if ( instrumentThresholdMapIter != null ) {

        ThresholdMapConfig  tmc = new ThresholdMapConfig(newConf, M_thresholdSetConfig, M_docManager);
        for ( ; ((configNode = (XmlElement)instrumentThresholdMapIter.NextNode()) != null); ) {
          tmc.SetRoot(configNode);
          Instrument inst = tmc.Process();
          if ( inst != null ) {
            // Keyed by the mapping element, so one instrument can carry several threshold set
            // mappings.
            M_instThresholdMapNodes.Put(configNode, inst);
          }//fi
        }//rof
      }//fi
    }//method

    /// Process the vendor partner specific information and setup to execuate
    /// the vendor information.
    public virtual void ConfigProcessStep(AgentConfig newConf, ConfigStep step) {
      bool isLoggable = M_logger.IsLoggable(Level.FINE);
      //Register the instruments.
      try {
        // A second registration of the instrument document is reported, and processing carries on.
        newConf.AddGlobalContextDocument(InstrumentConstants.INSTRUMENT_DOC_NAME, 
                                         M_docManager.GetScalarMember().GetDocumentInstance());
      }
      catch ( DuplicateDocumentException de ) {
        newConf.ReportError(AgentConfig_Constants.ERROR,
                            null, de, Errors, "inst-doc-already-exist", null);
      }//yrt

      //Single out the instruments.
      IJIterator iter = M_nodesMap.KeySet().Iterator();
      while ( iter.HasNext() ) {
        Instrument key = (Instrument)iter.Next();
        XmlElement listElement = (XmlElement)M_nodesMap.Get(key);
        InstrumentCompile icomp = new InstrumentCompile(newConf, listElement);
        if ( isLoggable )
          M_logger.Log(Level.FINE, 
                       Errors.GetText("ck-actions",
                                      new object[] {listElement.Name,
                                                    listElement.GetAttribute("instrumentName") } ));
        icomp.ProcessInstrument();

        //Setup value changes
        IJList list = icomp.GetValueChangeActions();
        // A change processor is added only when there are actions, so instruments without them get
        // no listener.
        if ( list.Size() > 0 ) {
          ChangeProcessor cp = new ChangeProcessor(newConf, list, this.M_system);
          key.AddValueChangeListener(cp);
        }//fi
        list = icomp.GetStateChangeActions();
        if ( list.Size() > 0 ) {
          ChangeProcessor cp = new ChangeProcessor(newConf, list, this.M_system);
          key.AddStateChangeListener(cp);
        }//fi
      }//elihw


      //Post configuration - there are no external cross reference to a set of actions using the
      //standard configuration machine, and therefore nosingle out and process of the actions are
      //possible.  All things pointed to must be setup via the above processing.

      //Get the threshold mapping nodes.
      IJIterator instThresholdIter = this.M_instThresholdMapNodes.KeySet().Iterator();
      while ( instThresholdIter.HasNext() ) {
        XmlElement Key = (XmlElement)instThresholdIter.Next();
        Instrument inst = (Instrument)M_instThresholdMapNodes.Get(Key);
        InstrumentCompile icomp = new InstrumentCompile(newConf, Key);
        if ( isLoggable )
          M_logger.Log(Level.FINE, 
                       Errors.GetText("ck-threshold-actions",
                                      new object[] { Key.Name,
                                                     Key.GetAttribute("instrumentName"),
                                                     Key.GetAttribute("thresholdSet") } ));
        icomp.ProcessInstrument();
        // Listeners are keyed by the set's qualified name, so crossings for different sets reach
        // different processors.
        QName thresholdSetQName = newConf.BuildReferenceQName(Key.GetAttribute("thresholdSet"), Key);
        IJList list = icomp.GetThresholdCrossingActions();
        if ( list.Size() > 0 ) {
          ChangeProcessor cp = new ChangeProcessor(newConf, list, this.M_system);
          inst.AddThresholdCrossingListener(thresholdSetQName, cp);         
        }//fi

        InstrumentUpdatePublisher iupub = (InstrumentUpdatePublisher)M_instUpdatePublisher.Get(inst);
        if ( iupub != null ) {
          // The update publisher also learns of threshold crossings, not just value and state
          // changes.
          inst.AddThresholdCrossingListener(thresholdSetQName, iupub);
        }//fi
      }//elihw
    }//method

    public virtual void EndConfigSteps(AgentConfig conf) {
      //Setup the instrument update publishers for the member instances of indexed instruments.
      IJIterator piter = M_instUpdatePublisher.KeySet().Iterator();
      while ( piter.HasNext() ) {
        Instrument i = (Instrument)piter.Next();
        QName q = (QName)M_instQName.Get(i);

        // Instruments is indexed has subinstance for each index, publisher should work on all subinstances.
        if ( ( i.IsAnIndexedInstrument() ) && ( i.HasMemberInstances() ) ){
          IJIterator ipIter = i.GetMemberInstances().Values().Iterator();
          while ( ipIter.HasNext() ){
            Instrument subInstruments = (Instrument)ipIter.Next();
            QName subName = new QName(q.GetNamespace(), Support.ToString(q.GetLocalname()) + "[" + Support.ToString(subInstruments.GetIndices().GetCombinedIndexValues()) + "]");
            // Keeps the old publisher's subscriptions for the name; a fresh source is added only
            // when none existed.
            bool rc = M_newPub.AddSource(M_oldPub, subName);
            if ( !rc ) {
              M_newPub.AddSource(subName);
            }//fi
            // The constructor hooks the publisher into the member, so the reference need not be
            // kept.
            InstrumentUpdatePublisher iupub = new InstrumentUpdatePublisher(conf, subName, subInstruments, this.M_newPub);
          } //elihw
        }//fi

      }//elihw

      //Record value initialization.
      IJIterator iter = M_riConfigurators.Values().Iterator();
      while ( iter.HasNext() ) {
        RecordValueAction rv = (RecordValueAction)iter.Next();
        // Runs after all actions are registered so initial values apply to a complete instrument
        // document.
        rv.PostConfiguration(this.M_docManager);
      }//rof

      //Deal with update instruments post processing.
      iter = M_muConfigurators.Values().Iterator();
      while ( iter.HasNext() ) {
        UpdateInstruments ui = (UpdateInstruments)iter.Next();
        ui.PostConfiguration();
      }//rof

    }//method

    /// Configuration complete the final step of the configuration stage for this extension,
    /// giving it an opportunity to reset itself as needed to start serving in production mode.  At
    /// this stage, any registered configurers is configured and ready.
    public virtual void ConfigurationComplete(AgentConfig newConf) {
      //Setup special instruments.
      //For regular instruments, singleout places where the initialstate value was not set
      //to initial statease on initialValue specification.
      IJIterator iter = this.M_docManager.GetScalarMember().GetInstsMap().Values().Iterator();
      while ( iter.HasNext() ) {
        InstrumentElement ie = (InstrumentElement)iter.Next();
        Instrument master = ie.GetInstrument();
        //Only user definfed instruments are inserted, officially into the XPath evaluation.
        // if it has fcility then it is a built in instrument(xaca instrument)
        // it it has noshare keyword that refers to user instrumen
        if ( ( master.HasKeyword("facility") ) && ( !master.HasKeyword("noshare") ) ) {
          // Only facility instruments that share state get their initial state here.
          master.SetInitialState();
        }//fi
      }//elihw

      IJIterator instItr = M_docManager.GetAllMasterInstruments().Iterator();
      while ( instItr.HasNext() ){
        Instrument master = (Instrument)instItr.Next();
        // it it has noshare keyword that refers to user instrumen
        if ( ( master.HasKeyword("facility") ) && ( !master.HasKeyword("noshare") ) ) {
          master.SetAllInitialState();
        }//fi
      }//elihw

      //Setup Counter for ap:InstrumentInstanceCount
      Counter cil = GetInstrumentInstanceCounter();
      
      // Counts are rebuilt from scratch on each configuration, so reconfiguring does not add to
      // old totals.
      cil.ResetAll(true);
      InstrumentIndices cind = new InstrumentIndices(MonitoringFacility.M_indexedInstrumentCntIndexNames);
      cind.SetIndexValue("InstrumentName", "ScalarInstrument");

      // One entry under "ScalarInstrument" holds the number of scalar instruments; each indexed
      // master gets its own entry below.
      cil.IncrementBy(cind, M_docManager.GetScalarMember().GetInstsMap().Size());
      //SingleOut all indexed instruments
      IJIterator iiio = this.M_docManager.GetAllIndexedMembers().Iterator();
      while ( iiio.HasNext() ) {
        DocumentInstanceMember dim = (DocumentInstanceMember)iiio.Next();
        Instrument master = dim.GetMasterInstrument();
        InstrumentIndices ciind = new InstrumentIndices(MonitoringFacility.M_indexedInstrumentCntIndexNames);
        ciind.SetIndexValue("InstrumentName", master.GetName());

        Counter cilCounter = (Counter)GetInstrumentInstanceCounter().FindInstrument(ciind);
        // The master keeps its counter so later member changes can adjust the count.
        master.SetMemberCounter(cilCounter);
        cilCounter.IncrementBy(dim.GetInstsMap().Size());
      }//elihw
      
      //Management URL
      TextInstrument urlText = GetManagementURLInstrument();
      urlText.SetInitialState(Instrument.STATE_NORMAL);
      urlText.SetText(newConf.GetManagementURL());
      //Management Enabled
      Condition condMgmtEnabled = GetManagementEnabledInstrument();
      InstrumentIndices indices = condMgmtEnabled.GetIndices();
      // Assumes the condition has at least one index; its first index name takes the web service
      // name.
      string idx = indices.GetIndexNames()[0];
      IJIterator webserv = newConf.GetAllWebServices().Iterator();
      while ( webserv.HasNext() ) {
        WebService ws = (WebService)webserv.Next();
              // Core web services are not reported in the management enabled condition.
              if ( !ws.IsCore() ){
        InstrumentIndices iind = new InstrumentIndices(indices);
        iind.SetIndexValue(idx, ws.GetName() );
        condMgmtEnabled.SetCondition(iind, ws.IsManagementEnabled());
              }
      }//elihw

      // Install the new publisher for instrument updates.
      if ( M_subscribe != null ) {
        // Swapping in the new publisher only now keeps subscribers on the old one until all
        // sources exist.
        M_subscribe.ReplacePublisher(this.M_newPub);
      }//fi
      //Reset initial state for snapshot buffer.
      iter = M_sbConfigurators.Values().Iterator();
      while ( iter.HasNext() ) {
        SnapshotBufferConfig sbc = (SnapshotBufferConfig)iter.Next();
        // Buffer expiry starts only at completion, not while configuration may still fail.
        sbc.SetExpiractionPeriod();
      }//rof

      // Only a finished configuration becomes current, so GetOldDocManager on the next run finds
      // this one.
      M_mFacility.SetCurrentConfigurer(this);
      M_mFacility.SetCurrentAgentConfig(newConf);
    }//method

    /// Halt configurtion abort configuration attempt for this extension.  The intention is to
    /// backtrack the configuration infomration and to leave the configurtion in the state that
    /// it was before the configuration is being for this extension was attempted.
    public virtual void ConfigurationAbort(AgentConfig newConf) {
    }//method
    #endregion Methods for ExtensionConfig interface


    private DocumentInstanceManager GetOldDocManager(AgentConfig newConf) {
      DocumentInstanceManager dim = null;
      AgentConfig active = newConf.GetActiveConfiguration();
      if ( active != null ) {
        // The name must match GetName, or the previous manager is never found.
        MonitoringConfigurer cnf = 
          (MonitoringConfigurer)active.GetFacilityConfig("com.brilerix.monitoring");
        if ( cnf != null ) {
          dim = cnf.GetDocumentInstanceManager();
        }//fi
      }//fi
      return dim;
    }//method

    /// Part of the mechanism of making available a document instance to the XPath evaluation
    /// belonging to this facility. The main purpose of prepareContext is to ensure current
    /// stage of the default instruments that is available as file in the XPath context.
    public virtual void PrepareContext(Context ctx) {
      // put instrument documents in ctx
      IJIterator iter = M_docManager.GetMemberKeyIterator();
      while ( iter.HasNext() ){
        QName key = (QName)iter.Next();
        // The scalar member is left out; it is already a global context document.
        if ( !key.Equals(M_docManager.M_scalarMemberName) ) {
          DocumentInstanceMember dim = M_docManager.GetMember(key);
          ctx.Add(key.GetFullname(), dim.GetDocInstanceForCtx());
        }//fi
      }//elihw
    }//method

    /// Return the table of all snapshot buffers.

    /// @return The snapshot buffers keyed by buffer name.
    public virtual JHashMap GetSnapshotBuffers() {
      return M_snapshotBuffers;
    }

    /// Return the recordValue configuration information in a table based setup.

    /// @return The Record value configuration information in a table based
    /// setup.
    public virtual JHashMap GetRIConfigurators() {
      return M_riConfigurators;
    }//method

    /// Return monitoring instruments instant document.
    /// The element returned includes information about vendor specific instruments
    /// that is being monitored.
    /// @return The Monitoring Instruments instance document.
    public virtual DocumentInstanceManager GetDocumentInstanceManager() {
      return M_docManager;
    }//method

    private Counter GetInstrumentInstanceCounter() {
      return this.M_indexedInstrumentCnt;
    }//method

    private TextInstrument GetManagementURLInstrument() {
      return this.M_managementURL;
    }//method

    private Condition GetManagementEnabledInstrument() {
      return this.M_mgmtEnabled;
    }//method

    /// <summary>
    /// Called before the constructor body, so every table exists before any configuration step uses
    /// it.
    /// </summary>
    private void _AP_Init() {
      M_nodesMap = new JHashMap();
      M_snapshotBuffers = new JHashMap();
      M_sbConfigurators = new JHashMap();
      M_riConfigurators = new JHashMap();
      M_muConfigurators = new JHashMap();
      M_mFacility = null;
      M_docManager = new DocumentInstanceManager();
      M_thresholdSetConfig = new JHashMap();
      M_instThresholdMapNodes = new JHashMap();
      M_instUpdatePublisher = new JHashMap();
      M_instQName = new JHashMap();
    }
  } // class
} // package
