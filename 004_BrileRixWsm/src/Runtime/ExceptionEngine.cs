/*
 * Holds one arena's exception-detection runtime: it loads service and application definitions into
 * a model, routes each web service message to the matching application definitions, and finds or
 * builds the correlated application instances that those messages feed. Loading and instance
 * lookup both take the engine's own monitor, so a reload and a correlation pass never interleave.
 * The load version numbers it records let callers decide whether a new configuration must be
 * loaded. Exception instances raised at runtime are kept in one shared list, guarded by locking on
 * that list, and can be added, cleared or copied out. A processing-mode bitmask turns trigger and
 * confirmation handling on or off.
 */
using System;
using System.Xml;
using BrileRix.Framework;
using BrileRix.Framework.IO;
using BrileRix.Framework.Lang;
using BrileRix.Framework.Util;
using BrileRix.Logging;
using BrileRix.Metadata;
using BrileRix.Util;
using BrileRix.Wsm.Model;
using BrileRix.Xmlaccess;

namespace BrileRix.Wsm.Runtime
{
   public class  ExceptionEngine
   {
      /// <summary>
      /// Shared by all engines; FINE and FINER levels gate the dump and trace output below.
      /// </summary>
      private static Logger Lgr = Logger.GetLogger("com.brilerix.wsm.runtime.ExceptionEngine");

      internal JTimer Timer;
      /// <summary>
      /// Shared list of raised exception instances; every mutation below locks on this list object
      /// itself.
      /// </summary>
      internal JArrayList ExceptionInstances;
      internal ExceptionManager Model;

      /// <summary>
      /// Version of the last applications load; starts at UNINITIALIZED and changes only after a
      /// load finishes.
      /// </summary>
      internal long MAppsVersion;
      /// <summary>
      /// Version of the last services load, set by LoadSvcsFromDocument.
      /// </summary>
      internal long MAdminVersion;

      private String MArena;
      /// <summary>
      /// Lock created for this engine's arena and handed out through GetLock.
      /// </summary>
      private ReadWriteLock MLock;

      /// <summary>
      /// Sentinel for "nothing loaded yet"; both version fields start at this value.
      /// </summary>
      public static int UNINITIALIZED = -1;

      /// <summary>
      /// Bitmask of PROCESS_TRIG_CONDITIONS (1) and PROCESS_CONF_CONDITIONS (2).
      /// </summary>
      internal int MProcessingMode;
      
      /// <summary>
      /// Runs first in the constructor. The static flags below are set before any instance exists,
      /// so the mode becomes 1 | 2 = 3, with both triggers and confirmations on.
      /// </summary>
      private void _AP_Init()
      {
         MAppsVersion   = UNINITIALIZED;
         MAdminVersion  = UNINITIALIZED;
         MProcessingMode = PROCESS_TRIG_CONDITIONS | PROCESS_CONF_CONDITIONS;
      } //End instance

      protected internal static int PROCESS_TRIG_CONDITIONS = 1;
      protected internal static int PROCESS_CONF_CONDITIONS =   2;

      internal ExceptionHooker Hooker;

      /// <summary>
      /// Private, so engines are only obtained through GetInstance. The model gets a factory bound
      /// to this engine, so every application definition it builds carries a reference back here.
      /// </summary>
      private ExceptionEngine(String arena)
      {_AP_Init();

         MArena = arena;
         MLock = new ReadWriteLock(MArena);

         Model = new ExceptionManager(MArena, new ModelFactoryImpl(this));

         Timer = new JTimer(true);
         ExceptionInstances = new JArrayList();

      } //End Constructor

      public virtual String GetArena() 
      {
         return MArena;
      } //End method
      
      public virtual ReadWriteLock GetLock() 
      {
         return MLock;
      } //End method

      /// <summary>
      /// The single engine for the process.
      /// </summary>
      private static ExceptionEngine INSTANCE = null;

      /// <summary>
      /// Lazily creates the singleton on first call. After that, the arena argument is ignored and
      /// the first arena's engine is returned.
      /// </summary>
      public static ExceptionEngine GetInstance(String arena) 
      {
         if (INSTANCE == null) 
         {
            INSTANCE = new ExceptionEngine(arena);
         } //End if

         return INSTANCE;
      } //End method

      protected internal virtual int GetProcessingMode() 
      {
         return MProcessingMode;
      } //End method

      /// <summary>
      /// True when bit 2 is set, e.g. mode 3 -&gt; 3 &amp; 2 = 2 -&gt; true; mode 1 -&gt; false.
      /// </summary>
      protected internal virtual bool ConfirmationsEnabled()
         { return ((MProcessingMode & PROCESS_CONF_CONDITIONS) != 0);}

      /// <summary>
      /// True when bit 1 is set, e.g. mode 2 -&gt; 2 &amp; 1 = 0 -&gt; false.
      /// </summary>
      protected internal virtual bool TriggersEnabled()
         { return ((MProcessingMode & PROCESS_TRIG_CONDITIONS) != 0);}
   
