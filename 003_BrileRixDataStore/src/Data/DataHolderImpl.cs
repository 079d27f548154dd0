/*
 * Holds the property values of one data holder in a hash map keyed by property name, and checks
 * names and indexes against the holder's class. The typed getters all go through Get(name), which
 * looks up a plain name directly and otherwise parses a dotted or bracketed path and recurses into
 * nested holders. Unindexed writes through Set record the property name in a touched list, and
 * clearing a reference records the old holder in a trash list, unless change tracking is ignored.
 * Add creates the list for an indexed property on first use. IsUpToDate reports whether either
 * tracking list exists, and Dump renders the holder tree recursively.
 */
using System;
using System.Text;
using String_Builder = BrileRix.System_Mappings.StringBuilder;

using BrileRix.Framework;
using BrileRix.Framework.Util;
using Util = BrileRix.Util;
using BrileRix.Framework.Lang;

namespace BrileRix.DataStore.Data {
     using Support = BrileRix.Framework.Support;
     /// <summary>
     /// _trash and _touched stay null until something is first recorded, and IsUpToDate relies on
     /// that null state.
     /// </summary>
     public class DataHolderImpl : DataHolder {
        private const string INDENT = "  ";
        /// <summary>
        /// When ignoreChanges is true, Removed and Touched skip recording unless they are called
        /// with force set to true.
        /// </summary>
        public DataHolderImpl(DataHolderClass clazz, bool ignoreChanges) : base(  false )  {
            _clazz = clazz;
            _values = new JHashMap();
            _ignoreChanges = ignoreChanges;
        }
        public override DataHolderClass GetDataHolderClass() {
            return _clazz;
        }
        public override Object Get(String name) {
            // -1 is the "no index" marker checked throughout Get and Set.
            return Get(name,  - 1);
        }
        public override String GetString(String name) {
            Object obj = Get(name);
            if (obj != null) {
                return obj.ToString();
            }  
            return null;
        }
        /// <summary>
        /// Accepts a String, JInteger or JLong value and throws DataHolderException for null or any
        /// other type.
        /// </summary>
        public override int GetInt(String name) {
            Object obj = Get(name);
            String message;
            if (obj == null) {
                message = TxtMgr.GetText("cannot-convert-null-err", "int", name, GetName());
                TraceHelper.Error( Logger , message);
                throw new DataHolderException(message);
            }  
            else if (obj is String) {
                // A string is parsed here, so a non-numeric string fails inside the parse and not
                // through ConversionError.
                return JInteger.ParseInt((String)obj);
            }  
            else if (obj is JInteger) {
                return ((JInteger)obj).IntValue();
            }  
            else if (obj is JLong) {
                // A JLong is narrowed through IntValue, so this branch reports no error for values
                // outside the int range.
                return ((JLong)obj).IntValue();
            }  
            else {
                throw ConversionError(obj,  "int" );
            }  
        }
        /// <summary>
        /// Also accepts a JDate, returning its GetTime value, so a date can be read back as a long.
        /// </summary>
        public override long GetLong(String name) {
            Object obj = Get(name);
            String message;
            if (obj == null) {
                message = TxtMgr.GetText("cannot-convert-null-err", "long", name, GetName());
                TraceHelper.Error( Logger , message);
                throw new DataHolderException(message);
            }  
            else if (obj is String) {
                return JLong.ParseLong((String)obj);
            }  
            else if (obj is JInteger) {
                return ((JInteger)obj).IntValue();
            }  
            else if (obj is JLong) {
                return ((JLong)obj).LongValue();
            }  
            else if (obj is JDate) {
                return ((JDate)obj).GetTime();
            }  
            else {
                throw ConversionError(obj,  "long" );
            }  
        }
        public override JDate GetDate(String name) {
            Object obj = Get(name);
            String message;
            if (obj == null) {
                message = TxtMgr.GetText("cannot-convert-null-err", "long", name, GetName());
                TraceHelper.Error( Logger , message);
                throw new DataHolderException(message);
            }  
            else if (obj is JDate) {
                return ((JDate)obj);
            }  
            else if (obj is JLong) {
                // A JLong is used as the time value for a new JDate, which mirrors the JDate
                // branch of GetLong.
                return new JDate(((JLong)obj).LongValue());
            }  
            else {
                throw ConversionError(obj,  "date" );
            }  
        }
        public override bool GetBoolean(String name) {
            Object obj = Get(name);
            String message;
            if (obj == null) {
                message = TxtMgr.GetText("cannot-convert-null-err", "boolean", name, GetName());
                TraceHelper.Error( Logger , message);
                throw new DataHolderException(message);
            }  
            else if (obj is String) {
                // The string is converted by JBoolean.ValueOf, and only a String or JBoolean value
                // is accepted.
                return JBoolean.ValueOf((String)obj).BooleanValue();
            }  
            else if (obj is JBoolean) {
                return ((JBoolean)obj).BooleanValue();
            }  
            else {
                throw ConversionError(obj,  "boolean" );
            }  
        }        
        /// <summary>
        /// Builds and logs the exception but returns it without throwing, so callers write "throw
        /// ConversionError(...)" and every branch visibly ends.
        /// </summary>
        private DataHolderException ConversionError(Object obj, String s) {
            // obj is non-null here because each caller has already thrown for null before reaching
            // this point.
            String converrmsg = TxtMgr.GetText("cannot-convert-err", obj.GetType().FullName, s);
            TraceHelper.Error( Logger , converrmsg);
            return new DataHolderException(converrmsg);
        }
        /// <summary>
        /// The direct map entry is checked first, and the name is parsed as a path only when that
        /// lookup yields null. Trace for "items[2].price" with index -1: the lookup misses, the
        /// path gives root "items", index 2 and remainder "price", Get("items", 2) returns list
        /// element 2, and that holder's Get("price") is the result. A property stored as null also
        /// goes down the path branch.
        /// </summary>
        public override Object Get(String name, int index) {
            bool traceOn = Logger.IsLoggable( /*NOCONVERT*/ BrileRix.Logging.Level.FINEST);
            if (traceOn) {
                TraceHelper.Enter( Logger , "get",  Support.ToString( GetName() )  +  "." +  Support.ToString( name ), index);
            }  
            CheckNameNotNull(name);
            Object obj = _values.Get(name);
            if (obj == null) {
                DataHolderProperty.PropertyPath prop = DataHolderProperty.PropertyPath.GetPropertyPath(name);
                if (prop != null) {
                    Object element = Get(prop.GetRoot(), prop.GetIndex());
                    if (element is DataHolder) {
                        // The caller's index applies to the last path segment, so "a.b" with index
                        // 3 returns element 3 of b inside the holder stored under a.
                        if (index == -1) {
                            obj = ((DataHolder)element).Get(prop.GetRemainder());
                        } else {
                            obj = ((DataHolder)element).Get(prop.GetRemainder(), index);
                        }
                    } else {
                        String badpatheltmsg = TxtMgr.GetText ("pathelt-not-a-node-err",
                                                               name,
                                                               prop.GetRoot(),
                                                               _clazz.GetName(),
                                                               element == null ? "null" : element.GetType().FullName);

                        TraceHelper.Error( Logger , badpatheltmsg);
                        throw new DataHolderException(badpatheltmsg);
                    }
                } else {
                    // For a plain name with no value, this only validates the property, and a
                    // known property then returns null rather than failing.
                    CheckParameters(name,  index != -1 );
                }  
            } 
            else {
                if (index != -1) {
                    // Indexing requires the stored value to be an IJList, and any other stored
                    // type throws.
                    if (obj is IJList) {
                        obj = ((IJList)obj).Get(index);
                    } else {
                        String indexNonListMsg = TxtMgr.GetText ("cannot-index-non-list-object-err", 
                                                                 name, 
                                                                 _clazz.GetName(),
                                                                 obj.GetType().FullName);
                        TraceHelper.Error( Logger , indexNonListMsg);
                        throw new DataHolderException(indexNonListMsg);
                    }
                }
            }
            if (traceOn) {
                TraceHelper.Leave( Logger , "get", obj);
            }  
            return obj;
        }
        public override void Set(String name, Object value) {
            Set(name,  -1, value);
        }
        public override void Set(String name, int value) {
            Set(name, new JInteger(value));
        }
        public override void Set(String name, bool value) {
            Set(name, new JBoolean(value));
        }
        public override void Set(String name, long value) {
            Set(name, new JLong(value));
        }
        /// <summary>
        /// For index -1 the whole value is replaced and the name is recorded as touched. For any
        /// other index, one element of an existing list is replaced and nothing is recorded.
        /// </summary>
        public override void Set(String name, int index, Object value) {
            bool traceOn = Logger.IsLoggable( /*NOCONVERT*/ BrileRix.Logging.Level.FINEST);
            if (traceOn) {
                TraceHelper.Enter( Logger , "set",  Support.ToString( GetName() )  +  "." +  Support.ToString( name ), index, value);
            }  
            CheckParameters(name,  index != -1 );
            if (index == -1) {
                // GetProperty cannot return null here, because CheckParameters has already thrown
                // for unknown names.
                if (_clazz.GetProperty(name).IsReference()) {
                    if (value == null) {
                        // Only an assignment of null records the previous holder as removed.
                        // Assigning a new non-null holder does not put the old one in the trash
                        // list.
                        DataHolder d = (DataHolder) _values.Get(name);
                        if (d != null) {
                            Removed(d,  false );
                        }  
                    }
                    Touched(name, false);
                }  
                else {
                        Touched(name, false);
                }
                _values.Put(name, value);
            }  
            else {
                // The list must already exist, either from Add or an earlier Set, and setting an
                // index on a property with no list throws.
                JArrayList collection = (JArrayList) _values.Get(name);
                if (collection == null) {
                    String emptyIndexMsg = TxtMgr.GetText("cannot-set-empty-index-err", name, _clazz.GetName());
                    TraceHelper.Error( Logger , emptyIndexMsg);
                    throw new DataHolderException(emptyIndexMsg);
                }  
                collection.Set(index, value);
            }
            if (traceOn) {
                TraceHelper.Leave( Logger , "set");
            }  
        }
        /// <summary>
        /// The property must be indexed. The first Add creates the list as a DataHoldersImpl bound
        /// to this holder and property. Add itself records nothing as touched.
        /// </summary>
        public override void Add(String name, Object value) {
            bool traceOn = Logger.IsLoggable( /*NOCONVERT*/ BrileRix.Logging.Level.FINEST);
            if (traceOn) {
                TraceHelper.Enter( Logger , "add",  Support.ToString( GetName() )  +  "." +  Support.ToString( name ), value);
            }
            CheckParameters(name, true);
            JArrayList col = (JArrayList) _values.Get(name);
            if (col == null) {
                col = new DataHoldersImpl(this, _clazz.GetProperty(name));
                _values.Put(name, col);
            }  
            col.Add(value);
            if (traceOn) {
                TraceHelper.Leave( Logger , "add");
            }  
        }
        public override DataHolder AddInstance(String name)
        {
            // The new instance comes from the factory and is then appended through Add, so the
            // property must be indexed.
            DataHolder dh = NewInstance(name);
            Add(name, dh);
            return dh;                
        } 
        
