/*
 * Stores policy entries, their groups and named properties in a relational store, through WorkUnit
 * objects checked out of a pool. Initialize must run first. It resolves table and column names
 * from the policy store configuration, a bundled resource or built-in defaults, expands them into
 * SQL patterns, prepares the store and seeds static id counters from the current maximum ids. Each
 * public operation takes an open WorkUnit and a PRPResponse, fills JMessageFormat patterns with
 * escaped values and reports read errors through the response. An entry is one catalog row plus
 * its body split into numbered data rows, and reads join catalog and groups before rebuilding the
 * body in line order.
 */
using System;

using BrileRix.Framework.IO;
using BrileRix.Framework.Lang;
using BrileRix.Framework.Net;
using BrileRix.Framework.Text;
using BrileRix.Framework.Util;

using BrileRix.AgentNS;
using BrileRix.AgentNS.BackplaneNS;
using BrileRix.DataStore;
using BrileRix.Instruments;
using BrileRix.System_Mappings;
using BrileRix.Logging;
using BrileRix.Security.PRP.Transport;
using BrileRix.Security.PRP.Util;
using BrileRix.Xmlaccess;
using BrileRix.Xmlaccess.Xml;

using BrileRix.Framework;

namespace BrileRix.Security.PRP.Storekeeper {
	using DOM = BrileRix.Xmlaccess.Xml.DOM;
	using Common = BrileRix.Security.PRP.Util.Common;
    
    
    /// <summary>
    /// Holds the resolved names, the SQL patterns built from them and the work unit pool, all set
    /// by Initialize; every entry and group operation below assumes Initialize has run.
    /// </summary>
    public class DBController : DataController, DBControllerConfig {
        
        /// <summary>
        /// Name of the properties row that stores the active group's name.
        /// </summary>
        internal const System.String PROP_ACTIVE_GROUP = "activeGroup";
        
        /// <summary>
        /// Group that InitializeValues makes active, and creates if missing, when no active group
        /// property exists yet.
        /// </summary>
        internal const System.String PROP_DEFAULT_ACTIVE_GROUP = "default";
        
        public const System.Int32 TID_GROUP = 0;
        
        public const System.Int32 TID_ENTRY = 1;
        
        public const System.Int32 TID_POLICY = 2;
        
        public const System.Int32 TID_PROPERTY = 3;
        
        /// <summary>
        /// A configured varchar maximum of 0 turns chunking off in AddById, while negative values
        /// are replaced by DEFAULT_LIMIT.
        /// </summary>
        private const System.Int32 NOLIMIT = 0;
        
        /// <summary>
        /// Version given to an entry added without a defined version; otherwise AddById stores the
        /// received version plus one.
        /// </summary>
        private const System.String VERSION_INIT = "1";
        
        private const System.Int32 DEFAULT_LIMIT = 255;
        
        private const System.String PACKAGE_NAME = "com.brilerix.security.prp.storekeeper";
        
        /// <summary>The namespace of the tableNames configuration (in the policy store
        /// configuration and in the skconfig.xml resource).</summary>
        private const System.String schemaURI = BrileRix.Xmlaccess.Xml.Namespace.AP;
        
        /// <summary>
        /// Script run only for the HSQL configurator in InitializeDB, and only while the properties
        /// table is absent; it is set in InitializeTableNames.
        /// </summary>
        private System.String DefaultUserScript;
        
        /// <summary>
        /// Table names in the order groups, catalog, data, properties; null until
        /// InitializeTableNames fills it.
        /// </summary>
        private System.String[] TABLES;
        
        /// <summary>
        /// Resolved table and column names; ConvertSQLString maps each [@...] placeholder to one of
        /// these fields.
        /// </summary>
        internal System.String TableGroups;
        
        internal System.String TableCatalog;
        
        internal System.String TableData;
        
        internal System.String TableProperties;
        
        internal System.String ColGroupId;
        
        internal System.String ColGroupName;
        
        internal System.String ColCatalogID;
        
        internal System.String ColCatalogTarget;
        
        internal System.String ColCatalogGroupID;
        
        internal System.String ColCatalogType;
        
        internal System.String ColCatalogTypeVersion;
        
        internal System.String ColCatalogVersion;
        
        internal System.String ColDataID;
        
        internal System.String ColDataLine;
        
        internal System.String ColDataData;
        
        internal System.String ColPropertiesName;
        
        internal System.String ColPropertiesValue;
        
        /// <summary>
        /// Table whose presence tells InitializeDB whether the store is already set up; it is
        /// always the properties table.
        /// </summary>
        private System.String CfgReferenceTable;
        
        /// <summary>
        /// SQL patterns in JMessageFormat form, built once by InitializeTableNames from the
        /// resolved names; their {n} slots are filled on each call.
        /// </summary>
        private System.String SELMAXID_PATTERN;
        
        private System.String SELMAXGID_PATTERN;
        
        private System.String SELENTRY_PATTERN;
        
        private System.String SELGROUPS_PATTERN;
        
        private System.String ADDENTRY_PATTERN;
        
        private System.String ADDGROUP_PATTERN;
        
        private System.String ADDPROP_PATTERN;
        
        private System.String UPDATEPROP_PATTERN;
        
        private System.String RENAMEGROUP_PATTERN;
        
        private System.String SELPROP_PATTERN;
        
        private System.String ADDDATA_PATTERN;
        
        private System.String SELVERSION_BYID_PATTERN;
        
        private System.String SELENTRY_BYID_PATTERN;
        
        private System.String GETBYID_PATTERN;
        
        private System.String GETBYKEY_PATTERN;
        
        private System.String GETBYID_DATA_PATTERN;
        
        private System.String SELALLID_PATTERN;
        
        private System.String SELALLGROUPS_PATTERN;
        
        private System.String SELGROUP_PATTERN;
        
        private System.String DELENTRY_BYID_PATTERN;
        
        private System.String DELDATA_PATTERN;
        
        private System.String DELGROUP_PATTERN;
        
        private System.String DELPROP_PATTERN;
        
        /// <summary>
        /// A single quote inside a quoted SQL value is written as two quotes.
        /// </summary>
        private static System.Char QUOTE = '\'';
        
        private static System.String ESC_QUOTE = "\'\'";
        
        /// <summary>
        /// Service name for which GetByMatch skips the two lookups whose service part is a
        /// wildcard.
        /// </summary>
        private static System.String AGENT_MANAGEMENT_SERVICE = Common.GetAgentManagementService();
        
        /// <summary>
        /// Chunk size used by AddById to split entry bodies.
        /// </summary>
        private System.Int32 VarcharMaxLength;
        
        private static readonly System.String CLASS_NAME = (PACKAGE_NAME + ".DBController");
        
        private static Logger Logger = Logger.GetLogger(CLASS_NAME);
        
        /// <summary>
        /// Started by InitializeDB; null before that and again after Close.
        /// </summary>
        private WorkUnitPool Pool;
        
        /// <summary>
        /// Static, so the counters are shared by every DBController in the process;
        /// InitializeUniqueId seeds them from the table maxima and GetUniqueId and GetUniqueGroupId
        /// increment them under a lock on the type.
        /// </summary>
        private static System.Int32 UniqueId = 0;
        
        private static System.Int32 UniqueGroupId = 0;
        
        /// <exception cref="PRPException">an exception occured in the JDBC driver or db</exception>
        public DBController() {
            // Leaves TABLES null until InitializeTableNames runs.
            _AP_Init();
        }
        
        /// <exception cref="PRPException">if there's an error inside the jdbc driver</exception>
        public virtual void  Initialize(SKConfig skcfg) {
            Logger.Log(Level.FINE, "Initializing Controller");
            // The cast throws InvalidCastException for any configuration that is not an
            // SKConfigJDBC.
            SKConfigJDBC cfg = (SKConfigJDBC) skcfg;
            // Order matters: names and patterns must exist before InitializeDB probes for the
            // properties table, and InitializeValues needs the pool that InitializeDB starts.
            InitializeTableNames(cfg);
            InitializeDB(cfg);
            InitializeValues(cfg);
        }
        