      /// <summary>
      /// Compares with the services version recorded by the last load. With a fresh engine (-1),
      /// any other version such as 5 gives true; after a load of version 5, passing 5 gives false.
      /// </summary>
      public virtual bool AdminRequiresLoad(long cfgVersion) 
      {
         return MAdminVersion != cfgVersion;     // load if different may not work if passed UNINITIALIZED
      } //End method

      /// <summary>
      /// Same comparison for the applications version recorded by LoadAppsFromDocument.
      /// </summary>
      public virtual bool AppsRequireLoad(long cfgVersion) 
      {
         return MAppsVersion != cfgVersion;     // load if different may not work if passed UNINITIALIZED
      } //End method
      
      public virtual long GetAppsVersion()
      {
         return MAppsVersion;
      } //End method

      public virtual long GetAdminVersion()
      {
         return MAdminVersion;
      } //End method

      public virtual WebServiceFactory GetWebServiceFactory() 
      {
         return Model.GetWebServiceFactory();
      } //End method

      public virtual ModelFactory GetModelFactory() 
      {
         return Model.GetModelFactory();
      } //End method

      public virtual ExceptionManager GetModel() 
      {
         return Model;
      } //End method


      /// <summary>
      /// Appends under the list's own lock, so it cannot race ClearException or ClearExceptions.
      /// </summary>
      public virtual void AddExceptionInstance(ExceptionInstance ei) 
      {
         lock (ExceptionInstances) 
         {
            ExceptionInstances.Add(ei);
         }

      } //End method

      /// <summary>
      /// Stores the hook object that other code reads back through GetExceptionHook; the engine
      /// itself does not call it.
      /// </summary>
      public virtual void SetExceptionHook(ExceptionHooker _hooker) 
      {
         Hooker = _hooker;
      } //End method

      public virtual ExceptionHooker GetExceptionHook() 
      {
         return Hooker;
      } //End method

      public virtual JTimer GetTimer() 
      {
         return Timer;
      } //End method

      /// <summary>
      /// Opens the file, parses it as a document and loads both services and applications with
      /// fixed version 1. An open or parse failure is printed to the console and rethrown wrapped
      /// in ExceptionManagerLoadError, so callers see one error type.
      /// </summary>
      public virtual void LoadFromFile(JFile f) 
      {

         JFileInputStream jis = null;
         
         try 
         {
            jis = new JFileInputStream(f);
         }
         catch (System.IO.FileNotFoundException fnfe) 
         {
            ThrowableSupport.printStackTraceToConsole (fnfe);
            throw new ExceptionManagerLoadError(fnfe);
         }

         DocumentInstance di = null;

         try 
         {
            di = DocumentInstanceFactory.Create(jis, false);
         }
         catch (System.Xml.XmlException xe) 
         {
            ThrowableSupport.printStackTraceToConsole (xe);
            throw new ExceptionManagerLoadError(xe);
         }
         catch (System.IO.IOException ioe) 
         {
            ThrowableSupport.printStackTraceToConsole (ioe);
            throw new ExceptionManagerLoadError(ioe);
         }

         // Version 1 is recorded for both sets, so AdminRequiresLoad(1) and AppsRequireLoad(1)
         // report false afterward.
         LoadFromDocument(di, 1, 1);

      } //End method

      /// <summary>
      /// Holds the engine monitor, which FindOrCreateAppIns also takes, so no correlation pass sees
      /// a half-loaded model. Services load before applications.
      /// </summary>
      public virtual void LoadFromDocument(DocumentInstance di, long svcsVersion, long appsVersion) 
      {
         lock (this) 
         {
            LoadSvcsFromDocument(di, svcsVersion);
            LoadAppsFromDocument(di, appsVersion);
         }

      } //End method

      /// <summary>
      /// Lets the model build the application definitions, then has each one initialize its context
      /// property definitions against this engine. The version is recorded only after every
      /// application succeeds, so an exception leaves the old version and AppsRequireLoad keeps
      /// reporting that a load is needed.
      /// </summary>
      private void LoadAppsFromDocument(DocumentInstance di, long cfgVersion)
      {
         IJList appsList = Model.LoadApps(di);

         for (int i = 0, iLim = appsList.Size(); i < iLim; i++) 
         {
            ApplicationRuntimeDef app = (ApplicationRuntimeDef) appsList.Get(i);
            app.InitializeContextPropertyDefs(this);

            if (Lgr.IsLoggable(Level.FINE))

               app.Dump("");

         }

         MAppsVersion = cfgVersion;

      } //End method

      /// <summary>
      /// Lets the model load service definitions, then records the services version; a throwing
      /// load leaves the version unchanged.
      /// </summary>
      private void LoadSvcsFromDocument(DocumentInstance di, long cfgVersion) 
      {
         Model.LoadServices(di);
            
         MAdminVersion = cfgVersion;

      } //End method

      /// <summary>
      /// Resets every application definition currently in the model. It does not touch the version
      /// fields or the exception list.
      /// </summary>
      public virtual void Reset() 
      {
         IJList apps = Model.GetApplications();

         for (int i = 0, iLim = apps.Size(); i < iLim; i++) 
         {
            ApplicationRuntimeDef app = (ApplicationRuntimeDef) apps.Get(i);
            app.Reset();
         }

      } //End method

