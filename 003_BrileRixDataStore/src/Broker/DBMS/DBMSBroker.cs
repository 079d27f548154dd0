/*
 * Implements a database-backed broker. Initialize runs StartInitialization, InitializeStoreAccess,
 * InitializeStoreSchema and CompleteInitialization in that order under a static lock, and on a
 * SystemException tears down partial state through AbortInitialization. Store access opens the
 * datastore through the configurator. Schema loading checks, creates or upgrades one schema per
 * domain repository. Completion binds object definitions and their properties to tables and
 * columns from each repository's XML map, then builds the SQLEngine that every store, query and
 * transaction call goes through. Object IDs come from a static counter seeded from the largest OID
 * found in the stored tables.
 */
using System;
using System.Data;
using System.CodeDom.Compiler;

using BrileRix.Framework;
using BrileRix.Framework.Lang;
using BrileRix.Framework.Util;
using BrileRix.Framework.Text;
using BrileRix.Framework.IO;
using BrileRix.DataStore.Util;
using BrileRix.DataStore.Data;
using BrileRix.DataStore.Domains.Impl;
using BrileRix.DataStore.Store;
using BrileRix.DataStore.Store.DBMS;
using System.Xml;
using BrileRix.DOM;
using BrileRix.Xmlaccess.Xml;
using BrileRix.DataStore.Broker.Query;
using BrileRix.Util.Scripting;
namespace BrileRix.DataStore.Broker.DBMS
{
	using Common = BrileRix.DataStore.Util.Common;
	using Support = BrileRix.Framework.Support;
	using Configurator = BrileRix.DataStore.Store.Configurator;
	using QueryResult = BrileRix.DataStore.Broker.Query.QueryResult;
public class DBMSBroker : BaseBroker
{
	private static readonly String CLASS_NAME = "com.brilerix.datastore.broker.dbms" +".DBMSBroker";
  private static readonly BrileRix.Util.Text.TextManager TxtMgr = Package.Errors;
  private static readonly BrileRix.Logging.Logger Logger = BrileRix.Logging.Logger.GetLogger(CLASS_NAME);
	private DBMSConfig _dbmsConfig;
	private Configurator _storeConfigurator;
	private SQLEngine _sqlEngine;
	/// <summary>
	/// Static lock target, so the initialization of every DBMSBroker instance is serialized, not
	/// just repeated calls on one broker.
	/// </summary>
	internal static String _lockInit = "lock";
	
	/// <summary>
	/// Channel opened by the configurator during initialization and used by schema loading, OID
	/// seeding and the SQLEngine. The broker's reference is cleared at the end of
	/// CompleteInitialization, so a non-null value means initialization is under way.
	/// </summary>
	private StoreChannel _storeAccessInit;
	/// <summary>
	/// Holds one SchemaStatus per domain, in the same order as _domains. CompleteInitialization
	/// pairs the entries with domains by index and then discards the list.
	/// </summary>
	private IJList _storeSchemas;

	public DBMSBroker(IJList domains, StoreChannelConfig config) : base(domains, config)
	{
      // Fields are cleared first; the cast that follows throws if config is not a DBMSConfig.
      _AP_Init();
      _dbmsConfig = (DBMSConfig) config;
	}

	public override void Initialize()
	{
      // Options 0 requests neither drop-and-recreate (bit 1) nor the ID reset (bit 2).
      Initialize(0);
	}

	public override void Initialize(int options)
	{
      lock(_lockInit)
      {
         if (Logger.IsLoggable(BrileRix.Logging.Level.FINEST))
         {
            Logger.Finest("Initializing DBMS Broker for database " + Support.ToString(_dbmsConfig.DatabaseType()));
         }
         // On a SystemException, cleanup runs and the original exception is rethrown with `throw`,
         // which keeps its stack. Exceptions not derived from SystemException skip
         // AbortInitialization.
         Exception x_x = null;
         try
         {
            StartInitialization(options);
            InitializeStoreAccess(false);
            // Passing true lets schemas reporting status 1 or 3 be upgraded.
            InitializeStoreSchema(true);
            CompleteInitialization();
         }
         catch (SystemException ex)
         {
			      x_x = ex;
            AbortInitialization();
            Exception ex1 = ex;
            if (ex1 == x_x)
            {
               throw;
            }
            throw ex1;
         }
      }
	}
	
