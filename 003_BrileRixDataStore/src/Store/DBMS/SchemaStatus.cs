using System;
using System.Text;
using BrileRix.Logging;
using BrileRix.DataStore.Data;
using BrileRix.Framework.IO;
using BrileRix.Framework.Lang;
using BrileRix.Framework.Util;
using BrileRix.Util.Text;

namespace BrileRix.DataStore.Store.DBMS
{
    /// <summary>
    /// This class represents the state of a schema.
    /// For instance, it contains a list of tables to create, a list of tables to update, etc.
    /// </summary>
    
    public class SchemaStatus
    {
        /// <summary>
        /// Error status shared with callers; STATUS_NO_TABLE through STATUS_NEED_UPGRADE count up
        /// from 1, so zero is left for an unset status.
        /// </summary>
        public const int STATUS_ERROR = - 1;

        /// <summary> A constant representing a repository schema status where no
        /// table was found.
        /// </summary>
        
        public const int STATUS_NO_TABLE = 1;

        /// <summary> A constant representing a repository schema status where the tables
        /// were found and are up to date.
        /// </summary>
        
        public const int STATUS_UP_TO_DATE = 2;
        
        /// <summary> A constant representing a repository schema status where the tables
        /// were found but some need upgrading.
        /// </summary>
        
        public const int STATUS_NEED_UPGRADE = 3;

        /// <summary>
        /// Operation codes passed to SchemaManager.BuildDDL; kept private so only ToDDL chooses
        /// which statements are built.
        /// </summary>
        private const int DDL_CREATE = 1;
        private const int DDL_UPDATE = 2;
        private const int DDL_DROP = 3;
        
        /// <summary>
        /// Logger category is the package name joined to the class name, so log filters can target
        /// this class alone.
        /// </summary>
        private static readonly System.String CLASS_NAME = "com.brilerix.datastore.store.dbms" + ".SchemaStatus";
        private static readonly TextManager TxtMgr = Package.Errors;
        private static Logger Logger = Logger.GetLogger(CLASS_NAME);
        
        /// <summary> The schema upgrade activity log</summary>
        
        private System.Text.StringBuilder ActivityLog;
        
        /// <summary> A list of tables to be created</summary>
        
        private JArrayList TableToCreate;
        
        /// <summary> A list of tables that didn't changed</summary>
        
        private JArrayList TableUnchanged;
        
        /// <summary> A list of tables to be updated</summary>
        
        private JArrayList TableToUpdate;
        
        /// <summary> The store channel</summary>
        
        private StoreChannel _channel;
        
        /// <summary> The schema status</summary>
        
        private int Status;
        
        /// <summary> This datastore database schema</summary>
        
        private SchemaManager.DatabaseSchema DatabaseSchema;
        
        /// <summary> The DDL schema, fetched from the repository</summary>
        
        private SchemaManager.DatabaseSchema UpgradeSchema;
        
        /// <summary> A convertor to build DDL</summary>
        
        private SQLConverter _converter;
        
        /// <summary> Creates a new schema status.
        /// </summary>
        /// <param name="converter">a converter to build DDL
        /// </param>
        
        public SchemaStatus(SQLConverter converter)
        {
            // Every constructor runs _AP_Init first so the log and table lists are never null,
            // even before SetSchemas is called.
            _AP_Init();
            _converter = converter;
        }
        
        /// <summary> Creates a new schema status.
        /// </summary>
        /// <param name="channel">the store channel
        /// </param>
        /// <param name="converter">a converter to build SQL DDL
        /// </param>
        
        public SchemaStatus(StoreChannel channel, SQLConverter converter)
        {
            // Only this constructor sets a channel; a status built with the converter alone can
            // produce DDL but Upgrade rejects it.
            _AP_Init();
            _channel = channel;
            _converter = converter;
        }
        
        /// <summary> Sets the schema status.</summary>
        
        public virtual void  SetStatus(int status)
        {
            Status = status;
        }
        /// <summary> Gets the schema status</summary>
        
        public virtual int GetStatus()
        {
            return Status;
        }
        /// <summary> Gets the string of the status code.</summary>
        