        /* Convert a sql query using [@VariableName] in a regular sql query. The name will change for ex. when using
        a MsSQL server instead of HsqlDB */
        public virtual System.String ConvertSQLString(System.String str) {
            System.Text.StringBuilder result = new System.Text.StringBuilder();
            // Splitting on '[' and ']' drops the brackets, so "[@PCATALOG].[@TARGET]" yields the
            // tokens "@PCATALOG", "." and "@TARGET", which become "PCATALOG.TARGET" with the
            // default names.
            JStringTokenizer st = new JStringTokenizer(str, "[]");
            while (st.HasMoreElements()) {
                System.String tok = st.NextToken();
                // Any token starting with '@' is mapped after its first character is dropped;
                // every other token is copied unchanged.
                if (tok.Length > 0 && tok[0] == '@') {
                    StringBuilder.append(result, ConvertTableName(BrileRix.System_Mappings.String.substring(tok, 1)));
                }
                else {
                    StringBuilder.append(result, tok);
                }
            }
            
            System.String convertedSQLString = result.ToString();
            //since #'s are ' we need to replace them as double ' for the message format
            convertedSQLString = convertedSQLString.Replace('#', '\'');
            
            return convertedSQLString;
        }
        
        /// <summary>
        /// PID means the catalog identifier column and PNAME the properties name column, while GID
        /// and DID map to the groups and data identifier columns, both defaulting to ID. An unknown
        /// placeholder throws ArgumentException, so a mistyped pattern fails while
        /// InitializeTableNames builds the patterns.
        /// </summary>
        private System.String ConvertTableName(System.String str) {
            if (str.Equals("GROUPS"))
                return TableGroups;
            if (str.Equals("GID"))
                return ColGroupId;
            if (str.Equals("GNAME"))
                return ColGroupName;
            if (str.Equals("PCATALOG"))
                return TableCatalog;
            if (str.Equals("PID"))
                return ColCatalogID;
            if (str.Equals("TARGET"))
                return ColCatalogTarget;
            if (str.Equals("GROUPID"))
                return ColCatalogGroupID;
            if (str.Equals("DTYPE"))
                return ColCatalogType;
            if (str.Equals("DTYPEVERSION"))
                return ColCatalogTypeVersion;
            if (str.Equals("VERSION"))
                return ColCatalogVersion;
            if (str.Equals("PDATA"))
                return TableData;
            if (str.Equals("DID"))
                return ColDataID;
            if (str.Equals("LINE"))
                return ColDataLine;
            if (str.Equals("DATA"))
                return ColDataData;
            if (str.Equals("PROPERTIES"))
                return TableProperties;
            if (str.Equals("PNAME"))
                return ColPropertiesName;
            if (str.Equals("VALUE"))
                return ColPropertiesValue;
            throw new System.ArgumentException("Unknown table/column name: " + Support.ToString(str));
        }
        
        /// <summary>
        /// Reads the text at path name under node in the schemaURI namespace and throws
        /// PRPException when it is absent, so a tableNames configuration must name every table and
        /// column read below.
        /// </summary>
        private System.String GetNameValue(System.Xml.XmlNode node, System.String name) {
            System.String value = DOM.GetPathValue(node, schemaURI, name);
            if (value == null) {
                throw new PRPException("Couldn't find table/column name '" + Support.ToString(name) + "'");
            }
            return value;
        }
        