      public virtual XmlElement PopulateDocument(XmlDocument doc) 
      {
         return Model.PopulateDocument(doc);
      } //End method

      /// <summary>
      /// Builds an applicationContext root in the urn:com.brilerix.exm namespace with a containers
      /// child, and appends it to the document. Because an XmlDocument allows only one document
      /// element, the document passed in must have no root yet. For an unknown appId, the result is
      /// the root with an empty containers element.
      /// </summary>
      public virtual void PopulateContextDocument(int appId, JArrayList ckeys, XmlDocument doc, MessageFetcher fetcher) 
      {
         XmlElement docElt = BrileRix.Xmlaccess.Xml.DOM.CreateElementWithNamespaceDecl(doc, "urn:com.brilerix.exm", null, "applicationContext");
         doc.AppendChild(docElt);

         XmlElement containersElt =  BrileRix.System_Mappings.Xml_Mappings.XmlDocument.createElementNS(doc, "urn:com.brilerix.exm", "containers");

         docElt.AppendChild(containersElt);

         ApplicationRuntimeDef app = (ApplicationRuntimeDef) Model.GetApplication(appId);

         if (app != null) 
         {
            app.PopulateContextDocument(ckeys, doc, containersElt, fetcher);
         }

      }//End method

      /// <summary>
      /// Wraps the raw request and optional response documents in bundles, then delegates to the
      /// bundle overload. A null response yields a null response bundle, which later marks the
      /// message as request-only.
      /// </summary>
      public virtual void ProcessMsg(String webSvcName, String operationName, DocumentInstance requestDI, DocumentInstance responseDI) 
      {
         MsgBundle requestMsg = new MsgBundle(requestDI,0,null);
         MsgBundle responseMsg = null;

         if (responseDI != null)

            responseMsg = new MsgBundle(responseDI,0,null);

         ProcessMsg(webSvcName, operationName,requestMsg,responseMsg);

      } //End method

      /// <summary>
      /// For each enabled application whose contexts include this operation, finds or creates the
      /// correlated instance, feeds it the messages and then lets the application definition
      /// collect old instances. Applications that are disabled or have no matching context are
      /// skipped.
      /// </summary>
      public virtual void ProcessMsg(String webSvcId, String operationName,MsgBundle reqBundle, MsgBundle respBundle) 
      {
         bool isDebugging = Lgr.IsLoggable(Level.FINE);
         // The context lookup key is operation then service, e.g. "submit" on "Orders" gives
         // "submit.Orders".
         String wsOpName = Support.ToString(operationName) + "." + Support.ToString(webSvcId);

         IJList applications = Model.GetApplications();

         for (int i = 0, iLim = applications.Size(); i < iLim; i++) 
         {
            ApplicationRuntimeDef appData = (ApplicationRuntimeDef) applications.Get(i);

            if (appData.IsDisabled())
               continue;

            WebServiceOperationContextRuntimeDef data = 
               appData.LookupContext(wsOpName);

            if (data == null)
               continue;

            if (isDebugging) 
            {
               Lgr.Fine("Operation applicable to application " + Support.ToString(appData.GetFullName()));
            }

            // Can return null when no correlation key could be extracted and no fallback match
            // exists; that application then gets no messages and no collection pass.
            Application app = FindOrCreateAppIns(data, reqBundle, respBundle);

            if (app != null) 
            {
               app.FeedMessages(data, reqBundle, respBundle);

               // The response's arrival time is preferred when present. A zero time falls back to
               // the current clock, so garbage collection always has a nonzero reference time.
               long arrTime = (respBundle != null) ? respBundle.GetMsgArrTime() : reqBundle.GetMsgArrTime();

               if (arrTime == 0) 
                  arrTime = JSystem.CurrentTimeMillis();

               appData.GarbageCollectInstances(arrTime);
            }

         }

         if (isDebugging) 
         {
            Lgr.Fine("==DONE==== Processing Message for " + Support.ToString(webSvcId) + " " + Support.ToString(operationName));
         }

      } //End method

      /// <summary>
      /// Scans for the application definition with that numeric id and returns its instance lookup
      /// for the keys; it returns null when no definition has that id.
      /// </summary>
      public virtual JArrayList FindAppIns(int appId, JArrayList ckeys) 
      {
         
         for (IJIterator iter = Model.GetApplications().Iterator(); iter.HasNext(); ) 
         {
            ApplicationRuntimeDef appData = (ApplicationRuntimeDef) iter.Next();

            if (appData.GetIdNumber() == appId) 
            {
               return appData.FindAppIns(ckeys);
            }
         }

         return null;
      } //End method
      
