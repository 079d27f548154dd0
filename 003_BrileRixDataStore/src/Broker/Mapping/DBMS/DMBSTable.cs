using BrileRix.DataStore.Data;

namespace BrileRix.DataStore.Broker.Mapping.DBMS
{
    /// <summary>
    /// Pairs a database table name with its DataHolderClass; all behaviour comes from SchemaType.
    /// </summary>
    public class DMBSTable : SchemaType
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="name">DMBS Table Name</param>
        /// <param name="dhc">DataHolderClass Object</param>
        /// <see cref="DataHolderClass"></see>
        public DMBSTable(string name, DataHolderClass dhc)
            : base(name, dhc)
        {
        }
    }
}