        /// <summary>
        /// The factory is checked before the name, so a missing factory is reported even for an
        /// unknown property. The new holder is built from the property's type name and is not
        /// stored.
        /// </summary>
        public override DataHolder NewInstance(String name) {
            DataHolderFactory factory = _clazz.GetFactory();
            if (factory == null) {
                String msg = TxtMgr.GetText("no-factory-found-err", name, GetName());
                TraceHelper.Error( Logger , msg);
                throw new DataHolderException(msg);
            }
            CheckParameters(name,  false );
            DataHolderProperty property = _clazz.GetProperty(name);
                        
            return factory.NewInstance(property.GetTypeName());
        }
        /// <summary>
        /// Passing force as true records the removal even when changes are ignored. The same holder
        /// may be added more than once.
        /// </summary>
        public override void Removed(BrileRix.DataStore.Data.DataHolder dh, bool force) {
            if (!force && _ignoreChanges) {
                return ; 
            }  
            if (_trash == null) {
                _trash = new JArrayList();
            }  
            _trash.Add(dh);
        }
        public override void Touched(String name, bool force) {
            if (!force && _ignoreChanges) {
                return ; 
            } 
            if (_touched == null) {
                _touched = new JArrayList();
            }  
            // A name is appended on every call, so setting a property twice lists it twice.
            _touched.Add(name);
        }
        public override BrileRix.Framework.Util.IJList GetRemovedDataHolderProperties() {
            return _trash;
        }
        /// <summary>
        /// Returns null when nothing has been removed, but an empty list when there are removals
        /// and none has a class name exactly equal to propertyTypeName.
        /// </summary>
        public override BrileRix.Framework.Util.IJList GetRemovedDataHolderForProperty(String propertyTypeName) {
            if (_trash != null)
            {
                IJList dhForPropertyList = new JArrayList();
                for (int i = 0; i < _trash.Size(); i++)
                {
                    BrileRix.DataStore.Data.DataHolder dh = (BrileRix.DataStore.Data.DataHolder)_trash.Get(i);
                    if (dh != null && dh.GetDataHolderClass().GetName().Equals(propertyTypeName))
                    {
                        dhForPropertyList.Add(dh);
                    }
                }
                return dhForPropertyList;
            }
            else
                return null;
        }
        public override BrileRix.Framework.Util.IJList GetChangedProperties() {
            return _touched;
        }
        /// <summary>
        /// Passing null here, together with a null changed list, makes IsUpToDate return true
        /// again.
        /// </summary>
        public override void SetRemovedDataHolderProperties(BrileRix.Framework.Util.IJList value) {
            _trash = value;
        }
        public override void SetChangedProperties(BrileRix.Framework.Util.IJList value) {
            _touched = value;
        }
        /// <summary>
        /// The class name forms the first line, and each nesting level adds INDENT. Example: a
        /// holder of class "X" with scalar id 7 and a reference r whose property n is "y" gives
        /// "X\n  id = 7\n  r\n    n = y\n".
        /// </summary>
        public override String Dump() {
            StringBuilder sb = String_Builder.append( new StringBuilder(GetDataHolderClass().GetName()),  "\n" );
            Dump(this, sb,  INDENT );
            return sb.ToString();
        }
        /// <summary> Recursive function for formatting a dump of a data holder.
        /// </summary>
        /// <param name="dh">the data holder to format.
        /// </param>
        /// <param name="sb">the string buffer to add the formatted output to.
        /// </param>
        /// <param name="indent">the indent to use when adding lines to the string buffer.
        /// </param>
        private void Dump(DataHolder dh, StringBuilder sb, String indent) {
            // Values are read through dh.Get, so nested holders of any DataHolder implementation
            // are rendered the same way.
            DataHolderClass holderClass = dh.GetDataHolderClass();
            IJList properties = holderClass.GetProperties();
            for (int i = 0; i < properties.Size(); ++i) {
                DataHolderProperty prop = (DataHolderProperty) properties.Get(i);
                Object value = dh.Get(prop.GetName());
                // A null reference or a null indexed value falls through to the scalar branch and
                // prints "name = null".
                if (prop.IsReference() && value != null) {
                    String_Builder.append( String_Builder.append( String_Builder.append( sb,  indent ), prop.GetName() ),  "\n" );
                    Dump((DataHolder) value, sb,  Support.ToString( indent )  +  Support.ToString( INDENT ));
                }  
                else if (prop.IsIndexed() && value != null) {
                    IJList list = (IJList) value;
                    for (int j = 0; j < list.Size(); j++) {
                        String_Builder.append( String_Builder.append( String_Builder.append( String_Builder.append( String_Builder.append( sb,  indent ), prop.GetName() ), "[" ), JInteger.ToString( j ) ), "]" );
                        // Elements of an indexed property are cast to DataHolder, and each
                        // non-null element is dumped one level deeper under a "name[j]" line.
                        DataHolder holder = (DataHolder) list.Get(j);
                        if (holder == null) {
                            String_Builder.append(sb, " = null\n");
                        }  
                        else {
                            String_Builder.append(sb, "\n");
                            Dump(holder, sb,  Support.ToString( indent )  +  Support.ToString( INDENT ));
                        }  
                    }  
                }  
                else {
                    String_Builder.append( String_Builder.append( sb,  indent ), prop.GetName() );
                    String_Builder.append(sb, " = ");
                    if (value == null) {
                        String_Builder.append(sb, "null\n");
                    }  
                    else {
                        String_Builder.append(sb,  Support.ToString( value.ToString() )  +  "\n");
                    }  
                }  
            }  
        }
        /// <summary>
        /// True only while neither tracking list has been created, or after both have been set back
        /// to null.
        /// </summary>
        public override bool IsUpToDate() {
            return (_trash == null && _touched == null);
        }
        /// <summary>
        /// Throws for a null or unknown name, and for a non-indexed property when indexed is true.
        /// Passing false accepts indexed properties too.
        /// </summary>
        private void CheckParameters(String name,  bool indexed ) {
            CheckNameNotNull(name);
            DataHolderProperty prop = _clazz.GetProperty(name);
            if (prop == null) {
                String unknownPropertyMsg = TxtMgr.GetText("unknown-property-err", name, _clazz.GetName());
                TraceHelper.Error( Logger , unknownPropertyMsg);
                throw new DataHolderException(unknownPropertyMsg);
            }  
            if (( indexed ) && (!prop.IsIndexed())) {
                String indexmsg = TxtMgr.GetText("not-indexed-property-err", name, _clazz.GetName());
                TraceHelper.Error( Logger , indexmsg);
                throw new DataHolderException(indexmsg);
            }  
        }
        private void CheckNameNotNull(String name) {
            if (name == null) {
                String nullname = TxtMgr.GetText("specified-null-property-err", _clazz.GetName());
                TraceHelper.Error( Logger , nullname);
                throw new DataHolderException(nullname);
            }  
        }
        /// <summary>
        /// Supplies the class name used in error messages and trace output.
        /// </summary>
        public virtual String GetName() {
            return _clazz.GetName();
        }
        public override void SetIgnoreChanges(bool ignoreChanges) {
            _ignoreChanges = ignoreChanges;
        }
        public override bool GetIgnoreChanges() {
            return _ignoreChanges;
        }
        private static readonly String CLASS_NAME =  Support.ToString( "com.brilerix.datastore.data" )  +  ".DataHolderImpl";
        /// <summary>
        /// Resolves the error text keys used in every DataHolderException message here.
        /// </summary>
        private static readonly BrileRix.Util.Text.TextManager TxtMgr = Package.Errors;
        private static BrileRix.Logging.Logger Logger = BrileRix.Logging.Logger.GetLogger(CLASS_NAME);
        private DataHolderClass _clazz;
        private JHashMap _values;
        private IJList _trash;
        private IJList _touched;
        private bool _ignoreChanges;
    }
}
