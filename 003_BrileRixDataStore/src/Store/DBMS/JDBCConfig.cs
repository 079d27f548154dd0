using System;

namespace BrileRix.DataStore.Store.DBMS
{
    // Import statements
    using IJIterator = BrileRix.Framework.Util.IJIterator;
    using JArrayList = BrileRix.Framework.Util.JArrayList;
    using XmlNode = System.Xml.XmlNode;
    using String = System.String;
    using StringMapping = BrileRix.System_Mappings.String;
    using JInteger = BrileRix.Framework.Lang.JInteger;
    using Support = BrileRix.Framework.Support;
    using StringSupport = BrileRix.Framework.Lang.StringSupport;

    /// <summary>
    /// Extends DBMSConfig for the purposes of encapsulating JDBC-specific
    /// configuration needed for JDBC Connections.
    /// </summary>
    public class JDBCConfig : DBMSConfig
    {
        public const string HSQLDB_JDBC_DRIVER = "org.hsqldb.jdbcDriver";

        private String _databaseType;

        /// <summary>
        /// Default constructor that does nothing.
        /// </summary>
        public JDBCConfig()
            : base()
        {
            // This method intentionally left empty.
        }

        /// <summary>
        /// Constructor that can take {@link DBMSConfig} initialization information.
        /// </summary>
        ///  <param name = "n"> XmlNode containing the database configuration settings.
        /// </param>
        public JDBCConfig(XmlNode n)
            : base(n)
        {
            // This method intentionally left empty.
        }

        /// <summary>
        /// This constructor initializes this instance with the supplied 
        /// parameters.
        /// </summary>
        /// <param name="user">
        /// login ID for a valid database account.
        /// </param>
        /// <param name="password">
        /// password for the database account.
        /// </param>
        /// <param name="driver">
        /// class of the JDBC driver for the database we are connecting to.
        /// </param>
        /// <param name="url">
        /// the URL reference for the database we are connecting to.
        /// </param>
        public JDBCConfig(String user, String password, String driver, String url)
            : base(user, password, driver, url)
        {
            // This method intentionally left empty.
        }

        /// <summary>
        /// Gets the port number from the connection if one exists.
        /// 
        /// NB: THIS METHOD ONLY WORKS FOR HSQLDB CURRENTLY.
        /// </summary>
        public virtual int GetPortNumber()
        {
            if (HSQLDB_JDBC_DRIVER.Equals(GetDriver()))
            {
                String prot_str = "jdbc:hsqldb:hsql:";
                String url = GetUrl();

                if (url != null && url.IndexOf(prot_str) != -1)
                {
                    // Keeps the text after the protocol prefix, assuming the prefix starts the
                    // URL; the port is taken after the last ':' there.
                    String psql = StringMapping.substring(url, prot_str.Length);

                    int indx = psql.LastIndexOf(':');

                    if (indx == -1)
                    {
                        // A URL with no port after the prefix reports 0 rather than failing.
                        return 0;
                    }

                    try
                    {
                        String port_str = StringMapping.substring(psql, indx + 1);

                        return JInteger.ParseInt(port_str);
                    }
                    catch (System.FormatException)
                    {
                        // fall through
                    }
                }
            }
            // Reached for any non-HSQLDB driver, a URL without the hsql prefix, or an unparsable
            // port.
            throw new System.NotSupportedException("Don't know how to get the port number from the following JDBC settings " + this);
        }

        /// <summary>
        /// Changes the port number for the JDBC connection string if one can be
        /// found.
        /// 
        /// NB: THIS METHOD ONLY WORKS FOR HSQLDB CURRENTLY.
        /// </summary>
        public virtual void ChangePortNumber(int port)
        {
            if (HSQLDB_JDBC_DRIVER.Equals(GetDriver()))
            {
                String prot_str = "jdbc:hsqldb:hsql:";
                String url = GetUrl();

                if (url != null && url.IndexOf(prot_str) != -1)
                {
                    String psql = StringMapping.substring(url, prot_str.Length);

                    int indx = psql.LastIndexOf(':');

                    // The test is made on the text after the prefix, so the colons inside the
                    // prefix are not taken for a port separator.
                    if (indx == -1)
                    {
                        // With no port present, one is appended, e.g. "...://localhost" becomes
                        // "...://localhost:9002".
                        SetValue(DB_INFO_URLCONNECTION, Support.ToString(url) + ":" + port);
                    }
                    else
                    {
                        // Searched in the whole URL now, which finds the same colon as in psql
                        // because it is the last one.
                        indx = url.LastIndexOf(':');
                        // Everything after the last ':' is replaced, e.g. "...localhost:9001"
                        // becomes "...localhost:9002".
                        SetValue(DB_INFO_URLCONNECTION,
                              Support.ToString(StringSupport.Substring(url, 0, indx + 1)) + port);
                    }

                    return;
                }
            }
            throw new System.NotSupportedException("Don't know how to change the port number for the following JDBC settings " + this);
        }

        /// <summary>
        /// This class determines the type of database for this configuration. 
        /// </summary>
        /// <returns> A string representing the type of database being used.  It is
        /// up to the database type to know how to communicate with the
        /// connection.  If none of the types match, then generic is returned.
        /// </returns>
        public override System.String DatabaseType()
        {
            DatabaseSettings ad = GetDatabaseSettings();

            // The result is cached on first use; later changes to the driver do not alter it.
            if (_databaseType != null)
            {
                return _databaseType;
            }

            String driverClass = GetDriver();
   
            IJIterator e = ad.GetDatabaseTypes();
            while (e.HasNext())
            {
                String type = (String)e.Next();
                JArrayList drivers = ad.GetSupportedDrivers(type);
                IJIterator f = drivers.Iterator();
                while (f.HasNext())
                {
                    String driver = (String)f.Next();
                    // Unlike the ADO version, the driver class is matched as it stands, with no
                    // provider suffix.
                    if (driver != null && driver.Trim().Equals(driverClass))
                    {
                        _databaseType = type;
                        break;
                    }
                }
                // The first type holding a matching driver wins; with none, generic is returned
                // and cached.
                if (_databaseType != null)
                {
                    break;
                }
            }

            if (_databaseType == null)
            {
                _databaseType = DB_TYPE_GENERIC;
            }

            return _databaseType;
        }
    }
}