        public virtual System.String GetStringStatus()
        {
            // A status that was never set stays at 0 and falls through to the default text, which
            // no constant maps to.
            switch (Status)
            {
                
                case STATUS_NO_TABLE: 
                    return "no table";
                
                case STATUS_ERROR: 
                    return "error";
                
                case STATUS_NEED_UPGRADE: 
                    return "need upgrade";
                
                case STATUS_UP_TO_DATE: 
                    return "up to date";
                
                default: 
                    return "no status code set";
                
            }
        }
        /// <summary> Logs a stack trace for t.</summary>
        /// <param name="t">throwable to be logged
        /// </param>
        
        public virtual void  Log(System.Exception t)
        {
            // The stack trace is printed into a memory buffer and then appended, so it lands in
            // the activity log rather than on a console.
            JByteArrayOutputStream baos = new JByteArrayOutputStream();
            JPrintStream pstream = new JPrintStream(baos);
            ThrowableSupport.printStackTraceToStream(t, pstream);
            BrileRix.System_Mappings.StringBuilder.append(ActivityLog, baos.ToString());
        }
        /// <summary> Logs a string.</summary>
        /// <param name="s">string to be logged
        /// </param>
        
        public virtual void  Log(System.String s)
        {
            // Each logged string ends with a newline, so ToString shows one entry per line after
            // the status text.
            BrileRix.System_Mappings.StringBuilder.append(BrileRix.System_Mappings.StringBuilder.append(ActivityLog, s), "\n");
        }
        
        /// <summary> Adds this table to the tables to be created.</summary>
        
        public virtual void  AddTablesToCreate(SchemaManager.Table table)
        {
            TableToCreate.Add(table);
        }
        
        /// <summary> Adds a table to the unchanged tables.</summary>
        
        public virtual void  AddTablesUnchanged(SchemaManager.Table schemaTable)
        {
            TableUnchanged.Add(schemaTable);
        }
        
        /// <summary> Adds a table to the tables to be updated.</summary>
        
        public virtual void  AddTablesToUpdate(SchemaManager.Table changeTable)
        {
            TableToUpdate.Add(changeTable);
        }
        
        /// <summary> Get the tables that needs to be created.</summary>
        
        public virtual JArrayList GetTablesToCreate()
        {
            return TableToCreate;
        }
        
        /// <summary> Get the tables that needs no upgrade.</summary>
        
        public virtual JArrayList GetTablesUnchanged()
        {
            return TableUnchanged;
        }
        
        /// <summary> Get the tables that needs to be updated.</summary>
        
        public virtual JArrayList GetTablesToUpdate()
        {
            return TableToUpdate;
        }
        
        /// <summary> Returns a string containing the status of the schema and the full upgrade log.</summary>
        
        public override System.String ToString()
        {
            // The status word comes first, then the whole activity log, which grows with every Log
            // call and is never cleared here.
            return BrileRix.Framework.Support.ToString(GetStringStatus()) + "\n" + BrileRix.Framework.Support.ToString(ActivityLog.ToString());
        }
        
        /// <summary> Upgrade the schema in the repository</summary>
        
        public virtual void  Upgrade()
        {
            Upgrade(ToDDL());
        }
        
        /// <summary> Upgrade the schema in the repository using scripts</summary>
        
