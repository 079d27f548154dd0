using System;
using System.Text.RegularExpressions;
using System.Xml;
using BrileRix.DataStore.Util;
using BrileRix.DOM;
using BrileRix.Framework.IO;
using BrileRix.Framework.Lang;
using BrileRix.Framework.Util;
using BrileRix.Logging;
using BrileRix.Util;
using BrileRix.Util.Text;
using BrileRix.Xmlaccess;
using BrileRix.Framework;
using Xml = BrileRix.Xmlaccess.Xml;

namespace BrileRix.DataStore.Store.DBMS
{
	using Common = BrileRix.DataStore.Util.Common;
	using Support = BrileRix.Framework.Support;
	/// <summary>
	/// The DBMSConfig class represents the DBMS specific configuration information.
	///
	/// <para>The storage mechanisms for Access Manager store instance data are
	/// defined by instances of this class and its subclasses. These classes are
	/// configured via instances of <seealso cref="ADOConfig"/> for ADO.NET based
	/// systems and <seealso cref="JDBCConfig"/> for JDBC based systems.</para>
	/// </summary>
	/// <seealso cref="ADOConfig"/>
	/// <seealso cref="JDBCConfig"/>
	public abstract class DBMSConfig : StoreConfig, DBMSChannelConfig, SQLConverter
	{
		/// <summary>
		/// The class name for the logger and text manager </summary>
		private static readonly string CLASS_NAME = "com.brilerix.datastore.store.dbms" + ".DBMSConfig";

		/// <summary>
		/// The class-level text manager </summary>
		private static readonly TextManager TxtMgr = Package.Errors;

		/// <summary>
		///the class-level logger </summary>
		private static Logger Logger = Logger.GetLogger(CLASS_NAME);

		/// <summary>
		/// The XML namespace of the configuration elements, the one the "ap" prefix of the
		/// element searches stands for </summary>
		private const string AMF_NS = BrileRix.Xmlaccess.Xml.Namespace.AP;

		/// <summary>
		/// dbms type value for the oracle database </summary>
		public const string DB_TYPE_ORACLE = "oracle";

		/// <summary>
		/// dbms type value for the ADO MS SQL Sever database </summary>
		public const string DB_TYPE_MSSQL = "sql-server";

		/// <summary>
		/// dbms type value for the HSQL database </summary>
		public const string DB_TYPE_HSQL = "hsql";

		/// <summary>
		/// dbms type value for the MySQL database </summary>
		public const string DB_TYPE_MYSQL = "mysql";

		/// <summary>
		/// dbms type value for the DB2 database </summary>
		public const string DB_TYPE_DB2 = "db2";

		/// <summary>
		/// dbms type value for the generic database </summary>
		public const string DB_TYPE_GENERIC = "generic";


		/// <summary>
		/// A "map" the stores the configuration information for the DBMS.
		/// It is in the form of a Hash table so data values might not
		/// be applicable for keys.
		/// </summary>
		private JHashMap _configValues;

		/// <summary>
		/// The Database information
		/// </summary>
		private DatabaseSettings _dbi;

		/// <summary>
		/// The log writer
		/// </summary>
		private JPrintWriter _log;

		/// <summary>
		/// The Configurator for this config instance.
		/// </summary>
		private Configurator _dbmsConfigurator;

		/// <summary>
		/// The StoreChannel for this config instance.
		/// </summary>
		private StoreChannel _dbmsChannel;

		/// <summary>
		/// Define a constant key for the database user name property
		/// </summary>
		public static string DB_INFO_USER = "user";

		/// <summary>
		/// Define a constant key for the database user password property
		/// </summary>
		public static string DB_INFO_PASSWORD = "password";

		/// <summary>
		/// Define a constant key for the database driver property
		/// </summary>
		public static string DB_INFO_DRIVER = "provider";

		/// <summary>
		/// Define a constant key for the database URL property
		/// </summary>
		public static string DB_INFO_URLCONNECTION = "connection";


