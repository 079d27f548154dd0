/*
 * Reads and writes values on object graphs by dotted path, and converts values to the type a
 * target expects. Get and GetPossibleReadPropertyType walk a path from its first segment. Set,
 * GetReadPropertyType, GetWritePropertyType and GetPossibleWritePropertyType split off the last
 * segment and resolve the rest as a read. Each segment goes to GetProperty or SetProperty, which
 * try a getter or setter method, then a field, then an AwpxReflectionPropertyUtil property, then a
 * map key or a list, collection or array index. Method and field lookups are cached per type in
 * three static maps, each guarded by its own lock and shared by all callers, and values written to
 * members or array slots pass through MatchToType first.
 */
namespace BrileRix.Awpx.Utils {
    using System;
    using BrileRix.Framework.Lang;
    using BrileRix.Framework.Util;
    using BrileRix.Util;
    using System.Reflection;

    /// <summary>
    /// Holds only static members, so the caches below are process-wide and shared by every thread
    /// that calls into it.
    /// </summary>
    public class AwpxReflectionUtil {
        /// <summary>
        /// Two-level cache from a Type to an inner map of property name to getter MethodInfo. The
        /// outer map and every inner map are touched only inside lock(GetterClassMap), so the inner
        /// maps need no lock of their own.
        /// </summary>
        private static IJMap GetterClassMap = new JHashMap();
        /// <summary>
        /// Same shape as GetterClassMap but for setters, filled by GetSetterMethod under
        /// lock(SetterClassMap).
        /// </summary>
        private static IJMap SetterClassMap = new JHashMap();
        /// <summary>
        /// Same shape for FieldInfo lookups, filled by GetField under lock(FieldClassMap).
        /// </summary>
        private static IJMap FieldClassMap = new JHashMap();

        /// <summary>
        /// Shared zero and one values for each wrapper type. MatchToType hands these same instances
        /// out when it turns an empty string, a null or a boolean into a wrapper number, so one
        /// object may reach many callers.
        /// </summary>
        public static readonly JByte BYTE_ZERO = new BrileRix.Framework.Lang.JByte((byte)0);
        public static readonly JByte BYTE_ONE = new BrileRix.Framework.Lang.JByte((byte)1);
        public static readonly JShort SHORT_ZERO = new BrileRix.Framework.Lang.JShort((short)0);
        public static readonly JShort SHORT_ONE = new BrileRix.Framework.Lang.JShort((short)1);
        public static readonly JInteger INTEGER_ZERO = new BrileRix.Framework.Lang.JInteger(0);
        public static readonly JInteger INTEGER_ONE = new BrileRix.Framework.Lang.JInteger(1);
        public static readonly JLong LONG_ZERO = new BrileRix.Framework.Lang.JLong(0L);
        public static readonly JLong LONG_ONE = new BrileRix.Framework.Lang.JLong(1L);
        public static readonly JFloat FLOAT_ZERO = new BrileRix.Framework.Lang.JFloat(0.0F);
        public static readonly JFloat FLOAT_ONE = new BrileRix.Framework.Lang.JFloat(1.0F);
        public static readonly JDouble DOUBLE_ZERO = new BrileRix.Framework.Lang.JDouble(0.0);
        public static readonly JDouble DOUBLE_ONE = new BrileRix.Framework.Lang.JDouble(1.0);

        /// <summary>
        /// Private so the class is used only through its static members.
        /// </summary>
        private AwpxReflectionUtil() {
        }

        /// <summary>
        /// Cuts the full type name after its last '.' and then after its last '$'. Example:
        /// "A.B.Outer$Inner" becomes "Outer$Inner" after the first step and "Inner" after the
        /// second; a name with neither character is returned whole.
        /// </summary>
        public static string GetUnqualifiedName(Type cls) {
            string name = cls.FullName;
            int lastDot = name.LastIndexOf('.');
            if (lastDot > - 1) {
                name = System_Mappings.String.substring(name, lastDot + 1);
            }
            int dollar = name.LastIndexOf('$');
            if (dollar > - 1) {
                name = System_Mappings.String.substring(name, dollar + 1);
            }
            return name;
        }

        /// <summary>
        /// Resolves a dotted path left to right: the first segment goes to GetProperty and the rest
        /// recurses on the result. Example: for "order.customer.name", "order" is read from obj,
        /// then Get(order, "customer.name") reads "customer", then "name" is read as a single
        /// segment. A null value partway makes the next call throw ArgumentException from the check
        /// below.
        /// </summary>
        public static object Get(object obj, string path) {
            if (obj == null) {
                throw new ArgumentException("Can't evaluate '"+BrileRix.Framework.Support.ToString(path)+"' on a null object");
            }
            // A null path returns obj unchanged; an empty path is not special and reaches
            // GetProperty's empty-name check.
            if (path == null) {
                return obj;
            }
            int pos = path.IndexOf("."); 
            if (pos == - 1) {
                return GetProperty(obj, path);
            }
            string head = StringSupport.Substring(path, 0, pos);
            string tail = System_Mappings.String.substring(path, pos + 1);
            return Get(GetProperty(obj, head), tail);
        }