        // Setup the names properties for storekeeper tables
        public virtual void  InitializeTableNames(SKConfig cfg) {
            System.Xml.XmlNode tableConfig = null;
            // A tableNames element inside the policy store configuration takes precedence over
            // bundled resources.
            if (cfg != null) {
                tableConfig = DOM.SearchChild((System.Xml.XmlNode) cfg.GetConfig(), schemaURI, "tableNames");
            }
            if (tableConfig == null) {
                try {
                    // Each bundled skconfig resource found for this type is parsed and the highest
                    // version wins; because the test below is >=, a later resource with an equal
                    // version replaces an earlier one.
                    IJEnumerator resources = BrileRix.Util.Resources.GetServicesResources("com.brilerix.security.skconfig.xml", GetType());
                    System.Xml.XmlNode tmpDBName = null;
                    System.Int32 version = 0;
                    while (resources != null && resources.HasMoreElements()) {
                        JUrl url = (JUrl) resources.NextElement();
                        Logger.Log(Level.FINE, "Looking at resource file " + (url.ToString()));
                        JInputStream inputStream = url.OpenStream();
                        DocumentInstance doc = DocumentInstanceFactory.Create(inputStream, false);
                        inputStream.Close();
                        // Each stream is closed right after parsing, and only a tableNames child
                        // of the document element is considered.
                        tmpDBName = DOM.SearchChild(doc.GetDOM().DocumentElement, schemaURI, "tableNames");
                        if (tmpDBName != null) {
                            System.Int32 tmpVersion;
                            try {
                                tmpVersion = JInteger.ParseInt(DOM.GetPathValue(tmpDBName, schemaURI, "version"));
                                Logger.Log(Level.FINE, "Table/columns names configuration version: " + tmpVersion);
                            }
                            catch (System.FormatException) {
                                // A missing or non-numeric version counts as 0, so such a resource
                                // is still chosen while nothing better has been seen.
                                tmpVersion = 0;
                            }
                            if (tmpVersion >= version) {
                                version = tmpVersion;
                                tableConfig = tmpDBName;
                            }
                        }
                        else {
                            Logger.Log(Level.FINE, "tableNames element missing - skipping resource file");
                        }
                    }
                    Logger.Log(Level.FINE, "Using resource configuration version: " + version);
                    // The chosen configuration is printed in full only at FINEST.
                    if (tableConfig != null && Logger.IsLoggable(Level.FINEST)) {
                        Logger.Log(Level.FINEST, "Using configuration: " + (new DocumentPrettyPrinter(tableConfig)));
                    }
                    else if (tableConfig == null) {
                        Logger.Log(Level.FINE, "Couldn't find a resource configuration file");
                    }
                }
                catch (System.Exception) {
                }
            }
            else {
                Logger.Log(Level.FINE, "Using table/columns names from configuration");
            }
            
            // Any exception while scanning resources is swallowed above, leaving tableConfig as
            // found so far or null. With a tableConfig every name must be present; without one the
            // built-in defaults below are used.
            if (tableConfig != null) {
                // Each table section gives its tableName plus a columns child holding the column
                // names.
                System.Xml.XmlNode tmpDBName = DOM.GetPathNode(tableConfig, schemaURI, "groupsTable");
                TableGroups = GetNameValue(tmpDBName, "tableName");
                tmpDBName = DOM.GetPathNode(tmpDBName, schemaURI, "columns");
                ColGroupId = GetNameValue(tmpDBName, "identifier");
                ColGroupName = GetNameValue(tmpDBName, "name");
                
                tmpDBName = DOM.GetPathNode(tableConfig, schemaURI, "entryTable");
                TableCatalog = GetNameValue(tmpDBName, "tableName");
                tmpDBName = DOM.GetPathNode(tmpDBName, schemaURI, "columns");
                ColCatalogID = GetNameValue(tmpDBName, "identifier");
                ColCatalogTarget = GetNameValue(tmpDBName, "target");
                ColCatalogGroupID = GetNameValue(tmpDBName, "groupIdentifier");
                ColCatalogType = GetNameValue(tmpDBName, "dataType");
                ColCatalogTypeVersion = GetNameValue(tmpDBName, "dataTypeVersion");
                ColCatalogVersion = GetNameValue(tmpDBName, "version");
                
                tmpDBName = DOM.GetPathNode(tableConfig, schemaURI, "dataTable");
                TableData = GetNameValue(tmpDBName, "tableName");
                tmpDBName = DOM.GetPathNode(tmpDBName, schemaURI, "columns");
                ColDataID = GetNameValue(tmpDBName, "identifier");
                ColDataLine = GetNameValue(tmpDBName, "line");
                ColDataData = GetNameValue(tmpDBName, "data");
                
                tmpDBName = DOM.GetPathNode(tableConfig, schemaURI, "propertiesTable");
                TableProperties = GetNameValue(tmpDBName, "tableName");
                tmpDBName = DOM.GetPathNode(tmpDBName, schemaURI, "columns");
                ColPropertiesName = GetNameValue(tmpDBName, "name");
                ColPropertiesValue = GetNameValue(tmpDBName, "value");
            }
            else {
                // Built-in defaults; the groups and data tables both use ID as their identifier
                // column.
                TableGroups = "GROUPS";
                ColGroupId = "ID";
                ColGroupName = "NAME";
                
                TableCatalog = "PCATALOG";
                ColCatalogID = "POLICYID";
                ColCatalogTarget = "TARGET";
                ColCatalogGroupID = "GROUPID";
                ColCatalogType = "DTYPE";
                ColCatalogTypeVersion = "DTYPEVERSION";
                ColCatalogVersion = "VERSION";
                
                TableData = "PDATA";
                ColDataID = "ID";
                ColDataLine = "LINE";
                ColDataData = "DATA";
                
                TableProperties = "PROPERTIES";
                ColPropertiesName = "NAME";
                ColPropertiesValue = "VALUE";
            }
            
            // The properties table doubles as the marker InitializeDB checks to decide whether
            // tables must be created.
            CfgReferenceTable = TableProperties;
            
            TABLES = new System.String[4];
            TABLES[0] = TableGroups;
            TABLES[1] = TableCatalog;
            TABLES[2] = TableData;
            TABLES[3] = TableProperties;
            
            DefaultUserScript = "CREATE USER storekeeper PASSWORD \"\" ADMIN";
            
            // Patterns are built here, so every query depends on this method having run;
            // JMessageFormat later fills {n} with quote-escaped strings or checked numbers.
            SELMAXID_PATTERN = ConvertSQLString("select MAX([@PID]) from [@PCATALOG]");
            SELMAXGID_PATTERN = ConvertSQLString("select MAX([@GID]) from [@GROUPS]");
            // Finds an entry id by target and group name, joining the catalog group id to the
            // groups id.
            SELENTRY_PATTERN = ConvertSQLString("select [@PID] from [@PCATALOG], [@GROUPS] where [@PCATALOG].[@TARGET]=#'{0}'# and [@GROUPS].[@GNAME]=#'{1}'# and [@PCATALOG].[@GROUPID]=[@GROUPS].[@GID]");
            SELGROUPS_PATTERN = ConvertSQLString("select [@PID] from [@PCATALOG], [@GROUPS] where [@GROUPS].[@GNAME]=#'{0}'# and [@PCATALOG].[@GROUPID]=[@GROUPS].[@GID]");
            // Catalog values are positional: id, target, group id, data type, data type version,
            // version, so the column order of the catalog table must match.
            ADDENTRY_PATTERN = ConvertSQLString("insert into [@PCATALOG] values({0},#'{1}'#,{2},#'{3}'#, #'{4}'#, {5})");
            ADDGROUP_PATTERN = ConvertSQLString("insert into [@GROUPS] values({0},#'{1}'#)");
            ADDPROP_PATTERN = ConvertSQLString("insert into [@PROPERTIES] values(#'{0}'#,#'{1}'#)");
            UPDATEPROP_PATTERN = ConvertSQLString("update [@PROPERTIES] set [@VALUE]=#'{0}'# where [@PNAME]=#'{1}'#");
            RENAMEGROUP_PATTERN = ConvertSQLString("update [@GROUPS] set [@GNAME]=#'{0}'# where [@GNAME]=#'{1}'#");
            SELPROP_PATTERN = ConvertSQLString("select [@VALUE] from [@PROPERTIES] where [@PNAME]=#'{0}'#");
            // One body chunk: entry id, line number, chunk text.
            ADDDATA_PATTERN = ConvertSQLString("insert into [@PDATA] values({0},{1},#'{2}'#)");
            SELVERSION_BYID_PATTERN = ConvertSQLString("select [@VERSION] from [@PCATALOG] where [@PID]={0}");
            SELENTRY_BYID_PATTERN = ConvertSQLString("select [@TARGET] from [@PCATALOG] where [@PID]={0}");
            GETBYID_PATTERN = ConvertSQLString("select [@PID], [@TARGET], [@GROUPS].[@GNAME], [@DTYPE], [@DTYPEVERSION], [@VERSION] from [@PCATALOG], [@GROUPS] where [@PID]={0} and [@GROUPS].[@GID]=[@PCATALOG].[@GROUPID]");
            GETBYKEY_PATTERN = ConvertSQLString("select [@PID], [@TARGET], [@GROUPS].[@GNAME], [@DTYPE], [@DTYPEVERSION], [@VERSION] from [@PCATALOG], [@GROUPS] where [@PCATALOG].[@TARGET]=#'{0}'# and [@GROUPS].[@GNAME]=#'{1}'# and [@PCATALOG].[@GROUPID]=[@GROUPS].[@GID]");
            // Ordering by line rebuilds the body in the order AddById wrote its chunks.
            GETBYID_DATA_PATTERN = ConvertSQLString("select [@DATA] from [@PDATA] where [@DID]={0} ORDER BY [@LINE]");
            SELALLID_PATTERN = ConvertSQLString("select [@PID] from [@PCATALOG]");
            SELALLGROUPS_PATTERN = ConvertSQLString("select [@GNAME] from [@GROUPS]");
            SELGROUP_PATTERN = ConvertSQLString("select [@GID] from [@GROUPS] where [@GNAME]=#'{0}'#");
            DELENTRY_BYID_PATTERN = ConvertSQLString("delete from [@PCATALOG] where [@PID]={0}");
            DELDATA_PATTERN = ConvertSQLString("delete from [@PDATA] where [@DID]={0}");
            DELGROUP_PATTERN = ConvertSQLString("delete from [@GROUPS] where [@GNAME]=#'{0}'#");
            DELPROP_PATTERN = ConvertSQLString("delete from [@PROPERTIES] where [@PNAME]=#'{0}'#");
        }
        