      //Because we optimized away some of the hard references (parents and children)
      //        we can determine the correct answer here: we will perfrom all the traversals
      //        and attach as many different instances of the same AppIns as needed to a new
      //        AppIns up top. If there is only one this way, we correlate to the previous one
      //        which enabled all the relationships between onward parents, otherwise we
      //        create a new instance and connect all the previous ones. This is needed for
      //        z-path.
      public virtual Application FindOrCreateAppIns(
         WebServiceOperationContextRuntimeDef wsocDef,
         MsgBundle reqBundle,
         MsgBundle respBundle) 
      {
         // The engine monitor serialises every instance lookup and creation and also excludes
         // concurrent reloads. The method has three phases: collect correlated or new instances
         // per correlation map, pick or build the instance to return, then define computed
         // properties that have become reachable.
         lock (this) 
         {

            bool debug   = Lgr.IsLoggable(Level.FINER);
            bool verbose = Lgr.IsLoggable(Level.FINE);
            
            // Uses the response's arrival time for new instances when a response exists, otherwise
            // the request's.
            long arrTime = (respBundle == null) ? reqBundle.GetMsgArrTime() : respBundle.GetMsgArrTime();

            ApplicationRuntimeDef appDef = (ApplicationRuntimeDef) wsocDef.GetAppDef();
            
            JArrayList currentInstances = null;
            Application existingInstance = null;
            Application newInstance = null;
            bool allCorrelationSetsProcessed = false;

            // Without correlation maps, a response is first matched back to a still-waiting
            // instance by its request arrival time. Otherwise a fresh instance is registered with
            // no correlation set.
            if (wsocDef.GetNumCorrelations() == 0) 
            {
               //There are no correlation sets, very special case. Create a new application instance
               //unless the response create a non-fault response
               //and there is an uncorrelated application with the same
               //request argument and order and all is OK.

               Application uncorrelatedInstance = null;

               if (respBundle != null)  //There is a response
                  //Have to find via the request time
                  uncorrelatedInstance = FindUncorrelatedApp(reqBundle.GetMsgArrTime(), wsocDef);

               if (uncorrelatedInstance != null) 
               {
                  // A single-element list, so the selection phase below returns this instance
                  // unchanged and skips the property pass.
                  currentInstances = new JArrayList(1);
                  //Found it, do not create a new instance
                  currentInstances.Add(uncorrelatedInstance);
               }
               else 
               {
                  //Create a brand new app instance
                  if (verbose) 
                  {
                     Lgr.Fine("Create new Application Instance");
                  }
                  
                  newInstance = new Application(this, appDef, arrTime);
                  appDef.AddAppInstance(newInstance, null);

               }

            }
            else 
            {

               //Do not create a new application instance yet, we might have to relate to a found one...
               for (int i = 0, iLim = wsocDef.GetNumCorrelations(); i < iLim; i++) 
               {

                  CorrelationMap map = wsocDef.GetCorrelationMap(i);

                  bool activeCorrelation = false;

                  // A map that needs the response is used only when a non-fault response is
                  // present. A request-only message or a fault response skips such maps entirely.
                  if (!map.IsResponseRequired() || (respBundle != null && !respBundle.IsFault()))

                     activeCorrelation = true;

                  if (activeCorrelation) 
                  {

                     String csetKey =
                        map.GetCorrelationKey(reqBundle.GetMsgDocument(),
                                              (respBundle != null)
                                              ? respBundle.GetMsgDocument() :
                                              null);

                     if (csetKey != null) 
                     {

                        if (debug) 
                        {
                           Lgr.Finer("Correlation Key " + i + " = '" + Support.ToString(csetKey) + "'");
                        }

                        // Looks up an instance already registered under this correlation set and
                        // key value.
                        Application correlatedInstance = appDef.GetAppInstance(map.GetCorrelationSet(), csetKey);

                        if (correlatedInstance == null) 
                        {
                           // At most one new instance is created per message. It is registered
                           // under every set whose key has no existing instance, e.g. unmatched
                           // keys for maps 0 and 2 both register the same new instance.
                           if (newInstance == null) 
                           {
                                 
                              if (verbose) 
                              {
                                 Lgr.Fine("Create new Application Instance");
                              }

                              newInstance = new Application(this, appDef, arrTime);
                           }
                           else 
                           {
                              if (verbose) 
                              {
                                 Lgr.Fine("Reuse new Application Instance");
                              }
                           }
                           appDef.AddAppInstance(newInstance, map.GetCorrelationSet(), csetKey);
                                 
                        }
                        else 
                        {
                           //Need all instances, sometimes instances from the same correlation set...
                           //Dont add the same one twice
                           if ((currentInstances != null) && currentInstances.Contains(correlatedInstance)) 
                           {
                              if (verbose) 
                              {
                                 Lgr.Fine("Reuse old Application Instance (already noted)");
                              }
                           }
                           else 
                           {
                              if (verbose) 
                              {
                                 Lgr.Fine("Reuse old Application Instance");
                              }
                              if (currentInstances == null) 
                                 currentInstances = new JArrayList();
                                 
                              currentInstances.Add(correlatedInstance);
                              
                           }

                        }
                     }
                     else 
                     {
                        // A missing key only skips this map; the remaining maps are still tried.
                        Lgr.Warning("A correlation key could not be extracted for set " + Support.ToString(map.GetName()));
                     }
                  }
                     
                              
               } //End for
                           
               
            } //End if correlation sets > 0

            
            // If a new instance exists, it becomes the result and adopts every matched old
            // instance as a child. Example: map 0 has no match, so N is created; map 1 matches A;
            // N gets child A and the property pass runs.
            if (newInstance != null) 
            {
               existingInstance = newInstance;
               if (currentInstances != null) 
               {
                  for (int i = 0, iLim = currentInstances.Size(); i < iLim; i++) 
                  {
                     Application instance = (Application) currentInstances.Get(i);
                     existingInstance.AddChild(instance);
                  }
                  allCorrelationSetsProcessed = true;
               }
                
                
            }
            else if (currentInstances != null) 
            {
               //No new instance but something to attach to

               int numInstances = currentInstances.Size();

               // One match is returned as is and no property pass runs. Two or more matches, e.g.
               // A and B, get a fresh binding instance with both as children. That binding
               // instance is not registered through AddAppInstance here.
               if (numInstances == 1) 
               {
                  //Only one, previous cases
                  existingInstance = (Application) currentInstances.Get(0);
               }
               else if (numInstances > 1) 
               {
                  //We need multiple instances with a new instance connecting them
                  existingInstance = new Application(this, appDef, arrTime);

                  if (verbose)
                  {
                     Lgr.Fine("Create new Binding Application Instance");
                  }

                  //Attach all the instances to the new one
                  for (int i = 0, iLim = currentInstances.Size(); i < iLim; i++) 
                  {
                     Application instance = (Application) currentInstances.Get(i);
                     existingInstance.AddChild(instance);
                  }

                  allCorrelationSetsProcessed = true;
               }
               

            }
            else if (respBundle != null && !respBundle.IsFault()) 
            {
               //No instances have been found, this might be normal for a response. If that is the case
               //correlation attempt the request message to see if an instance can be found to attach the response 
               //to. This usually means that the response was removed from the activity.
               for (int i = 0, iLim = wsocDef.GetNumCorrelations(); i < iLim; i++) 
               {
                  CorrelationMap map = wsocDef.GetCorrelationMap(i);

                  String csetKey =
                           map.GetCorrelationKey(reqBundle.GetMsgDocument(),
                           (respBundle != null)
                           ? respBundle.GetMsgDocument()
                                                        :
                                                        null);

                  if (csetKey != null) 
                  {

                     existingInstance = appDef.GetAppInstance(map.GetCorrelationSet(), csetKey);

                     if (existingInstance != null) 
                     {
                        //Use the Root
                        existingInstance = existingInstance.GetRoot();
                        break;
                     }

                  }
                           
               }
            }


            // Runs only when instances were just joined. It takes the result's context write lock,
            // which the finally block always releases, even if property creation throws.
            if (allCorrelationSetsProcessed) 
            {
               try 
               {
                  existingInstance.AcquireContextForWrite();

                  //Cross creation properties
                  for (IJIterator iter = appDef.PropertiesIterator(); iter.HasNext(); ) 
                  {
                     //We only care about computed properties
                     ContextPropertyDef def = (ContextPropertyDef) iter.Next();
                                 
                     // Only computed property definitions are handled here; other kinds are left
                     // as they are.
                     if (def is ComputedContextPropertyDef) 
                     {
                        String name = def.GetQualifiedName();

                        ContextProperty prop = existingInstance.GetContextProperty(name);

                        if (prop == null) 
                        {
                           //Materialize all those properties that have preds who now have their corr sets
                           //This is a second try, again all the sets have been checked... on all instances
                           if (existingInstance.AreAllCorrelationSetsPresent((ComputedContextPropertyDef) def)) 
                           {

                              if (verbose) 
                              {
                                 Lgr.Fine("Context Property " + Support.ToString(name) + " is being lazily defined");
                              }

                              prop = PropertyFactory.CreateProperty(existingInstance, def);
                              existingInstance.AddContextProperty(prop);
                              prop.DependencyHasChanged();
                           }
                           else 
                           {
                              if (verbose) 
                              {
                                 Lgr.Fine("Context Property " + Support.ToString(name) + " is being deferred yet again");
                              }

                              //Still deferred... ok
                           }
                        }
                        else 
                        {
                           if (verbose) 
                           {
                              Lgr.Fine("Context Property " + Support.ToString(name) + " is already defined");
                           }
                        }
                     }
                  }

               }
               finally 
               {
                  existingInstance.ReleaseContextForWrite();
               }
            } //End cross creation
            

            return existingInstance;
         }

      } //End method

