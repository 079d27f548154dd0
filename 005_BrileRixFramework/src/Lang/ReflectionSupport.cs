/*
 * Helpers for reflection calls that keep primitive values wrapped in the framework's J* wrapper
 * objects. Values returned by Invoke or GetFieldValue pass through Box, which turns long, int,
 * short, byte, bool, float and double into JLong, JInteger and the like. SetFieldValue runs Unbox
 * before writing a value-type field, so a wrapper can be stored in it. The lookup helpers turn
 * reflection's null results into JNoSuchMethodException or JNoSuchFieldException, and the array
 * helpers reach a one-dimensional array through System.Array.
 */
using System;
using System.Reflection;
using System.Text;
using BrileRix.Framework;

namespace BrileRix.Framework.Lang
{
    public sealed class ReflectionSupport
    {
        private ReflectionSupport() { }

        public static object Box(object o)
        {
            // Only the seven listed primitive types are wrapped. Other value types such as char,
            // decimal, enums and structs, all reference types and null come back unchanged.
            if (o != null && o.GetType().IsValueType) {
                if (o is long) {
                    o = new JLong((long) o);
                }
                else if (o is int) {
                    o = new JInteger((int)o);
                }
                else if (o is short) {
                    o = new JShort((short)o);
                }
                else if (o is byte) {
                    o = new JByte((byte)o);
                }
                else if (o is bool) {
                    o = new JBoolean((bool)o);
                }
                else if (o is float) {
                    o = new JFloat((float)o);
                }
                else if (o is double) {
                    o = new JDouble((double)o);
                }
            }
            return o;
        }

        public static object Unbox(object o)
        {
            // This reverses Box for the same seven wrappers, each replaced by what its accessor
            // returns; any other object comes back as given.
            if (o is JInteger) {
                o = ((JInteger)o).IntValue();
            }
            else if (o is JLong) {
                o = ((JLong)o).LongValue();
            }
            else if (o is JShort) {
                o = ((JShort)o).ShortValue();
            }
            else if (o is JByte) {
                o = ((JByte)o).ByteValue();
            }
            else if (o is JBoolean) {
                o = ((JBoolean)o).BooleanValue();
            }
            else if (o is JFloat) {
                o = ((JFloat)o).FloatValue();
            }
            else if (o is JDouble) {
                o = ((JDouble)o).DoubleValue();
            }
            return o;
        }

        public static object Invoke(MethodInfo mi, object obj, object[] parameters)
        {
            // A void method yields null from MethodInfo.Invoke, and Box passes null through.
            return Box(mi.Invoke(obj, parameters));
        }

        public static object GetFieldValue(FieldInfo fi, object obj)
        {
            return Box(fi.GetValue(obj));
        }

        public static void SetFieldValue(FieldInfo fi, object obj, object value)
        {
            // Only value-type fields are unboxed; a field typed object or typed as a wrapper
            // receives the J* wrapper itself.
            if (fi.FieldType.IsValueType) {
                value = Unbox(value);
            }
            fi.SetValue(obj, value);
        }

        public static Type[] GetParameters(MethodInfo mi)
        {
            ParameterInfo[] pi = mi.GetParameters();
            Type[] types = new Type[pi.Length];
            for (int i = 0; i < pi.Length; i++) {
                types[i] = pi[i].ParameterType;
            }
            return types;
        }

        public static Type[] GetParameters(ConstructorInfo ci)
        {
            ParameterInfo[] pi = ci.GetParameters();
            Type[] types = new Type[pi.Length];
            for (int i = 0; i < pi.Length; i++) {
                types[i] = pi[i].ParameterType;
            }
            return types;
        }

        public static MethodInfo GetMethod(Type type, string name, BindingFlags bindingAttr, Binder binder,
                                     CallingConventions callConvention, Type[] types,
                                     ParameterModifier[] modifiers)
        {
            // Type.GetMethod throws ArgumentNullException for a null types array, so null is
            // replaced by an empty array, which selects the parameterless overload.
            if (types == null) {
                types = new Type[0];
            }
            MethodInfo method = type.GetMethod(name, bindingAttr, binder, callConvention, types, modifiers);
            // Reflection reports no match as null; turning that into an exception means callers
            // never receive a null MethodInfo.
            if (method == null) {
                throw new JNoSuchMethodException("Method " + type.FullName + "." + name +
                                           " with parameters " + AsString(types) + " not found");
            }
            return method;
        }

        public static ConstructorInfo GetConstructor(Type type, params Type[] types)
        {
            if (types == null) {
                types = new Type[0];
            }
            // As in GetMethod, a null array means the parameterless constructor;
            // Type.GetConstructor(Type[]) looks only at public instance constructors.
            ConstructorInfo ci = type.GetConstructor(types);
            if (ci == null) {
                throw new JNoSuchMethodException("Constructor not found for type " + type.FullName + " with parameters: " +
                    AsString(types));
            }
            return ci;
        }

        private static string AsString(Type[] types)
        {
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < types.Length; i++) {
                // Each full type name is followed by one space, so an empty array gives an empty
                // string.
                sb.Append(types[i].FullName);
                sb.Append(" ");
            }
            return sb.ToString();
        }

        /// <summary>
        /// The assembly that holds System.Object, searched first for names that carry no assembly
        /// part.
        /// </summary>
        private static readonly Assembly CoreAssembly = typeof(Object).Assembly;

        public static Type ClassForName(string name)
        {
            try {
                // A comma marks an assembly-qualified name, which Type.GetType resolves directly
                // and throws on when the type is not found.
                if (name.IndexOf(',') >= 0) {
                    return Type.GetType(name, true);
                }
                Type type = CoreAssembly.GetType(name);
                if (type != null) return type;
                // Names absent from the core library are looked up in the assembly that called
                // ClassForName, which again throws when the type is not found.
                return System.Reflection.Assembly.GetCallingAssembly().GetType(name, true);
            }
            catch (System.TypeLoadException e) {
                // A TypeLoadException is rewrapped as a ReflectionTypeLoadException that carries
                // it as its single loader exception and reuses its message; other exceptions
                // propagate as thrown.
                throw new System.Reflection.ReflectionTypeLoadException(new System.Type[]{},
                    new Exception[]{e}, e.Message);
            }
        }

        public static FieldInfo GetField(Type type, string field)
        {
            // The name is matched case-insensitively among public instance and static fields,
            // including inherited ones; non-public fields are not found.
            BindingFlags flags = BindingFlags.IgnoreCase | BindingFlags.Instance | BindingFlags.Static | 
                BindingFlags.Public | BindingFlags.FlattenHierarchy;
            FieldInfo fi = type.GetField(field, flags);
            if (fi == null) {
                throw new JNoSuchFieldException("Field" + field + " not found for type " + type.FullName);
            }
            return fi;
        }

        public static JPackage GetPackage(Type t)
        {
            return new JPackage(t);
        }

        public static void SetArrayValue(object theArray, int theIndex, object theValue)
        {
            // The object must be an array or the cast throws InvalidCastException; Array.SetValue
            // then checks the index and the element type.
            Array a = (Array)theArray;
            a.SetValue(theValue, theIndex);
        }

        public static object GetArrayValue(object theArray, int theIndex)
        {
            Array a = (Array)theArray;
            return a.GetValue(theIndex);
        }

        public static int GetArrayLength(object theArray)
        {
            Array a = (Array)theArray;
            return a.Length;
        }
    }
}