   public virtual void StartInitialization(int options)
   {
      base.Initialize(options);
   }
   
   public virtual void InitializeStoreAccess(bool runCompatibilityTests)
   {
      // _storeConfigurator stays set after a successful initialization until Close or
      // AbortInitialization runs. Calling this again on an initialized broker therefore throws
      // already-initialized-err.
      if (_storeAccessInit == null && _storeConfigurator == null)
      {
         if (Logger.IsLoggable(BrileRix.Logging.Level.FINEST))
         {
            Logger.Finest("Initializing datastore access with " + Support.ToString(_dbmsConfig));
         }
         // The configurator is driven in the order setup, initialize, start; StartDatastore yields
         // the channel that the later steps use.
         _storeConfigurator = _dbmsConfig.GetConfigurator();
			   _storeConfigurator.SetupDatastore();
			   _storeConfigurator.InitializeDatastore();
			   _storeAccessInit = _storeConfigurator.StartDatastore();
      }
      else {
         String msg = TxtMgr.GetText("already-initialized-err");
	      TraceHelper.Error(Logger, msg);
	      throw new DomainBrokerException(msg);
      }
   }
   
   // Load schemas
   public virtual IJList InitializeStoreSchema(bool upgradeSchema)
   {
		// Requires InitializeStoreAccess to have opened the channel first.
		if (_storeAccessInit == null)
		{
         String msg = TxtMgr.GetText("channel-not-initialized-err");
	      TraceHelper.Error(Logger, msg);
	      throw new DomainBrokerException(msg);
   	}
		XmlElement storeSchema = null;
      // The list is rebuilt on each call, so statuses from an earlier call are discarded.
      _storeSchemas = new JArrayList();
      for (int i=0; i<_domains.Size();i++)
      {
         DomainsRepository repository = (DomainsRepository) _domains.Get(i);
		   // Each repository must supply a "dbms" definition of type DBMSDefinition; a null or any
		   // other type aborts initialization.
		   StoreTypeDefinition storeType = repository.GetSchemaDefinition("dbms");
		   if (!(storeType is DBMSDefinition))
		   {
            String stype = storeType == null ? "null" : storeType.GetType().FullName;
            String msg = TxtMgr.GetText("invalid-schema-definition-type-err", new Object[] {stype, typeof(DBMSDefinition).FullName});
				TraceHelper.Error(Logger, msg);
				throw new DomainBrokerException(msg);
		   }
		   DBMSDefinition dbmsType = (DBMSDefinition) storeType;
		   // Loading store schema
		   storeSchema = dbmsType.GetSchemaDefinition();
         if(Logger.IsLoggable(BrileRix.Logging.Level.FINEST))
         {   
            Logger.Finest("Retreived datastore schema " + Support.ToString(storeSchema == null ? "null" : new BrileRix.Xmlaccess.Xml.DocumentPrettyPrinter(storeSchema).ToString()));
         }
		   if (Logger.IsLoggable(BrileRix.Logging.Level.FINEST))
		   {
		      Logger.Finest("Checking datastore schema");
	      }
	      SchemaManager schemaManager = new BrileRix.DataStore.Store.DBMS.SchemaManager();
		   SchemaStatus schemaStatus = schemaManager.Load(storeSchema,_storeAccessInit,_dbmsConfig);
         if (Logger.IsLoggable(BrileRix.Logging.Level.FINEST))
         {
            Logger.Finest("Datastore schema status: " + Support.ToString(schemaStatus.GetStringStatus()));
         }
         // Status -1 means the schema check failed. The exception leaves the statuses of earlier
         // domains in _storeSchemas until AbortInitialization clears them.
         if (schemaStatus.GetStatus() == -1)
         {
            String msg = TxtMgr.GetText("check-schema-failed-err", schemaStatus.GetStringStatus());
	         TraceHelper.Error(Logger, msg);
            throw new DomainBrokerException(msg);
         }
		   // Bit 1 of the options forces drop and create of everything, whatever the status or
		   // upgradeSchema. For example, options 3 drops and recreates the schemas and also resets
		   // the ID counter later.
		   if ((_options & 1) == 1)
         {
            schemaStatus.DropAll();
            schemaStatus.CreateAll();
         }
         else if ((schemaStatus.GetStatus() == 3 || schemaStatus.GetStatus() == 1) && upgradeSchema)
         {
            schemaStatus.Upgrade();
         }
         _storeSchemas.Add(schemaStatus);
      }
      return _storeSchemas;
   }