        /// <exception cref="PRPException">if there's an error inside the jdbc driver</exception>
        public virtual void  InitializeDB(SKConfig skcfg) {
            
            SKConfigJDBC cfg = (SKConfigJDBC) skcfg;
            try {
                
                // The configurator prepares the store; when it needs a directory property and the
                // backplane is a StandardBackplane, the container's persistent directory is
                // supplied, and a NotSupportedException from that lookup is ignored.
                Configurator config = cfg.GetConfigurator();
                config.SetupDataStore();
                System.String[] requiredOptions = config.NeededProperties();
                for (System.Int32 i = 0; i < requiredOptions.Length; i++) {
                    if (requiredOptions[i].Equals(Configurator.PROP_DIRECTORY)) {
                        
                        Backplane backplane = cfg.GetBackplane();
                        if (backplane != null && backplane is StandardBackplane) {
                            try {
                                System.String directory = ((StandardBackplane) backplane).GetContainer().GetPersistentDirectory();
                                config.SetProperty(Configurator.PROP_DIRECTORY, directory);
                            }
                            catch (System.NotSupportedException) {
                            }
                        }
                    }
                }
                
                // InitializeDataStore may return a work unit for setup steps before the pool
                // exists; that unit is closed below rather than released to a pool.
                WorkUnit wu = config.InitializeDataStore();
                if (wu != null) {
                    // The HSQL case is detected by the configurator's type name ending, not by its
                    // type.
                    if (config.GetType().FullName.EndsWith("HsqlConfigurator")) {
                        //HSQL needs a different way to create new users... yuck
                        try {
                            // The user script runs only while the properties table is absent, that
                            // is on a store not yet set up.
                            if (!DbHasTable(wu, CfgReferenceTable)) {
                                Logger.Log(Level.FINE, "Trying to create the default user");
                                JBufferedReader defaultUserScriptReader = new JBufferedReader(new JStringReader(DefaultUserScript));
                                wu.ExecuteCommand(defaultUserScriptReader, null);
                                wu.Commit(null);
                                Logger.Log(Level.FINE, "Default user creation executed");
                            }
                        }
                        catch (System.Exception e) {
                            System.Exception ex = e;
                            if (ex is DataStoreException) {
                                DataStoreException currentEx = (DataStoreException) ex;
                                // Walks nested DataStoreExceptions down to the innermost one,
                                // whose cause's message is then inspected.
                                while (currentEx.InnerException != null && currentEx.InnerException is DataStoreException) {
                                    currentEx = ((DataStoreException) currentEx.InnerException);
                                }
                                
                                // Only an innermost cause whose message lacks "User already
                                // exists" aborts with DBDEFAULT_FAILED; otherwise, including when
                                // the innermost DataStoreException has no cause, the user is
                                // reported as already defined and startup continues.
                                if (currentEx.InnerException != null && currentEx.InnerException.Message.IndexOf(("User already exists")) == - 1) {
                                    ThrowableSupport.printStackTraceToConsole(currentEx.InnerException);
                                    ThrowableSupport.printStackTraceToConsole(ex);
                                    JSystem.Out.Println("!!! Error message: " + Support.ToString(ex.Message));
                                    throw new PRPException(ex.Message, PRPException.DBDEFAULT_FAILED);
                                }
                                else {
                                    JSystem.Out.Println("Storekeeper user already defined");
                                }
                            }
                            else {
                                // Any other exception type aborts initialization with
                                // DBDEFAULT_FAILED, and the outer catch wraps it again as
                                // INITDB_FAILED.
                                if (Logger.IsLoggable(Level.SEVERE))
                                    ThrowableSupport.printStackTraceToConsole(ex);
                                throw new PRPException(ex.Message, PRPException.DBDEFAULT_FAILED);
                            }
                        }
                    }
                    wu.Close();
                }
                // From here on, work units come from the pool.
                Pool = config.StartDataStore();
                
                //droptables
                wu = null;
                try {
                    // DropTables does nothing in this class; the write work unit is released even
                    // if it throws.
                    wu = Pool.CheckOut(true);
                    
                    DropTables(wu);
                }
                finally {
                    wu.Release();
                }

                try {
                    // A missing properties table means a fresh store: CreateTables runs on a
                    // DBValidator, and any status other than STATUS_OK aborts with the message it
                    // wrote.
                    if (!DbHasTable(CfgReferenceTable)) {
                        DBValidator dbvalidator = new DBValidator(this);
                        System.Text.StringBuilder msg = new System.Text.StringBuilder();
                        if (dbvalidator.CreateTables(msg, false) != DBValidator.STATUS_OK) {
                            throw new PRPException(msg.ToString(), PRPException.DBDEFAULT_FAILED);
                        }
                        //flag the sk config as changed so that a flush may be triggered
                        skcfg.SetInitialConfiguration(true);
                        dbvalidator = null;
                    }
                }
                catch (System.Exception e) {
                    System.Exception ex = e;
                    if (Logger.IsLoggable(Level.FINE))
                        ThrowableSupport.printStackTraceToConsole(ex);
                    throw new PRPException(ex.Message, PRPException.DBDEFAULT_FAILED);
                }
                Logger.Log(Level.FINE, "DBController initialized for " + Support.ToString(cfg.GetUserName()) + " @ " + Support.ToString(cfg.GetUrl()));
            }
            catch (System.Exception e) {
                System.Exception ex = e;
                // Every failure, including the PRPExceptions thrown above, is logged and rethrown
                // wrapped as INITDB_FAILED.
                Logger.Throwing(GetType().FullName, "initialize", ex);
                throw new PRPException(ex, PRPException.INITDB_FAILED);
            }
        }
        
        // Initial values when populating the datastore
        public virtual void  InitializeValues(SKConfig skcfg) {
            
            SKConfigJDBC cfg = (SKConfigJDBC) skcfg;
            // For example a configured value of -1 becomes 255, while 0 is kept and turns chunking
            // off.
            VarcharMaxLength = cfg.GetVarcharMax();
            //if the element is not an int or if the operation failed, keep the 255 limit
            if (VarcharMaxLength < NOLIMIT)
                VarcharMaxLength = DEFAULT_LIMIT;
            WorkUnit wu = null;
            // Uses the pool, so InitializeDB must have succeeded first.
            wu = Pool.CheckOut(true);
            
            // On failure the pool is closed, so the controller cannot be used until it is
            // initialized again.
            if (!InitializeUniqueId(wu)) {
                Logger.Log(Level.SEVERE, "DBController failed to get max ID");
                wu.Release();
                Pool.Close();
                throw new PRPException(PRPException.DBINITID_FAILED);
            }
            
            // First run only: stores "default" as the active group, creates that group if it is
            // missing, then commits both changes together.
            if (!HasProperty(wu, PROP_ACTIVE_GROUP)) {
                AddProperty(wu, PROP_ACTIVE_GROUP, PROP_DEFAULT_ACTIVE_GROUP);
                // A null response is allowed here: GetGroupId then records no error, and
                // CreateGroup is reached only when the group is absent, so it never writes to the
                // response.
                if (GetGroupId(wu, PROP_DEFAULT_ACTIVE_GROUP, null) == null)
                    CreateGroup(wu, PROP_DEFAULT_ACTIVE_GROUP, (PRPResponse) null);
                wu.Commit(null);
            }
            
            wu.Release();
        }
        
        /// <exception cref="PRPException">if there's an error inside the jdbc driver</exception>
        public virtual void  Close() {
            // With Pool nulled, StartWorkUnit, DbUpdate and DbHasTable(string) need a new
            // InitializeDB before they can be used again.
            Pool.Close();
            Pool = null;
        }
        
        public virtual WorkUnit StartWorkUnit(System.Boolean writeAccess) {
            // Hands out a work unit from the pool; code in this class gives each one back with
            // Release, or with Close for the setup unit.
            return Pool.CheckOut(writeAccess);
        }
        
        internal static System.String GetUniqueId() {
            lock (typeof(DBController) ) {
                // Increment and read happen under one lock, so concurrent callers get distinct
                // ids; after seeding from a MAX of 41, the next call returns "42".
                UniqueId++;
                return JInteger.ToString(UniqueId);
            }
        }
        
        internal static System.String GetUniqueGroupId() {
            lock (typeof(DBController) ) {
                // Same scheme for group ids, used by CreateGroup.
                UniqueGroupId++;
                return JInteger.ToString(UniqueGroupId);
            }
        }
        
        // Doubles the quotes of a value placed between quotes in a SQL statement
        private static System.String EscapeSqlString(System.String value) {
            // For example O'Neil becomes O''Neil; null and quote-free values are returned as they
            // are.
            if (value != null && value.IndexOf(QUOTE) != - 1)
                return Common.EscapeChar(value, QUOTE, ESC_QUOTE);
            return value;
        }
        
        // Keeps a value placed as a number in a SQL statement only when it is a number
        private static System.String SqlNumber(System.String value) {
            System.Int32 number;
            // Null and any value Int32.TryParse accepts pass through, and anything else becomes
            // the SQL literal NULL: "12" stays 12 while "12a" becomes NULL.
            if (value == null || System.Int32.TryParse(value, out number))
                return value;
            return "NULL";
        }
        
