// Stand-in for Mozilla Rhino's org.mozilla.javascript.ScriptableObject: the base of host objects
// that scripts see. It keeps named properties, a prototype and a parent scope, and defines
// properties from the methods of a host class. Scripts reach it through Context (Jint).
using System;
using System.Collections.Generic;
using System.Reflection;

namespace Org.Mozilla.Javascript
{
    [Serializable]
    public abstract class ScriptableObject : Scriptable
    {
        /// <summary>Attribute bits, as Get/SetAttributes use them.</summary>
        public const int READONLY = 1;
        public const int DONTENUM = 2;
        public const int PERMANENT = 4;

        private readonly Dictionary<string, object> m_slots = new Dictionary<string, object>();
        private readonly Dictionary<string, short> m_attributes = new Dictionary<string, short>();
        private Scriptable m_prototype;
        private Scriptable m_parentScope;

        public abstract string GetClassName();

        public virtual bool Has(string name, Scriptable start)
        {
            return m_slots.ContainsKey(name);
        }

        public virtual bool Has(int index, Scriptable start)
        {
            return Has(index.ToString(), start);
        }

        /// <summary>A property defined by DefineProperty is read through its getter, called on start.</summary>
        public virtual object Get(string name, Scriptable start)
        {
            object value;
            if (!m_slots.TryGetValue(name, out value))
            {
                return Scriptable_Constants.NOT_FOUND;
            }
            MethodInfo getter = value as MethodInfo;
            if (getter != null)
            {
                return FunctionObject.Invoke(getter, start, new object[0]);
            }
            return value;
        }

        public virtual object Get(int index, Scriptable start)
        {
            return Get(index.ToString(), start);
        }

        /// <summary>Read-only properties keep their value.</summary>
        public virtual void Put(string name, Scriptable start, object value)
        {
            if ((GetSlotAttributes(name) & READONLY) == 0)
            {
                m_slots[name] = value;
            }
        }

        public virtual void Put(int index, Scriptable start, object value)
        {
            Put(index.ToString(), start, value);
        }

        public virtual void Delete(string name)
        {
            if ((GetSlotAttributes(name) & PERMANENT) == 0)
            {
                m_slots.Remove(name);
                m_attributes.Remove(name);
            }
        }

        public virtual void Delete(int index)
        {
            Delete(index.ToString());
        }

        public virtual short GetAttributes(string name, Scriptable start)
        {
            if (!m_slots.ContainsKey(name))
            {
                throw new PropertyException("no property " + name);
            }
            return GetSlotAttributes(name);
        }

        public virtual short GetAttributes(int index, Scriptable start)
        {
            return GetAttributes(index.ToString(), start);
        }

        public virtual void SetAttributes(string name, Scriptable start, short attributes)
        {
            if (!m_slots.ContainsKey(name))
            {
                throw new PropertyException("no property " + name);
            }
            m_attributes[name] = attributes;
        }

        public virtual void SetAttributes(int index, Scriptable start, short attributes)
        {
            SetAttributes(index.ToString(), start, attributes);
        }

        private short GetSlotAttributes(string name)
        {
            short attributes;
            return m_attributes.TryGetValue(name, out attributes) ? attributes : (short)0;
        }

        public virtual Scriptable GetPrototype()
        {
            return m_prototype;
        }

        public virtual void SetPrototype(Scriptable prototype)
        {
            m_prototype = prototype;
        }

        public virtual Scriptable GetParentScope()
        {
            return m_parentScope;
        }

        public virtual void SetParentScope(Scriptable parent)
        {
            m_parentScope = parent;
        }

        /// <summary>The names of the own properties that are not DONTENUM.</summary>
        public virtual object[] GetIds()
        {
            List<object> ids = new List<object>();
            foreach (string name in m_slots.Keys)
            {
                if ((GetSlotAttributes(name) & DONTENUM) == 0)
                {
                    ids.Add(name);
                }
            }
            return ids.ToArray();
        }

        /// <summary>
        /// Calls the object's toString (for a string hint or none) or valueOf function when it has
        /// one, else gives "[object ClassName]".
        /// </summary>
        public virtual object GetDefaultValue(Type hint)
        {
            string[] names = hint == ScriptRuntime.NumberClass || hint == ScriptRuntime.BooleanClass
                ? new string[] { "valueOf", "toString" } : new string[] { "toString", "valueOf" };
            foreach (string name in names)
            {
                Function function = GetProperty(this, name) as Function;
                if (function != null)
                {
                    object value = function.Call(Context.GetContext(), GetParentScope(), this, new object[0]);
                    if (!(value is Scriptable) || value == Undefined.Instance)
                    {
                        return value;
                    }
                }
            }
            return "[object " + GetClassName() + "]";
        }

        public virtual bool HasInstance(Scriptable value)
        {
            for (Scriptable proto = value.GetPrototype(); proto != null; proto = proto.GetPrototype())
            {
                if (proto == this)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Defines one function property per name, calling the public instance method of clazz of
        /// that name (the first letter's case aside) on the object the function is called on.
        /// </summary>
        public virtual void DefineFunctionProperties(string[] names, Type clazz, int attributes)
        {
            foreach (string name in names)
            {
                MethodInfo method = FindMethod(clazz, name);
                if (method == null)
                {
                    throw new PropertyException("no method " + name + " in " + clazz.FullName);
                }
                m_slots[name] = new FunctionObject(name, method, this);
                m_attributes[name] = (short)attributes;
            }
        }

        /// <summary>
        /// Defines a property read through the getter "Get" + name of clazz, called on the object
        /// the property is read from.
        /// </summary>
        public virtual void DefineProperty(string name, Type clazz, int attributes)
        {
            MethodInfo getter = FindMethod(clazz, "Get" + name);
            if (getter == null || getter.GetParameters().Length != 0)
            {
                throw new PropertyException("no getter Get" + name + " in " + clazz.FullName);
            }
            m_slots[name] = getter;
            m_attributes[name] = (short)(attributes | READONLY);
        }

        private static MethodInfo FindMethod(Type clazz, string name)
        {
            for (Type type = clazz; type != null; type = type.BaseType)
            {
                foreach (MethodInfo method in type.GetMethods(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly))
                {
                    if (string.Equals(method.Name, name, StringComparison.OrdinalIgnoreCase))
                    {
                        return method;
                    }
                }
            }
            return null;
        }

        /// <summary>The Object.prototype of the scripts of scope's top-level scope.</summary>
        public static Scriptable GetObjectPrototype(Scriptable scope)
        {
            while (scope.GetParentScope() != null)
            {
                scope = scope.GetParentScope();
            }
            NativeObject global = (NativeObject)scope;
            return global.Context.GetObjectPrototype();
        }

        /// <summary>The property name of obj or of its prototypes, read with obj as start; NOT_FOUND if none has it.</summary>
        public static object GetProperty(Scriptable obj, string name)
        {
            for (Scriptable holder = obj; holder != null; holder = holder.GetPrototype())
            {
                object value = holder.Get(name, obj);
                if (value != Scriptable_Constants.NOT_FOUND)
                {
                    return value;
                }
            }
            return Scriptable_Constants.NOT_FOUND;
        }

        public static object GetProperty(Scriptable obj, int index)
        {
            for (Scriptable holder = obj; holder != null; holder = holder.GetPrototype())
            {
                object value = holder.Get(index, obj);
                if (value != Scriptable_Constants.NOT_FOUND)
                {
                    return value;
                }
            }
            return Scriptable_Constants.NOT_FOUND;
        }
    }
}