        protected internal virtual void  Upgrade(JArrayList script)
        {
            // Refuses to run without a channel, before any unit is checked out, so nothing needs
            // releasing on this path.
            if (_channel == null)
            {
                String err = TxtMgr.GetText("no-db-channel-err");
                TraceHelper.Error(Logger, err);
                throw new System.InvalidOperationException(err);
            }

			StoreChannelUnit unit = null;
			try {
				// Passing true to CheckOut is the one mode used for schema scripts; failures are
				// logged and rethrown as DataStoreException.
				unit = _channel.CheckOut(true);
			} catch (System.Exception dse) {
				Log("Exception while getting a channel unit");
				Log(dse);
				throw new DataStoreException("Failed to get a channel unit for ", dse);
			}
			
			// Statements run in script order; the first failing statement logs its text and the
			// exception and stops the loop.
			for (int i = 0; i < script.Size(); i++)
			{
				System.String query = (System.String) script.Get(i);
				try
				{
					unit.ExecuteCommand(query);
				}
				catch (System.Exception t)
				{
					// The message carries both the database error text and the failing statement,
					// so the activity log shows which DDL line broke.
					String txt = TxtMgr.GetText("exception-while-updating-err", t.Message, query);
					Log(txt);
					Log(t);
					try
					{
						unit.Rollback(null);
						unit.Release();
					}
					catch (System.Exception)
					{
					}
					throw new DataStoreException(txt, t);
				}
			}
			try
			{
				// Commit runs only after every statement succeeded; a commit failure is logged and
				// rethrown, while exceptions from release are swallowed.
				unit.Commit(null);
			}
			catch (System.Exception t)
			{
				Log("Exception while committing the schema upgrade");
				Log(t);
				try
				{
					unit.Rollback(null);
					unit.Release();
				}
				catch (System.Exception)
				{
				}
				throw new DataStoreException("Failed to commit the schema upgrade", t);
			}
			try
			{
				unit.Release();
			}
			catch (System.Exception t)
			{
			}
		}
        
        /// <summary> Forces to create the specified table without any upgrade</summary>
        
        public virtual void CreateTable(System.String name)
        {
            // Looks the name up in the upgrade schema, not the live database schema; an unknown
            // name throws before any DDL is built.
            SchemaManager.Table table = UpgradeSchema.GetTable(name);
            if (table == null)
            {
                throw new System.ArgumentException("Unknown table name " + BrileRix.Framework.Support.ToString(name));
            }
            JArrayList tableToCreate = new JArrayList();
            tableToCreate.Add(table);

            Upgrade(ToDDL(tableToCreate, null, null));
        }
        
        /// <summary> Forces to create a domain without any upgrade</summary>
        
        public virtual void  CreateDomain(System.String name)
        {
            // A domain maps to a list of tables; an empty list is treated as an unknown domain
            // name.
            JArrayList domainToCreate = UpgradeSchema.GetDomainTables(name);
            if (domainToCreate.Size() == 0)
            {
                throw new System.ArgumentException("Unknown domain name " + BrileRix.Framework.Support.ToString(name));
            }

            Upgrade(ToDDL(domainToCreate, null, null));
        }
        
        /// <summary> Drop the specified table</summary>
        
        public virtual void  DropTable(System.String name)
        {
            SchemaManager.Table table = UpgradeSchema.GetTable(name);
            if (table == null)
            {
                throw new System.ArgumentException("Unknown table name " + BrileRix.Framework.Support.ToString(name));
            }
            JArrayList tableToDrop = new JArrayList();
            tableToDrop.Add(table);

            Upgrade(ToDDL(null, null, tableToDrop));
        }
        
        /// <summary> Drop a domain</summary>
        
        public virtual void  DropDomain(System.String name)
        {
            JArrayList domainToDrop = UpgradeSchema.GetDomainTables(name);
            if (domainToDrop.Size() == 0)
            {
                throw new System.ArgumentException("Unknown domain name " + BrileRix.Framework.Support.ToString(name));
            }

            Upgrade(ToDDL(null, null, domainToDrop));
        }
        
        /// <summary> Create all the DataStore tables</summary>
        
        public virtual void  CreateAll()
        {
            Upgrade(GetCreateAllDDL());
        }

        public virtual JArrayList GetCreateAllDDL()
        {
            // The whole upgrade schema is passed as the create list, so it must behave as a list
            // of tables.
            return ToDDL(UpgradeSchema, null, null);
        }
        
        /// <summary> Drop all the DataStore tables</summary>
        
        public virtual void  DropAll()
        {
            Upgrade(GetDropAllDDL());
        }

        public virtual JArrayList GetDropAllDDL()
        {
            // Drops every table found in the live database schema, not only those in the upgrade
            // schema.
            return ToDDL(null, null, DatabaseSchema);
        }
        
        /// <summary> Gets all the version names for the given schema</summary>
        
