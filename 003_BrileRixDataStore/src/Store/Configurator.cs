using System;
using BrileRix.DataStore.Access.DBMS;
using BrileRix.DataStore.Util;
using BrileRix.Framework;
using BrileRix.Framework.Util;
using BrileRix.Logging;
using BrileRix.Util.Text;

namespace BrileRix.DataStore.Store
{
    using Support = BrileRix.Framework.Support;
    /// <summary> The Datastore configurator is an adapter from the config files to
    /// initializing the store.
    /// </summary>
    public abstract class Configurator
    {
        private const String PACKAGE_NAME = "com.brilerix.datastore.store";
        private static readonly String CLASS_NAME = PACKAGE_NAME + ".Configurator";
        private static Logger Logger = Logger.GetLogger(CLASS_NAME);

        private bool IsDotNet;
        private JHashMap Properties = null;
        private StoreConfig Config;

        /// <summary>
        /// The directory to place all database objects in.
        /// </summary>
        public static String PROP_DIRECTORY = "dir";

        /// <summary>
        /// Create configurator given a DatastoreConfig
        /// used to determine how to establish a Channel
        /// </summary>
        public Configurator(StoreConfig config)
        {
            IsDotNet = BrileRix.Util.ObjectUtil.IsDotNet();
            Config = config;
        }

        /// <summary>
        /// Returns the configrator's logger.
        /// </summary>
        protected internal virtual Logger GetLogger()
        {
            return Logger;
        }

        public abstract String[] NeededProperties();

        public abstract void SetupDatastore();


        public abstract StoreChannelUnit InitializeDatastore();
        public abstract StoreChannel StartDatastore();
        public abstract void StopDatastore();
        public abstract void ReleaseDatastore();

        /// <summary>
        /// The map is made on first use; a repeated property replaces the earlier value.
        /// </summary>
        public virtual void SetProperty(String property, String value)
        {
            if (Properties == null)
            {
                Properties = new JHashMap();
            }
            // Only the value is logged here, not the property name.
            if (Logger.IsLoggable(Level.FINEST))
                Logger.Log(Level.FINEST, value);
            Properties.Put(property, value);
        }


        public virtual String GetProperty(String property)
        {
            Object value = null;
            if (Properties != null)
                value = Properties.Get(property);

            // Unknown properties and an unset map both give null.
            String s = (value == null)? null : value.ToString();

            if (Logger.IsLoggable(Level.FINEST))
                Logger.Log(Level.FINEST, Support.ToString(property) + "=" + Support.ToString(s));
            return s;
        }
    }
}
