using BrileRix.DataStore.Data;

namespace BrileRix.DataStore.Broker.Mapping.DBMS
{
    /// <summary>
    /// Pairs a database table name with its DataHolderClass; all behaviour comes from SchemaType.
    /// </summary>
    public class DBMSTable : SchemaType
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="name">DBMS Table Name</param>
        /// <param name="dhc">DataHolderClass Object</param>
        /// <see cref="DataHolderClass"></see>
        public DBMSTable(string name, DataHolderClass dhc)
            : base(name, dhc)
        {
        }
    }
}