		/// <summary>
		/// Return the Type of the Database.
		/// </summary>
		/// <returns> the dbms type value </returns>
		/// <seealso cref="DB_TYPE_ORACLE"/>
		/// <seealso cref="DB_TYPE_MSSQL"/>
		/// <seealso cref="DB_TYPE_HSQL"/>
		/// <seealso cref="DB_TYPE_MYSQL"/>
		/// <seealso cref="DB_TYPE_DB2"/>
		/// <seealso cref="DB_TYPE_GENERIC"/>
		public abstract string DatabaseType();

		/// <summary>
		/// Creates an instance of <seealso cref="DBMSConfig"/>.
		/// </summary>
		public DBMSConfig() : base()
		{
			// Fields must be created before the XML and settings constructors chain here and write
			// into _configValues.
			_AP_Init();
			// Node-read failures are printed to standard error until SetLogWriter replaces this
			// writer.
			_log = new JPrintWriter(JSystem.Err);
		}

		/// <summary>
		/// Creates an instance of <seealso cref="DBMSConfig"/> from an Xml node.
		/// </summary>
		public DBMSConfig(XmlNode n) : this()
		{
			// Each key is also the child element path read from the node; absent elements leave
			// the key unset, so getters return null.
			SetValueByNode(n, DB_INFO_USER);
			SetValueByNode(n, DB_INFO_PASSWORD);
			SetValueByNode(n, DB_INFO_DRIVER);
			SetValueByNode(n, DB_INFO_URLCONNECTION);
		}

		/// <summary>
		/// Creates an instance of <seealso cref="DBMSConfig"/> with the given settings.
		/// </summary>
		public DBMSConfig(string user, string password, string driver, string url) : this()
		{
			// Null arguments are stored as given, so these getters can return null.
			_configValues.Put(DB_INFO_USER, user);
			_configValues.Put(DB_INFO_PASSWORD, password);
			_configValues.Put(DB_INFO_DRIVER, driver);
			_configValues.Put(DB_INFO_URLCONNECTION, url);
		}

		/// <summary>
		/// Initializes the instance fields.
		/// </summary>
		private void _AP_Init()
		{
			_configValues = new JHashMap();
			_dbi = new DatabaseSettings();
			_dbmsConfigurator = null;
			_dbmsChannel = null;
		}

		/// <summary>
		/// Get new DBMS Configuration instance
		/// </summary>
		/// <returns> a new instance of this type </returns>
		public static DBMSConfig NewInstance(string user, string password, string driver, string url)
		{
			// The runtime picks the concrete subclass, so callers never choose between ADO and
			// JDBC.
			if (ObjectUtil.IsDotNet())
			{
				return (new ADOConfig(user, password, driver, url));
			}
			else
			{
				return (new JDBCConfig(user, password, driver, url));
			}
		}

		/// <summary>
		/// Get new DBMS Configuration instance from Xml node
		/// </summary>
		/// <returns> a new instance of this type </returns>
		public static DBMSConfig NewInstance(XmlNode node)
		{
			if (ObjectUtil.IsDotNet())
			{
				return new ADOConfig(node);
			}
			else
			{
				return new JDBCConfig(node);
			}
		}

		/// <summary>
		/// Get new DBMS Configuration instance
		/// </summary>
		/// <returns> a new instance of this type </returns>
		public static DBMSConfig NewInstance()
		{
			if (ObjectUtil.IsDotNet())
			{
				return (new ADOConfig());
			}
			else
			{
				return (new JDBCConfig());
			}
		}

		/// <summary>
		/// Checks whether this config instance has none of the username,
		/// driver and URL properties defined.
		/// </summary>
		/// <returns> true if none of the username, driver and URL properties is defined
		/// </returns>
		public virtual bool IsEmpty()
		{
			// The password is deliberately not considered, so a config holding only a password
			// still counts as empty.
			return (!Common.IsDefined(GetUserName()) && !Common.IsDefined(GetDriver()) && !Common.IsDefined(GetUrl()));
		}

