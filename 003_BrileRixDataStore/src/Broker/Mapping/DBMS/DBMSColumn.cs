using BrileRix.DataStore.Data;

namespace BrileRix.DataStore.Broker.Mapping.DBMS
{
	/// <summary>
	/// Pairs a database column name with its DataHolderProperty; all behaviour comes from
	/// SchemaProperty.
	/// </summary>
	public class DBMSColumn : SchemaProperty
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="name">DBMS Column Name</param>
        /// <param name="dhp">DataHolderProperty Object</param>
        public DBMSColumn(string name, DataHolderProperty dhp)
            : base(name, dhp)
        { }
    }
}
