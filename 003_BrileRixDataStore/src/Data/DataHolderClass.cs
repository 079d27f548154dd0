/*
 * Describes one kind of data holder: a name, an ordered list of property descriptors, an optional
 * factory, per-channel schema mappings and a command cache. Every constructor chains to the
 * name-only one, which rejects reserved primitive type names by throwing DataHolderException.
 * NewInstance creates DataHolderImpl objects bound to this description. The static helpers use the
 * same reserved-name table to check names and to map type names to wrapper types.
 */
namespace BrileRix.DataStore.Data
{
    using System;
    using BrileRix.DataStore.Broker;
    using BrileRix.DataStore.Broker.Mapping;
    using BrileRix.DataStore.Store;
    using BrileRix.DataStore.Util;
    using BrileRix.Framework.Lang;
    using BrileRix.Framework.Util;
    using BrileRix.Logging;
    using BrileRix.Util.Text;

    public class DataHolderClass : SchemaMapping
    {
        private static readonly string CLASS_NAME = "com.brilerix.datastore.data" + ".DataHolderClass";
        private static readonly TextManager TxtMgr = Package.Errors;
        private static Logger Logger = Logger.GetLogger(CLASS_NAME);

        private string _name = null;
        private DataHolderFactory _factory = null;

        // For the DataStore's Schema Mapping
        private SchemaMappingImpl _schemaMappingImpl = null;

        // For the DataStore's command caching
        private StoreCommandCacheImpl _commandCache = null;

        /// <summary>
        /// ReservedNames and ReservedNamesTypes are parallel arrays matched by index, so they must
        /// keep the same length and order; for example "Long" lowercases to "long", which is at
        /// index 2 and maps to JLong.
        /// </summary>
        public static readonly string[] ReservedNames = { "string", "int", "long", "boolean", "date" };
        public static readonly Type[] ReservedNamesTypes = { typeof(string), typeof(JInteger), typeof(JLong), typeof(JBoolean), typeof(JDate) };

        private JArrayList _properties;

        /// <summary>
        /// The mapping store and cache are built before the name check, and a null name passes
        /// because ReservedNameEntry returns -1 for null.
        /// </summary>
        public DataHolderClass(string name)
        {
            // For the DataStore's schema mapping.
            _schemaMappingImpl = new SchemaMappingImpl();

            // For the DataStore's command caching.
            _commandCache = new StoreCommandCacheImpl();

            if (IsNameReserved(name))
            {
                string msg = TxtMgr.GetText("name-type-is-reserved-err", name);
                TraceHelper.Error(Logger, msg);
                throw new DataHolderException(msg);
            }

            _name = name;
            _properties = new JArrayList();
        }

        public DataHolderClass(string name, JArrayList properties)
            : this(name)
        {
            // The reserved-name check in the chained constructor runs before any properties are
            // added.
            _properties.AddAll(properties);
        }

        public DataHolderClass(string name, DataHolderFactory factory)
            : this(name)
        {
            _factory = factory;
        }

        protected internal virtual DataHolderFactory GetFactory()
        {
            return _factory;
        }

        protected internal virtual void SetFactory(DataHolderFactory dhf)
        {
            _factory = dhf;
        }

        /// <summary>
        /// Each call returns a new DataHolderImpl, and the parameterless overload passes false, so
        /// changes are tracked by default.
        /// </summary>
        public virtual DataHolder NewInstance(bool ignoreChanges)
        {
            DataHolder dh = new DataHolderImpl(this, ignoreChanges);

            return dh;
        }

        public virtual DataHolder NewInstance()
        {
            return NewInstance(false);
        }

        public virtual IJList GetProperties()
        {
            // The internal list is returned as is, so callers that add to or remove from it change
            // this class's properties.
            return _properties;
        }

        /// <summary>
        /// Returns the property with the given name.  This method avoids
        /// the use of reflection.
        /// </summary>
        /// <param name="name">the property name</param>
        /// <returns>the matching property, or null</returns>
        public virtual DataHolderProperty GetProperty(string name)
        {
            // Linear, case-sensitive scan that returns the first exact match, so with duplicate
            // names the earlier property wins; a null name matches nothing and yields null.
            for (int i = 0; i < _properties.Size(); i++)
            {
                DataHolderProperty dhProperty = (DataHolderProperty)_properties.Get(i);
                if (dhProperty.GetName().Equals(name))
                {
                    return dhProperty;
                }
            }

            return null;
        }

        public virtual void AddProperty(DataHolderProperty property)
        {
            // Duplicates are not checked, so a second property with an existing name can never be
            // found by GetProperty.
            _properties.Add(property);
        }

        public virtual string GetName()
        {
            return _name;
        }

        private static int ReservedNameEntry(string name)
        {
            if (name == null)
            {
                return -1;
            }

            // Lowercasing makes the match case-insensitive, so "INT" and "Int" are both reserved.
            string nameToCheck = name.ToLower();
            for (int i = 0; i < ReservedNames.Length; i++)
            {
                string n = ReservedNames[i];
                if (nameToCheck.Equals(n))
                {
                    return i;
                }
            }

            return -1;
        }

        public static bool IsNameReserved(string name)
        {
            int entry = ReservedNameEntry(name);
            return !(entry == -1);
        }

        public static Type TypeToClass(string type)
        {
            // Names outside the table, including null, give null rather than an error.
            int entry = ReservedNameEntry(type);
            if (!(entry == -1))
            {
                return ReservedNamesTypes[entry];
            }
            else
                return null;
        }

        //
        // Schema Mapping
        //
        public virtual void SetSchemaMapping(StoreChannelConfig config, object schema)
        {
            // Mappings are kept separately per channel config, so one holder class can have a
            // different schema for each store channel.
            _schemaMappingImpl.SetSchemaMapping(config, schema);
        }

        public virtual object GetSchemaMapping(StoreChannelConfig config)
        {
            return _schemaMappingImpl.GetSchemaMapping(config);
        }
    }
}
