using System;
using System.Xml;
using BrileRix.Framework.Util;
using BrileRix.Logging;
using BrileRix.Util.Text;
using BrileRix.Framework.Lang;
using BrileRix.Framework;
using BrileRix.DataStore.Data;
using BrileRix.DataStore.Util;
using BrileRix.DataStore.Broker.Query;
using BrileRix.DOM;
using BrileRix.Xmlaccess.Xml;
using StringBuilder = BrileRix.System_Mappings.StringBuilder;

namespace BrileRix.DataStore.Store.DBMS
{
	using Common = BrileRix.DataStore.Util.Common;
	using Support = BrileRix.Framework.Support;
	using QueryResult = BrileRix.DataStore.Broker.Query.QueryResult;
	public class SchemaManager
	{
		internal const System.String TABLE_ELEMENT="table";
		internal const System.String FIELD_ELEMENT="column";
		internal const System.String VERSIONS_ELEMENT="versions";
		internal const System.String VERSION_ELEMENT="version";
		internal const System.String INDEX_ELEMENT="index";
		internal const System.String TYPE_ATTR="type";
		internal const System.String NULLABLE_ATTR="nullable";
		internal const System.String NUMBER_ATTR="number";
		internal const System.String VERSION_ATTR="version";
		internal const System.String NAME_ATTR="name";
		internal const System.String DOMAIN_ATTR="domain";
		internal const System.String UNIQUE_ATTR="unique";
		internal const System.String COLUMN_ATTR="column";
		internal const System.String KEY_ATTR="key";
		internal const System.String KEY_ATTR_VALUE_OID="oid";
		internal const System.String KEY_ATTR_VALUE_REF="ref";
		private static readonly System.String CLASS_NAME="com.brilerix.datastore.store.dbms" + ".SchemaManager";
		private static readonly TextManager TxtMgr=Package.Errors;
		private static Logger Logger=Logger.GetLogger(CLASS_NAME);
		public const int DDL_CREATE=1;
		public const int DDL_ALTER=2;
		public const int DDL_DROP=3;

		/// <summary>*
		///In those files DBXF uses elements, which have qname starting with 'ap:' prefix.
		///
		///For instance, we need to produce tags like './/ap:table' while searching for the table
		///definitions in the configuration file.
		///Since there's no standard Xpath support, we have to (ab)use the simplest expressions: examine
		///children of .// context element.
		//// </summary>
		private System.String BuildSearchTag(System.String tag)
		{
			//'ap' prefix is not used in the configuration file. Data Sync registers the default URI for the 'ap'
			//prefix. Since XML specification doesn't give an option to use prefixes not defined in the
			//document, we hardcode the code for the prefix here.
			return StringBuilder.append(StringBuilder.append(StringBuilder.append(new System.Text.StringBuilder(".//"), "ap"), ":"), tag).ToString();
		}

