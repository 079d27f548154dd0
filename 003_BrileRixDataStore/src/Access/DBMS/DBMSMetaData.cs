using System;
using BrileRix.DataStore.Broker.Query;
using BrileRix.DataStore.Store;

using System.Data.OleDb;
using System.Data;

namespace BrileRix.DataStore.Access.DBMS
{
    public class DBMSMetaData : StoreMetaData
    {
        private OleDbConnection connection;

        public DBMSMetaData(OleDbConnection c)
        {
            this.connection = c;
        }

        public virtual QueryResult GetTables()
        {
            // The fourth restriction keeps only user tables and leaves out views and system
            // tables.
            DataTable tables = connection.GetOleDbSchemaTable(OleDbSchemaGuid.Tables,new object[] { null, null, null, "TABLE" });

            MetaDataQueryResult result = new MetaDataQueryResult();

            for(int i = 0; i < tables.Rows.Count; i++){
                MetaDataResult r =  result.AddResult();
                r.Put("TABLE_CATALOG", tables.Rows[i]["TABLE_CATALOG"]);
                r.Put("TABLE_SCHEMA", tables.Rows[i]["TABLE_SCHEMA"]);
                r.Put("TABLE_NAME", tables.Rows[i]["TABLE_NAME"]);
            }

            return result;
        }

        public virtual QueryResult GetColumns(String catalog, String schema, String table)
        {
            // A null restriction matches everything, so null catalog or schema widens the search.
            DataTable columns = connection.GetOleDbSchemaTable(OleDbSchemaGuid.Columns,new object[] { catalog, schema, table, null });

            MetaDataQueryResult result = new MetaDataQueryResult();

            for(int i = 0; i < columns.Rows.Count; i++){
                MetaDataResult r =  result.AddResult();
                // The provider returns a boolean, whose string form is "True" or "False"; it is
                // mapped to "1" or "0".
                String isNullable = columns.Rows[i]["IS_NULLABLE"].ToString();
                r.Put("COLUMN_NAME", columns.Rows[i]["COLUMN_NAME"]);
                r.Put("DATA_TYPE", columns.Rows[i]["DATA_TYPE"]);
                r.Put("NULLABLE", isNullable.Equals("True")?"1":"0");
            }

            return result;
        }
    }
}