		/// <summary>
		/// Compares two <seealso cref="DBMSConfig"/> objects based on the user name,
		/// URL and driver.
		/// </summary>
		public override bool Equals(object o)
		{

			if (!(o is DBMSConfig))
			{
				return (false);
			}

			DBMSConfig config = (DBMSConfig) o;

			// Equality ignores the password and database type, so two configs differing only in
			// those compare equal.
			return (Common.StringEquals(GetUserName(), config.GetUserName()) && Common.StringEquals(GetUrl(), config.GetUrl()) && Common.StringEquals(GetDriver(), config.GetDriver()));
		}

		/// <summary>
		/// Return a hash code based on the user name, URL and driver.
		/// </summary>
		public override int GetHashCode()
		{
			// Consistent with Equals: null fields hash as empty strings and the password is
			// excluded.
			return ((GetUserName() ?? "").GetHashCode() + (GetUrl() ?? "").GetHashCode() + (GetDriver() ?? "").GetHashCode());
		}

		/// <summary>
		/// Set the Logger to be used
		/// </summary>
		/// <param name="log"> theJPrintWriter to be used for logging </param>
		public virtual void SetLogWriter(JPrintWriter log)
		{
			_log = log;
		}

		/// <summary>
		/// Sets the a value from the node using the given key
		/// </summary>
		/// <param name="n"> the XmlNode containing the attribute to be retrieved </param>
		/// <param name="key"> the key string to be used to stoer and  retrieve the attribute
		///        value. </param>
		private void SetValueByNode(XmlNode n, string key)
		{
			try
			{
				// Missing values are skipped rather than stored as null; read errors are logged
				// and do not stop construction.
				string value = Xml.DOM.GetPathValue(n, AMF_NS, key);
				if (value != null)
				{
					_configValues.Put(key, value);
				}
			}
			catch (Exception e)
			{
				ThrowableSupport.printStackTraceToWriter(e, _log);
			}
		}

		/// <summary>
		/// Sets the a value from the node's attribute using the given key
		/// </summary>
		/// <param name="n"> the XmlNode containing the attribute to be retrieved </param>
		/// <param name="key"> the key string to be used to stoer and  retrieve the attribute
		///        value. </param>
		private void SetValueByAttr(XmlNode n, string key)
		{
			// Non-element nodes are ignored, and lookup errors are swallowed with nothing stored.
			if (n is XmlElement)
			{
				XmlElement config = (XmlElement) n;

				try
				{
					string value = Xml.DOM.GetAttr(config, AMF_NS, key);
					if (value != null)
					{
						_configValues.Put(key, value);
					}
				}
				catch (Exception)
				{
				}
			}
		}

		/// <summary>
		/// Gets the value stored in the config hash for the given key
		/// </summary>
		/// <param name="key"> the key used to store the value  </param>
		/// <returns> the stored value </returns>
		public virtual string GetValue(string key)
		{
			return ((string) _configValues.Get(key));
		}

		/// <summary>
		/// Sets the key/value pair in the config hash
		/// </summary>
		/// <param name="key"> the key to be used to store the value
		/// </param>
		/// <param name="value"> the value to be stored and retrieved via the key.
		/// </param>
		public virtual void SetValue(string key, string value)
		{
			_configValues.Put(key, value);
		}

		/// <summary>
		/// Retrieve the datbase user name
		/// </summary>
		/// <returns> The database user name </returns>
		public virtual string GetUserName()
		{
			return (GetValue(DB_INFO_USER));
		}

		/// <summary>
		/// Retrieve the datbase user password
		/// </summary>
		/// <returns> The database user password </returns>
		public virtual string GetPassword()
		{
			string passwd = GetValue(DB_INFO_PASSWORD);
			// Unlike the other getters, a missing password yields an empty string rather than
			// null.
			return (passwd == null? "" : passwd);
		}

		/// <summary>
		/// Retrieve the datbase driver string
		/// </summary>
		/// <returns> The database driver string </returns>
		public virtual string GetDriver()
		{
			return (GetValue(DB_INFO_DRIVER));
		}

		/// <summary>
		/// Retrieve the datbase url string
		/// </summary>
		/// <returns> The database url string </returns>
		public virtual string GetUrl()
		{
			return (GetValue(DB_INFO_URLCONNECTION));
		}

