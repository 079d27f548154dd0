/*
 * Builds database work units from a DataStoreConfig. The constructor first writes the user name
 * and password into the configured connection string. Each work unit opens its own connection,
 * through Npgsql when the configured driver names it and through OLE DB otherwise. StartDataStore
 * keeps adding opened units to a new pool until the pool declines one. InitializeDataStore hands
 * out a single unit with no pool.
 */
using BrileRix.DataStore.DBMS;

using BrileRix.Framework.Util;

using System.Data;
using System.Data.OleDb;
using System.Text;

namespace BrileRix.DataStore.DBMS
{
    public class DotNetConfigurator : Configurator
    {
        /// <summary>
        /// These are the connection-string keys used for the credentials.
        /// </summary>
        private const string USERID_PARAM = "User ID";
        private const string PASSWORD_PARAM = "Password";

        /// <summary>
        /// The driver name that selects the PostgreSQL provider.
        /// </summary>
        public const string NPGSQL_CONNECTION = "NpgsqlConnection";
        private DataStoreConfig config;

        public DotNetConfigurator(DataStoreConfig config) : base(config)
        {
            this.config = config;
            string user = this.config.GetUserName();
            string pwd = this.config.GetPassword();

            // When either credential is set, it is added to the URL; for example, "Provider=P"
            // with user "u" and password "p" becomes "Provider=P;User ID=u;Password=p;".
            if (user!=null || pwd!=null) {
                StringBuilder sb = new StringBuilder(this.config.GetUrl()); 
                if ((user!=null) && (user.IndexOf(USERID_PARAM) < 0))
                {
                    // A separator is added only when the string does not already end in one, so no
                    // empty entry is produced.
                    if (sb[sb.Length - 1] != ';')
                        sb.Append(";");
                    sb.Append(USERID_PARAM);
                    sb.Append("=");
                    sb.Append(user);
                    sb.Append(";");
                }
                if ((pwd!=null) && (pwd.IndexOf(PASSWORD_PARAM) < 0))
                {
                    if (sb[sb.Length - 1] != ';')
                        sb.Append(";");
                    sb.Append(PASSWORD_PARAM);
                    sb.Append("=");
                    sb.Append(pwd);
                    sb.Append(";");
                }
                // The result is stored back into the config, so every later GetUrl, including the
                // one in CreateWorkUnit, returns the string with the credentials.
                this.config.SetUrl(sb.ToString());
            }
        }

        public override void SetupDataStore()
        {
        }

        public override string[] NeededProperties()
        {
            return new string[0];
        }

        public override WorkUnit InitializeDataStore()
        {
            // A null pool makes the unit's Release do nothing, so the caller must close it.
            return CreateWorkUnit(null);
        }

        public override WorkUnitPool StartDataStore()
        {
            ADOWorkUnitPool pool = new ADOWorkUnitPool();
            // The loop ends only when the pool declines a unit; an exception from opening a
            // connection propagates out of this method.
            while (true)
            {
                WorkUnit wu = CreateWorkUnit(pool);
                if (wu == null || !pool.AddWorkUnit(wu))
                    break;
            }
            return pool;
        }

        private WorkUnit CreateWorkUnit(WorkUnitPool pool)
        {       
            string url = config.GetUrl();    
            // The driver named by the configuration picks the provider; OLE DB unless it names the
            // PostgreSQL one.
            IDbConnection cn = NPGSQL_CONNECTION.Equals(config.GetDriver()) ? (IDbConnection) new Npgsql.NpgsqlConnection(url) : new OleDbConnection(url);
            // The connection is opened before it is wrapped, so each DBWorkUnit starts with a live
            // connection.
            cn.Open();
            return new DBWorkUnit(pool,cn); 
        }
    }
}