   // Map objects with tables
   public virtual void CompleteInitialization()
   {
      // Requires InitializeStoreSchema to have produced exactly one status per domain.
      if (_storeSchemas == null || _storeSchemas.Size() != _domains.Size())
      {
         throw new SystemException("");
      }
      for (int i=0; i<_domains.Size();i++)
      {
         DomainsRepository repository = (DomainsRepository) _domains.Get(i);

         StoreTypeDefinition storeType = repository.GetSchemaDefinition("dbms");
         if (!(storeType is DBMSDefinition))
         {
            String stype = storeType == null ? "null" : storeType.GetType().FullName;
            String msg = TxtMgr.GetText("invalid-schema-definition-type-err", new Object[] {stype, typeof(DBMSDefinition).FullName});
				TraceHelper.Error(Logger, msg);
				throw new DomainBrokerException(msg);
         }
         DBMSDefinition dbmsType = (DBMSDefinition) storeType;

         // Loading store mapping
         XmlElement storeMap = dbmsType.GetMapDefinition();
         
         if(Logger.IsLoggable(BrileRix.Logging.Level.FINEST))
         {   
            Logger.Finest("Retreived datastore mapping " + Support.ToString(storeMap == null ? "null" : new BrileRix.Xmlaccess.Xml.DocumentPrettyPrinter(storeMap).ToString()));
         }
         
         SchemaStatus schemaStatus = (SchemaStatus) _storeSchemas.Get(i);
         SchemaManager.DatabaseSchema schema = schemaStatus.GetSchema();
         
         DataHolderFactory objectFactory = repository.GetObjectFactory();
      
         // Every domain needs a map definition; without one, no object can be bound to a table.
         if (storeMap == null)
         {
            
             String msg = TxtMgr.GetText("missing-map-definition-err");
				 TraceHelper.Error(Logger, msg);
				 throw new DomainBrokerException(msg);
         }
         // Scanning and mapping
         String searchTag = Common.BuildSearchTag("map");
         // Each map element pairs an object name (the object attribute) with a table name (the
         // schema attribute).
         NodeIterator mapIt = BrileRix.Xmlaccess.Xml.DOM.GetNodeIterator(storeMap, searchTag);
         XmlNode map;
         while ((map = mapIt.NextNode()) != null)
         {
            String objname = ((XmlElement) map).GetAttribute("object");
            String schname  =((XmlElement) map).GetAttribute("schema");
            if (Logger.IsLoggable(BrileRix.Logging.Level.FINEST))
            {
               Logger.Finest("Mapping object " + Support.ToString(objname) + " with table " + Support.ToString(schname));
            }
            DataHolderClass objectDef = objectFactory.GetObjectDefinition(objname);
            
            // Table model data
            SchemaManager.Table table = schema.GetTable(schname);
            if (objectDef == null)
            {
                String msg = TxtMgr.GetText("no-object-definition-err",objname);
		          	TraceHelper.Error(Logger, msg);
    					  throw new DomainBrokerException(msg);
            }
            if (table == null)
            {
                String msg = TxtMgr.GetText("no-table-definition-err",schname);
		          	TraceHelper.Error(Logger, msg);
    					  throw new DomainBrokerException(msg);
            }
            // The link goes both ways: the table points to its holder class, and the holder class
            // stores the table as its mapping for this config.
            table.SetHolderReference(objectDef);
            // Associate XSD with SQL schema
            objectDef.SetSchemaMapping(_dbmsConfig, table);
            // Scanning and mapping properties
            searchTag = Common.BuildSearchTag("property");
            NodeIterator propIt = BrileRix.Xmlaccess.Xml.DOM.GetNodeIterator(map, searchTag);
            XmlNode propMap;
            // Explicit property-to-column names come from the child property elements; if a name
            // repeats, the later column overwrites the earlier one.
            JHashMap props = new JHashMap();
            while ( (propMap = propIt.NextNode()) != null)
            {
                // Map columns with properties
                String column = ((XmlElement) propMap)
                                      .GetAttribute("column");
                String name = ((XmlElement) propMap)
                                      .GetAttribute("name");
                props.Put(name, column);
            }
            IJList properties = objectDef.GetProperties();
            for (int p=0; p<properties.Size();p++)
            {
               DataHolderProperty property = (DataHolderProperty) properties.Get(p);
     
               // Do not map indexed properties
                if (property.IsIndexed())
                {
                    continue;
                }
                // Find corresponding column name
                String columnDef = null;
                String name = property.GetName();
                // An explicit mapping wins; otherwise a column with the property's own name is
                // used. For example, a property "price" with no property element maps to a column
                // "price" if the table has one, and otherwise raises no-column-definition-err.
                if (!props.ContainsKey(name))
                {
                    SchemaManager.Column tableColumn = table.GetColumn(name);
                    if (tableColumn != null)
                    {
                        columnDef = tableColumn.GetName();
                    }
                }
                else {
                    columnDef = (String) props.Get(name);
                }
                if (Logger.IsLoggable(BrileRix.Logging.Level.FINEST))
                {
                    Logger.Finest("Mapping property object " + Support.ToString(name) + " with column " + Support.ToString(columnDef));
                }
                if (columnDef == null)
                {
                    String msg = TxtMgr.GetText("no-column-definition-err", new Object[] {name,schname});
		              	TraceHelper.Error(Logger, msg);
    					    throw new DomainBrokerException(msg);
                }
                // Explicitly named columns are also checked against the table, so a mapping cannot
                // name a column that does not exist.
                SchemaManager.Column schemaColumn = table.GetColumn(columnDef);
                if (schemaColumn == null)
                {
                    String msg = TxtMgr.GetText("no-column-definition-err",new Object[] { columnDef, schname});
		              	TraceHelper.Error(Logger, msg);
    					    throw new DomainBrokerException(msg);
                }
                schemaColumn.SetHolderReference(property);
                // Associate XSD with SQL column type
                property.SetSchemaMapping(_dbmsConfig, schemaColumn);
            }
         }
      }
      // The type converter and the SQLEngine are created only after every object and property is
      // mapped, since the engine works from those mappings.
      SetTypeConverter(new DBMSTypeConverter(_dbmsConfig));
      _sqlEngine = new SQLEngine(this, _storeAccessInit);
      // UniqueID is static and shared by all brokers; locking SyncID keeps seeding and
      // GenerateUniqueID from interleaving.
      lock(SyncID)
      {
      // Bit 2 resets the counter to 0. Otherwise it is seeded to the largest OID across all
      // schemas plus 1: with maxima 17 and 42 the next ID is 43, and if every table reports 0 the
      // first ID is 1.
      if ((_options & 2) == 2)
      {
         UniqueID = 0;
      }
      else {
         UniqueID = 0;
         for (int i = 0;i<this._storeSchemas.Size();i++)
         {
            SchemaStatus status = (SchemaStatus) this._storeSchemas.Get(i);
            long lastID = this._sqlEngine.GetMaximumOID(status.GetSchema());
            if (lastID > UniqueID)
            {
               UniqueID = lastID;
            }
         }
         UniqueID += 1;
      }
      }
	   // Only the broker's references are dropped; the channel stays in use by the SQLEngine it
	   // was handed to.
	   _storeAccessInit = null;
      _storeSchemas = null;
   }