		/// <summary>
		/// Set the datbase url string
		/// </summary>
		/// <param name="url"> The database URL string </param>
		public virtual void SetUrl(string url)
		{
			SetValue(DB_INFO_URLCONNECTION, url);
		}

		/// <summary>
		/// Returns the channel configuration for this DBMS store configuration.
		/// </summary>
		/// <returns> The channel configuration for this DBMS store configuration. </returns>
		public override StoreChannelConfig GetChannelConfig()
		{
			// This object acts as its own channel config, which is what makes GetConfigurator take
			// the DBMS branch.
			return this;
		}

		/// <summary>
		/// Print a description of this object
		/// </summary>
		/// <returns> the description </returns>
		public override string ToString()
		{
			return ("DBMSConfig( " + Support.ToString(GetValue(DB_INFO_USER)) + ", " + Support.ToString(GetValue(DB_INFO_DRIVER)) + ", " + Support.ToString(GetValue(DB_INFO_URLCONNECTION)) + ")");
		}

		/// <summary>
		/// Get the database connection settings string
		/// </summary>
		/// <returns> The database connection settings string </returns>
		public virtual string GetConnectionSettings()
		{
			// Returns null when the database type has no entry or no ConnectionSettings element.
			return (_dbi.GetConnectionSettings(DatabaseType()));
		}

		/// <summary>
		/// Get the Supported database drivers for this instance
		/// </summary>
		/// <returns> A hash map of the supported database drivers </returns>
		public virtual IJMap GetSupportedDrivers()
		{
			return (_dbi.GetSupportedDrivers());
		}

		/// <summary>
		/// Get an Iterator over the compatibility queries for this instance
		/// </summary>
		/// <returns> An iterator over the compatibility queries </returns>
		public virtual IJIterator GetCompatibilityQueries(string dbType)
		{
			return (_dbi.GetCompatibilityQueries(dbType));
		}

		/// <summary>
		/// Convert generic SQL query to database specific SQL Query
		/// with a specific database type
		/// </summary>
		/// <param name="query"> The SQL string  </param>
		/// <param name="dbType"> The Database type </param>
		/// <returns> the query string </returns>
		public virtual string Convert(string query, string dbType)
		{
			// Every macro name defined for dbType is replaced wherever it appears, e.g. with a
			// mapping "text255" to "VARCHAR(255)", "c text255" becomes "c VARCHAR(255)".
			IJIterator e = _dbi.GetMacroTypes(dbType);

			while (e.HasNext())
			{
				string macro = (string) e.Next();

				// Only whole words are macros: "text" inside "text255" or "long" inside
				// "longitude" is left as it is.
				if (query.IndexOf(macro) != -1)
				{
					// If the resource gives a type no value attribute, the value read here may be
					// null; the macro is then removed.
					string val = _dbi.getType(dbType, macro).getType();
					query = Regex.Replace(query, @"\b" + Regex.Escape(macro) + @"\b", m => val);
				}
			}

			// For DB2, line breaks are turned into spaces so a multi-line query is sent as a
			// single line.
			if (dbType.Equals(DBMSConfig.DB_TYPE_DB2) && (query.IndexOf('\n') != - 1 || query.IndexOf('\r') != - 1))
			{
				query = query.Replace('\n',' ');
				query = query.Replace('\r',' ');
			}
			return query;
		}

		/// <summary>
		/// Get the date format of the current database
		/// </summary>
		/// <returns> Returns the date format </returns>
		public virtual string GetDateFormat()
		{
			// Throws a NullReferenceException if the current database defines no "timestamp" type.
			return (_dbi.getType(DatabaseType(),DatabaseSettings.SQL_DATE).GetFormat());
		}

		/// <summary>
		/// Get the date syntax of the current database
		/// </summary>
		/// <returns> Returns the date syntax </returns>
		public virtual string GetDateSyntax()
		{
			return (_dbi.getType(DatabaseType(),DatabaseSettings.SQL_DATE).GetSyntax());
		}

		/// <summary>
		/// Convert data type of current database 
		/// </summary>
		public virtual string ConvertDataType(string dataType)
		{
			string dbType = DatabaseType();
			// Same null hazard as the date methods when dataType is not mapped for this database.
			return (_dbi.getType(dbType,dataType).getType());
		}