        /// <summary>
        /// Returns the type the last path segment reads, resolving everything before the last dot
        /// through Get on real values, so getters along the head run. The lookup order for the last
        /// segment mirrors GetProperty, but for maps, collections and arrays the type comes from
        /// the current entry and is only known when that entry is non-null.
        /// </summary>
        public static Type GetReadPropertyType(object obj, string path) {
            // Null path and null object raise NullReferenceException rather than
            // ArgumentException, so IsValidReadProperty does not turn them into false.
            if (path == null) {
                throw new NullReferenceException("No path specified for getReadPropertyType() in class '" + BrileRix.Framework.Support.ToString(obj) + "'");
            }
            if (obj == null) {
                throw new NullReferenceException("No object specified for getReadPropertyType() with path '" + BrileRix.Framework.Support.ToString(path) + "'");
            }
            int pos = path.LastIndexOf(".");
            if (pos == - 1) {
                // For declared members the declared type is returned: a getter's return type, a
                // field's type or the property type, not the runtime type of the value held.
                Type cls = obj.GetType();
                if (path.Equals("this")) {
                    return cls;
                }
                MethodInfo method = GetGetterMethod(cls, path);
                if (method != null) {
                    return method.ReturnType;
                }
                FieldInfo field = GetField(cls, path);
                if (field != null) {
                    return field.FieldType;
                }
                if (AwpxReflectionPropertyUtil.HasProperty(cls, path)) {
                    return AwpxReflectionPropertyUtil.GetPropertyType(cls, path);
                }
                // Here GetProperty reads the actual entry; a null entry falls to the exception
                // below, while a non-numeric or out-of-range index makes GetProperty throw its own
                // ArgumentException.
                if (obj is IJMap || obj is IJCollection || obj is Object[]) {
                    object value = GetProperty(obj, path);
                    if (value != null) {
                        return value.GetType();
                    }
                }
                throw new ArgumentException("No getter method, field, or property found in class '" + BrileRix.Framework.Support.ToString(obj.GetType().FullName) + "' for property '" + BrileRix.Framework.Support.ToString(path) + "'");
            }
            // Example: "a.b.c" splits at the last dot into head "a.b", read by Get, and tail "c",
            // whose type is taken from the object Get returned. If that object is null the
            // recursive call throws NullReferenceException.
            string head = StringSupport.Substring(path, 0, pos);
            string tail = System_Mappings.String.substring(path, pos + 1);
            return GetReadPropertyType(Get(obj, head), tail);
        }

        /// <summary>
        /// Works on types only and never reads a value, so it can answer for a class with no
        /// instance. It walks from the first dot, feeding each segment's type into the next, and
        /// any segment it cannot resolve returns null instead of throwing. The path must not be
        /// null.
        /// </summary>
        public static Type GetPossibleReadPropertyType(Type objClass, string path) {
            int pos = path.IndexOf("."); 
            if (pos == - 1) {
                if (path.Equals("this")) {
                    return objClass;
                }
                MethodInfo method = GetGetterMethod(objClass, path);
                if (method != null) {
                    return method.ReturnType;
                }
                FieldInfo field = GetField(objClass, path);
                if (field != null) {
                    return field.FieldType;
                }
                if (AwpxReflectionPropertyUtil.HasProperty(objClass, path)) {
                    return AwpxReflectionPropertyUtil.GetPropertyType(objClass, path);
                }
                // Entries of maps and collections have no static type here, so object is returned;
                // these checks come before the array check.
                if (typeof(IJMap).IsAssignableFrom(objClass) || typeof(IJCollection).IsAssignableFrom(objClass)) {
                    return typeof(object);
                }
                // Example: for string[] the element type string is returned for any segment the
                // earlier lookups did not resolve, since no index is checked.
                if (typeof(object[]).IsAssignableFrom(objClass)) {
                    return objClass.GetElementType();
                }
            } else {
                string head = StringSupport.Substring(path, 0, pos);
                string tail = System_Mappings.String.substring(path, pos + 1);
                // Example: "customer.name" resolves "customer" on objClass to some Customer type,
                // then "name" on that type; a null for the head ends the walk with null.
                Type objType = GetPossibleReadPropertyType(objClass, head);
                if (objType != null) {
                    return GetPossibleReadPropertyType(objType, tail);
                }
            }
            return null;
        }

