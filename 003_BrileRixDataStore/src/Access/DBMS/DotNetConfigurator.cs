using System;
using BrileRix.DataStore.Store;
using BrileRix.DataStore.Store.DBMS;
using BrileRix.DataStore.Util;
using BrileRix.Framework;
using BrileRix.Util.Text;

using System.Data;
using System.Data.OleDb;

namespace BrileRix.DataStore.Access.DBMS
{
    using Configurator = BrileRix.DataStore.Store.Configurator;
    /// <summary> This configurator is an adapter for DBMS support.
    ///
    /// It opens OLE DB connections (or PostgreSQL ones, when the configured connection class
    /// names them) from the configured URL and
    /// pools them in an <code>ADOStoreChannel</code>.
    /// </summary>
    public class DotNetConfigurator : Configurator
    {
        #region instance fields

        private const String USERID_PARAM = "User ID";
        private const String PASSWORD_PARAM = "Password";

        /// <summary>
        /// The connection class (APConnectionClass) that selects the PostgreSQL provider.
        /// </summary>
        public const String NPGSQL_CONNECTION = "NpgsqlConnection";

        private StoreConfig config;

        #endregion
        #region constructor

        /// <summary>
        /// The cast throws early if the channel config is not a DBMS config.
        /// </summary>
        public DotNetConfigurator(StoreConfig config) : base(config)
        {
            this.config = config;
            DBMSChannelConfig dbmsConfig = (DBMSChannelConfig) config.GetChannelConfig();
        }

        #endregion
        #region Configurator method implementations


        public override void SetupDatastore(){}


        public override String[] NeededProperties()
        {
            return new String[0];
        }


        /// <summary>
        /// The returned unit has no pool, so Release does not hand it back to any channel.
        /// </summary>
        public override StoreChannelUnit InitializeDatastore()
        {
            return CreateWorkUnit(null);
        }


        /// <summary>
        /// Opens connections until the pool reports it is full, five by default. If opening throws,
        /// the exception leaves here and the units already opened stay open.
        /// </summary>
        public override StoreChannel StartDatastore()
        {
            ADOStoreChannel sc = new ADOStoreChannel();
            ChannelUnitBase wu;
            bool connecting = false;
            do{
                wu = CreateWorkUnit(sc);
                connecting = wu != null && sc.AddWorkUnit(wu);
            }while (connecting);

            return sc;
        }


        public override void StopDatastore(){}


        public override void ReleaseDatastore(){}
        #endregion

        #region private methods

        /// <summary>
        /// Each call opens a new connection at once, so a bad connection string fails here.
        /// </summary>
        private ChannelUnitBase CreateWorkUnit(StoreChannel pool)
        {
            DBMSChannelConfig dbmsConfig = (DBMSChannelConfig) config.GetChannelConfig();
            String connectionString = dbmsConfig.GetUrl();
            // The connection class named by the configuration picks the provider; OLE DB unless
            // it names the PostgreSQL one.
            IDbConnection connection = NPGSQL_CONNECTION.Equals(dbmsConfig.GetDriver()) ? (IDbConnection) new Npgsql.NpgsqlConnection(connectionString) : new OleDbConnection(connectionString);
            connection.Open();

            return new DBMSChannelUnit(pool, connection);
        }

        #endregion
    }
}
