using System;

namespace BrileRix.DataStore.Store.DBMS
{
    using IJIterator = BrileRix.Framework.Util.IJIterator;
    using JArrayList = BrileRix.Framework.Util.JArrayList;
    using Common = BrileRix.DataStore.Util.Common;
    using XmlNode = System.Xml.XmlNode;
    using String = System.String;
    using StringBuilder = System.Text.StringBuilder;
    using StringMapping = BrileRix.System_Mappings.String;
    using StringBuilderMapping = BrileRix.System_Mappings.StringBuilder;
    using StringBufferSupport = BrileRix.Framework.Lang.StringBufferSupport;
    using StringSupport = BrileRix.Framework.Lang.StringSupport;
    using Support = BrileRix.Framework.Support;

    /// <summary>
    /// Extends DBMSConfig for the purposes of encapsulating ADO-specific
    /// configuration needed for ADO Connections.
    /// </summary>
    public class ADOConfig : DBMSConfig
    {
        private String _databaseType;

        /// <summary>
        /// This is the part of the connection string that describes the user name.
        /// </summary>
        public static String ADO_USER_PROP;

        /// <summary>
        /// This is the part of the connection string that describes the value of the password.
        /// </summary>
        public static String ADO_PASSWD_PROP;

        /// <summary>
        /// This is the part of the connection string that describes the connection class.
        /// </summary>
        public static String ADO_CONNECTION_CLASS;

        static ADOConfig()
        {
            ADO_USER_PROP = "User ID";
            ADO_PASSWD_PROP = "Password";
            ADO_CONNECTION_CLASS = "APConnectionClass";
        }

        /// <summary>
        /// Default constructor that does NO initialization.
        /// </summary>
        public ADOConfig()
            : base()
        {
            // This method intentionally left empty.
        }

        /// <summary>
        /// Constructor that does the default DBMSConfig initialization using a
        /// specialized XML element to set the <code>_element</code> attribute
        /// in the super class.
        /// </summary>
        /// <param name="n"> XmlNode containing the database configuration settings.
        /// </param>
        public ADOConfig(XmlNode n)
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
        /// connection class for the database we are connecting to.
        /// </param>
        /// <param name="url">
        /// the connection string for the database we are connecting to.
        /// </param>
        public ADOConfig(String user,
            String password,
            String driver,
            String url)
        {
            SetConfigInfo(user, password, driver, url);
        }

        /// <summary>
        /// This constructor initializes this instance with the supplied 
        /// parameters with form of String (user, password and Driver) will be extracted from connection string.
        /// </summary>
        /// <param name="user">
        /// login ID for a valid database account.
        /// </param>
        /// <param name="password">
        /// password for the database account.
        /// </param>
        /// <param name="connectionString">
        /// connectionStirng, specified in the format of Provider={DriverString};User_ID={USER}; Password={PASSWORD}; Data Source={DATASOURCE NAME};.
        /// </param>
        public ADOConfig(String user,
            String password,
            String connectionString)
        {
            SetConfigInfo(user, password, null, connectionString);
        }

        /// <summary>
        /// This constructor initializes this instance with the supplied 
        /// parameters with form of String (Driver) will be extracted from connection string.
        /// </summary>
        /// <param name="connectionString">
        /// connectionStirng, specified in the format of Provider={DriverString};User_ID={USER}; Password={PASSWORD}; Data Source={DATASOURCE NAME};.
        /// </param>
        public ADOConfig(String connectionString)
        {
            SetConfigInfo(null, null, null, connectionString);
        }

        private void SetConfigInfo(String user,
            String password,
            String driver,
            String url)
        {
            // The working copy loses each user, password and connection class part as it is
            // extracted, so only what is left gets stored as the connection string.
            StringBuilder buf = new StringBuilder(url);

            if (user == null)
            {
                // Only null triggers extraction here, so an empty user given by the caller is
                // kept, while password and driver use IsDefined instead.
                user = ExtractString(ADO_USER_PROP, buf);
            }

            // The password is extracted from the string only when none was supplied; a supplied
            // password leaves any Password part inside the stored string.
            if (!Common.IsDefined(password))
            {
                password = ExtractString(ADO_PASSWD_PROP, buf);
                if (password == null)
                {
                    // A missing password is stored as empty rather than null.
                    password = "";
                }
            }

            if (!Common.IsDefined(driver))
            {
                driver = ExtractString(ADO_CONNECTION_CLASS, buf);
                if (!Common.IsDefined(driver))
                {
                    // With no connection class given or found in the string, the driver falls back
                    // to OleDbConnection.
                    driver = "OleDbConnection";
                }
            }

            SetValue(DB_INFO_USER, user);
            SetValue(DB_INFO_PASSWORD, password);
            SetValue(DB_INFO_DRIVER, driver);
            // Stored after the extractions above, so it holds only the remaining parts, e.g.
            // "Provider=X;User ID=u;Data Source=d" becomes "Provider=X;Data Source=d".
            SetValue(DB_INFO_URLCONNECTION, buf.ToString());
        }

