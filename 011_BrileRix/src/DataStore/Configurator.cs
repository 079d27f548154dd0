using BrileRix.Framework;
using BrileRix.Framework.Util;
using BrileRix.Logging;
using BrileRix.Util;

namespace BrileRix.DataStore {
    /// <summary>
    /// Base for data store setup. Holds string properties set before the store is started.
    /// </summary>
    public abstract class Configurator
    {
        /////// Variables ////////////////////////////////////////////////////

        private const string PACKAGE_NAME = "com.brilerix.datastore";

        private static readonly string CLASS_NAME = PACKAGE_NAME + ".Configurator";

        private static Logger Logger = Logger.GetLogger(CLASS_NAME);
        /// <summary>
        /// The folder that we'll put the database into.
        /// </summary>
        public static string PROP_DIRECTORY = "dir";
        private bool IsDotNet;

        private JHashMap Properties;

        private DataStoreConfig Config;

        /////// Operations ///////////////////////////////////////////////////

        /// <summary>
        /// Initializes a new Configurator.</summary>
        public Configurator(DataStoreConfig config)
        {
            // The map is made on the first SetProperty. Until then every GetProperty returns null.
            Properties=null;
            IsDotNet = ObjectUtil.IsDotNet();
            Config = config;
        }

        protected internal virtual Logger GetLogger () {
            return Logger;
        }

        /// <summary>
        /// Store configuration information.</summary>
        public virtual void SetProperty (string property,string value) {
            if (Properties == null) {
                Properties = new JHashMap(); }
            // Only the value is logged at FINEST, not the property name.
            if (Logger.IsLoggable(Level.FINEST)) {
                Logger.Log(Level.FINEST,value); }
            Properties.Put(property,value);
        }

        /// <summary>
        /// Get configuration information.</summary>
        public virtual string GetProperty (string property) {
            object value = null;
            if (Properties != null) {
                value=Properties.Get(property); }
            // A missing key gives null. Any stored value comes back through ToString.
            string s = value == null ? null : value.ToString();
            if (Logger.IsLoggable(Level.FINEST)) {
                Logger.Log(Level.FINEST,BrileRix.Framework.Support.ToString(property)+"="
                           +BrileRix.Framework.Support.ToString(s)); }
            return s;
        }

        /// <summary>
        /// Prepare data store without ApEnvironment once.</summary>
        ///
        /// <returns>
        /// A WorkUnit instance that can be used to initialize database and
        /// tables.</returns>
        public abstract WorkUnit InitializeDataStore();

        /// <summary>
        /// Returns a pool of WorkUnits for the application to use.</summary>
        public abstract WorkUnitPool StartDataStore();

        public abstract void SetupDataStore();

        /// <summary>
        /// Names of the properties a subclass needs set. An empty array means none.
        /// </summary>
        public abstract string[] NeededProperties();
    }
}