   /// <summary>
   /// Runs the compatibility queries configured for the database type and stops at the first
   /// mismatch or exception. A query with an expected result passes when the first column of the
   /// first row equals it, or when no row comes back.
   /// </summary>
   private bool RunCompatibilityTests()
	{
		bool errors = false;
		
		if (_storeAccessInit != null)
		{
			// Run tests before starting
			StoreChannelUnit handle = _storeAccessInit.CheckOut(true);
			IJIterator queries = _dbmsConfig.GetCompatibilityQueries(_dbmsConfig.DatabaseType());
			DBMSConfig.DatabaseSettings.TestQuery query = null;
			try {
				while(queries.HasNext() && ! errors)
				{
					query = (DBMSConfig.DatabaseSettings.TestQuery) queries.Next();
					// A null or empty expected result marks a query that is executed as a command,
					// with no result to check.
					if (query.GetResult() == null || query.GetResult().Length == 0)
					{
						handle.ExecuteCommand(query.GetQuery());
					}
					else {
						QueryResult result = handle.ExecuteQuery(query.GetQuery());
						if (result.Next())
						{
							String res = result.GetString(1);
							if (! query.GetResult().Equals(res))
							{
								errors = true;
							}
						}
						result.Release();
					}
				}
			}
			catch(Exception e)
			{
				Logger.Warning("Compatibility test failed: " + Support.ToString(e.Message) + "\n" + Support.ToString((query != null ? query.GetError() : "")));
				errors = true;
			}
			// The test handle is always rolled back and released, and any error from doing so is
			// ignored.
			try {
				handle.Rollback(null);
				handle.Release();
			}
			catch(Exception rn)
			{}
			
			// Cleanup only if the failure happened after initialization
			if (errors && query != null && !DBMSConfig.DatabaseSettings.TestQuery.DBI_PHASE_INIT.Equals(query.GetPhase()))
			{
				handle = _storeAccessInit.CheckOut(true);
				while(queries.HasNext())
				{
					query = (DBMSConfig.DatabaseSettings.TestQuery) queries.Next();
					try {
						if (DBMSConfig.DatabaseSettings.TestQuery.DBI_PHASE_CLEANUP.Equals(query.GetPhase()))
						{
							handle.ExecuteCommand(query.GetQuery());
						}
					}
					catch(Exception rn)
					{}
				}
				try {
					handle.Rollback(null);
					handle.Release();
				}
				catch(Exception r)
				{
					Logger.Warning("Compatibility test: couldn't close the connection " + Support.ToString(r.Message));
				}
			}
		}
		return ! errors;
	}