        public virtual JArrayList GetVersionNames()
        {
            return UpgradeSchema.GetVersionNames();
        }
        
        /// <summary> Gets all the version numbers for the given schema</summary>
        
        public virtual JArrayList GetVersionNumbers()
        {
            return UpgradeSchema.GetVersionNumbers();
        }
        
        /// <summary> Gets the DDL for creating or upgrading the schema in the repository</summary>
        
        public virtual JArrayList ToDDL()
        {
            // Dropped tables are never part of the normal upgrade script; only creates and updates
            // are produced.
            return ToDDL(TableToCreate, TableToUpdate, null);
        }
        
        /// <summary> Gets the DDL for creating, dropping and/or updating the schema in
        /// the repository
        /// </summary>
        
        protected internal virtual JArrayList ToDDL(JArrayList tablesToCreate, JArrayList tablesToUpdate, JArrayList tablesToDrop)
        {
            // Script order is create, then drop, then update; a null list is skipped, and all
            // three null gives an empty script.
            JArrayList script = new JArrayList();
            if (tablesToCreate != null)
            {
                for (int i = 0; i < tablesToCreate.Size(); i++)
                {
                    SchemaManager.Table table = (SchemaManager.Table) tablesToCreate.Get(i);
                    script.AddAll(SchemaManager.BuildDDL(table, DDL_CREATE, _converter));
                }
            }
            if (tablesToDrop != null)
            {
                for (int i = 0; i < tablesToDrop.Size(); i++)
                {
                    SchemaManager.Table table = (SchemaManager.Table) tablesToDrop.Get(i);
                    script.AddAll(SchemaManager.BuildDDL(table, DDL_DROP, _converter));
                }
            }
            if (tablesToUpdate != null)
            {
                for (int i = 0; i < tablesToUpdate.Size(); i++)
                {
                    SchemaManager.Table table = (SchemaManager.Table) tablesToUpdate.Get(i);
                    script.AddAll(SchemaManager.BuildDDL(table, DDL_UPDATE, _converter));
                }
            }
            return script;
        }

        /// <summary>
        /// Must be called before CreateTable, DropTable, the domain methods or the All methods,
        /// which read these schemas without null checks.
        /// </summary>
        internal virtual void  SetSchemas(SchemaManager.DatabaseSchema dbSchema, SchemaManager.DatabaseSchema upgradeSchema)
        {
            DatabaseSchema = dbSchema;
            UpgradeSchema = upgradeSchema;
        }
        /// <summary> Gets the actual database schema</summary>
        
        public virtual SchemaManager.DatabaseSchema GetDatabaseSchema()
        {
            return DatabaseSchema;
        }
        /// <summary> Gets the schema to be updated, that is the one fetched from the repository</summary>
        
        public virtual SchemaManager.DatabaseSchema GetSchema()
        {
            return UpgradeSchema;
        }
        /// <summary> Gets the actual database schema dump</summary>
        
        public virtual System.String DumpDatabaseSchema()
        {
            return SchemaManager.DumpSchema(DatabaseSchema);
        }
        /// <summary> Gets the dump of the schema to be updated, that is the one fetched from the repository</summary>
        
        public virtual System.String DumpUpgradeSchema()
        {
            return SchemaManager.DumpSchema(UpgradeSchema);
        }
        /// <summary> Gets DDL for creating or upgrading the schema in the repository</summary>
        
        public virtual System.String ToStringDDL()
        {
            System.Text.StringBuilder buf = new System.Text.StringBuilder();
            // Rebuilds the upgrade script on each call; the text has one statement per line with a
            // trailing newline.
            JArrayList script = ToDDL();
            for (int i = 0; i < script.Size(); i++)
            {
                BrileRix.System_Mappings.StringBuilder.append(BrileRix.System_Mappings.StringBuilder.append(buf, (System.String) script.Get(i)), "\n");
            }
            return buf.ToString();
        }
        
        private void  _AP_Init()
        {
            ActivityLog = new System.Text.StringBuilder();
            TableToCreate = new JArrayList();
            TableUnchanged = new JArrayList();
            TableToUpdate = new JArrayList();
        }
    }
}