        /// <summary>
        /// Seeds both static counters from MAX of the catalog and groups identifier columns, so new
        /// ids continue above existing rows; a read error leaves the counter at 0.
        /// </summary>
        private System.Boolean InitializeUniqueId(WorkUnit wu) {
            
            QueryResult rs = wu.ExecuteQuery(SELMAXID_PATTERN, null);
            try {
                if (rs.Next()) {
                    // Read by position because the MAX expression has no column name.
                    UniqueId = rs.GetInt(1);
                }
                else {
                    UniqueId = 0;
                }
            }
            catch (DataStoreException) {
                UniqueId = 0;
            }
            // The first result is released before the second query runs on the same work unit.
            rs.Release();
            rs = wu.ExecuteQuery(SELMAXGID_PATTERN, null);
            try {
                if (rs.Next()) {
                    UniqueGroupId = rs.GetInt(1);
                }
                else {
                    UniqueGroupId = 0;
                }
            }
            catch (DataStoreException) {
                UniqueGroupId = 0;
            }
            rs.Release();
            return true;
        }
        
        //precodition: wu is open
        //if it could not find an id, the method returns null
        /// <exception cref="PRPException">if there's an error inside the jdbc driver</exception>
        internal virtual System.String GetIdByEntry(WorkUnit wu, PRPElement elt, PRPResponse resp) {
            // Key and group name are quote-escaped; the first matching row gives the id, and a
            // read error is recorded on resp, which must then be non-null, with null returned.
            System.String sqlReq = JMessageFormat.Format(SELENTRY_PATTERN, new System.Object[]{EscapeSqlString(elt.GetKey()), EscapeSqlString(elt.GetGroupName())});
            QueryResult rs = wu.ExecuteQuery(sqlReq, resp);
            System.String uid = null;
            try {
                if (rs.Next()) {
                    uid = JInteger.ToString(rs.GetInt(ColCatalogID));
                }
            }
            catch (DataStoreException dse) {
                resp.SetError(PRPErrors.ERRTYPE_CONTROLLER, dse.Message);
            }
            
            rs.Release();
            return uid;
        }
        
        //precodition: wu is open
        //if it could not find an id, the method returns null
        /// <exception cref="PRPException">if there's an error inside the jdbc driver</exception>
        private JArrayList SelectIds(WorkUnit wu, PRPElement elt, PRPResponse resp, System.String sqlReq) {
            
            // Collects every catalog id the query returns, as strings; a read error is recorded on
            // resp and the ids gathered before it are returned.
            QueryResult rs = wu.ExecuteQuery(sqlReq, resp);
            JArrayList ids = null;
            try {
                ids = new JArrayList();
                while (rs.Next()) {
                    ids.Add(JInteger.ToString(rs.GetInt(ColCatalogID)));
                }
            }
            catch (DataStoreException dse) {
                resp.SetError(PRPErrors.ERRTYPE_CONTROLLER, dse.Message);
            }
            
            rs.Release();
            return ids;
        }
        
        /// <exception cref="PRPException">if there's an error inside the jdbc driver</exception>
        public virtual System.Boolean HasEntry(WorkUnit wu, PRPElement elt, PRPResponse resp) {
            // True only when a catalog row matches both key and group name.
            return GetIdByEntry(wu, elt, resp) != null;
        }
        
        //we need the version in the response, but not the whole body..
        /// <exception cref="PRPException">if there's an error inside the jdbc driver</exception>
        private System.String GetPolicyVersionById(WorkUnit wu, PRPElement elt, PRPResponse resp) {
            // Only the version column is read, so an update can check versions without loading the
            // body.
            System.String sqlReq = JMessageFormat.Format(SELVERSION_BYID_PATTERN, new System.Object[]{SqlNumber(elt.GetUniqueId())});
            QueryResult rs = wu.ExecuteQuery(sqlReq, resp);
            System.String newVersion = null;
            try {
                if (rs.Next()) {
                    newVersion = JInteger.ToString(rs.GetInt(ColCatalogVersion));
                }
            }
            catch (DataStoreException dse) {
                resp.SetError(PRPErrors.ERRTYPE_CONTROLLER, dse.Message);
            }
            
            rs.Release();
            return newVersion;
        }
        
        /// <exception cref="PRPException">if there's an error inside the jdbc driver</exception>
        public virtual System.Boolean HasEntryById(WorkUnit wu, PRPElement elt, PRPResponse resp) {
            // Any row for the id means the entry exists; a read error gives false with the error
            // recorded on resp.
            System.String sqlReq = JMessageFormat.Format(SELENTRY_BYID_PATTERN, new System.Object[]{SqlNumber(elt.GetUniqueId())});
            QueryResult rs = wu.ExecuteQuery(sqlReq, resp);
            System.Boolean found = false;
            try {
                found = rs.Next();
            }
            catch (DataStoreException dse) {
                resp.SetError(PRPErrors.ERRTYPE_CONTROLLER, dse.Message);
            }
            rs.Release();
            return found;
        }
        
        private PRPElement GetElementById(WorkUnit wu, PRPElement elt, PRPResponse resp) {
            
            // Two steps: the catalog row joined with its group name first, then the body; a
            // missing row gives null without reading the data table.
            PRPElement newElt = GetElementBodyById(wu, elt, resp);
            if (newElt != null) {
                return GetElementData(wu, resp, newElt);
            }
            else
                return null;
        }
        
        private PRPElement GetElementByKey(WorkUnit wu, PRPElement elt, PRPResponse resp) {
            
            PRPElement newElt = GetElementBodyByKey(wu, elt, resp);
            if (newElt != null) {
                return GetElementData(wu, resp, newElt);
            }
            else
                return null;
        }
        
        private PRPElement GetElementData(WorkUnit wu, PRPResponse resp, PRPElement newElt) {
            
            // The uid came from an integer column in GetElementFromRS, so it is inserted without
            // SqlNumber. Chunks are concatenated in line order into the element's body; on a read
            // error the error goes to resp and null is returned.
            System.String uid = newElt.GetUniqueId();
            System.String sqlReq = JMessageFormat.Format(GETBYID_DATA_PATTERN, new System.Object[]{uid});
            QueryResult rs = wu.ExecuteQuery(sqlReq, resp);
            try {
                System.Text.StringBuilder body = new System.Text.StringBuilder();
                while (rs.Next()) {
                    // Quotes are doubled only inside the SQL literal, so a stored chunk holds the
                    // original text.
                    System.String curBody = rs.GetString(ColDataData);
                    StringBuilder.append(body, curBody);
                }
                newElt.SetConvert(body.ToString());
                rs.Release();
                return newElt;
            }
            catch (DataStoreException dse) {
                resp.SetError(PRPErrors.ERRTYPE_CONTROLLER, dse.Message);
                rs.Release();
            }
            
            return null;
        }
        
        private PRPElement GetElementBodyByKey(WorkUnit wu, PRPElement elt, PRPResponse resp) {
            // Looks up the catalog row by target and group name, both quote-escaped.
            System.String sqlReq = JMessageFormat.Format(GETBYKEY_PATTERN, new System.Object[]{EscapeSqlString(elt.GetKey()), EscapeSqlString(elt.GetGroupName())});
            QueryResult rs = wu.ExecuteQuery(sqlReq, resp);
            
            PRPElement newElt = GetElementFromRS(rs);
            rs.Release();
            return newElt;
        }
        
        //get policy without body
        private PRPElement GetElementBodyById(WorkUnit wu, PRPElement elt, PRPResponse resp) {
            // The id passes through SqlNumber, so a non-numeric id is queried as NULL and matches
            // no row.
            System.String sqlReq = JMessageFormat.Format(GETBYID_PATTERN, new System.Object[]{SqlNumber(elt.GetUniqueId())});
            QueryResult rs = wu.ExecuteQuery(sqlReq, resp);
            
            PRPElement element = GetElementFromRS(rs);
            rs.Release();
            return element;
        }
        