      /// <summary>
      /// Same three-phase correlation as the message overload, but the keys are already extracted
      /// and come as descriptors with set indexes. Unlike the message overload, it returns null for
      /// an unknown application id or an operation the application does not handle. Here every map
      /// is used, with no response requirement.
      /// </summary>
      public virtual Application FindOrCreateAppIns(int appId, IJList keys, String svc, String op, String phase, long effTime) 
      {
         lock (this) 
         {
            bool verbose = Lgr.IsLoggable(Level.FINE);

            ApplicationRuntimeDef appDef = (ApplicationRuntimeDef) Model.GetApplication(appId);

            if (appDef == null)

               return null;

            WebServiceOperationContextRuntimeDef wsocDef = (WebServiceOperationContextRuntimeDef) appDef.GetWebServiceOperationData(svc, op);

            if (wsocDef == null)
               return null;

            JArrayList currentInstances = null;
            Application existingInstance = null;
            Application newInstance = null;
            bool allCorrelationSetsProcessed = false;

            // Phase is compared case-sensitively; only exactly "response" enables the fallback
            // lookup below.
            bool isResponse = phase.Equals("response");
            
            if (wsocDef.GetNumCorrelations() == 0) 
            {

               //Create a brand new app instance
               if (verbose) 
               {
                  Lgr.Fine("Create new Application Instance");
               }
                  
               newInstance = new Application(this, appDef, effTime);
               // With no correlation maps, the keys list must hold at least one descriptor,
               // because element 0 is passed to the registration; an empty list makes Get(0) fail.
               appDef.AddAppInstance(newInstance, (CorrelationKeyDescriptor) keys.Get(0)); //Always just one with index 0

            }
            else 
            {

               //Do not create a new application instance yet, we might have to relate to a found one...
               for (int i = 0, iLim = wsocDef.GetNumCorrelations(); i < iLim; i++) 
               {

                  CorrelationMap map = wsocDef.GetCorrelationMap(i);

                  // A map with no descriptor for its index gets a null key and is skipped with a
                  // warning.
                  String csetKey = FindKeyFromList(keys, i);

                  if (csetKey != null) 
                  {

                     if (verbose) 
                     {
                        Lgr.Fine("Correlation Key " + i + " = '" + Support.ToString(csetKey) + "'");
                     }

                     Application correlatedInstance = appDef.GetAppInstance(map.GetCorrelationSet(), csetKey);

                     if (correlatedInstance == null) 
                     {
                        if (newInstance == null) 
                        {
                                 
                           if (verbose) 
                           {
                              Lgr.Fine("Create new Application Instance");
                           }

                           newInstance = new Application(this, appDef, effTime);
                        }
                        else 
                        {
                           if (verbose) 
                           {
                              Lgr.Fine("Reuse new Application Instance");
                           }
                        }
                        // As in the message overload, one new instance is shared by every
                        // unmatched set in this call.
                        appDef.AddAppInstance(newInstance, map.GetCorrelationSet(), csetKey);
                                 
                     }
                     else 
                     {
                        //Need all instances, sometimes instances from the same correlation set...
                        //Dont add the same one twice
                        if ((currentInstances != null) && currentInstances.Contains(correlatedInstance)) 
                        {
                           if (verbose) 
                           {
                              Lgr.Fine("Reuse old Application Instance (already noted)");
                           }
                        }
                        else 
                        {
                           if (verbose) 
                           {
                              Lgr.Fine("Reuse old Application Instance");
                           }
                           if (currentInstances == null) 
                              currentInstances = new JArrayList();
                                 
                           currentInstances.Add(correlatedInstance);
                              
                        }

                     }
                  }
                  else 
                  {
                     Lgr.Warning("A correlation key could not be extracted for set " + Support.ToString(map.GetName()));
                  }
                                        
               } //End for
                           
               
            } //End if correlation sets > 0

            
            // Same selection rules as the message overload: a new instance adopts matched
            // instances, a single match is returned, and several matches get a binding parent.
            if (newInstance != null) 
            {
               existingInstance = newInstance;
               if (currentInstances != null) 
               {
                  for (int i = 0, iLim = currentInstances.Size(); i < iLim; i++) 
                  {
                     Application instance = (Application) currentInstances.Get(i);
                     existingInstance.AddChild(instance);
                  }
                  allCorrelationSetsProcessed = true;
               }
                
                
            }
            else if (currentInstances != null) 
            {
               //No new instance but something to attach to

               int numInstances = currentInstances.Size();

               if (numInstances == 1) 
               {
                  //Only one, previous cases
                  existingInstance = (Application) currentInstances.Get(0);
               }
               else if (numInstances > 1) 
               {
                  //We need multiple instances with a new instance connecting them
                  existingInstance = new Application(this, appDef, effTime);

                  if (verbose)
                  {
                     Lgr.Fine("Create new Binding Application Instance");
                  }

                  //Attach all the instances to the new one
                  for (int i = 0, iLim = currentInstances.Size(); i < iLim; i++) 
                  {
                     Application instance = (Application) currentInstances.Get(i);
                     existingInstance.AddChild(instance);
                  }

                  allCorrelationSetsProcessed = true;
               }
               

            }
            else if (isResponse && existingInstance == null) 
            {
               //No instances have been found, this might be normal for a response. If that is the case
               //correlation attempt the request message to see if an instance can be found to attach the response 
               //to. This usually means that the response was removed from the activity.
               for (int i = 0, iLim = wsocDef.GetNumCorrelations(); i < iLim; i++) 
               {
                  CorrelationMap map = wsocDef.GetCorrelationMap(i);

                  String csetKey = FindKeyFromList(keys, i);

                  if (csetKey != null) 
                  {

                     existingInstance = appDef.GetAppInstance(map.GetCorrelationSet(), csetKey);

                     if (existingInstance != null) 
                     {
                        //Use the Root
                        existingInstance = existingInstance.GetRoot();
                        break;
                     }

                  }
                           
               }
            }


            // Same deferred computed-property pass, under the instance's context write lock.
            if (allCorrelationSetsProcessed) 
            {
               try 
               {
                  existingInstance.AcquireContextForWrite();

                  //Cross creation properties
                  for (IJIterator iter = appDef.PropertiesIterator(); iter.HasNext(); ) 
                  {
                     //We only care about computed properties
                     ContextPropertyDef def = (ContextPropertyDef) iter.Next();
                                 
                     if (def is ComputedContextPropertyDef) 
                     {
                        String name = def.GetQualifiedName();

                        ContextProperty prop = existingInstance.GetContextProperty(name);

                        if (prop == null) 
                        {
                           //Materialize all those properties that have preds who now have their corr sets
                           //This is a second try, again all the sets have been checked... on all instances
                           if (existingInstance.AreAllCorrelationSetsPresent((ComputedContextPropertyDef) def)) 
                           {

                              if (verbose) 
                              {
                                 Lgr.Fine("Context Property " + Support.ToString(name) + " is being lazily defined");
                              }

                              prop = PropertyFactory.CreateProperty(existingInstance, def);
                              existingInstance.AddContextProperty(prop);
                              prop.DependencyHasChanged();
                           }
                           else 
                           {
                              if (verbose) 
                              {
                                 Lgr.Fine("Context Property " + Support.ToString(name) + " is being deferred yet again");
                              }

                              //Still deferred... ok
                           }
                        }
                        else 
                        {
                           if (verbose) 
                           {
                              Lgr.Fine("Context Property " + Support.ToString(name) + " is already defined");
                           }
                        }
                     }
                  }

               }
               finally 
               {
                  existingInstance.ReleaseContextForWrite();
               }
            } //End cross creation
            

            return existingInstance;
         }

      } //End method