   // Abort initialization sequence
   public virtual void AbortInitialization()
   {
      // Each resource is released only if present, so this can run after whichever initialization
      // step failed.
      if (_storeAccessInit != null)
      {
         _storeAccessInit.Close();
         _storeAccessInit = null;
      }
      if (_storeConfigurator != null)
      {
         _storeConfigurator.ReleaseDatastore();
         _storeConfigurator.StopDatastore();
         _storeConfigurator = null;
      }
      _storeSchemas = null;
   }

   public override void Close()
	{
      // Shutdown order is the base broker, then the SQLEngine, then the datastore through the
      // configurator.
      base.Close();
      _sqlEngine.Close();
      if (_storeConfigurator != null)
      {
         _storeConfigurator.ReleaseDatastore();
         _storeConfigurator.StopDatastore();
         _storeConfigurator = null;
      }
   }


   /// <summary>
   /// Static lock target for the ID counter below, which is shared by every DBMSBroker in the
   /// process.
   /// </summary>
   static String SyncID = "";
   public static long UniqueID = 0;


   // API implementation
   private void UpdateObject(Object obj,bool remove)
   {
      // A list is stored in one transaction unless a transaction is already open. In that case the
      // caller owns commit and rollback, and a failure here does not roll it back. Null entries
      // are skipped.
      if (obj is IJList)
      {
         IJList objects = (IJList) obj;
         bool froze = _sqlEngine.HasTransaction();
         if (!froze)
         {
            _sqlEngine.StartTransaction();
         }
         for (int i=0;i<objects.Size();i++)
         {
            Object item = objects.Get(i);
            if (item == null)
            {
               // Just skip nulls
            }
            else if (item is DataHolder) 
            {
               try
               {
                  _sqlEngine.UpdateObject((DataHolder) item,remove);
               }
               catch (Exception)
               {
                  if (!froze)
                  {
                     _sqlEngine.StopTransaction(false);
                  }
                  throw;
               }
            }
            else {
               // An item that is not a DataHolder rolls back the work done on earlier items, when
               // this method opened the transaction, before throwing.
               if (!froze)
               {
                  _sqlEngine.StopTransaction(false);
               }
               String type = item == null ? "null" : item.GetType().FullName;
		         String msg = TxtMgr.GetText("invalid-object-type-in-list-err", type);
		         TraceHelper.Error(Logger, msg);
		         throw new DomainBrokerException(msg);
            }
         }
         if (!froze)
         {
            _sqlEngine.StopTransaction(true);
         }
      }
      else if (obj is DataHolder)
      {
         // A single holder is passed straight to the engine with no transaction handling here.
         _sqlEngine.UpdateObject((DataHolder) obj,remove);
      }
      else {
         String type = obj == null ? "null" : obj.GetType().FullName;
		   String msg = TxtMgr.GetText("invalid-object-type-err", type);
		   TraceHelper.Error(Logger, msg);
		   throw new DomainBrokerException(msg);
      }
   }