        /// <summary>
        /// Builds an element from the first row only; no row and a read error both give null, and a
        /// read error is not reported to any response.
        /// </summary>
        private PRPElement GetElementFromRS(QueryResult rs) {
            try {
                if (rs.Next()) {
                    PRPElement newElt = new PRPElementImpl();
                    newElt.SetUniqueId(JInteger.ToString(rs.GetInt(ColCatalogID)));
                    newElt.SetKey(rs.GetString(ColCatalogTarget));
                    newElt.SetGroupName(rs.GetString(ColGroupName));
                    newElt.SetConvertType(rs.GetString(ColCatalogType));
                    newElt.SetConvertVersion(rs.GetString(ColCatalogTypeVersion));
                    newElt.SetVersion(JInteger.ToString(rs.GetInt(ColCatalogVersion)));
                    return newElt;
                }
            }
            catch (DataStoreException) {
            }
            return null;
        }
        
        /// <exception cref="PRPException">if there's an error inside the jdbc driver</exception>
        public virtual System.Boolean GetById(WorkUnit wu, PRPElement elt, PRPResponse resp) {
            // A found element is appended to resp; false means not found or failed, with any read
            // error already recorded.
            PRPElement newElt = GetElementById(wu, elt, resp);
            if (newElt != null) {
                resp.AddElement(newElt);
                return true;
            }
            return false;
        }
        
        /// <exception cref="PRPException">if there's an error inside the jdbc driver</exception>
        public virtual System.Boolean GetByEntry(WorkUnit wu, PRPElement elt, PRPResponse resp) {
            PRPElement newElt = GetElementByKey(wu, elt, resp);
            if (newElt != null) {
                resp.AddElement(newElt);
                return true;
            }
            return false;
        }
        
        /// <exception cref="PRPException">if there's an error inside the jdbc driver</exception>
        public virtual System.Boolean GetByMatch(WorkUnit wu, PRPElement elt, PRPResponse resp) {
            System.Int32 orIndex, lastOrIndex;
            System.String service, operation, name, newKey;
            // Keys have the form service::operation::name; for "svc::op::n" the first and last
            // separators give service "svc", operation "op" and name "n".
            System.String keyToSearch = elt.GetKey();
            orIndex = keyToSearch.IndexOf("::");
            lastOrIndex = keyToSearch.LastIndexOf("::");
            
            service = StringSupport.Substring(keyToSearch, 0, orIndex);
            operation = StringSupport.Substring(keyToSearch, orIndex + 2, lastOrIndex);
            name = BrileRix.System_Mappings.String.substring(keyToSearch, lastOrIndex + 2);
            
            Logger.Log(Level.FINER, JMessageFormat.Format("getMatch searching for {0}::{1}::{2}...", new System.Object[]{service, operation, name}));
            
            PRPElement newElt = null;
            // Unless the service is the agent management service, "*::*::n" and then "*::op::n"
            // are looked up first.
            if (!AGENT_MANAGEMENT_SERVICE.Equals(service)) {
                newKey = "*" + "::" + "*" + "::" + Support.ToString(name);
                elt.SetKey(newKey);
                
                newElt = GetElementByKey(wu, elt, resp);
                if (newElt != null) {
                    Logger.Log(Level.FINER, "getMatch.*::*" + " found " + (newElt.GetKey()));
                    resp.AddElement(newElt);
                }
                
                newKey = "*" + "::" + Support.ToString(operation) + "::" + Support.ToString(name);
                elt.SetKey(newKey);
                
                newElt = GetElementByKey(wu, elt, resp);
                if (newElt != null) {
                    Logger.Log(Level.FINER, "getMatch.*::op" + " found " + (newElt.GetKey()));
                    resp.AddElement(newElt);
                }
            }
            // Then "svc::*::n"; each hit is appended to resp, so the response lists matches from
            // the widest pattern to the exact key.
            newKey = Support.ToString(service) + "::" + "*" + "::" + Support.ToString(name);
            elt.SetKey(newKey);
            
            newElt = GetElementByKey(wu, elt, resp);
            if (newElt != null) {
                Logger.Log(Level.FINER, "getMatch.name::*" + " found " + (newElt.GetKey()));
                resp.AddElement(newElt);
            }
            
            // The original key is restored on elt before the exact lookup, so the caller's element
            // ends with its key unchanged.
            elt.SetKey(keyToSearch);
            newElt = GetElementByKey(wu, elt, resp);
            if (newElt != null) {
                Logger.Log(Level.FINER, "getMatch.name::op" + " found " + (newElt.GetKey()));
                resp.AddElement(newElt);
            }
            // Finding no match still returns true; only an error recorded on resp gives false.
            return !resp.HasError();
        }
        
        /// <exception cref="PRPException">if there's an error inside the jdbc driver</exception>
        private System.Boolean GetByIds(WorkUnit wu, PRPElement elt, PRPResponse resp, System.String sqlReq) {
            // Loads each id in turn through GetById and stops at the first one not found or
            // failing; elt's unique id is overwritten in the loop and cleared to null afterwards.
            JArrayList res = SelectIds(wu, elt, resp, sqlReq);
            if (res != null) {
                System.Boolean status = true;
                for (System.Int32 i = 0; i < res.Size() && status; i++) {
                    System.String id = (System.String) res.Get(i);
                    elt.SetUniqueId(id);
                    status = GetById(wu, elt, resp);
                }
                elt.SetUniqueId(null);
                return status;
            }
            else
                return true;
        }
        
        /// <exception cref="PRPException">if there's an error inside the jdbc driver</exception>
        public virtual System.Boolean GetByGroup(WorkUnit wu, PRPElement elt, PRPResponse resp) {
            // Selects every entry id in the named group.
            System.String sqlReq = JMessageFormat.Format(SELGROUPS_PATTERN, new System.Object[]{EscapeSqlString(elt.GetGroupName())});
            return GetByIds(wu, elt, resp, sqlReq);
        }

        
        /// <exception cref="PRPException">if there's an error inside the jdbc driver</exception>
        public virtual System.Boolean GetAll(WorkUnit wu, PRPElement elt, PRPResponse resp) {
            return GetByIds(wu, elt, resp, SELALLID_PATTERN);
        }
        
        /// <exception cref="PRPException">if there's an error inside the jdbc driver</exception>
        public virtual System.Boolean Add(WorkUnit wu, PRPElement elt, PRPResponse resp) {
            // A fresh id from the shared counter is assigned, so any id already set on elt is
            // replaced.
            elt.SetUniqueId(GetUniqueId());
            return AddById(wu, elt, resp);
        }
        
