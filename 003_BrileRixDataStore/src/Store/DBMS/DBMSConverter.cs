using System;
namespace BrileRix.DataStore.Store.DBMS
{
    using System;

    /// <summary>
    /// This class converts to a dbms-specific syntax.
    /// </summary>
    public class DBMSConverter : SQLConverter
    {
        private JDBCConfig _converter;

        private String _dbType;

        /// <summary>
        /// This constructor initializes this instance for the specified
        /// database type.
        /// </summary>
        /// <param name="dbType">
        /// type of database to select against.
        /// </param>
        public DBMSConverter(String dbType)
        {
            // A JDBCConfig built with no settings is used only for its Convert method.
            _converter = new JDBCConfig();
            _dbType = dbType;
        }

        public virtual String Convert(String expression)
        {
            // The conversion is always aimed at the type given to the constructor.
            return _converter.Convert(expression, _dbType);
        }

        public virtual String DatabaseType()
        {
            return _dbType;
        }
    }
}