      /// <summary>
      /// Returns the key of the first descriptor whose set index matches, e.g. keys
      /// [{0,"a"},{1,"b"}] with index 1 give "b"; it returns null when no descriptor has that
      /// index.
      /// </summary>
      private String FindKeyFromList(IJList keys, int index) 
      {
         for (IJIterator iter = keys.Iterator(); iter.HasNext(); ) 
         {
            CorrelationKeyDescriptor desc = (CorrelationKeyDescriptor) iter.Next();
            if (desc.CsetIndex == index)
               return desc.CsetKey;
         }
         return null;
      } //End method

      /// <summary>
      /// Matches the instance whose request arrived at that time and still awaits its response.
      /// </summary>
      private Application FindUncorrelatedApp(long requestArrTime, WebServiceOperationContextRuntimeDef wsocDef)
      {
            
         ApplicationRuntimeDef appDef = (ApplicationRuntimeDef) wsocDef.GetAppDef();
            
         // A null key list is passed to the definition's instance lookup, and each instance it
         // returns is checked.
         IJList instances = appDef.FindAppIns(null);
            
         for (IJIterator iter = instances.Iterator(); iter.HasNext(); ) 
         {
            Application instance = (Application) iter.Next();

            // The request message property name depends only on the context definition, so it is
            // the same on every pass of this loop.
            String name = MsgCxtPropertyDef.GenMsgPropertyName(wsocDef, "request");

            MsgCxtProperty prop = (MsgCxtProperty) instance.GetContextProperty(name);

            // Arrival times must match exactly, and the instance must still be waiting for this
            // operation's response. The first instance that passes is returned.
            if (prop != null && prop.GetArrivalTime() == requestArrTime && instance.IsAwaitingResponse(wsocDef))

               return instance;

         }
            
         return null;
      } //End method
     