        private System.Boolean AddById(WorkUnit wu, PRPElement elt, PRPResponse resp) {
            System.Boolean status;
            System.String uid = elt.GetUniqueId();
            // The group must already exist; an unknown group fails with an error on resp and
            // nothing is written.
            System.String groupId = GetGroupId(wu, elt.GetGroupName(), resp);
            if (groupId == null) {
                resp.SetError(PRPErrors.ERRTYPE_CONTROLLER, "unknown group " + Support.ToString(elt.GetGroupName()));
                return false;
            }
            
            System.String version = elt.GetVersion();
            // The stored version is one above the received one, so "3" is stored as "4"; an
            // undefined version starts at "1", and the new value is written back to elt.
            if (Common.IsStringDefined(version)) {
                version = JInteger.ToString(JInteger.ParseInt(version) + 1);
            }
            else {
                version = VERSION_INIT;
            }
            elt.SetVersion(version);
            
            // The id goes through SqlNumber, the group id is the integer string from GetGroupId
            // and the version is computed above, so only the text values need quote escaping.
            System.String sqlReq = JMessageFormat.Format(ADDENTRY_PATTERN, new System.Object[]{SqlNumber(uid), EscapeSqlString(elt.GetKey()), groupId, EscapeSqlString(elt.GetConvertType()), EscapeSqlString(elt.GetConvertVersion()), version});
            status = wu.ExecuteCommand(sqlReq, resp);
            if (status) {
                System.Int32 j = 0;
                // Newlines become spaces before splitting, and the body must be non-null.
                System.String body = elt.GetConvert();
                body = body.Replace('\n', ' ');
                System.Boolean endInsert = false;
                do {
                    System.String chunk;
                    if (VarcharMaxLength <= 0 || body.Length <= VarcharMaxLength) {
                        chunk = body;
                        endInsert = true;
                    }
                    else {
                        chunk = StringSupport.Substring(body, 0, VarcharMaxLength);
                        body = BrileRix.System_Mappings.String.substring(body, VarcharMaxLength);
                    }
                    j++;
                    // Escaping after splitting keeps each doubled quote inside one chunk, and each
                    // stored chunk keeps its unescaped length.
                    if (chunk.IndexOf(QUOTE) != - 1) {
                        chunk = Common.EscapeChar(chunk, QUOTE, ESC_QUOTE);
                    }
                    sqlReq = JMessageFormat.Format(ADDDATA_PATTERN, new System.Object[]{SqlNumber(uid), JInteger.ToString(j), chunk});
                    status = wu.ExecuteCommand(sqlReq, resp);
                }
                while (!endInsert && status);
            }
            // The loop stops at the first failed insert; this method never commits, so the
            // caller's work unit decides what is kept.
            if (status) {
                elt.SetUniqueId(uid);
            }
            return status;
        }
        
        /// <exception cref="PRPException">if there's an error inside the jdbc driver</exception>
        public virtual System.Boolean RemoveById(WorkUnit wu, PRPElement elt, PRPResponse resp) {
            System.Boolean status;
            
            System.String uid = elt.GetUniqueId();
            
            // First delete the entry catalog
            System.String sqlReq = JMessageFormat.Format(DELENTRY_BYID_PATTERN, new System.Object[]{SqlNumber(uid)});
            // The catalog row is deleted first and the data rows only if that succeeded; nothing
            // is committed here.
            status = wu.ExecuteCommand(sqlReq, resp);
            if (status) {
                // Second, delete the pdata entries of this element
                sqlReq = JMessageFormat.Format(DELDATA_PATTERN, new System.Object[]{SqlNumber(uid)});
                status = wu.ExecuteCommand(sqlReq, resp);
            }
            return status;
        }
        
        /// <exception cref="PRPException">if there's an error inside the jdbc driver</exception>
        public virtual System.Boolean RemoveByEntry(WorkUnit wu, PRPElement elt, PRPResponse resp) {
            // Returns false without setting an error when no entry matches; otherwise the found id
            // is written to elt before removal.
            System.String id = GetIdByEntry(wu, elt, resp);
            if (id != null) {
                elt.SetUniqueId(id);
                return RemoveById(wu, elt, resp);
            }
            return false;
        }
        
        /// <exception cref="PRPException">if there's an error inside the jdbc driver</exception>
        public virtual System.Boolean RemoveGroup(WorkUnit wu, PRPElement elt, PRPResponse resp) {
            System.String groupName = elt.GetGroupName();
            // The active group cannot be removed; its name comes from the properties table, and a
            // missing property matches no group.
            if (groupName.Equals(GetProperty(wu, PROP_ACTIVE_GROUP))) {
                resp.SetError(PRPErrors.ERRTYPE_CONTROLLER, "cannot remove the active group");
                return false;
            }
            System.String sqlReq = JMessageFormat.Format(SELGROUPS_PATTERN, new System.Object[]{EscapeSqlString(groupName)});
            // Each entry of the group is removed before the group row; the loop stops at the first
            // failure, and the group row is then kept.
            JArrayList ids = SelectIds(wu, elt, resp, sqlReq);
            if (ids != null) {
                System.Boolean status = true;
                for (System.Int32 i = 0; i < ids.Size() && status; i++) {
                    System.String id = (System.String) ids.Get(i);
                    elt.SetUniqueId(id);
                    status = RemoveById(wu, elt, resp);
                }
                // elt's unique id is cleared after serving as the loop's id carrier.
                elt.SetUniqueId(null);
                if (status) {
                    sqlReq = JMessageFormat.Format(DELGROUP_PATTERN, new System.Object[]{EscapeSqlString(groupName)});
                    return wu.ExecuteCommand(sqlReq, resp);
                }
                else
                    return false;
            }
            else
                return true;
        }
        
        /// <exception cref="PRPException">if there's an error inside the jdbc driver</exception>
        public virtual System.Boolean UpdateById(WorkUnit wu, PRPElement elt, PRPResponse resp) {
            //Get the policy's current version
            System.String dbVersion = GetPolicyVersionById(wu, elt, resp);
            //prevent an NullPointerException..
            if (dbVersion != null) {
                //prevent an inconsistant version with postgres impl
                if (JInteger.ParseInt(dbVersion) == JInteger.ParseInt(elt.GetVersion())) {
                    //if successful, then add
                    if (RemoveById(wu, elt, resp)) {
                        // The received version must equal the stored one: stored 3 and received 3
                        // leads to delete and re-insert under the same id with version 4, while
                        // received 2 is refused with a mismatch error. When no row exists, false
                        // is returned with no error added here.
                        return AddById(wu, elt, resp);
                    }
                }
                else {
                    resp.SetError(PRPErrors.ERRTYPE_CONTROLLER, "policy version mismatch (current version:" + Support.ToString(dbVersion) + " received version:" + Support.ToString(elt.GetVersion()) + ")");
                }
            }
            return false;
        }
        
        /// <exception cref="PRPException">if there's an error inside the jdbc driver</exception>
        public virtual System.Boolean RenameGroup(WorkUnit wu, PRPElement elt, PRPResponse resp) {
            // The group name carries both names, split by Common into the old (first) and new
            // (second) name; a name that is not composed returns false with no error.
            System.String ids = elt.GetGroupName();
            if (Common.IsComposedGroup(ids)) {
                System.String oldName = Common.GetFirstGroupName(ids);
                System.String newName = Common.GetSecondGroupName(ids);
                // Renaming onto an existing group is refused; only the groups row changes, so
                // entries keep their group id and follow the new name.
                if (GetGroupId(wu, newName, resp) == null) {
                    System.String sqlReq = JMessageFormat.Format(RENAMEGROUP_PATTERN, new System.Object[]{EscapeSqlString(newName), EscapeSqlString(oldName)});
                    if (wu.ExecuteCommand(sqlReq, resp)) {
                        // If the renamed group was active, the property is updated so the active
                        // group still points at it.
                        if (oldName.Equals(GetProperty(wu, PROP_ACTIVE_GROUP)))
                            return UpdateProperty(wu, PROP_ACTIVE_GROUP, newName);
                        return true;
                    }
                }
                else {
                    resp.SetError(PRPErrors.ERRTYPE_CONTROLLER, "group name entry already exists");
                }
            }
            return false;
        }
        
        /// <exception cref="PRPException">if there's an error inside the jdbc driver</exception>
        internal virtual System.Boolean HasGroup(WorkUnit wu, PRPElement elt, PRPResponse resp) {
            return GetGroupId(wu, elt.GetGroupName(), resp) != null;
        }
        
        /// <exception cref="PRPException">if there's an error inside the jdbc driver</exception>
        internal virtual System.String GetGroupId(WorkUnit wu, System.String groupName, PRPResponse resp) {
            // -1 marks no row, and any row gives the group id as a string; resp may be null, in
            // which case a read error is not recorded anywhere.
            System.String sqlReq = JMessageFormat.Format(SELGROUP_PATTERN, new System.Object[]{EscapeSqlString(groupName)});
            QueryResult rs = wu.ExecuteQuery(sqlReq, resp);
            System.Int32 gid = - 1;
            try {
                if (rs.Next()) {
                    gid = rs.GetInt(ColGroupId);
                }
            }
            catch (DataStoreException dse) {
                if (resp != null) {
                    resp.SetError(PRPErrors.ERRTYPE_CONTROLLER, dse.Message);
                    resp.SetErrorInfo(PRPErrors.ERRTYPE_CONTROLLER, "couldn't find the group " + Support.ToString(groupName));
                }
            }
            
            rs.Release();
            if (gid == - 1)
                return null;
            return JInteger.ToString(gid);
        }
        