   public override void Store(Object obj)
   {
      UpdateObject(obj,false);
   }

   public virtual void Store(Object obj,String instance)
   {
   }

   public override void Remove(Object obj)
   {
      // The same path as Store, with the remove flag set.
      UpdateObject(obj,true);
   }

   public override void Update(Object obj)
   {
      UpdateObject(obj,false);
   }

   public override IJList ReadAll(String name)
   {
      return ((SQLQuery) BuildQuery(name, null)).ReadAll();
   }

   public override IJList ReadById(String name, String id)
   {
      DataHolderFactory holders = GetDataHolderFactory(name);
      DataHolderClass holderDef = holders.GetObjectDefinition(name);
      SchemaManager.Table table = (SchemaManager.Table) holderDef.GetSchemaMapping(_dbmsConfig);
      // The key column is resolved through the table mapping back to its property name, so the
      // equality criterion is expressed on the object property, not on the SQL column.
      String keyName = table.GetKeyColumn().GetHolderReference().GetName();
      Criterion criterion = new EQCriterion(keyName,id);
      return ((SQLQuery) BuildQuery(name, criterion)).ReadAll();
   }

   public override SimpleQuery BuildQuery(String name, Criterion criterion)
   {
      return BuildQuery(name, criterion, null);
   }
   public override SimpleQuery BuildQuery(String name, 
                                 Criterion criterion, 
                                 IJList orderBy)
   {
      JArrayList definitions = DataProperty.GetNames(name);
      // Find holder of class name
      String schname = (String) definitions.Get(0);
      DataHolderFactory holders = GetDataHolderFactory(schname);
      if (holders != null)
      {
         return _sqlEngine.BuildQuery(definitions, criterion, orderBy, holders);
      }
      else {
         String msg = TxtMgr.GetText("no-object-definition-err", schname);
		   TraceHelper.Error(Logger, msg);
		   throw new DomainBrokerException(msg);
      }
   }

   /// <summary>
   /// Returns the current counter and then advances it, under the static lock. After seeding to 43,
   /// the first call returns 43 and the next returns 44.
   /// </summary>
   public virtual Object GenerateUniqueID()
	{
		lock(SyncID)
		{
         if ((_options & 2) == 2)
         {
            return new JLong(UniqueID++);
         }
         else {
		      return new JLong(UniqueID++);
         }
		}
	}

   public override void Begin()
   {
      // Nested transactions are rejected; Commit and Rollback end the transaction with
      // StopTransaction(true) and StopTransaction(false).
      if (_sqlEngine.HasTransaction())
      {
         String s_msg = TxtMgr.GetText("transaction-already-in-progress-err");
         TraceHelper.Error(Logger, s_msg);
         throw new DomainBrokerException(s_msg);
      }
      _sqlEngine.StartTransaction();
   }
   
   public override void Commit()
   {
      _sqlEngine.StopTransaction(true);
   }
   
   public override void Rollback()
   {
      _sqlEngine.StopTransaction(false);
   }
   
   /// <summary>
   /// Clears the initialization-only state; the constructor calls this before setting the config.
   /// </summary>
   private void _AP_Init()
   {
      _storeConfigurator = null;
      _storeAccessInit = null;
      _storeSchemas = null;
   }
}
}