		/// <summary>
		/// Convert generic SQL query to database specific SQL Query
		/// with this instance's database type
		/// <para>
		/// This method is sugar defined as
		/// <code>
		///     Convert( query, DatabaseType() );
		/// </code>
		/// </para>
		/// </summary>
		/// <param name="query"> The SQL string  </param>
		/// <returns> the query string </returns>
		public virtual string Convert(string query)
		{
			return (Convert(query, DatabaseType()));
		}

		/// <summary>
		/// Open a store channel instance </summary>
		/// <returns> the newly setup and intialized store channel </returns>
		public virtual StoreChannel OpenStoreChannel()
		{
			// The channel is created once and cached; later calls return the same channel until
			// CloseStoreChannel runs.
			if (_dbmsChannel == null)
			{
				// Setup, initialize, then start must run in this order; if one throws, nothing is
				// cached and the next call starts over.
				_dbmsConfigurator = GetConfigurator();
				_dbmsConfigurator.SetupDatastore();
				_dbmsConfigurator.InitializeDatastore();
				_dbmsChannel = _dbmsConfigurator.StartDatastore();
			}
			return _dbmsChannel;
		}

		/// <summary>
		/// Close the current storage channel
		/// </summary>
		public virtual void CloseStoreChannel()
		{
			// Release happens before stop; clearing both fields lets a later OpenStoreChannel
			// build a fresh configurator and channel.
			if (_dbmsConfigurator != null)
			{
				_dbmsConfigurator.ReleaseDatastore();
				_dbmsConfigurator.StopDatastore();
				_dbmsConfigurator = null;
				_dbmsChannel = null;
			}
		}

		/// <summary>
		/// Get the database info object
		/// </summary>
		/// <returns> the database info object </returns>
		public virtual DatabaseSettings GetDatabaseSettings()
		{
			return (_dbi);
		}

		/// <summary>
		/// Holds the database settings read from the database information resource
		/// </summary>
		public class DatabaseSettings
		{
			/// <summary>
			/// Constant defining a the create table statement
			/// </summary>
			public const string DDL_CREATE_TABLE = "ddl-create-table";

			/// <summary>
			/// Constant defining a the null statement
			/// </summary>
			public const string DDL_NULL = "ddl-null";

			/// <summary>
			/// Constant defining a the not null statement
			/// </summary>
			public const string DDL_NOT_NULL = "ddl-not-null";

			/// <summary>
			/// Constant defining a the long statement
			/// </summary>
			public const string SQL_LONG = "long";

			/// <summary>
			/// Constant defining a the timestamp statement
			/// </summary>
			public const string SQL_DATE = "timestamp";

			/// <summary>
			/// Constant defining a the text statement
			/// </summary>
			public const string SQL_TEXT = "text";

			/// <summary>
			/// Constant defining a the text255 statement
			/// </summary>
			public const string SQL_TEXT255 = "text255";

			/// <summary>
			/// Constant defining a the text512 statement
			/// </summary>
			public const string SQL_TEXT512 = "text512";

			/// <summary>
			/// Constant defining a the text2k statement
			/// </summary>
			public const string SQL_TEXT2K = "text2k";

			/// <summary>
			/// Constant defining the null sql statement
			/// </summary>
			public const string SQL_NULL = "null";

			/// <summary>
			/// Key used to look up the integer type mapping.
			/// </summary>
			public const string SQL_INT = "int";