        /// <exception cref="PRPException">if there's an error inside the jdbc driver</exception>
        public virtual System.Boolean ListGroups(WorkUnit wu, PRPElement elt, PRPResponse resp) {
            // Adds one element per group holding only its name; a read error is recorded on resp,
            // the result is released and false is returned.
            QueryResult rs = wu.ExecuteQuery(SELALLGROUPS_PATTERN, resp);
            
            try {
                while (rs.Next()) {
                    System.String groupName = rs.GetString(ColGroupName);
                    resp.AddElement().SetGroupName(groupName);
                }
                rs.Release();
                return true;
            }
            catch (DataStoreException dse) {
                resp.SetError(PRPErrors.ERRTYPE_CONTROLLER, dse.Message);
            }
            rs.Release();
            return false;
        }
        
        /// <exception cref="PRPException">if there's an error inside the jdbc driver</exception>
        private System.Boolean CreateGroup(WorkUnit wu, System.String groupName, PRPResponse resp) {
            //if the group does not exist, then create it
            if (GetGroupId(wu, groupName, resp) == null) {
                // New group rows take the next value of the shared group counter.
                System.String sqlReq = JMessageFormat.Format(ADDGROUP_PATTERN, new System.Object[]{GetUniqueGroupId(), EscapeSqlString(groupName)});
                return wu.ExecuteCommand(sqlReq, resp);
            }
            else {
                // resp must be non-null here; the caller passing null checks first that the group
                // is absent.
                resp.SetError(PRPErrors.ERRTYPE_CONTROLLER, "group name entry already exists");
                return false;
            }
        }
        
        /// <exception cref="PRPException">if there's an error inside the jdbc driver</exception>
        public virtual System.Boolean CreateGroup(WorkUnit wu, PRPElement elt, PRPResponse resp) {
            return CreateGroup(wu, elt.GetGroupName(), resp);
        }
        
        /// <exception cref="PRPException">if there's an error inside the jdbc driver</exception>
        public virtual System.Boolean CheckGroup(WorkUnit wu, PRPElement elt, PRPResponse resp) {
            //if the group does not exist, then create it
            if (!HasGroup(wu, elt, resp)) {
                // Creates the group only when it is missing, so an existing group returns true.
                return CreateGroup(wu, elt, resp);
            }
            return true;
        }
        
        /// <exception cref="PRPException">if there's an error inside the jdbc driver</exception>
        public virtual System.Boolean GetActiveGroup(WorkUnit wu, PRPElement elt, PRPResponse resp) {
            // The group name may be null when the property row is missing.
            resp.AddElement().SetGroupName(GetProperty(wu, PROP_ACTIVE_GROUP));
            return true;
        }
        
        /// <exception cref="PRPException">if there's an error inside the jdbc driver</exception>
        public virtual System.Boolean SetActiveGroup(WorkUnit wu, PRPElement elt, PRPResponse resp) {
            // Stores the given name as the active group and returns the result of the UPDATE
            // command.
            return UpdateProperty(wu, PROP_ACTIVE_GROUP, elt.GetGroupName());
        }
        
        /// <exception cref="PRPException">if there's an error inside the jdbc driver</exception>
        private System.Boolean HasProperty(WorkUnit wu, System.String name) {
            return GetProperty(wu, name) != null;
        }
        
        /// <exception cref="PRPException">if there's an error inside the jdbc driver</exception>
        private System.Boolean AddProperty(WorkUnit wu, System.String name, System.String value) {
            // Property calls pass a null response, so a failure shows only through the return
            // value or an exception.
            System.String sqlReq = JMessageFormat.Format(ADDPROP_PATTERN, new System.Object[]{EscapeSqlString(name), EscapeSqlString(value)});
            return wu.ExecuteCommand(sqlReq, null);
        }
        
        /// <exception cref="PRPException">if there's an error inside the jdbc driver</exception>
        private System.Boolean UpdateProperty(WorkUnit wu, System.String name, System.String value) {
            System.String sqlReq = JMessageFormat.Format(UPDATEPROP_PATTERN, new System.Object[]{EscapeSqlString(value), EscapeSqlString(name)});
            return wu.ExecuteCommand(sqlReq, null);
        }
        
        /// <exception cref="PRPException">if there's an error inside the jdbc driver</exception>
        private System.String GetProperty(WorkUnit wu, System.String name) {
            // Unlike the entry readers, a read error here is thrown as PRPException after the
            // result is released; no row gives null.
            System.String sqlReq = JMessageFormat.Format(SELPROP_PATTERN, new System.Object[]{EscapeSqlString(name)});
            QueryResult rs = wu.ExecuteQuery(sqlReq, null);
            System.String value = null;
            try {
                if (rs.Next()) {
                    value = rs.GetString(ColPropertiesValue);
                }
            }
            catch (DataStoreException e) {
                rs.Release();
                throw new PRPException((System.Exception) e);
            }
            
            rs.Release();
            return value;
        }
        
        /// <exception cref="PRPException">if there's an error inside the jdbc driver</exception>
        private System.Boolean RemoveProperty(WorkUnit wu, System.String name) {
            // Deletes the named property row and returns the command's result.
            System.String sqlReq = JMessageFormat.Format(DELPROP_PATTERN, new System.Object[]{EscapeSqlString(name)});
            return wu.ExecuteCommand(sqlReq, null);
        }
        
        /* Execute a SQL update or insert used by DBManager */
        
        /// <exception cref="PRPException">if there's an error inside the jdbc driver</exception>
        public virtual System.Boolean DbUpdate(System.String value) {
            // Runs the given SQL as it is and commits; the ExecuteCommand result is not checked,
            // so true only means no exception was thrown, and the unit is released either way.
            WorkUnit wu = Pool.CheckOut(true);
            try {
                wu.ExecuteCommand(value, null);
                wu.Commit(null);
                return true;
            }
            finally {
                wu.Release();
            }
        }
        
        /// <exception cref="PRPException">if there's an error inside the jdbc driver</exception>
        internal virtual System.Boolean DbHasTable(WorkUnit wu, System.String tableName) {
            try {
                // A table counts as present when a SELECT on it succeeds; only DataStoreException
                // counts as absence, and other exceptions propagate.
                QueryResult rs = wu.ExecuteQuery("SELECT * FROM " + Support.ToString(tableName), null);
                rs.Release();
            }
            catch (DataStoreException e) {
                if (Logger.IsLoggable(Level.FINEST))
                    ThrowableSupport.printStackTraceToConsole(e);
                return false;
            }
            return true;
        }
        
        /// <summary>
        /// Hook called by InitializeDB with a checked-out write unit after the pool starts; it does
        /// nothing in this class.
        /// </summary>
        public virtual void  DropTables(WorkUnit wu) {
        }

        /// <exception cref="PRPException">if there's an error inside the jdbc driver</exception>
        public virtual System.Boolean DbHasTable(System.String tableName) {
            // Uses a read-only work unit from the pool, so it works only after InitializeDB has
            // started the pool.
            WorkUnit wu = Pool.CheckOut(false);
            System.Boolean hasTable = DbHasTable(wu, tableName);
            wu.Release();
            return hasTable;
        }
        
        public virtual System.String[] ListTableNames() {
            // Returns the array itself rather than a copy; it is null before InitializeTableNames.
            return TABLES;
        }
        /// <summary>
        /// Called by the constructor; clears TABLES.
        /// </summary>
        private void  _AP_Init() {
            {
                TABLES = null;
            }
        }
    }
}