		/// <summary> *
		///Returns a flag to indicate if a table being examined belongs to the schema used by
		///the data store.
		///Tables created by database administrator can be present in the database along with
		///the tables required by DBMS data store. The software controls the schema defined
		///by the upgrade file. So, it should only examine tables in the upgrade descriptor.
		//// </summary>
		private bool IsKnownTable(System.String name, DatabaseSchema schema)
		{
			name = name.ToLower();
			for (int i = 0; i < schema.Size(); i++)
			{
				System.String tableName = schema.GetTableNameLowerCase(i);
				if (tableName != null)
				{
					// Descriptor names with the "dradania_" prefix match by suffix. The descriptor
					// table "dradania_users" accepts a database table named "users" as well as
					// "dradania_users". All other names must match exactly, ignoring case.
					if (tableName.StartsWith("dradania_"))
					{
						if (tableName.EndsWith(name))
						{
							return true;
						}
					}
					else if (tableName.Equals((System.Object)name))
					{
						return true;
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Builds a database schema for the list of tables returned from the JDBC metadata query.</summary>
		/// <returns>The current database schema</returns>
		/// <param name="dMeta">A wrapper around vendor-specific JDBC database metadata information</param>
		/// <param name="schema">The target schema defined in XML data sync descriptor. </param>
		public virtual DatabaseSchema ReadDatabaseSchema(StoreMetaData dMeta, DatabaseSchema schema)
		{
			Table curTable;
			Column column;
			DatabaseSchema curSchema = new DatabaseSchema();
			try
			{
				QueryResult tables = dMeta.GetTables();
				while (tables.Next())
				{
					System.String name = tables.GetString("TABLE_NAME");
					// Description of the tables. When asked about schemas, some DBMS return tables from all schemas
					// even if the parameter specifies an actual schema. Sybase on Solaris seems to exhibit such behavior.
					// As a result of that, the data store doesn't find a table, which the file system user needs to use.
					// While processing the data, the data store creates the new table in the specified user schema.
					// Next iteration of data processing won't find this table in the schema and will try to create it again,
					// which will fail.
					//
					// In addition, this schema manager understands the notion of data stores, which mix tables with Data Sync
					// internal state with tables created in DBMS data store schema by software. Tables created by a user
					// such as database administrator must not be subject to database environment analysis.

					if (!IsKnownTable(name, schema))
					{
						continue;
					}
					curTable = new Table(name);
					curSchema.Add(curTable);
					System.String catalog = tables.GetString("TABLE_CATALOG");
					System.String tschema = tables.GetString("TABLE_SCHEMA");
					System.String tname = tables.GetString("TABLE_NAME");
					// Columns are looked up with the catalog, schema and name from the same row,
					// so each table is read from the schema the DBMS reported it in.
					QueryResult columns = dMeta.GetColumns(catalog, tschema, tname);
					while (columns.Next())
					{
						System.String colName = columns.GetString("COLUMN_NAME");
						System.String dataTypeString = columns.GetString("DATA_TYPE");
						System.String sizeString = columns.GetString("COLUMN_SIZE");
						System.String nullableString = columns.GetString("NULLABLE");
						int dataType;
						int size;
						int nullable;
						try
						{
							dataType = JInteger.ParseInt(dataTypeString);
							if (sizeString != null)
							{
								size = JInteger.ParseInt(sizeString);
							}
							else
							{
								// A null COLUMN_SIZE is stored as 0, and DumpSchema prints no size
								// for it.
								size = 0;
							}
							nullable = JInteger.ParseInt(nullableString);
						}
						catch (System.Exception cliExc)
						{
							// One unparsable column value abandons the whole read. The tables read
							// so far are returned with the exception set.
							curSchema.SetException(cliExc);
							return curSchema;
						}
						// JDBC reports 1 for a nullable column. Both 0 (no nulls) and 2 (unknown)
						// give a non-nullable column.
						column = new Column(colName, dataType, size, nullable == 1);
						curTable.Add(column);
					}
				}
				if (tables != null) tables.Release();
			}
			catch (System.Exception exc)
			{
				// Any failure, including one from GetTables, is recorded on the schema instead of
				// thrown.
				curSchema.SetException(exc);
			}
			return curSchema;
		}

		/// <summary>*Builds a database schema for the schema modification definition file.
		///@return the database schema
		///@param n the XML node with the schema upgrade information
		///@param converter the type converter to use when analyzing native types
		///@param versionName the nominal version of the database to build. If null is
		///specified, no version check will be performed, and the full schema specified in
		///the upgrade file will be built (table "version" attributes will be respected,
		///but version attribute values will be ignored.
		//// </summary>
		public virtual DatabaseSchema BuildUpgradeSchema(XmlNode n, SQLConverter converter, System.String versionName)
		{
			Table curTable;
			Column column;
			System.String globalVersionName = null;
			// -1 means no version selected, so every table and column is kept whatever its version
			// attribute. A version declared with number -1 therefore cannot be selected and is
			// reported below as undefined.
			int versionNumberValue = - 1;
			DatabaseSchema schema = new DatabaseSchema();

			//First, find any version numbers that indicate the version to be built
			//===========================================
			System.String search = BuildSearchTag(VERSIONS_ELEMENT);
			NodeIterator next = Xmlaccess.Xml.DOM.GetNodeIterator(n, search);
			XmlNode node = next.NextNode();
			XmlNode child;
			System.String versionNumber;
			// A missing versions element throws even when no version is requested.
			if (node != null)
			{
				search = BuildSearchTag(VERSION_ELEMENT);
				// Version elements are searched from the root node n, not from the versions
				// element found above. Each one is recorded in document order, and
				// Get_versionNumber treats the last one as the newest.
				next = Xmlaccess.Xml.DOM.GetNodeIterator(n, search);
				while ((node = next.NextNode()) != null)
				{
					XmlElement version = (XmlElement) node;
					versionNumber = version.GetAttribute(NUMBER_ATTR);
					globalVersionName = version.GetAttribute(NAME_ATTR);
					// Names match exactly, case included. When several versions share the
					// requested name, the last one's number wins.
					if (versionName != null && globalVersionName.Equals((System.Object)versionName))
					{
						try
						{
							versionNumberValue = JInteger.ParseInt(versionNumber);
						}
						catch (System.FormatException nfExc)
						{
							// A version number that fails to parse is returned on the schema, not
							// thrown. Callers check for it with HasError.
							schema.SetException(nfExc);
							return schema;
						}
					}
					schema.AddVersion(versionNumber, globalVersionName);
				}
			}
			else
			{
				throw new System.InvalidOperationException("A schema upgrade document needs to declare a <versions> element. The <versions> element was not found:\n" + Support.ToString((new DocumentPrettyPrinter(n)).ToString()));
			}
			//Now the requested version must be defined
			//===========================================
			if (versionName != null && (versionNumberValue == - 1))
			{
				throw new System.InvalidOperationException("The version specified ('" + Support.ToString(versionName) + "') is not defined in the schema upgrade file.\n" + Support.ToString((new DocumentPrettyPrinter(n)).ToString()));
			}
			System.String sSearch = BuildSearchTag(TABLE_ELEMENT);
			NodeIterator tables = Xmlaccess.Xml.DOM.GetNodeIterator(n, sSearch);
			//Tables with a version higher than the requested one are skipped.
			while ((node = tables.NextNode()) != null)
			{
				XmlElement table = (XmlElement) node;
				System.String versionValue = table.GetAttribute(VERSION_ATTR);
				// Tables without a version attribute are always kept. The check is numeric: with
				// requested number 2, a table at version 3 is skipped and a table at version 2 is
				// kept.
				if ((versionNumberValue != - 1) && !Undefined(versionValue))
				{
					try
					{
						int tableVersionValue = JInteger.ParseInt(versionValue);
						if (tableVersionValue > versionNumberValue)
							continue;
					}
					catch (System.FormatException nfExc)
					{
						schema.SetException(nfExc);
						return schema;
					}
				}
				System.String tableName = table.GetAttribute(NAME_ATTR);
				System.String tableDomain = table.GetAttribute(DOMAIN_ATTR);
				curTable = new Table(tableName, tableDomain);
				if (!Undefined(versionValue))
					curTable.SetVersion(versionValue);
				schema.Add(curTable);
				System.String colSearch = BuildSearchTag(FIELD_ELEMENT);
				NodeIterator cols = Xmlaccess.Xml.DOM.GetNodeIterator(node, colSearch);
				JArrayList newerColumns = new JArrayList();
				//first find columns
				while ((child = cols.NextNode()) != null)
				{
					XmlElement col = (XmlElement) child;
					System.String colVersion = col.GetAttribute(VERSION_ATTR);
					// A column without its own version takes the table's version, so it is kept
					// whenever its table is. A version-3 column of an unversioned table is dropped
					// when version 2 is requested.
					if (Undefined(colVersion))
					{
						//The schema descriptor doesn't impose version requirements for columns
						//use the table version assigned for it
						colVersion = versionValue;
					}
					if ((versionNumberValue != - 1) && !Undefined(colVersion))
					{
						try
						{
							int colVersionValue = JInteger.ParseInt(colVersion);
							if (colVersionValue > versionNumberValue)
							{
								newerColumns.Add(col.GetAttribute(NAME_ATTR).ToLower());
								continue;
							}
						}
						catch (System.FormatException nfExc)
						{
							schema.SetException(nfExc);
							return schema;
						}
					}
					System.String colName = col.GetAttribute(NAME_ATTR);
					System.String rawColType = col.GetAttribute(TYPE_ATTR);
					System.String keyType = col.GetAttribute(KEY_ATTR);
					System.String sqlType = converter.Convert(rawColType);
					System.String nullValue = col.GetAttribute(NULLABLE_ATTR);
					bool nullable = true;
					// A missing or empty nullable attribute means nullable.
					if (nullValue != null && (!nullValue.Equals((System.Object) "")))
					{
						nullable = JBoolean.ValueOf(nullValue).BooleanValue();
					}
					column = new Column(colName, rawColType, sqlType, nullable, keyType);
					column.SetVersion(colVersion);
					curTable.Add(column);
				}
				System.String indSearch = BuildSearchTag(INDEX_ELEMENT);
				// Indexes are read after all columns of the table, so an index element may come
				// before its column in the file. Indexes newer than the requested version are
				// skipped like columns, and so are indexes on a column newer than the requested
				// version. AddIndex throws InvalidOperationException if the named column is not in
				// the table.
				cols = Xmlaccess.Xml.DOM.GetNodeIterator(node, indSearch);
				//find indexes
				while ((child = cols.NextNode()) != null)
				{
					XmlElement ind = (XmlElement) child;
					System.String indVersion = ind.GetAttribute(VERSION_ATTR);
					if (Undefined(indVersion))
					{
						//The schema descriptor doesn't impose version requirements for indexes
						//use the table version assigned for it
						indVersion = versionValue;
					}
					try
					{
						if ((versionNumberValue != - 1) && !Undefined(indVersion) && JInteger.ParseInt(indVersion) > versionNumberValue)
							continue;
					}
					catch (System.FormatException nfExc)
					{
						schema.SetException(nfExc);
						return schema;
					}
					System.String indName = ind.GetAttribute(NAME_ATTR);
					System.String columnName = ind.GetAttribute(COLUMN_ATTR);
					if (newerColumns.Contains(columnName.ToLower()))
						continue;
					System.String indIsUnique = ind.GetAttribute(UNIQUE_ATTR);
					bool indIsUniqueValue = false;
					// unique defaults to false when absent or empty.
					if (!Undefined(indIsUnique))
					{
						indIsUniqueValue = JBoolean.ValueOf(indIsUnique).BooleanValue();
					}
					Index index = new Index(indName, columnName, indIsUniqueValue);
					index.SetVersion(indVersion);
					curTable.AddIndex(index);
				}
			}
			return schema;
		}

		public virtual SchemaStatus Load(XmlNode schemaUpgrade, SQLConverter converter)
		{
			SchemaStatus status = new SchemaStatus(converter);
			DatabaseSchema curSchema = new DatabaseSchema();
			// No database is consulted, and the null version keeps every table and column. Analyze
			// therefore queues the full descriptor for creation with status 1.
			DatabaseSchema newSchema = BuildUpgradeSchema(schemaUpgrade, converter, null);
			if (HasError(newSchema, status))
				return status;
			//There are no such tables in the database
			Analyze(curSchema, newSchema, status);
			return status;
		}

		public virtual SchemaStatus Load(XmlNode schemaUpgrade, SQLConverter converter, System.String version)
		{
			return LoadVersion(schemaUpgrade, null, converter, null, version);
		}

		public virtual SchemaStatus Load(XmlNode schemaUpgrade, StoreChannel channel, SQLConverter converter, System.String version)
		{
			return LoadVersion(schemaUpgrade, channel, converter, null, version);
		}

		public virtual SchemaStatus Load(XmlNode schemaUpgrade, SQLConverter converter, System.String fromVersion, System.String toVersion)
		{
			return LoadVersion(schemaUpgrade, null, converter, fromVersion, toVersion);
		}

		public virtual SchemaStatus Load(XmlNode schemaUpgrade, StoreChannel channel, SQLConverter converter, System.String fromVersion, System.String toVersion)
		{
			return LoadVersion(schemaUpgrade, channel, converter, fromVersion, toVersion);
		}

		/// <summary>
		/// Analyzes database state by figuring which tables need to be upgraded to the version specified
		/// as a method argument.
		/// 
		/// Schema upgrade descriptor may include many different versions of the schema. Upon upgrade start
		/// scenario, only a single version needs to be analyzed.
		/// 
		/// fromVersion specifies the version of the schema already implemented in the database. For instance,
		/// if user system upgrades from simpler to more advanced version, there is already a subset of
		/// required tables in the database. The subset of already created tables don't need to be analyzed by
		/// the system.
		/// 
		/// toVersion is the version which needs to be analyzed. Upon upgrade start this version would
		/// typically be the newest version of the Network Partner File System available.</summary>
		/// <param name="fromVersion">a hint specifying the database version the database is currently at.</param>
		/// <param name="toVersion">the version of the tables setup the analyzer has to consider. All tables beloning to
		/// the version prior to toVersion and the tables of the version toVersion needs to be considered.</param>
		private SchemaStatus LoadVersion(XmlNode schemaUpgrade, StoreChannel channel, SQLConverter converter, System.String fromVersion, System.String toVersion)
		{
			SchemaStatus status = new SchemaStatus(channel, converter);
			DatabaseSchema curSchema;
			DatabaseSchema newSchema;
			// With a fromVersion, the current schema is the descriptor itself at that version, not
			// the live database. Example: with versions 1 and 2, tables declared at version 2 are
			// queued for creation, and version-2 columns of version-1 tables are queued for ALTER.
			if (fromVersion != null)
			{
				curSchema = BuildUpgradeSchema(schemaUpgrade, converter, fromVersion);
				if (HasError(curSchema, status))
					return status;
			}
			else
			{
				// Without a fromVersion nothing is assumed present, so every table up to toVersion
				// is queued for creation.
				curSchema = new DatabaseSchema();
			}
			newSchema = BuildUpgradeSchema(schemaUpgrade, converter, toVersion);
			if (HasError(newSchema, status))
				return status;
			Analyze(curSchema, newSchema, status);
			return status;
		}

		public virtual SchemaStatus Load(XmlNode schemaUpgrade, StoreChannel channel, SQLConverter converter)
		{
			SchemaStatus status = new SchemaStatus(channel, converter);
			DatabaseSchema newSchema = BuildUpgradeSchema(schemaUpgrade, converter, null);
			if (HasError(newSchema, status))
				return status;
			StoreChannelUnit unit;
			StoreMetaData dMeta;
			DatabaseSchema curSchema;
			unit = channel.CheckOut(false);
			dMeta = unit.GetMetaData();
			// Only tables named in the descriptor are read from the database. Any other tables
			// present are ignored.
			curSchema = ReadDatabaseSchema(dMeta, newSchema);
			// ReadDatabaseSchema reports failures through SetException rather than throwing, so
			// the unit is released even after a failed read.
			unit.Release();
			if (HasError(curSchema, status))
				return status;
			Analyze(curSchema, newSchema, status);
			return status;
		}

		private bool HasError(DatabaseSchema schema, SchemaStatus status)
		{
			if (schema.HasError())
			{
				status.Log("Got on exception while processing the schema: " + Support.ToString(schema.GetException().Message));
				status.Log(schema.GetException());
				// -1 is the error status. The exception text and the exception itself go to the
				// status log.
				status.SetStatus(-1);
				return true;
			}
			return false;
		}

		/// <summary> Compares the database schema and the schema defined in the XML data sync
		/// definition.</summary>
		private void Analyze(DatabaseSchema curSchema, DatabaseSchema newSchema, SchemaStatus status)
		{
			int i;
			status.SetSchemas(curSchema, newSchema);
			if (curSchema.Size() == 0)
			{
				//the database is empty. There're no Data Sync tables yet.
				status.SetStatus(1);
				for (i = 0; i < newSchema.Size(); i++)
				{
					status.Log("Found new table to create: " + Support.ToString(newSchema.GetTableName(i)));
					status.AddTablesToCreate(newSchema.GetTable(i));
				}
			}
			else
			{
				//database isn't empty. The status needs to be analysed.
				if (curSchema.Size() != newSchema.Size())
				{
					for (i = 0; i < newSchema.Size(); i++)
					{
						if (!(curSchema.ContainsTable(newSchema.GetTableName(i))))
						{
							// not all tables were found
							status.Log("Found new table to create: " + Support.ToString(newSchema.GetTableName(i)));
							status.AddTablesToCreate(newSchema.GetTable(i));
						}
					}
				}

				//the database isn't empty. Need to analyze its state.
				for (i = 0; i < newSchema.Size(); i++)
				{
					if (curSchema.ContainsTable(newSchema.GetTableName(i)))
					{
						Table newTable = newSchema.GetTable(i);
						Table curTable = curSchema.GetTable(newTable.GetName());
						// Only missing columns count. A column that exists with a different type,
						// size or nullability, or a database column the descriptor does not list,
						// leaves the table unchanged.
						int missing = 0;
						JArrayList missingColumns = new JArrayList();
						for (int idx = 0; idx < newTable.Size(); idx ++)
						{
							Column col = (Column)newTable.Get(idx);
							Column oldCol = curTable.GetColumn(col.GetName());
							if (oldCol == null)
							{
								missing ++;
								missingColumns.Add(col);
							}
						}
						if (missing == 0)
						{
							//the table is up-to-date. No need to propagate changes.
							status.Log("No upgrade is required for the table " + Support.ToString(newTable.GetName()));
							// The recorded table is the one from curSchema. After a database read
							// it carries JDBC type codes and sizes, and no raw types.
							status.AddTablesUnchanged(curTable);
						}
						else
						{
							status.Log("The table " + Support.ToString(newTable.GetName()) + " needs a schema upgrade");
							for (int idx = 0; idx < missingColumns.Size(); idx ++)
							{
								Column col = (Column)missingColumns.Get(idx);
								status.Log("The column " + Support.ToString(col.GetName()) + "(" + Support.ToString(col.GetSqlType()) + ") needs to be added to " + Support.ToString(newTable.GetName()) + " (version " + Support.ToString(curSchema.VersionName(col.GetVersion())) + ")");
							}
							// The update table holds the missing columns and their indexes.
							// BuildDDL with DDL_ALTER turns each column into one ALTER statement,
							// followed by the index statements.
							Table upgradeSchema = new Table(newTable.GetName());
							upgradeSchema.AddAll(missingColumns);
							for (int idx = 0; idx < newTable.GetIndexes().Size(); idx ++)
							{
								Index index = (Index)newTable.GetIndexes().Get(idx);
								if (upgradeSchema.GetColumn(index.GetColumnName()) != null)
									upgradeSchema.AddIndex(index);
							}
							status.AddTablesToUpdate(upgradeSchema);
						}
					}
				}

				// At this moment all objects are considered. If the tables were not analyzed
				// up to the point where all tables were recognized and can be referenced
				// during the DDL generation, something that wasn't expected has happened.

				int size = status.GetTablesToCreate().Size();
				size += status.GetTablesToUpdate().Size();
				size += status.GetTablesUnchanged().Size();
				if (size != newSchema.Size())
				{
					status.SetStatus(-1);
					status.Log("The number of analyzed tables doesn't match the number of tables");
					status.Log("listed in the schema definition.");
					status.Log("Following is the list of tables from the upgrade schema defintion:");
					for (i = 0; i < newSchema.Size(); i++)
					{
						status.Log("   " + Support.ToString(newSchema.GetTableName(i)));
					}
					status.Log("Following is the list of tables found to create:");
					for (i = 0; i < status.GetTablesToCreate().Size(); i++)
					{
						status.Log("   " + Support.ToString(status.GetTablesToCreate().Get(i)));
					}
					status.Log("Following is the list of tables found to update:");
					for (i = 0; i < status.GetTablesToUpdate().Size(); i++)
					{
						status.Log("   " + Support.ToString(status.GetTablesToUpdate().Get(i)));
					}
					status.Log("Following is the list of tables found up-to-date:");
					for (i = 0; i < status.GetTablesUnchanged().Size(); i++)
					{
						status.Log("   " + Support.ToString(status.GetTablesUnchanged().Get(i)));
					}
				}
				// Otherwise status 3 means at least one table must be created or altered. Status 2
				// means every descriptor table and column is already present.
				else if (status.GetTablesToCreate().Size() != 0 || status.GetTablesToUpdate().Size() != 0)
				{
					status.SetStatus(3);
				}
				else
				{
					status.SetStatus(2);
				}
			}
		}

		public static JArrayList BuildDDL(Table table, int command, SQLConverter converter)
		{
			JArrayList statements = new JArrayList();
			System.Text.StringBuilder stmt = new System.Text.StringBuilder();
			if (command == DDL_CREATE)
			{
				//create the table
				StringBuilder.append(StringBuilder.append(StringBuilder.append(StringBuilder.append(stmt, "ddl-create-table"), " "), table.GetName()), " (");
				for (int j = 0; j < table.Size(); j++)
				{
					Column col = (Column) table.Get(j);
					if (j != 0) StringBuilder.append(stmt, ",");
					StringBuilder.append(stmt, "\n");
					StringBuilder.append(StringBuilder.append(stmt, "    "), col.GetName());
					StringBuilder.append(StringBuilder.append(stmt, " "), col.GetRawType());
					if (col.IsNullable())
					{
						StringBuilder.append(StringBuilder.append(stmt, " "), "ddl-null");
					}
					else
					{
						StringBuilder.append(StringBuilder.append(stmt, " "), "ddl-not-null");
					}
				}
				StringBuilder.append(stmt, ")");
				statements.Add(converter.Convert(stmt.ToString()));
				//indexes (if any)
				JArrayList indices = table.GetIndexes();
				// Index statements follow the CREATE TABLE in the list, so running the list in
				// order creates the table before its indexes. Each index covers the single column
				// resolved by AddIndex, e.g. "create unique index ix on T(a)".
				for (int j = 0; j < indices.Size(); j++)
				{
					stmt = new System.Text.StringBuilder();
					Index index = (Index) indices.Get(j);
					StringBuilder.append(stmt, "create ");
					if (index.IsUnique())
					{
						StringBuilder.append(stmt, "unique ");
					}
					StringBuilder.append(StringBuilder.append(StringBuilder.append(stmt, "index "), index.GetName()), " on ");
					StringBuilder.append(StringBuilder.append(stmt, table.GetName()), "(");
					JArrayList indexColumns = index.GetColumns();
					for (int col = 0; col < indexColumns.Size(); col++)
					{
						Column column = (Column) indexColumns.Get(col);
						if (col > 0)
						{
							StringBuilder.append(stmt, ", ");
						}
						StringBuilder.append(stmt, column.GetName());
					}
					StringBuilder.append(stmt, ")");
					statements.Add(converter.Convert(stmt.ToString()));
				}
			}
			else if (command == DDL_ALTER)
			{
				// One ALTER statement per column in the table. Analyze builds update tables
				// holding only the missing columns and their indexes, so nothing else is altered.
				for (int j = 0; j < table.Size(); j++)
				{
					stmt = new System.Text.StringBuilder();
					StringBuilder.append(StringBuilder.append(stmt, "alter table "), table.GetName());
					Column col = (Column) table.Get(j);
					StringBuilder.append(stmt, " add ");
					// Per-dialect column clause. Oracle gets "alter table T add ( c int
					// ddl-null)", SQL Server gets "alter table T add c int ddl-null", and every
					// other type gets "alter table T add column c int ddl-null".
					if (converter.DatabaseType().Equals((System.Object) "oracle"))
					{
						StringBuilder.append(stmt, "( ");
					}
					else if (!converter.DatabaseType().Equals((System.Object) "sql-server"))
					{
						StringBuilder.append(stmt, "column ");
					}
					StringBuilder.append(stmt, col.GetName());
					StringBuilder.append(StringBuilder.append(stmt, " "), col.GetRawType());
					if (col.IsNullable())
					{
						StringBuilder.append(StringBuilder.append(stmt, " "), "ddl-null");
					}
					else
					{
						StringBuilder.append(StringBuilder.append(stmt, " "), "ddl-not-null");
					}
					if (converter.DatabaseType().Equals((System.Object) "oracle"))
					{
						StringBuilder.append(stmt, ")");
					}
					statements.Add(converter.Convert(stmt.ToString()));
				}
				// The index statements follow, as after a CREATE TABLE (its statement comes first).
				JArrayList created = BuildDDL(table, DDL_CREATE, converter);
				created.Remove(0);
				statements.AddAll(created);
			}
			// This is a separate if, not part of the chain above. DDL_CREATE and DDL_ALTER never
			// reach it, and stmt is still empty here. Any other command value returns an empty
			// list.
			if (command == DDL_DROP)
			{
				StringBuilder.append(StringBuilder.append(stmt, "drop table "), table.GetName());
				statements.Add(converter.Convert(stmt.ToString()));
			}
			return statements;
		}

		private static bool Undefined(System.String str)
		{
			return (str == null) || "".Equals((System.Object)str);
		}

		/// <summary>
		/// Example: a descriptor table users at version 1 with a column id prints "\nusers
		/// v.1\n\tid &lt;sqlType&gt; null v.1". A size is shown only when positive, which only
		/// database columns carry.
		/// </summary>
		internal static System.String DumpSchema(DatabaseSchema schema)
		{
			System.Text.StringBuilder b = new System.Text.StringBuilder();
			for (int i = 0; i < schema.Size(); i++)
			{
				Table t = (Table) schema.Get(i);
				StringBuilder.append(StringBuilder.append(StringBuilder.append(StringBuilder.append(b, "\n"), t.GetName()), " "), FormatVersion(t.GetVersion()));
				for (int col = 0; col < t.Size(); col++)
				{
					Column c = (Column) t.Get(col);
					StringBuilder.append(StringBuilder.append(b, "\n\t"), c.GetName());
					StringBuilder.append(StringBuilder.append(b, " "), c.GetSqlType());
					int len = c.GetSize();
					if (len > 0)
					{
						StringBuilder.append(StringBuilder.append(StringBuilder.append(b, " ("), JInteger.ToString(len)), ")");
					}
					StringBuilder.append(StringBuilder.append(b, " "), c.IsNullable() ? "null" : "not_null");
					StringBuilder.append(StringBuilder.append(b, " "), FormatVersion(c.GetVersion()));
				}
			}
			return b.ToString();
		}

		private static System.String FormatVersion(System.String str)
		{
			return Undefined(str) ? "" : "v." + Support.ToString(str);
		}

		public static System.String JdbcTypeToString(int type)
		{
			return "sqlType=" + type;
		}

		private static System.Type RawTypeToClassType(System.String rawType)
		{
			System.String msg;
			// Only "text" is matched case-sensitively at the start. "varchar" matches in any case,
			// so "VARCHAR(40)" maps to String while "TEXT" is rejected. "long", "int" and
			// "timestamp" must match exactly.
			if (rawType.StartsWith("text") || rawType.ToLower().StartsWith("varchar"))
			{
				return typeof(System.String);
			}
			if (rawType.Equals((System.Object)"long"))
			{
				return typeof(JLong);
			}
			if (rawType.Equals((System.Object)"int"))
			{
				return typeof(JInteger);
			}
			if (rawType.Equals((System.Object)"timestamp"))
			{
				return typeof(JDate);
			}
			//throw an error
			msg = TxtMgr.GetText("unsupported-raw-sql-type-err", rawType);
			TraceHelper.Error(Logger, msg);
			throw new StoreConfigException(msg);
		}

		[System.Serializable]
		public class DatabaseSchema : JArrayList
		{
			private System.Exception _lastException;
			private JArrayList _versionNumber;
			private JArrayList _versionName;

			public virtual Table GetTable(int index)
			{
				return (Table) Get(index);
			}

			public virtual System.String GetTableName(int index)
			{
				return GetTable(index).GetName();
			}

			public virtual System.String GetTableNameLowerCase(int index)
			{
				return GetTable(index).GetNameLowerCase();
			}

			public virtual void SetException(System.Exception e)
			{
				_lastException = e;
			}

			public virtual System.Exception GetException()
			{
				return _lastException;
			}

			public virtual bool HasError()
			{
				return (_lastException != null);
			}

			public virtual bool ContainsTable(System.String tableName)
			{
				return (GetTable(tableName) != null);
			}

			/// <summary>
			/// Case-insensitive lookup. The first matching table wins, and null means not found.
			/// </summary>
			public virtual Table GetTable(System.String tableName)
			{
				System.String lookFor = tableName.ToLower();
				for (int i = 0; i < Size(); i++)
				{
					if (GetTableNameLowerCase(i).Equals((System.Object)lookFor))
					{
						return GetTable(i);
					}
				}
				return null;
			}
			private void _AP_Init() {_versionNumber =  new JArrayList(); _versionName =  new JArrayList(); }

			public DatabaseSchema() : base()
			{
				_AP_Init();
			}

			/// <summary>
			/// Numbers and names are kept in parallel lists, so the same index links a number to
			/// its name.
			/// </summary>
			public virtual void AddVersion(System.String vNumber, System.String vName)
			{
				_versionNumber.Add(vNumber);
				_versionName.Add(vName);
			}

			public virtual JArrayList GetVersionNumbers()
			{
				return _versionNumber;
			}

			public virtual JArrayList GetVersionNames()
			{
				return _versionName;
			}

			/// <summary>
			///Returns the last (newest) version number.
			//// </summary>
			public virtual System.String Get_versionNumber()
			{
				if (_versionNumber.Size() != 0)
				{
					return (System.String) _versionNumber.Get(_versionNumber.Size() - 1);
				}
				else
					return null;
			}

			/// <summary>
			/// Looks up by version number text and returns the matching name. Returns null for an
			/// unknown or null version.
			/// </summary>
			public virtual System.String VersionName(System.String version)
			{
				int i = _versionNumber.IndexOf(version);
				if (i != - 1)
				{
					return (System.String) _versionName.Get(i);
				}
				else
					return null;
			}

			public virtual JArrayList GetDomainTables(System.String name)
			{
				JArrayList domainSchema = new JArrayList();
				for (int i = 0; i < Size(); i++)
				{
					Table domainTable = (Table) Get(i);
					if (domainTable.GetDomain().Equals((System.Object)name))
					{
						domainSchema.Add(domainTable);
					}
				}
				return domainSchema;
			}

			/// <summary>
			/// Order-independent. Each table here must exist in ds by name with the same column
			/// names.
			/// </summary>
			public virtual bool Compare(DatabaseSchema ds)
			{
				if (ds.Size() != Size())
				{
					return false;
				}
				for (int i = 0; i < Size(); i++)
				{
					Table thisTable = (Table) Get(i);
					Table thatTable = ds.GetTable(thisTable.GetName());
					if (thatTable == null)
					{
						return false;
					}
					if (!thisTable.Compare(thatTable))
					{
						return false;
					}
				}
				return true;
			}
		}

		[System.Serializable]
		public class Table : JArrayList
		{
			//array of type Column
			internal const System.String DEFAULT_DOMAIN="default";
			private System.String _name;
			private System.String _lcName;
			private System.String _domain;
			private System.String _version;
			internal JArrayList Indexes; //array of type Index
			private DataHolderClass _dataHolderClass;

			public Table(System.String n) : this(n, null)
			{
			}

			public Table(System.String n, System.String domain) : base()
			{
				_AP_Init();
				_name = n;
				// The lower-case name is computed once here. All table lookups compare against it,
				// so table names are case-insensitive throughout.
				_lcName = n.ToLower();
				// A null or empty domain becomes "default", so GetDomain never returns null and
				// GetDomainTables can compare without a null check.
				if (domain == null || "".Equals((System.Object)domain))
				{
					_domain = DEFAULT_DOMAIN;
				}
				else
				{
					_domain = domain;
				}
			}

			public virtual System.String GetName()
			{
				return _name;
			}

			public virtual System.String GetNameLowerCase()
			{
				return _lcName;
			}

			public virtual Column GetColumn(System.String name)
			{
				name = name.ToLower();
				for (int i = 0; i < Size(); i++)
				{
					Column col = (Column) Get(i);
					if (col.GetNameLowerCase().Equals((System.Object)name))
					{
						return col;
					}
				}
				return null;
			}

			public override System.String ToString()
			{
				return GetName();
			}

			private void _AP_Init() {Indexes =  new JArrayList(); }

			public virtual void SetVersion(System.String tableVersion)
			{
				_version = tableVersion;
			}

			public virtual System.String GetDomain()
			{
				return _domain;
			}

			public virtual System.String GetVersion()
			{
				return _version;
			}

			public virtual void AddIndex(Index index)
			{
				// The index column is resolved case-insensitively against columns already added to
				// this table. The column reference is set before the check, so on failure the
				// index holds null and is not added.
				Column col = GetColumn(index.GetColumnName());
				index.SetColumn(col);
				if (col == null)
				{
					throw new System.InvalidOperationException("There is no column named " + Support.ToString(index.GetColumnName()) + " that could be used as an index. Columns must be declared before referencing the index.");
				}
				Indexes.Add(index);
			}

			public virtual JArrayList GetIndexes()
			{
				return Indexes;
			}

			public virtual bool Compare(Table t2)
			{
				// Compares column names only, ignoring case. Types, nullability and indexes are
				// not compared, so tables with the same count and the same names in any order are
				// equal.
				if (Size() != t2.Size())
				{
					return false;
				}
				for (int i = 0; i < Size(); i++)
				{
					Column c = (Column) Get(i);
					if (t2.GetColumn(c.GetName()) == null)
					{
						return false;
					}
				}
				return true;
			}

			public virtual void SetHolderReference(DataHolderClass dhc)
			{
				_dataHolderClass = dhc;
			}

			public virtual DataHolderClass GetHolderReference()
			{
				return _dataHolderClass;
			}

			public virtual Column GetKeyRefColumn()
			{
				for (int i = 0; i < Size(); i++)
				{
					Column col = (Column) Get(i);
					if (col.IsKeyRef())
					{
						return col;
					}
				}
				return null;
			}

			public virtual Column GetKeyOIDColumn()
			{
				for (int i = 0; i < Size(); i++)
				{
					Column col = (Column) Get(i);
					if (col.IsKeyOid())
					{
						return col;
					}
				}
				return null;
			}

			/// <summary>
			/// Returns the first column with the KEY bit set, which includes oid keys.
			/// </summary>
			public virtual Column GetKeyColumn()
			{
				for (int i = 0; i < Size(); i++)
				{
					Column col = (Column) Get(i);
					if (col.IsKey())
					{
						return col;
					}
				}
				return null;
			}
		}

		public class Column
		{
			private System.String _name;
			private System.String _lcName;
			private bool _isNullable;
			private System.String _version;
			private System.String _rawType;
			private System.String _sqlType;
			/// <summary>
			/// Bit flags combined by the key parsing in the constructor. Test them with the Is
			/// methods rather than by equality.
			/// </summary>
			public const int KEYINFO_NONE=0;
			public const int KEYINFO_KEY=1;
			public const int KEYINFO_OID=2;
			public const int KEYINFO_REF=4;
			private int _key = KEYINFO_NONE;
			private System.Type _typeClass;
			private int _dbType;
			/// <summary>
			/// -1 marks descriptor columns, whose size is not known. Database columns store the
			/// reported size.
			/// </summary>
			private int _size = - 1;
			private DataHolderProperty _dataHolderProperty;

			public Column(System.String name, System.String type, System.String sqlType, bool nullable, System.String key)
			{
				_AP_Init();
				_name = name;
				_lcName = _name.ToLower();
				_rawType = type;
				_sqlType = sqlType;
				_isNullable = nullable;
				if (Common.IsDefined(key))
				{
					int keyType;
					// Key attribute mapping. Any value ending in "oid" gives KEY|OID (3), so such
					// a column answers true to both IsKey and IsKeyOid. Exactly "ref" gives REF
					// (4) alone, which is not a key. Any other defined value gives KEY (1).
					if (key.EndsWith(KEY_ATTR_VALUE_OID))
					{
						keyType = KEYINFO_KEY | KEYINFO_OID;
					}
					else if (key.Equals((System.Object)KEY_ATTR_VALUE_REF))
					{
						keyType = KEYINFO_REF;
					}
					else
					{
						keyType = KEYINFO_KEY;
					}
					_key = keyType;
				}
				// Throws StoreConfigException for a raw type RawTypeToClassType does not accept.
				// BuildUpgradeSchema does not catch it, so this surfaces as an exception rather
				// than through SetException.
				_typeClass = RawTypeToClassType(_rawType);
			}

			/// <summary>
			/// Database-side column. It has no raw type or type class, and its SQL type is the JDBC
			/// code as text, e.g. code 4 gives "sqlType=4".
			/// </summary>
			public Column(System.String colName, int dataType, int size, bool nullable)
			{
				_AP_Init();
				_name = colName;
				_lcName = _name.ToLower();
				_dbType = dataType;
				_sqlType = JdbcTypeToString(dataType);
				_size = size;
				_isNullable = nullable;
			}

			public virtual System.String GetNameLowerCase()
			{
				return _lcName;
			}

			public virtual System.String GetName()
			{
				return _name;
			}

			public virtual bool IsNullable()
			{
				return _isNullable;
			}

			public virtual void SetVersion(System.String version)
			{
				_version = version;
			}

			public virtual System.Type GetTypeClass()
			{
				return _typeClass;
			}

			public virtual System.String GetRawType()
			{
				return _rawType;
			}

			public virtual System.String GetSqlType()
			{
				return _sqlType;
			}

			public virtual System.String GetVersion()
			{
				return _version;
			}

			public virtual int GetSize()
			{
				return _size;
			}

			public virtual void SetHolderReference(DataHolderProperty dhp)
			{
				_dataHolderProperty = dhp;
			}

			public virtual DataHolderProperty GetHolderReference()
			{
				return _dataHolderProperty;
			}

			private void _AP_Init() {_key = KEYINFO_NONE; _size = - 1; }

			public virtual bool IsKeyOid()
			{
				return (_key & KEYINFO_OID) == KEYINFO_OID;
			}

			public virtual bool IsKey()
			{
				return (_key & KEYINFO_KEY) == KEYINFO_KEY;
			}

			public virtual bool IsKeyRef()
			{
				return (_key & KEYINFO_REF) == KEYINFO_REF;
			}
		}

		public class Index
		{
			private System.String _name;
			private bool _isUnique;
			private System.String _version;
			private System.String _columnName;
			private Column _column;

			public Index(System.String name, System.String columnName, bool isUnique)
			{
				_name = name;
				_columnName = columnName;
				_isUnique = isUnique;
			}

			public virtual System.String GetName()
			{
				return _name;
			}

			public virtual System.String GetColumnName()
			{
				return _columnName;
			}

			public virtual void SetVersion(System.String version)
			{
				_version = version;
			}

			public virtual System.String GetVersion()
			{
				return _version;
			}

			public virtual void SetColumn(Column col)
			{
				_column = col;
			}

			/// <summary>
			/// Always a one-element list holding the column set by AddIndex.
			/// </summary>
			public virtual JArrayList GetColumns()
			{
				JArrayList l = new JArrayList();
				l.Add(_column);
				return l;
			}

			public virtual bool IsUnique()
			{
				return _isUnique;
			}
		}
	}
}
