/*
 * Holds the state shared by every broker: the domain repositories that define data objects, the
 * store channel configuration, an option bit set, an optional type converter and an optional trace
 * buffer. Subclasses supply the transaction and data operations declared abstract here. An object
 * name is resolved by searching the domains in list order for a factory that defines it, and
 * NewInstance then uses that factory to create a holder. Close walks the same domains and clears
 * this configuration's schema mapping on every class and property.
 */
using System;
using BrileRix.DataStore.Broker.Query;
using BrileRix.DataStore.Data;
using BrileRix.DataStore.Domains.Impl;
using BrileRix.DataStore.Store;
using BrileRix.Framework;
using BrileRix.Framework.Util;
using BrileRix.Logging;
using BrileRix.Util.Text;

using System.Text;

namespace BrileRix.DataStore.Broker
{
    using Support = BrileRix.Framework.Support;
    /// <summary> Abstract class for the broker that consolidates the common methods.
    /// </summary>
    public abstract class BaseBroker : Broker
    {
        #region static fields

        private static readonly String CLASS_NAME = "com.brilerix.datastore.broker" + ".BaseBroker";
        private static readonly TextManager TxtMgr = Package.Errors;
        private static Logger Logger = Logger.GetLogger(CLASS_NAME);

        #endregion

        /// <summary>
        /// Searched in list order, so when two domains define the same object name, the earlier one
        /// wins.
        /// </summary>
        protected internal IJList _domains;
        /// <summary>
        /// Exists only while tracing is on; EnableTrace(false) hands it back and drops it.
        /// </summary>
        protected internal StringBuilder _bufferTrace;
        protected internal bool _enableTrace = false;
        private StoreChannelConfig _config;

        /// <summary>
        /// A bit set of Broker_Constants OPTION values, replaced as a whole by Initialize.
        /// </summary>
        protected internal int _options = 0;
        private TypeConverter _converter;

        public BaseBroker(IJList domains, StoreChannelConfig config)
        {
            _domains = domains;
            _config = config;
        }


        public virtual void Initialize()
        {
            // Resets the options to OPTION_NONE.
            Initialize(0);
        }

        public virtual void Initialize(int options)
        {
            _options = options;
        }


        public abstract void Begin();
        public abstract void Commit();
        public abstract IJList ReadAll(String objectName);
        public abstract IJList ReadById(String objectName, String id);

        public abstract SimpleQuery BuildQuery(String objectName, Criterion criterion, IJList args);
        public abstract void Remove(Object data);
        public abstract void Rollback();
        public abstract void Store(Object data);
        public abstract void Update(Object o);

        public virtual StringBuilder EnableTrace(bool enable)
        {
            StringBuilder res;
            if (enable)
            {
                // Enabling always starts a fresh buffer, so any text from an earlier trace that
                // was never collected is discarded.
                res = new StringBuilder();
                _bufferTrace = res;
            }
            else
            {
                // Disabling returns what was gathered, or null if tracing was already off.
                res = _bufferTrace;
                _bufferTrace = null;
            }
            _enableTrace = enable;
            return res;
        }


        public virtual bool HasEnableTrace()
        {
            return _enableTrace;
        }


        public virtual void AddTrace(String s)
        {
            // Checks the flag rather than the buffer; EnableTrace sets the two together.
            if (_enableTrace)
            {
                _bufferTrace.Append(s).Append("\n");
            }
        }

        /// <returns>a DataHolder from the object name that can be used in the send method
        /// </returns>
        public virtual DataHolder NewInstance(String name)
        {
            DataHolderFactory holderFactory = GetDataHolderFactory(name);
            if (holderFactory != null)
            {
                // The matching factory is asked for a holder by the same name.
                return holderFactory.NewInstance(name);
            }
            else
            {
                return null;
            }
        }

        /// <returns>the factory for the object of this name
        /// </returns>
        public virtual DataHolderFactory GetDataHolderFactory(String objectName)
        {
            // A null domain list yields no factory, as does a name that no domain defines; both
            // cases fall through to the log line below.
            if (_domains != null)
            {
                for (int indexDomain = 0; (indexDomain < _domains.Size()); indexDomain++)
                {
                    DomainsRepository domain = (DomainsRepository) _domains.Get(indexDomain);
                    if (domain.GetObjectFactory().HasObjectDefinition(objectName))
                    {
                        return domain.GetObjectFactory();
                    }
                }
            }
            if (Logger.IsLoggable(Level.FINE))
            {
                Logger.Finer("Couldn't find a factory for the object named " + Support.ToString(objectName));
            }
            return null;
        }


        /// <summary>
        /// set the config value to all objects holder with the null value
        /// </summary>
        public virtual void Close()
        {
            // This loop needs a non-null domain list.
            for (int indexDomain = 0; (indexDomain < _domains.Size()); indexDomain++)
            {
                DomainsRepository domain = (DomainsRepository) _domains.Get(indexDomain);
                DataHolderFactory factory = domain.GetObjectFactory();
                IJIterator itDataObject = factory.GetDefinitions();
                while (itDataObject.HasNext())
                {
                    String dataObjectKey = (String) itDataObject.Next();
                    DataHolderClass dataHolderClass = factory.GetObjectDefinition(dataObjectKey);
                    // Passing null clears the mapping held for this broker's configuration, first
                    // on the class and then on each of its properties.
                    dataHolderClass.SetSchemaMapping(_config, null);
                    IJList properties = dataHolderClass.GetProperties();

                    for (int indexObjProperty = 0; indexObjProperty < properties.Size(); indexObjProperty++)
                    {
                        DataHolderProperty propertyAttributes = (DataHolderProperty) properties.Get(indexObjProperty);
                        propertyAttributes.SetSchemaMapping(_config, null);
                    }
                }
            }
        }


        public virtual bool HasOption(int option)
        {
            // True only when every bit of option is set. With options 5 (OPTION_EMPTY_DATASTORE |
            // OPTION_ARCHIVE), HasOption(4) is true, while HasOption(2) and HasOption(6) are
            // false. HasOption(0) is always true.
            return (_options & option) == option;
        }


        public virtual StoreChannelConfig GetStoreChannelConfig()
        {
            return _config;
        }


        public virtual SimpleQuery BuildQuery(String s, Criterion criterion)
        {
            // The two-argument form is not supported here; callers use the overload with an
            // argument list, which subclasses implement.
            throw new System.NotSupportedException();
        }


        protected internal virtual void SetTypeConverter(TypeConverter converter)
        {
            // Set by subclasses; until then, GetTypeConverter returns null.
            _converter = converter;
        }


        public virtual TypeConverter GetTypeConverter()
        {
            return _converter;
        }
    }
}