			/// <summary>
			/// Constants representing the tag names for the database information XML
			/// </summary>
			private const string DBI_DATABASE_TAG = "Database";
			/// <summary>
			/// Element and attribute names must match the bundled database information resource
			/// exactly.
			/// </summary>
			private const string DBI_DATATYPES_TAG = "DataTypes";
			private const string DBI_TYPE_TAG = "Type";
			private const string DBI_NAME_ATTR = "name";
			private const string DBI_VALUE_ATTR = "value";
			private const string DBI_COMPTESTS_TAG = "CompatibilityTests";
			private const string DBI_QUERY_TAG = "Query";
			private const string DBI_EXEC_TAG = "Exec";
			private const string DBI_RESULT_TAG = "Result";
			private const string DBI_ERROR_TAG = "Error";
			private const string DBI_PHASE_ATTR = "phase";
			private const string DBI_DISPLAYNAME_ATTR = "displayName";
			private const string DBI_JDBCDRIVER_TAG = "JDBCDriver";
			private const string DBI_ADODRIVER_TAG = "ADODriver";
			private const string DBI_PROVIDER_ATTR = "provider";
			private const string DBI_CONNECTION_ATTR = "connection";
			private const string DBI_CONNECTION_SETTINGS = "ConnectionSettings";

			/// <summary>
			/// Constants representing the tag names for syntax,format
			/// </summary>
			private const string DBI_SYNTAX_ATTR = "syntax";
			private const string DBI_FORMAT_ATTR = "format";


			/// <summary>
			/// One compatibility check read from the resource: the SQL to execute, the expected
			/// result, the error text, and the phase it belongs to.
			/// </summary>
			public class TestQuery
			{
				/// <summary>
				/// Phase values that a Query element's phase attribute is expected to hold.
				/// </summary>
				public static string DBI_PHASE_INIT = "init";
				public static string DBI_PHASE_PROCESS = "process";
				public static string DBI_PHASE_CLEANUP = "cleanup";

				private string _query;
				private string _result;
				private string _error;
				private string _phase;

				public TestQuery(string query, string result, string error, string phase)
				{
					_query = query;
					_result = result;
					_error = error;
					_phase = phase;
				}

				/// <summary>
				/// Returns the query to be executed
				/// </summary>
				public virtual string GetQuery()
				{
					return (_query);
				}

				/// <summary>
				/// Returns the expected result
				/// </summary>
				public virtual string GetResult()
				{
					return (_result);
				}

				/// <summary>
				/// Returns the error text
				/// </summary>
				public virtual string GetError()
				{
					return (_error);
				}

				/// <summary>
				/// Returns the phase of the test
				/// </summary>
				public virtual string GetPhase()
				{
					return (_phase);
				}
			}


			/// <summary>
			/// Holds a single type attribute
			/// </summary>
			public class DBType
			{
				private string _type;
				private string _format;
				private string _syntax;

				internal DBType(string type, string format, string syntax)
				{
					_type = type;
					_format = format;
					_syntax = syntax;
				}

				public virtual string getType()
				{
					return (_type);
				}
				public virtual string GetFormat()
				{
					return (_format);
				}
				public virtual string GetSyntax()
				{
					return (_syntax);
				}
			}

			private Logger SLogger;
			private void _AP_Init()
			{
				// Separate logger because this nested class cannot use the outer class's private
				// instance state.
				SLogger = Logger.GetLogger("com.brilerix.datastore.store.dbms");
				_topNode = null;
				// Caches are filled lazily per database type on first lookup.
				_macroConversionHash = new JHashMap();
				_compatibilityTests = new JHashMap();
			}

			/// <summary>
			/// Stores the top node of the database info config instance </summary>
			private XmlNode _topNode;

			/// <summary>
			/// Stores the Macro conversion hash
			/// </summary>
			private JHashMap _macroConversionHash;

			/// <summary>
			/// Stores the test queries hash
			/// </summary>
			private JHashMap _compatibilityTests;

			/// <summary>
			/// Stores the list of supported database drivers
			/// </summary>
			private JHashMap _supportedDrivers;

			/// <summary>
			/// Stores the database nodes of the supported databases by type
			/// </summary>
			private JHashMap _supportedDBs;