        /// <summary>
        /// Removes the first "item...;" segment from sb and returns the trimmed text after its '=';
        /// null when the item is absent or the segment has no '='.
        /// </summary>
        private String ExtractString(String item, StringBuilder sb)
        {
            String url = sb.ToString();

            // A plain, case-sensitive substring match, so the first occurrence anywhere is taken,
            // even inside another key or value.
            int index = url.IndexOf(item);

            if (index != -1)
            {
                int end = url.IndexOf(';', index);

                if (end == -1)
                {
                    // The last part may have no trailing ';', so it runs to the end of the string.
                    end = url.Length;
                }

                String value = StringBufferSupport.Substring(sb, index, end);
                // Deleting from the caller's builder is intended; later extractions then work on
                // the shortened string.
                StringBufferSupport.Delete(sb, index, end);

                if ((index = value.IndexOf('=')) != -1)
                {
                    return StringMapping.substring(value, index + 1).Trim();
                }
            }

            return null;
        }

        /// <summary>
        /// Overloads the super class to proyde the URL encoded with appropriate 
        /// Username and password info.
        /// </summary>
        /// <returns>
        /// URL encoded with appropriate user name and password.
        /// </returns>
        public override String GetUrl()
        {
            String url = GetValue(DB_INFO_URLCONNECTION);

            StringBuilder buf = new StringBuilder(url);

            if ((url.IndexOf(ADO_USER_PROP) == -1 || url.IndexOf(ADO_PASSWD_PROP) == -1)
                && buf.Length > 0 && buf[buf.Length - 1] != ';')
            {
                buf.Append(';');
            }

            // User and password are appended only when their key text is absent, so parts removed
            // at construction are added back, e.g. "...;User ID=u;Password=p;".
            if (url.IndexOf(ADO_USER_PROP) == -1)
            {
                StringBuilderMapping.append(StringBuilderMapping.append(StringBuilderMapping.append(StringBuilderMapping.append(buf, ADO_USER_PROP), "="), GetUserName()), ';');
            }

            if (url.IndexOf(ADO_PASSWD_PROP) == -1)
            {
                StringBuilderMapping.append(StringBuilderMapping.append(StringBuilderMapping.append(StringBuilderMapping.append(buf, ADO_PASSWD_PROP), "="), GetPassword()), ';');
            }

            return buf.ToString();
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
            // Settings are fetched before the cache check, so this call happens on every
            // invocation.
            DatabaseSettings ad = GetDatabaseSettings();

            // The result is cached on first use; later changes to the driver or URL do not alter
            // it.
            if (_databaseType != null)
            {
                return _databaseType;
            }

            String driverClass = GetDriver();
            StringBuilder sb = new StringBuilder(GetUrl());
            // The Provider part is read from a copy of the URL, so the stored connection string is
            // left unchanged.
            String driverType = ExtractString("Provider", sb);
            // Drivers are matched as "connectionClass.Provider", e.g. "OleDbConnection.X" for
            // Provider=X.
            driverClass += Support.ToString("." + Support.ToString(driverType));
            IJIterator e = ad.GetDatabaseTypes();
            while (e.HasNext())
            {
                String type = (String)e.Next();
                JArrayList drivers = ad.GetSupportedDrivers(type);
                IJIterator f = drivers.Iterator();
                while (f.HasNext())
                {
                    String driver = (String)f.Next();

                    // Configured driver names are trimmed before comparing; the computed name is
                    // compared exactly and case-sensitively.
                    if (driver != null && driver.Trim().Equals(driverClass))
                    {
                        _databaseType = type;
                        break;
                    }
                }

                // The first type holding a matching driver wins, in the order the settings return
                // the types.
                if (_databaseType != null)
                {
                    break;
                }
            }

            // With no match the type becomes generic, and that is cached too.
            if (_databaseType == null)
            {
                _databaseType = DB_TYPE_GENERIC;
            }

            return _databaseType;
        }
    }
}