      /// <summary>
      /// Removes every listed exception whose ID equals the given one, using the iterator's remove
      /// under the list lock so removal during traversal stays consistent.
      /// </summary>
      public virtual void ClearException(ExceptionInstance exc) 
      {
         lock (ExceptionInstances) 
         {

            for (IJIterator iter = ExceptionInstances.Iterator(); iter.HasNext(); ) 
            {
               ExceptionInstance ei = (ExceptionInstance) iter.Next();

               if (ei.GetID() == exc.GetID())

                  iter.Remove();

            }
         }

      } //End method


      /// <summary>
      /// A null template name empties the list. Otherwise only exceptions with exactly that
      /// template name are removed.
      /// </summary>
      public virtual void ClearExceptions(String templateName) 
      {
         lock (ExceptionInstances) 
         {
            
            if (templateName == null) 
            {
               ExceptionInstances.Clear();
            }
            else 
            {

               for (IJIterator iter = ExceptionInstances.Iterator(); iter.HasNext(); ) 
               {
                  ExceptionInstance ei = (ExceptionInstance) iter.Next();

                  if (ei.GetTemplateName().Equals(templateName)) 
                  {
                     iter.Remove();
                  }
               }
            }

         }
              
      } //End method

      /// <summary>
      /// Returns a copy of the list, or null, not an empty list, when there are no exceptions;
      /// callers must check for null.
      /// </summary>
      public virtual IJList GetExceptions() 
      {
         JArrayList list = null;

         if (ExceptionInstances.Size() > 0)

            list = (JArrayList) ExceptionInstances.Clone();

         return list;

      } //End method