        /// <summary>
        /// True when GetReadPropertyType completes; only ArgumentException counts as invalid.
        /// Exceptions of other types, such as NullReferenceException for a null path, object or
        /// intermediate value, still reach the caller.
        /// </summary>
        public static bool IsValidReadProperty(object obj, string path) {
            try {
                GetReadPropertyType(obj, path);
            }
            catch (ArgumentException ) {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Gives the type a write to the last segment must match, using setter, field and property
        /// lookups in the same order as SetProperty. The head before the last dot is read with Get,
        /// so its getters run.
        /// </summary>
        public static Type GetWritePropertyType(object obj, string path) {
            if (path == null) {
                throw new NullReferenceException("No path specified for getWritePropertyType() in class '" + BrileRix.Framework.Support.ToString(obj) + "'");
            }
            if (obj == null) {
                throw new NullReferenceException("No object specified for getWritePropertyType() with path '" + BrileRix.Framework.Support.ToString(path) + "'");
            }
            int pos = path.LastIndexOf("."); 
            if (pos == - 1) {
                Type cls = obj.GetType();
                // Every setter GetSetterMethod returns was found with exactly one parameter, so
                // index 0 exists.
                MethodInfo method = GetSetterMethod(cls, path);
                if (method != null) {
                    return ReflectionSupport.GetParameters(method)[0];
                }
                FieldInfo field = GetField(cls, path);
                if (field != null) {
                    return field.FieldType;
                }
                if (AwpxReflectionPropertyUtil.HasProperty(cls, path)) {
                    return AwpxReflectionPropertyUtil.GetPropertyType(cls, path);
                }
                // For maps and collections the current entry's runtime type is used, and object
                // when the entry is null. The read goes through GetProperty, so on a collection a
                // non-numeric or out-of-range index throws ArgumentException here.
                if (obj is IJMap || obj is IJCollection) {
                    object value = GetProperty(obj, path);
                    if (value != null) {
                        return value.GetType();
                    }
                    return typeof(object);
                }
                // Arrays give their element type; unlike the collection case no index is read or
                // checked.
                if (obj is object[]) {
                    return obj.GetType().GetElementType();
                }
                throw new ArgumentException("No setter method, field, or property found in class '" + BrileRix.Framework.Support.ToString(obj.GetType().FullName) + "' for property '" + BrileRix.Framework.Support.ToString(path) + "'");
            }
            string head = StringSupport.Substring(path, 0, pos);
            string tail = System_Mappings.String.substring(path, pos + 1);
            return GetWritePropertyType(Get(obj, head), tail);
        }

        /// <summary>
        /// Type-only counterpart of GetWritePropertyType. It splits at the last dot and resolves
        /// the whole head with GetPossibleReadPropertyType, since intermediate segments are read,
        /// not written, and it returns null when any part is unresolved.
        /// </summary>
        public static Type GetPossibleWritePropertyType(Type objClass, string path) {
            int pos = path.LastIndexOf("."); 
            if (pos == - 1) {
                MethodInfo method = GetSetterMethod(objClass, path);
                if (method != null) {
                    return ReflectionSupport.GetParameters(method)[0];
                }
                FieldInfo field = GetField(objClass, path);
                if (field != null) {
                    return field.FieldType;
                }
                if (AwpxReflectionPropertyUtil.HasProperty(objClass, path)) {
                    return AwpxReflectionPropertyUtil.GetPropertyType(objClass, path);
                }
                if (typeof(IJMap).IsAssignableFrom(objClass) || typeof(IJCollection).IsAssignableFrom(objClass)) {
                    return typeof(object);
                }
                if (typeof(object[]).IsAssignableFrom(objClass)) {
                    return objClass.GetElementType();
                }
            } else {
                string head = StringSupport.Substring(path, 0, pos);
                string tail = System_Mappings.String.substring(path, pos + 1);
                Type objType = GetPossibleReadPropertyType(objClass, head);
                if (objType != null) {
                    return GetPossibleWritePropertyType(objType, tail);
                }
            }
            return null;
        }

        /// <summary>
        /// Same rule as IsValidReadProperty: only ArgumentException turns into false.
        /// </summary>
        public static bool IsValidWriteProperty(object obj, string path) {
            try {
                GetWritePropertyType(obj, path);
            }
            catch (ArgumentException ) {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Writes value to the last segment of path. Example: for "order.customer.name", Get reads
        /// "order.customer" and SetProperty writes "name" on the result. A null head value raises
        /// InvalidOperationException naming the head, and a null path throws NullReferenceException
        /// at LastIndexOf.
        /// </summary>
        public static void Set(object obj, string path, object value) {
            if (obj == null) {
                throw new ArgumentException("Can't evaluate '"
                                            +BrileRix.Framework.Support.ToString(path)
                                            +"' on a null object");
            }
            int pos = path.LastIndexOf(".");

            if (pos == - 1) {
                // A single segment is written straight on obj, relying on SetProperty's own null
                // and empty-name checks.
                SetProperty(obj, path, value);
            }
            else {
                String head = StringSupport.Substring(path, 0, pos);
                String tail = System_Mappings.String.substring(path, pos + 1);
                Object property = Get(obj, head);
                if (property == null) {
                    throw new InvalidOperationException("Can't set '"
                                                        +BrileRix.Framework.Support.ToString(path)
                                                        +"'.  Property '"
                                                        +BrileRix.Framework.Support.ToString(head)
                                                        +"' is null");
                }
                SetProperty(property, tail, value);
            }
        }

        // Implementation functions.
        //-------------------------------------------------------------------------
    
        private static object GetProperty(object obj, string propName) {
            // Reads one segment; callers pass a name with no dots. These checks run before any
            // lookup, so empty names give ArgumentException and nulls give NullReferenceException.
            if (obj == null) {
                throw new NullReferenceException("Object is null");
            }
            if (propName == null) {
                throw new NullReferenceException("Property name is null");
            }
            if (propName.Length == 0) {
                throw new ArgumentException("Property name is empty");
            }

            // "this" returns obj before any lookup, so a getter or field of that name is never
            // consulted.
            if (propName.Equals("this")) {
                return obj;
            }

            // Resolve the property by using the following, in decreasing order of precedence:
            //     Any getter method to which getName(), isName() or name() resolves
            //     Any field owned by an object's class
            //     Any property of the object's class
            //     A value in a map, an index in a collection or an index in an array

            MethodInfo getter = GetGetterMethod(obj.GetType(), propName);
            if (getter != null) {
                // Getters take no arguments. An exception the getter throws reaches the caller
                // as thrown, because of InvokeMethod.
                return InvokeMethod(getter, obj, new Object[0]);
            }            
            
            // A field is tried only when no getter matched, so a getter hides a field of the same
            // name.
            FieldInfo field = GetField(obj.GetType(), propName);

            if (field != null) {
                return InvokeFieldGet(field, obj);
            }
            if (AwpxReflectionPropertyUtil.HasProperty(obj.GetType(), propName)) {
                return AwpxReflectionPropertyUtil.GetPropertyValue(obj.GetType(), propName, obj);
            }            
            // The key passes through AwpxHtmlUtils.UrlDecode before lookup; SetProperty's Put uses
            // propName without this step.
            if (obj is IJMap ) {
                return ((IJMap) obj).Get(AwpxHtmlUtils.UrlDecode(propName));
            }
            if (obj is IJCollection || obj is object[]) {
                // Only plain digit strings reach the index code, so signed or negative indexes
                // fall to the exception below. Example: " 2 " passes IsNumeric and parses to 2
                // after Trim.
                if (IsNumeric(propName)) {
                    int index = JInteger.ParseInt(propName.Trim());
                    // An index at or beyond Size() falls through to the ArgumentException below
                    // rather than an index error.
                    if (obj is IJList) {
                        IJList list = (IJList)obj;
                        if (list.Size() > index) {
                            return list.Get(index);
                        }
                    }
                    else if (obj is object[]) {
                        Object[] array = (Object[])obj;
                        if (array.Length > index) {
                            return array[index];
                        }
                    }
                    else {
                        // Other collections are copied to an array on each read and indexed in the
                        // order ToArray returns.
                        Object[] array = ((IJCollection)obj).ToArray();
                        if (array.Length > index) {
                            return array[index];
                        }
                    }
                }
            }
            // Reached for unknown names, non-numeric or out-of-range indexes, and objects of none
            // of these kinds.
            throw new ArgumentException("No getter method, field, map entry, collection entry, or array entry found in class '" + BrileRix.Framework.Support.ToString(obj.GetType().FullName) + "' for property '" + BrileRix.Framework.Support.ToString(propName) + "'");
        }

        // Implementation functions.
        //-------------------------------------------------------------------------
    
        private static void SetProperty(object obj, string propName, Object value) {
            // Writes one segment with the same precedence as GetProperty, with setters from
            // GetSetterMethod in place of getters. Values for a setter, field, property or array
            // slot are coerced by MatchToType first; map and collection entries are stored as
            // given.
            if (obj == null) {
                throw new NullReferenceException("Object is null");
            }
            if (propName == null) {
                throw new NullReferenceException("Property name is null");
            }
            if (propName.Length == 0) {
                throw new ArgumentException("Property name is empty");
            }

            // Resolve the property by using the following, in decreasing order of precedence:
            //     Any setter method to which setName(), or name() resolves
            //     Any field owned by an object's class
            //     Any property of the object's class
            //     A value in a map, an index in a collection or an index in an array

            MethodInfo setter = GetSetterMethod(obj.GetType(), propName);
            if (setter != null) {
                // Coercion runs before the call, so a string "42" sent to a setter taking int
                // arrives as a boxed 42, and a value that cannot be converted raises
                // ArgumentException before the setter runs.
                try {
                    value = MatchToType(ReflectionSupport.GetParameters(setter)[0], value);
                    InvokeMethod(setter, obj, new Object[] {value});
                }
                catch (ArgumentException ex) {
                    // Any ArgumentException, from MatchToType or thrown by the setter itself, is
                    // replaced by a new one whose message starts with the property name; the
                    // original is not kept as the inner exception. Other exception types pass
                    // through unchanged.
                    Exception newEx = new ArgumentException("Property '" + BrileRix.Framework.Support.ToString(propName) + "': " + BrileRix.Framework.Support.ToString(ex.Message));
                    if (newEx == ex) {
                        throw;
                    }
                    throw newEx;
                }
            }
            else {
                // Fields are tried only when no setter exists, matching GetProperty's precedence.
                FieldInfo field = GetField(obj.GetType(), propName);
                if (field != null) {
                    try {
                        value = MatchToType(field.FieldType, value);
                        InvokeFieldSet(field, obj, value);
                    }
                    catch (ArgumentException ex) {
                        Exception newEx = new ArgumentException("Property '" + BrileRix.Framework.Support.ToString(propName) + "': " + BrileRix.Framework.Support.ToString(ex.Message));
                        if (newEx == ex) {
                            throw;
                        }
                        throw newEx;
                    }
                }
                else {
                    // Properties come third; their type is looked up so the value can be coerced
                    // before SetPropertyValue.
                    if (AwpxReflectionPropertyUtil.HasProperty(obj.GetType(), propName)) {
                        try {
                            Type propertyType = AwpxReflectionPropertyUtil.GetPropertyType(obj.GetType(), propName);
                            value = MatchToType(propertyType, value);
                            AwpxReflectionPropertyUtil.SetPropertyValue(obj.GetType(), propName, obj, value);
                        }
                        catch (ArgumentException ex) {
                            Exception newEx = new ArgumentException("Property '" + BrileRix.Framework.Support.ToString(propName) + "': " + BrileRix.Framework.Support.ToString(ex.Message));
                            if (newEx == ex) {
                                throw;
                            }
                            throw newEx;
                        }
                    }
                    else {
                        // Maps accept any name and any value, with no coercion and no check that
                        // the key existed.
                        if (obj is IJMap) {
                            ((IJMap) obj).Put(propName, value);
                        }
                        else {
                            if (obj is IJCollection || obj is object[]) {
                                if (IsNumeric(propName)) {
                                    int index = JInteger.ParseInt(propName.Trim());
                                    if (obj is IJList) {
                                        IJList list = (IJList) obj; 
                                        // List writes: an index below Size() replaces, an index
                                        // equal to Size() appends, and a larger index does nothing
                                        // and returns without error. Example: on a list of 3, "1"
                                        // replaces, "3" appends and "5" is ignored.
                                        if (list.Size() > index) {
                                            list.Set(index, value);
                                        }
                                        else {
                                            if (list.Size() == index) {
                                                list.Add(value);
                                            }
                                        }
                                        return;
                                    }
                                    else if (obj is Object[]) {
                                        Object[] array = (Object[])obj;
                                        // Unlike list entries, array slots are coerced to the
                                        // element type; an index at or past Length throws
                                        // IndexOutOfRangeException from the assignment.
                                        value = MatchToType(array.GetType().GetElementType(), value);
                                        array[index] = value;
                                        return;
                                    }
                                    else {
                                        // Other collections cannot be written by position: only an
                                        // index equal to Size() adds the value, and any other
                                        // index is ignored.
                                        IJCollection coll = (IJCollection) obj; 
                                        if (coll.Size() == index) {
                                            coll.Add(value);
                                        }
                                        return;
                                    }
                                }
                            }
                            // Reached for unknown names on plain objects and for non-numeric names
                            // on collections and arrays.
                            throw new ArgumentException("No setter method, field, map entry, collection entry, or array entry found in class '" + BrileRix.Framework.Support.ToString(obj.GetType().FullName) + "' for property '" + BrileRix.Framework.Support.ToString(propName) + "'");
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Any exception from the invoked method is rethrown to the caller as the method threw it.
        /// </summary>
        private static object InvokeMethod(MethodInfo method, object obj, object[] arguments) {
            // Null checks come first so a null object or method reports NullReferenceException
            // with its own message before any reflection call.
            if (obj == null) {
                throw new NullReferenceException("Object is null");
            }
            if (method == null) {
                throw new NullReferenceException("Method is null");
            }
            if (arguments == null) {
                arguments = new Object[0]; // We let them have a null array, but objectify it to help them out.
            }
            try {
                return ReflectionSupport.Invoke(method, obj, arguments);
            }
            catch (Exception ex) {
                // HandleException always throws, so this return is never reached; it is there
                // because C# requires every path of a non-void method to return a value.
                HandleException(ex);
                return null;
            }
        }

        /// <summary>
        /// As with InvokeMethod, a failed read is rethrown.
        /// </summary>
        private static object InvokeFieldGet(FieldInfo field, object obj) {
            if (obj == null) {
                throw new NullReferenceException("Object is null");
            }
            if (field == null) {
                throw new NullReferenceException("Field is null");
            }
            try {
                return ReflectionSupport.GetFieldValue(field, obj);
            }
            catch (Exception ex) {
                HandleException(ex);
                return null;
            }
        }

        /// <summary>
        /// A failed write is rethrown, so the caller sees the exception.
        /// </summary>
        private static void InvokeFieldSet(FieldInfo field, object obj, object value) {
            if (obj == null) {
                throw new NullReferenceException("Object is null");
            }
            if (field == null) {
                throw new NullReferenceException("Field is null");
            }
            try {
                ReflectionSupport.SetFieldValue(field, obj, value);
            }
            catch (Exception ex) {
                HandleException(ex);
            }
        }

        /// <summary>
        /// Rethrows the exception, unwrapped from the reflection call's TargetInvocationException,
        /// so a getter or setter's own exception (ArgumentException, AwpxValidationException ...)
        /// reaches the caller.
        /// </summary>
        private static void HandleException(Exception ex) {
            // ExceptionDispatchInfo keeps the rethrown exception's original stack trace instead of
            // starting a new one here.
            System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture((ex is TargetInvocationException) ? ex.InnerException : ex).Throw();
        }

        /// <summary>
        /// Cached lookup. A name with no getter is stored as null, which reads back the same as an
        /// absent entry, so that name is searched again on each call. The maps are plain hash maps
        /// shared by every request, so each lookup and put holds the class map's lock.
        /// </summary>
        private static MethodInfo GetGetterMethod(Type cls, string propName) {
            // The outer lookup and the inner map are used inside one lock, so two threads cannot
            // create two inner maps for the same type.
            lock (GetterClassMap) {
                IJMap map = (IJMap) GetterClassMap.Get(cls);
                if (map == null) {
                    map = new JHashMap();
                    GetterClassMap.Put(cls, map);
                }
                MethodInfo method = (MethodInfo) map.Get(propName);
                if (method == null) {
                    method = FindGetterMethod(cls, propName);
                    map.Put(propName, method);
                }
                return method;
            }
        }

        private static MethodInfo GetSetterMethod(Type cls, string propName) {
            // This lock is held while FindSetterMethod calls GetGetterMethod, which takes
            // GetterClassMap's lock; no path takes them in the opposite order, which keeps the
            // nested locks from deadlocking.
            lock (SetterClassMap) {
                IJMap map = (IJMap) SetterClassMap.Get(cls);
                if (map == null) {
                    map = new JHashMap();
                    SetterClassMap.Put(cls, map);
                }
                MethodInfo method = (MethodInfo) map.Get(propName);
                // A name with no setter is searched again on every call, and without a getter that
                // search scans cls.GetMethods().
                if (method == null) {
                    method = FindSetterMethod(cls, propName);
                    map.Put(propName, method);
                }
                return method;
            }
        }

        /// <summary>
        /// Same caching scheme and locking as the getter and setter lookups.
        /// </summary>
        private static FieldInfo GetField(Type cls, string propName) {
            lock (FieldClassMap) {
                IJMap map = (IJMap) FieldClassMap.Get(cls);
                if (map == null) {
                    map = new JHashMap();
                    FieldClassMap.Put(cls, map);
                }
                FieldInfo field = (FieldInfo) map.Get(propName);
                if (field == null) {
                    field = FindField(cls, propName);
                    map.Put(propName, field);
                }
                return field;
            }
        }

        /// <summary>
        /// Upper-cases only the first character: "name" gives "Name" and "URL" stays "URL". An
        /// empty name throws IndexOutOfRangeException at propName[0]; GetProperty and SetProperty
        /// reject empty names before reaching here, but the type queries do not.
        /// </summary>
        private static string GetProperCasePropertyName(string propName) {
            return char.ToUpper(propName[0]) + BrileRix.Framework.Support.ToString(System_Mappings.String.substring(propName, 1));
        }

        /// <summary>
        /// Tries getName, isName and then name, each with no parameters, public, instance or
        /// static, with IgnoreCase requested; the first form found wins, so getName hides isName. A
        /// form that is missing throws JNoSuchMethodException, which moves on to the next, and null
        /// means none matched. Example: for "active" it looks for getActive, then isActive, then
        /// active.
        /// </summary>
        private static MethodInfo FindGetterMethod(Type cls, string propName) {
            string properName = GetProperCasePropertyName(propName);
            string getterName = "get" + BrileRix.Framework.Support.ToString(properName);
            try {
                return ReflectionSupport.GetMethod(cls, getterName, BindingFlags.IgnoreCase|BindingFlags.Instance|BindingFlags.Static|BindingFlags.Public , null, CallingConventions.Any, new Type[0], null);
            }
            catch (JNoSuchMethodException) {
            }
            try {
                return ReflectionSupport.GetMethod(cls, "is" + BrileRix.Framework.Support.ToString(GetProperCasePropertyName(propName)), BindingFlags.IgnoreCase|BindingFlags.Instance|BindingFlags.Static|BindingFlags.Public , null, CallingConventions.Any, new Type[0], null);            
            }
            catch (JNoSuchMethodException) {
            }
            try {
                return ReflectionSupport.GetMethod(cls, propName, BindingFlags.IgnoreCase|BindingFlags.Instance|BindingFlags.Static|BindingFlags.Public , null, CallingConventions.Any, new Type[0], null);            
            }
            catch (JNoSuchMethodException) {
            }
            return null;
        }

        /// <summary>
        /// With a getter present, the setter must take exactly the getter's return type, which
        /// picks one overload when several exist; if none matches, null is returned and the scan
        /// below is not tried. Example: string getName() leads to a search for setName(string) and
        /// then name(string).
        /// </summary>
        private static MethodInfo FindSetterMethod(Type cls, string propName) {
            string properName = GetProperCasePropertyName(propName);
            MethodInfo getter = GetGetterMethod(cls, propName);
            if (getter != null) {
                // It's an optimization, but it also gets the job done in case of ambiguous set[Name]() methods
                Type type = getter.ReturnType;
                string setterName = "set" + BrileRix.Framework.Support.ToString(properName);
                try {
                    return ReflectionSupport.GetMethod(cls, setterName,BindingFlags.IgnoreCase|BindingFlags.Instance|BindingFlags.Static|BindingFlags.Public, null, CallingConventions.Any, new Type[] {type}, null);
                }
                catch (JNoSuchMethodException) {
                }
                try {
                    return ReflectionSupport.GetMethod(cls, propName, BindingFlags.IgnoreCase|BindingFlags.Instance|BindingFlags.Static|BindingFlags.Public, null, CallingConventions.Any, new Type[] {type}, null);
                }
                catch (JNoSuchMethodException) {
                }
                return null;
            }
            string setterName2 = "set" + BrileRix.Framework.Support.ToString(properName);
            // Without a getter, the first public one-parameter method named exactly setName or
            // propName wins. This comparison is case-sensitive, unlike the IgnoreCase lookups
            // above, and which overload comes first depends on the order GetMethods returns, which
            // .NET does not define.
            MethodInfo[] methods = cls.GetMethods();
            for (int methodIndex = 0; methodIndex < methods.Length; methodIndex++) {
                if (ReflectionSupport.GetParameters(methods[methodIndex]).Length == 1) {
                    if (methods[methodIndex].Name.Equals(setterName2) || methods[methodIndex].Name.Equals(propName)) {
                        return methods[methodIndex];
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Turns JNoSuchFieldException into null, so GetField can store the miss and callers can
        /// fall through to the next lookup.
        /// </summary>
        private static FieldInfo FindField(Type cls, string propName) {
            try {
                return ReflectionSupport.GetField(cls, propName);
            }
            catch (JNoSuchFieldException) {
            }
            return null;
        }

        /// <summary>
        /// True only for a non-empty string of digits after trimming: " 12 " passes, while "-1",
        /// "1.5" and "" fail.
        /// </summary>
        private static bool IsNumeric(string value) {
            if (value == null) {
                return false;
            }
            value = value.Trim();
            if (value.Length == 0) {
                return false;
            }
            for (int i = 0; i < value.Length; i++) {
                if (!Char.IsDigit(value[i])) {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Converts value to propertyType, returning it unchanged when it already fits. It handles
        /// null into a primitive's zero or false, any value into string, arrays element by element,
        /// and strings, J numbers and J booleans into each numeric and boolean type as either the J
        /// wrapper or the boxed primitive; anything else throws FailedToCoerce's ArgumentException.
        /// </summary>
        public static object MatchToType(Type propertyType, object value) {
            // Null stays null for reference types, including the J wrapper types, while primitives
            // get a zero value: null into an int target becomes boxed 0, and into bool becomes
            // false. Only these seven primitive types have a default here.
            if (value == null) {
                if (!propertyType.IsPrimitive) {
                    return null; // Everything else can be null
                }
                
                if (propertyType == typeof(byte)) {
                    return PlatformObjectUtil.Box(BYTE_ZERO.ByteValue());
                }
                if (propertyType == typeof(short)) {
                    return PlatformObjectUtil.Box(SHORT_ZERO.ShortValue());
                }
                if (propertyType == typeof(int)) {
                    return PlatformObjectUtil.Box(INTEGER_ZERO.IntValue());
                }
                if (propertyType == typeof(long)) {
                    return PlatformObjectUtil.Box(LONG_ZERO.LongValue());
                }
                if (propertyType == typeof(float)) {
                    return PlatformObjectUtil.Box(FLOAT_ZERO.FloatValue());
                }
                if (propertyType == typeof(double)) {
                    return PlatformObjectUtil.Box(DOUBLE_ZERO.DoubleValue());
                }
                if (propertyType == typeof(bool)) {
                    return PlatformObjectUtil.Box(JBoolean.FALSE.BooleanValue());
                }

            }
            Type valueType = value.GetType(); 
            // Checked before any conversion, so a value already assignable to the target is
            // returned as the same object.
            if (propertyType.IsAssignableFrom(valueType)) {
                return value;
            }

            // Any non-null value can become a string through its own ToString.
            if (propertyType == typeof(string)) {
                return value.ToString();
            }

            // Array to array: each element is coerced recursively into a new array of the target
            // element type. Example: a string array {"1", "2"} into int[] yields a new int[]
            // holding 1 and 2. A non-array value for an array target fails.
            if (propertyType.IsArray) {
                if (valueType.IsArray) {
                    Object[] aValues = (Object[]) value;
                    Object aPropValues = System.Array.CreateInstance(propertyType.GetElementType(), aValues.Length);
                    for (int counter = 0; counter < aValues.Length; counter++) {
                        ReflectionSupport.SetArrayValue(aPropValues, counter, MatchToType(propertyType.GetElementType(), aValues[counter]));
                    }
                    return aPropValues;
                }
                throw FailedToCoerce(propertyType, valueType);
            }

            // Each numeric branch follows the same steps. A string is trimmed: empty becomes the
            // shared zero, otherwise the J type's string constructor parses it, and a
            // FormatException becomes FailedToCoerce's ArgumentException. A value already of the J
            // type is kept, another JNumber is converted through the matching accessor, and a
            // JBoolean maps to one or zero.
            if (propertyType == typeof(BrileRix.Framework.Lang.JByte) || propertyType == typeof(byte)) {
                JByte newValue = null;
                if (value is string) {
                    string buf = ((string)value).Trim();
                    if (buf.Length == 0) {
                        newValue = BYTE_ZERO;
                    }
                    else {
                        try {
                            newValue = new BrileRix.Framework.Lang.JByte(buf);
                        }
                        catch (FormatException ex) {
                            // A failed parse surfaces as ArgumentException naming both types,
                            // which SetProperty in turn prefixes with the property name.
                            Exception coercionError = FailedToCoerce(propertyType, valueType);
                            if (coercionError == ex) {
                                throw;
                            }
                            throw coercionError;
                        }
                    }
                }
                else {
                    if (value is JByte) {
                        newValue = (JByte) value;
                    }
                    else {
                        if (value is JNumber) {
                            newValue = new BrileRix.Framework.Lang.JByte(((JNumber) value).ByteValue());
                        }
                        else {
                            if (value is JBoolean) {
                                JBoolean jb = (JBoolean) value;
                                newValue = jb.BooleanValue() ? BYTE_ONE : BYTE_ZERO;
                            }
                            else {
                                throw FailedToCoerce(propertyType, valueType);
                            }
                        }
                    }
                }
                // A primitive target gets the number unwrapped and boxed; a wrapper target gets
                // the J object. Example: " 7 " into byte becomes JByte 7 and then a boxed byte 7,
                // while into JByte it stays the JByte.
                if (propertyType == typeof(byte)) {
                    return PlatformObjectUtil.Box(((JNumber) newValue).ByteValue());
                }
                return newValue;
            }
            
            // Same steps for int and JInteger. Example: "" gives INTEGER_ZERO, "12" gives 12,
            // JBoolean true gives INTEGER_ONE, and a JLong goes through IntValue.
            if (propertyType == typeof(BrileRix.Framework.Lang.JInteger) || propertyType == typeof(int)) {
                JInteger newValue = null;
                if (value is string) {
                    string buf = ((string)value).Trim();
                    if (buf.Length == 0) {
                        newValue = INTEGER_ZERO;
                    }
                    else {
                        try {
                            newValue = new BrileRix.Framework.Lang.JInteger(buf);
                        }
                        catch (FormatException ex) {
                            Exception coercionError = FailedToCoerce(propertyType, valueType);
                            if (coercionError == ex) {
                                throw;
                            }
                            throw coercionError;
                        }
                    }
                }
                else {
                    if (value is JInteger) {
                        newValue = (JInteger) value;
                    }
                    else {
                        if (value is JNumber) {
                            newValue = new BrileRix.Framework.Lang.JInteger(((JNumber) value).IntValue());
                        }
                        else {
                            if (value is JBoolean) {
                                JBoolean jb = (JBoolean) value;
                                newValue = jb.BooleanValue() ? INTEGER_ONE : INTEGER_ZERO;
                            }
                            else {
                                throw FailedToCoerce(propertyType, valueType);
                            }
                        }
                    }
                }
                if (propertyType == typeof(int)) {
                    return PlatformObjectUtil.Box(((JNumber) newValue).IntValue());
                }                
                return newValue;
            }
            
            // Same steps for short and JShort.
            if (propertyType == typeof(BrileRix.Framework.Lang.JShort) || propertyType == typeof(short)) {
                JShort newValue = null;
                if (value is string) {
                    string buf = ((string)value).Trim();
                    if (buf.Length == 0) {
                        newValue = SHORT_ZERO;
                    }
                    else {
                        try {
                            newValue = new BrileRix.Framework.Lang.JShort(buf);
                        }
                        catch (FormatException ex) {
                            Exception coercionError = FailedToCoerce(propertyType, valueType);
                            if (coercionError == ex) {
                                throw;
                            }
                            throw coercionError;
                        }
                    }
                }
                else {
                    if (value is JShort) {
                        newValue = (JShort) value;
                    }
                    else {
                        if (value is JNumber) {
                            newValue = new BrileRix.Framework.Lang.JShort(((JNumber) value).ShortValue());
                        }
                        else {
                            if (value is JBoolean) {
                                JBoolean jb = (JBoolean) value;
                                newValue = jb.BooleanValue() ? SHORT_ONE : SHORT_ZERO;
                            }
                            else {
                                throw FailedToCoerce(propertyType, valueType);
                            }
                        }
                    }
                }
                if (propertyType == typeof(short)) {
                    return PlatformObjectUtil.Box(((JNumber) newValue).ShortValue());
                }                
                return newValue;
            }
            
            // Same steps for long and JLong.
            if (propertyType == typeof(BrileRix.Framework.Lang.JLong) || propertyType == typeof(long)) {
                JLong newValue = null;
                if (value is string) {
                    string buf = ((string)value).Trim();
                    if (buf.Length == 0) {
                        newValue = LONG_ZERO;
                    }
                    else {
                        try {
                            newValue = new BrileRix.Framework.Lang.JLong(buf);
                        }
                        catch (FormatException ex) {
                            Exception coercionError = FailedToCoerce(propertyType, valueType);
                            if (coercionError == ex) {
                                throw;
                            }
                            throw coercionError;
                        }
                    }
                }
                else {
                    if (value is JLong) {
                        newValue = (JLong) value;
                    }
                    else {
                        if (value is JNumber) {
                            newValue = new BrileRix.Framework.Lang.JLong(((JNumber) value).LongValue());
                        }
                        else {
                            if (value is JBoolean) {
                                JBoolean jb = (JBoolean) value;
                                newValue = jb.BooleanValue() ? LONG_ONE : LONG_ZERO;
                            }
                            else {
                                throw FailedToCoerce(propertyType, valueType);
                            }
                        }
                    }
                }
                if (propertyType == typeof(long)) {
                    return PlatformObjectUtil.Box(((JNumber) newValue).LongValue());
                }                
                return newValue;
            }

            // Same steps for double and JDouble; the branch order does not matter, since each
            // compares against two exact types.
            if (propertyType == typeof(BrileRix.Framework.Lang.JDouble) || propertyType == typeof(double)) {
                JDouble newValue = null;
                if (value is string) {
                    string buf = ((string)value).Trim();
                    if (buf.Length == 0) {
                        newValue = DOUBLE_ZERO;
                    }
                    else {
                        try {
                            newValue = new BrileRix.Framework.Lang.JDouble(buf);
                        }
                        catch (FormatException ex) {
                            Exception coercionError = FailedToCoerce(propertyType, valueType);
                            if (coercionError == ex) {
                                throw;
                            }
                            throw coercionError;
                        }
                    }
                }
                else {
                    if (value is JDouble) {
                        newValue = (JDouble) value;
                    }
                    else {
                        if (value is JNumber) {
                            newValue = new BrileRix.Framework.Lang.JDouble(((JNumber) value).DoubleValue());
                        }
                        else {
                            if (value is JBoolean) {
                                JBoolean jb = (JBoolean) value;
                                newValue = jb.BooleanValue() ? DOUBLE_ONE : DOUBLE_ZERO;
                            }
                            else {
                                throw FailedToCoerce(propertyType, valueType);
                            }
                        }
                    }
                }
                if (propertyType == typeof(double)) {
                    return PlatformObjectUtil.Box(((JNumber) newValue).DoubleValue());
                }                
                return newValue;
            }
            
            // Same steps for float and JFloat.
            if (propertyType == typeof(BrileRix.Framework.Lang.JFloat) || propertyType == typeof(float)) {
                JFloat newValue = null;
                if (value is string) {
                    string buf = ((string)value).Trim();
                    if (buf.Length == 0) {
                        newValue = FLOAT_ZERO;
                    }
                    else {
                        try {
                            newValue = new BrileRix.Framework.Lang.JFloat(buf);
                        }
                        catch (FormatException ex) {
                            Exception coercionError = FailedToCoerce(propertyType, valueType);
                            if (coercionError == ex) {
                                throw;
                            }
                            throw coercionError;
                        }
                    }
                }
                else {
                    if (value is JFloat) {
                        newValue = (JFloat) value;
                    }
                    else {
                        if (value is JNumber) {
                            newValue = new BrileRix.Framework.Lang.JFloat(((JNumber) value).FloatValue());
                        }
                        else {
                            if (value is JBoolean) {
                                JBoolean jb = (JBoolean) value;
                                newValue = jb.BooleanValue() ? FLOAT_ONE : FLOAT_ZERO;
                            }
                            else {
                                throw FailedToCoerce(propertyType, valueType);
                            }
                        }
                    }
                }
                if (propertyType == typeof(float)) {
                    return PlatformObjectUtil.Box(((JNumber) newValue).FloatValue());
                }                
                return newValue;
            }
            
            // Boolean rules: after trimming, empty or "0" is false and "1" is true; another
            // integer is true unless it equals zero, so "-3" is true and "00" is false. Text that
            // is not an integer goes to the JBoolean string constructor.
            if (propertyType == typeof(BrileRix.Framework.Lang.JBoolean) || propertyType == typeof(bool)) {
                JBoolean newValue = null;
                if (value is string) {
                    string buf = ((string)value).Trim();
                    if (buf.Length == 0 || "0".Equals(buf)) {
                        newValue = BrileRix.Framework.Lang.JBoolean.FALSE;
                    }
                    else if ("1".Equals(buf)) {
                        newValue = BrileRix.Framework.Lang.JBoolean.TRUE;
                    }
                    else {
                        //handle real 0 and 1
                        try {
                            int i = JInteger.ParseInt(buf);
                            if (i == 0) {
                                newValue = BrileRix.Framework.Lang.JBoolean.FALSE; 
                            }
                            else {
                                newValue = BrileRix.Framework.Lang.JBoolean.TRUE;
                            }
                        }
                        catch (FormatException ) {
                            newValue = new BrileRix.Framework.Lang.JBoolean(buf);
                        }
                    }
                }
                else {
                    if (value is JBoolean) {
                        newValue = (JBoolean) value;
                    }
                    else {
                        // A JNumber is true when IntValue() is non-zero; any other source type
                        // fails.
                        if (value is JNumber) {
                            JNumber jn = (JNumber)value;
                            newValue = (jn.IntValue() == 0) ? BrileRix.Framework.Lang.JBoolean.FALSE : BrileRix.Framework.Lang.JBoolean.TRUE;
                        }
                        else {
                            throw FailedToCoerce(propertyType, valueType);
                        }
                    }
                }
                // A bool target gets the boxed bool; a JBoolean target gets the shared FALSE or
                // TRUE, or the JBoolean it was given or parsed.
                if (propertyType == typeof(bool)) {
                    return PlatformObjectUtil.Box(newValue.BooleanValue());
                }
                return newValue;
            }
            // Reached for target types with no branch above, for example a DateTime target with a
            // string value.
            throw FailedToCoerce(propertyType, valueType);
        }

        /// <summary>
        /// Builds the exception but does not throw it, so each caller writes throw itself; the
        /// message names the full names of the source and target types.
        /// </summary>
        private static ArgumentException FailedToCoerce(Type propertyType, Type valueType) {
            return new ArgumentException("Cannot coerce value of type '" + BrileRix.Framework.Support.ToString(valueType.FullName) + "' into type '" + BrileRix.Framework.Support.ToString(propertyType.FullName) + "'");
        }
    }
}
