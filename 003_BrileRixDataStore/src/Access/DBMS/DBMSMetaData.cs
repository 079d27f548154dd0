/*
 * Reads table and column lists from a connection's schema and copies them into MetaDataQueryResult
 * rows under fixed keys. Which of the two connection fields is set depends on the constructor
 * used. An OLE DB connection is read with GetOleDbSchemaTable. Any other DbConnection is read with
 * GetSchema for tables, and with the reader schema of an empty query for columns.
 */
using System;
using BrileRix.DataStore.Broker.Query;
using BrileRix.DataStore.Store;

using System.Data.OleDb;
using System.Data;

namespace BrileRix.DataStore.Access.DBMS
{
    using QueryResult = BrileRix.DataStore.Broker.Query.QueryResult;
    public class DBMSMetaData : StoreMetaData
    {
        /// <summary>
        /// Set only by the OLE DB constructor; when it is null, the generic path through other is
        /// used.
        /// </summary>
        private OleDbConnection connection;

        /// <summary>
        /// A connection of another provider, read through the standard schema collections.
        /// </summary>
        private System.Data.Common.DbConnection other;

        public DBMSMetaData(OleDbConnection c)
        {
            this.connection = c;
        }

        public DBMSMetaData(System.Data.Common.DbConnection c)
        {
            this.other = c;
        }

        public virtual QueryResult GetTables()
        {
            // The OLE DB restriction array limits rows to the fourth restriction, table type,
            // equal to "TABLE". The generic GetSchema call passes no restriction, so which rows it
            // returns depends on the provider.
            DataTable tables = connection != null ? connection.GetOleDbSchemaTable(OleDbSchemaGuid.Tables,new object[] { null, null, null, "TABLE" }) : other.GetSchema("Tables");

            MetaDataQueryResult result = new MetaDataQueryResult();

            for(int i = 0; i < tables.Rows.Count; i++){
                MetaDataResult r =  result.AddResult();
                // Each of these three column names must exist in the returned table, or the
                // indexer throws; for GetSchema this depends on the provider.
                r.Put("TABLE_CATALOG", tables.Rows[i]["TABLE_CATALOG"]);
                r.Put("TABLE_SCHEMA", tables.Rows[i]["TABLE_SCHEMA"]);
                r.Put("TABLE_NAME", tables.Rows[i]["TABLE_NAME"]);
            }

            return result;
        }

        public virtual QueryResult GetColumns(String catalog, String schema, String table)
        {
            // Without an OLE DB connection, the catalog argument plays no part.
            if (connection == null)
            {
                return GetReaderColumns(schema, table);
            }
            // A null restriction entry matches everything. Here the catalog, schema and table
            // filter the rows, and the column-name slot is left open.
            DataTable columns = connection.GetOleDbSchemaTable(OleDbSchemaGuid.Columns,new object[] { catalog, schema, table, null });

            MetaDataQueryResult result = new MetaDataQueryResult();

            for(int i = 0; i < columns.Rows.Count; i++){
                MetaDataResult r =  result.AddResult();
                String isNullable = columns.Rows[i]["IS_NULLABLE"].ToString();
                r.Put("COLUMN_NAME", columns.Rows[i]["COLUMN_NAME"]);
                r.Put("DATA_TYPE", columns.Rows[i]["DATA_TYPE"]);
                // IS_NULLABLE holds a boolean whose ToString is "True" or "False", mapped to "1"
                // or "0". A DBNull value gives an empty string and therefore "0".
                r.Put("NULLABLE", isNullable.Equals("True")?"1":"0");
            }

            return result;
        }
    
        /// <summary>
        /// Reads the columns of a table from the schema of an empty result, which every provider
        /// gives: the provider's type code, the size and whether nulls are allowed.
        /// </summary>
        private QueryResult GetReaderColumns(String schema, String table)
        {
            MetaDataQueryResult result = new MetaDataQueryResult();
            IDbCommand cmd = other.CreateCommand();
            // For schema "dbo" and table "Items" this builds "select * from dbo.Items where 1=0";
            // a null or empty schema drops the prefix. The names are inserted as given, without
            // quoting.
            cmd.CommandText = "select * from " + (schema == null || schema.Length == 0 ? "" : schema + ".") + table + " where 1=0";
            // SchemaOnly asks for column information without rows, and KeyInfo adds key details.
            // The using block closes the reader even if reading the schema throws.
            using (IDataReader reader = cmd.ExecuteReader(CommandBehavior.SchemaOnly | CommandBehavior.KeyInfo))
            {
                DataTable columns = reader.GetSchemaTable();
                for(int i = 0; i < columns.Rows.Count; i++){
                    MetaDataResult r =  result.AddResult();
                    r.Put("COLUMN_NAME", columns.Rows[i]["ColumnName"]);
                    r.Put("DATA_TYPE", columns.Rows[i]["ProviderType"]);
                    r.Put("COLUMN_SIZE", columns.Rows[i]["ColumnSize"]);
                    // AllowDBNull may be DBNull, which does not equal true and so gives "0".
                    r.Put("NULLABLE", true.Equals(columns.Rows[i]["AllowDBNull"])?"1":"0");
                }
            }
            return result;
        }
    }
}
