using System;
using BrileRix.Logging;
using BrileRix.DataStore.Data;
using BrileRix.Framework.Lang;

namespace BrileRix.DataStore.Store.DBMS
{
    /// <summary> SQLConverterHelper is a concrete class that extends
    /// DBMSConfig. It is used whenever it is necessary to
    /// instantiate a DBMSConfig object.
    /// </summary>
    
    public class SQLConverterHelper : DBMSConfig
    {
        /// <summary>
        /// The database type string is kept exactly as given; null is stored and returned
        /// unchanged.
        /// </summary>
        private System.String _databaseType;

        /// <summary> Create a SQLConverterHelper for the given database type.
        /// </summary>
        /// <param name="_databaseType">The database type.
        /// </param>
        
        public SQLConverterHelper(System.String _databaseType)
		{
			// No validation: whatever type is passed is what DatabaseType reports to DBMSConfig
			// users.
			this._databaseType = _databaseType;
		}
        
        
        /// <summary> Get the database type.</summary>
        
        public override System.String DatabaseType()
        {
            return _databaseType;
        }
    }
}