			/// <summary>
			/// Class Constructor
			/// </summary>
			public DatabaseSettings()
			{
				_AP_Init();
				// The resource is loaded and parsed each time a DBMSConfig is constructed.
				DocumentInstance instance = Common.GetDatabaseResource(Common.DATABASE_INFO, GetType());
				_topNode = Xml.DOM.SearchChild(instance.GetDOM().DocumentElement, AMF_NS, "DatabaseInfo");
				// Without the top node, _supportedDBs stays null and every later lookup by type
				// throws a NullReferenceException.
				if (_topNode == null)
				{
					SLogger.Severe("Could not find the DatabaseInfo configuration node");
				}
				else
				{
					_supportedDBs = new JHashMap();
					NodeIterator iter = Xml.DOM.GetNodeIterator(_topNode, _srch(DBI_DATABASE_TAG));
					XmlNode n = null;
					// Databases are keyed by their name attribute; if two share a name, the later
					// node replaces the earlier one.
					while ((n = iter.NextNode()) != null)
					{
						string name = Xml.DOM.GetAttr((XmlElement) n, null, DBI_NAME_ATTR);
						_supportedDBs.Put(name, n);
					}
				}
			}

			/// <summary>
			/// Build the conversion hash for a given database type
			/// </summary>
			private JHashMap BuildConversionHash(string dbType)
			{
				JHashMap types = new JHashMap();
				XmlNode node = SelectDB(dbType);
				if (node != null)
				{
					XmlNode typesNode = Xml.DOM.GetChild(node, AMF_NS, DBI_DATATYPES_TAG);
					if (typesNode != null)
					{
						NodeIterator iter = Xml.DOM.GetNodeIterator(typesNode, _srch(DBI_TYPE_TAG));
						XmlNode n = null;
						while ((n = iter.NextNode()) != null)
						{
							XmlElement l = (XmlElement) n;
							string name = Xml.DOM.GetAttr(l, null, DBI_NAME_ATTR);
							string value = Xml.DOM.GetAttr(l, null, DBI_VALUE_ATTR);
							// GetAttribute returns an empty string, not null, when syntax or
							// format is absent.
							string syntax = l.GetAttribute(DBI_SYNTAX_ATTR);
							string format = l.GetAttribute(DBI_FORMAT_ATTR);
							types.Put(name, new DBType(value, format, syntax));
						}
					}
				}
				// An empty map is cached even for an unknown type, so the lookup is not repeated
				// and the recursion in getType ends.
				_macroConversionHash.Put(dbType, types);
				return (types);
			}

			/// <summary>
			/// Return a value associated with the given key and database.
			/// </summary>
			public virtual DBType getType(string dbType, string type)
			{
				JHashMap match = (JHashMap) _macroConversionHash.Get(dbType);
				if (match == null)
				{
					BuildConversionHash(dbType);
					// Recursion depth is at most one, since BuildConversionHash always caches a
					// map for dbType.
					return (getType(dbType, type));
				}
				else
				{
					// Null when the type is not mapped for this database.
					return ((DBType)match.Get(type));
				}
			}

			/// <summary>
			/// Extract all the supported tyeps associated with a database
			/// </summary>
			public virtual IJIterator GetMacroTypes(string dbType)
			{
				JHashMap match = (JHashMap) _macroConversionHash.Get(dbType);
				if (match == null)
				{
					BuildConversionHash(dbType);
					return (GetMacroTypes(dbType));
				}
				else
				{
					return (match.KeySet().Iterator());
				}
			}

			/// <summary>
			/// Retrieve the connection settings string from the
			/// database information
			/// </summary>
			public virtual string GetConnectionSettings(string dbType)
			{
				string value = null;
				XmlNode node = SelectDB(dbType);
				if (node != null)
				{
					value = Xml.DOM.GetPathValue(node, AMF_NS, DBI_CONNECTION_SETTINGS);
				}
				return (value);
			}

			/// <summary>
			/// Searches inside the database info for a specific
			/// Database tage. This method might be overkill
			/// since it could be better to only have supported
			/// databases in the list.
			/// </summary>
			private XmlNode SelectDB(string dbType)
			{
				return ((XmlNode) _supportedDBs.Get(dbType));
			}

			/// <summary>
			/// Make an XPath request expression
			/// from the tag
			/// </summary>
			private string _srch(string tag)
			{
				// The "ap" prefix is assumed to be bound to the configuration namespace by the
				// node iterator.
				return (".//ap:" + Support.ToString(tag));
			}