      /// <summary>
      /// Evaluates the named confirmation rule for an application in explain mode and returns its
      /// explanation when the rule is true or its timer has expired at trigTime. It returns null
      /// when the rule is unknown, has no value or is not confirmed.
      /// </summary>
      public virtual String IsExceptionConfirmed(Application app, String trigSvc, String trigOp, long trigTime, String ruleName) 
      {
         ContextProperty prop = null;
         DetectionRuleDef def = app.GetAppDef().GetConfirmationCondition(ruleName);

         if (def != null) 
         {
            // Reuses the application's existing property for the rule when present; otherwise it
            // creates one for this check.
            prop = app.GetContextProperty(def.GetFullName());

            if (prop == null)  
            {
               prop = PropertyFactory.CreateProperty(app, def);
            }

            // Dependencies are computed only when the property cannot yet be evaluated.
            if (!prop.IsEvaluatable()) 
            {
               prop.ComputeDependencies();
            }         
         
            // The cast assumes properties built from a detection rule are DetectionRuleProperty
            // instances.
            DetectionRuleProperty ruleProp = (DetectionRuleProperty) prop;

            ruleProp.SetExplainMode(true);
            // The triggering service and operation are passed in as the evaluation context before
            // evaluating.
            ruleProp.SetEvalContext(trigSvc, trigOp);
            ruleProp.Evaluate();
         }

         String message = null;
      
         if (prop != null && prop.HasValue()) 
         {
            DetectionRuleProperty ruleProp = (DetectionRuleProperty) prop;
            
            // A false value still confirms when the rule's timer has expired at trigTime, e.g. a
            // rule that waited too long for a follow-up message.
            if (prop.GetValueAsBoolean() || ruleProp.IsTimerExpired(trigTime)) 
            {
               message = ruleProp.GetExplanation();
            }

         }

         // Explain mode is switched back off whenever a property was obtained, whether or not a
         // message was produced.
         if (prop != null) 
         {
            ((DetectionRuleProperty) prop).SetExplainMode(false);
         }

         return message;

      } //End method


      /// <summary>
      /// Writes the given model into a new XML document and then loads that document through the
      /// locked LoadFromDocument path with the supplied versions. The document instance is created
      /// before the model fills the document.
      /// </summary>
      public virtual void LoadModel(ExceptionManager model, long svcsVersion, long appsVersion) 
      {
         // to make a document need to run toXML on model and then create document instance.
         XmlDocument doc = DocumentInstanceFactory.NewDocument();
      
         DocumentInstance di  = DocumentInstanceFactory.Create(doc,false); 

         model.PopulateDocument(doc);

         LoadFromDocument(di, svcsVersion, appsVersion);

      } //End method

      /// <summary>
      /// Replaces the whole mode with the trigger flag (1) rather than clearing bit 2. A later
      /// DisableTriggers therefore leaves confirmations only (2), not neither.
      /// </summary>
      public virtual void DisableConfirmations()

         { MProcessingMode = PROCESS_TRIG_CONDITIONS;}

      /// <summary>
      /// Replaces the mode with the confirmation flag (2); the same replacement rule applies as for
      /// DisableConfirmations.
      /// </summary>
      public virtual void DisableTriggers()

         { MProcessingMode = PROCESS_CONF_CONDITIONS;}

      /// <summary>
      /// Factory given to the model so that it builds runtime definition types: applications bound
      /// to this engine and runtime operation contexts.
      /// </summary>
      internal class ModelFactoryImpl : ModelFactory
      {
         internal ExceptionEngine MEngine;

         public ModelFactoryImpl(ExceptionEngine ee) 
         {
            MEngine = ee;
         } //End constructor

         /// <summary>
         /// Every application definition built by the model carries this engine, which the loading
         /// and correlation code relies on when casting to ApplicationRuntimeDef.
         /// </summary>
         public virtual ApplicationDef NewAppInstance() 
         {
            return new ApplicationRuntimeDef(MEngine);
         } //End method

         /// <summary>
         /// Operation contexts are built as runtime definitions so the lookups in ProcessMsg and
         /// FindOrCreateAppIns can cast them.
         /// </summary>
         public virtual WSOpContextDef NewContextInstance(ApplicationDef appDef, WebServiceOperationDef wsoDef) 
         {
            return new WebServiceOperationContextRuntimeDef(appDef, wsoDef);
         } //End method

      } //End inner class

   } //End class
} //End namespace
