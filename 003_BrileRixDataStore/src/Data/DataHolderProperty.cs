using System;

using BrileRix.Framework;
using BrileRix.Framework.Util;
using StringSupport = BrileRix.Framework.Lang.StringSupport;
using BrileRix.Framework.Lang;
using BrileRix.DataStore.Broker.Mapping;
using BrileRix.DataStore.Store;

using BrileRix.Logging;
using Util = BrileRix.Util;

namespace BrileRix.DataStore.Data {
    using Support = BrileRix.Framework.Support;
    /// <summary>
    /// Describes one property of a DataHolderClass: its name, type name, CLR type, whether it is
    /// indexed, and whether it holds another record. Schema mappings are delegated per store
    /// channel.
    /// </summary>
    public class DataHolderProperty:SchemaMapping
    {
        /// <summary> Separates JClass paths into components</summary>
        internal class PropertyPath
        {
            /// <summary> Get the root of the path.</summary>
            public virtual String GetRoot()
            {
                return _root;
            }
            /// <summary> Get reference to the remainder of the path, minus the first delimiter.
            /// </summary>
            /// <returns>      
            /// </returns>
            public virtual String GetRemainder()
            {
                return _remainder;
            }
            /// <summary> Get the index specified for the root of the property path.
            /// -1 signifies no index specified.
            /// </summary>
            public virtual int GetIndex()
            {
                return _index;
            }

            /// <summary> The '.' character in a compound property expression.</summary>
            internal const char PROPERTY_PATH_DELIMITER = '.';
            /// <summary> Denotes indexing value not specified</summary>
            private const int NO_INDEX = - 1;
            /// <summary> The root of the path</summary>
            private String _root;
            /// <summary> The remainder of the path after the first delimiter</summary>
            private String _remainder;
            /// <summary> The index of the root</summary>
            private int _index;
            /// <summary> Create a PropertyPath from its components
            /// </summary>
            /// <param name="root">the root of the property path
            /// </param>
            /// <param name="remainder">the remainder of the path, less the first delmiter
            /// </param>
            /// <param name="index">the index of the root of the property, -1 if not indexed
            /// </param>
            internal PropertyPath (String root, String remainder, int index)
            {
                _root = root;
                _remainder = remainder;
                _index = index;
            }

            /// <summary>
            /// Splits at the first '.': "a[3].b.c" gives root "a", index 3 and remainder "b.c". A
            /// name without '.' yields a path only if it contains '[', with a null remainder. A
            /// plain name yields null.
            /// </summary>
            public static PropertyPath GetPropertyPath (String path)
            {
                int dot = path.IndexOf (PROPERTY_PATH_DELIMITER);
                int index = NO_INDEX; // indicates no index specified

                if (dot != -1) {
                    String remainder = StringSupport.Substring (path, dot + 1, path.Length);
                    String root = StringSupport.Substring (path, 0, dot);
                    return ProcessIndex (root, remainder);
                } else {
                    if (path.IndexOf ('[') != -1) {
                        return ProcessIndex (path, null);
                    }
                }

                return null;
            }

            private static PropertyPath ProcessIndex (String root, String remainder)
            {
                int index = NO_INDEX; // indicates no index specified
                // Only the first '[' and first ']' of the root are used. A missing ']', or one
                // before '[', is an error, and the text between them must parse as an int.
                int start_index = root.IndexOf ('[');
                if (start_index != -1) {
                    int end_index = root.IndexOf (']');
                    if (end_index == -1 || end_index <= start_index) {
                        String indexex = TxtMgr.GetText ("invalid-indexed-property-err", root);
                        TraceHelper.Error (Logger , indexex);
                        throw new DataHolderException (indexex);
                    }
  
                    index = JInteger.ParseInt (StringSupport.Substring (root, start_index + 1, end_index));
                    // Anything after ']' is dropped, so "a[1]x" gives root "a".
                    root = StringSupport.Substring (root, 0, start_index);
                }
                return new PropertyPath (root, remainder, index);
            }
        }

        private static readonly String CLASS_NAME =  Support.ToString( "com.brilerix.datastore.data" )  +  ".DataHolderProperty";
        private static readonly BrileRix.Util.Text.TextManager TxtMgr = Package.Errors;
        private static BrileRix.Logging.Logger Logger = BrileRix.Logging.Logger.GetLogger(CLASS_NAME);
        private SchemaMappingImpl _schemaMappingImpl = new SchemaMappingImpl();
        private String _name;
        private Type _clazz;
        private String _type;
        private bool _indexed;
        private bool _isReference;
        public DataHolderProperty(String name, String type, Type clazz) : this(name, type, clazz, false)
        {
        }
        public DataHolderProperty(String name, String type, Type clazz, bool indexed)
        {
            _name = name;
            _clazz = clazz;
            _type = type;
            _indexed = indexed;
            // The property counts as a reference when its type is a DataHolderClass.
            if (typeof(DataHolderClass).IsAssignableFrom (_clazz)) {
                _isReference = true;
            } else {
                _isReference = false;
            }
        }
        public virtual String GetName ()
        {
            return _name;
        }
        public virtual String GetTypeName ()
        {
            return _type;
        }
        public virtual Type GetTypeClass ()
        {
            return _clazz;
        }
        public virtual bool IsIndexed ()
        {
            return (_indexed != false);
        }
        /// <summary>Return true if is property is to another DataHolder object.</summary>
        public virtual bool IsReference ()
        {
            return _isReference;
        }

        public virtual void SetSchemaMapping (StoreChannelConfig config, object schema)
        {
            _schemaMappingImpl.SetSchemaMapping(config, schema);
        }

        public virtual object GetSchemaMapping (StoreChannelConfig config) {
            return _schemaMappingImpl.GetSchemaMapping(config);
        }
    }
}