			/// <summary>
			/// Get the compatibility queries for a database.
			/// </summary>
			/// <returns> A JIterator with TestQuery instances </returns>
			public virtual IJIterator GetCompatibilityQueries(string dbType)
			{
				IJList l = (IJList) _compatibilityTests.Get(dbType);
				if (l == null)
				{
					// The list is cached before it is filled, so an unknown type yields an empty
					// iterator on this and every later call.
					l = new JArrayList();
					_compatibilityTests.Put(dbType, l);
					XmlNode n = SelectDB(dbType);
					if (n != null)
					{
						XmlNode tests = Xml.DOM.GetChild(n, AMF_NS, DBI_COMPTESTS_TAG);
						if (tests != null)
						{
							NodeIterator iter = Xml.DOM.GetNodeIterator(tests, _srch(DBI_QUERY_TAG));
							XmlNode q = null;
							while ((q = iter.NextNode()) != null)
							{
								string query = Xml.DOM.GetPathValue(q, AMF_NS, DBI_EXEC_TAG);
								string result = Xml.DOM.GetPathValue(q, AMF_NS, DBI_RESULT_TAG);
								string error = Xml.DOM.GetPathValue(q, AMF_NS, DBI_ERROR_TAG);
								string phase = Xml.DOM.GetAttr((XmlElement) q, null, DBI_PHASE_ATTR);
								l.Add(new TestQuery(query, result, error, phase));
							}
						}
					}
				}
				return (l.Iterator());
			}

			/// <summary>
			/// Get the databse type
			/// </summary>
			public virtual IJIterator GetDatabaseTypes()
			{
				return (_supportedDBs.KeySet().Iterator());
			}

			/// <summary>
			/// Get a hashmap with the supported database drivers in the plugin
			/// </summary>
			public virtual IJMap GetSupportedDrivers()
			{
				if (_supportedDrivers == null)
				{
					_supportedDrivers = new JHashMap();

					string tagName = DBI_JDBCDRIVER_TAG;
					// Drivers are read from ADODriver elements on .NET and from JDBCDriver
					// elements otherwise.
					if (ObjectUtil.IsDotNet())
					{
						tagName = DBI_ADODRIVER_TAG;
					}
					// Searches the whole document, so drivers from every database are merged; a
					// provider listed twice keeps its last connection.
					NodeIterator iter = Xml.DOM.GetNodeIterator(_topNode, _srch(tagName));
					XmlNode n = null;
					while ((n = iter.NextNode()) != null)
					{
						string provider = Xml.DOM.GetAttr((XmlElement) n, null, DBI_PROVIDER_ATTR);
						string connection = Xml.DOM.GetAttr((XmlElement) n, null, DBI_CONNECTION_ATTR);
						_supportedDrivers.Put(provider, connection);
					}
				}
				return (_supportedDrivers);
			}

			/// <summary>
			/// get the display name for a database
			/// </summary>
			public virtual string GetDisplayName(string dbType)
			{
				XmlNode n = (XmlNode) _supportedDBs.Get(dbType);
				if (n != null)
				{
					return (Xml.DOM.GetAttr((XmlElement) n, null, DBI_DISPLAYNAME_ATTR));
				}
				// Falls back to the type key itself when the database is unknown.
				return (dbType);
			}

			/// <summary>
			/// Get a list of supported database drivers for a database type
			/// </summary>
			public virtual JArrayList GetSupportedDrivers(string dbType)
			{
				JArrayList driverList = new JArrayList();
				XmlNode n = (XmlNode) _supportedDBs.Get(dbType);
				if (n != null)
				{
					string tagName = DBI_JDBCDRIVER_TAG;
					if (ObjectUtil.IsDotNet())
					{
						tagName = DBI_ADODRIVER_TAG;
					}
					NodeIterator iter = Xml.DOM.GetNodeIterator(n, _srch(tagName));
					XmlNode drivNode = null;
					while ((drivNode = iter.NextNode()) != null)
					{
						driverList.Add(Xml.DOM.GetAttr((XmlElement) drivNode, null, DBI_PROVIDER_ATTR));
					}
				}
				return (driverList);
			}
		}
	}
}
