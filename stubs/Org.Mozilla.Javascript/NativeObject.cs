// Part of the Mozilla Rhino stand-in (see Context): an object of the scripts (a Jint object, such
// as the global scope, an array or Object.prototype) seen by the host as a Scriptable.
using System;
using System.Collections.Generic;
using Jint;
using Jint.Native;
using Jint.Native.Object;
using Jint.Runtime;
using Jint.Runtime.Descriptors;

namespace Org.Mozilla.Javascript
{
    public class NativeObject : Scriptable
    {
        internal readonly Context Context;
        internal readonly ObjectInstance Object;
        private Scriptable m_parentScope;

        internal NativeObject(Context cx, ObjectInstance obj)
        {
            Context = cx;
            Object = obj;
        }

        /// <summary>
        /// Rhino's NativeObject always gives "Object"; here a wrapped Jint function gives
        /// "Function" and a Jint array gives "Array".
        /// </summary>
        public virtual string GetClassName()
        {
            return Object.IsCallable() ? "Function" : Object is JsArray ? "Array" : "Object";
        }

        public virtual bool Has(string name, Scriptable start)
        {
            return Object.HasOwnProperty(name);
        }

        public virtual bool Has(int index, Scriptable start)
        {
            return Object.HasOwnProperty(index);
        }

        public virtual object Get(string name, Scriptable start)
        {
            return Object.HasOwnProperty(name) ? Context.ToHost(Object.Get(name)) : Scriptable_Constants.NOT_FOUND;
        }

        public virtual object Get(int index, Scriptable start)
        {
            return Object.HasOwnProperty(index) ? Context.ToHost(Object.Get(index)) : Scriptable_Constants.NOT_FOUND;
        }

        public virtual void Put(string name, Scriptable start, object value)
        {
            Object.Set(name, Context.ToJs(value));
        }

        public virtual void Put(int index, Scriptable start, object value)
        {
            Object.Set(index, Context.ToJs(value));
        }

        public virtual void Delete(string name)
        {
            Object.Delete(name);
        }

        public virtual void Delete(int index)
        {
            Object.Delete(index);
        }

        public virtual short GetAttributes(string name, Scriptable start)
        {
            return GetAttributes(Object.GetOwnProperty(name), name);
        }

        public virtual short GetAttributes(int index, Scriptable start)
        {
            return GetAttributes(Object.GetOwnProperty(index), index.ToString());
        }

        private static short GetAttributes(PropertyDescriptor descriptor, string name)
        {
            if (descriptor == PropertyDescriptor.Undefined)
            {
                throw new PropertyException("no property " + name);
            }
            return (short)((descriptor.Writable ? 0 : ScriptableObject.READONLY)
                           | (descriptor.Enumerable ? 0 : ScriptableObject.DONTENUM)
                           | (descriptor.Configurable ? 0 : ScriptableObject.PERMANENT));
        }

        public virtual void SetAttributes(string name, Scriptable start, short attributes)
        {
            SetAttributes((JsValue)name, attributes);
        }

        public virtual void SetAttributes(int index, Scriptable start, short attributes)
        {
            SetAttributes((JsValue)index, attributes);
        }

        private void SetAttributes(JsValue key, short attributes)
        {
            GetAttributes(Object.GetOwnProperty(key), key.ToString());
            Object.DefineOwnProperty(key, new PropertyDescriptor(Object.Get(key),
                (attributes & ScriptableObject.READONLY) == 0,
                (attributes & ScriptableObject.DONTENUM) == 0,
                (attributes & ScriptableObject.PERMANENT) == 0));
        }

        public virtual Scriptable GetPrototype()
        {
            return Object.Prototype == null ? null : new NativeObject(Context, Object.Prototype);
        }

        public virtual void SetPrototype(Scriptable prototype)
        {
            JsValue setPrototypeOf = Context.Engine.Intrinsics.Object.Get("setPrototypeOf");
            Context.Engine.Invoke(setPrototypeOf, new object[] { Object, prototype == null ? JsValue.Null : Context.ToJs(prototype) });
        }

        public virtual Scriptable GetParentScope()
        {
            return m_parentScope;
        }

        /// <summary>
        /// Rhino keeps the parent scope on the object itself, but here it lives on this wrapper
        /// only. Context.ToHost and GetPrototype make a new wrapper each time, so a later view of
        /// the same script object starts with no parent scope.
        /// </summary>
        public virtual void SetParentScope(Scriptable parent)
        {
            m_parentScope = parent;
        }

        public virtual object[] GetIds()
        {
            List<object> ids = new List<object>();
            foreach (JsValue key in Object.GetOwnPropertyKeys(Types.String))
            {
                if (Object.GetOwnProperty(key).Enumerable)
                {
                    ids.Add(key.ToString());
                }
            }
            return ids.ToArray();
        }

        public virtual object GetDefaultValue(Type hint)
        {
            Types preferred = hint == ScriptRuntime.StringClass ? Types.String
                : hint == ScriptRuntime.NumberClass ? Types.Number : Types.Empty;
            return Context.ToHost(TypeConverter.ToPrimitive(Object, preferred));
        }

        public virtual bool HasInstance(Scriptable value)
        {
            ObjectInstance prototype = Object.Get("prototype") as ObjectInstance;
            ObjectInstance instance = Context.ToJs(value) as ObjectInstance;
            for (ObjectInstance proto = instance == null ? null : instance.Prototype; proto != null; proto = proto.Prototype)
            {
                if (proto == prototype)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Rhino leaves equality to identity. Here two wrappers are equal when they wrap the same
        /// Jint object, because the same script object reaches the host as a new NativeObject each
        /// time.
        /// </summary>
        public override bool Equals(object obj)
        {
            NativeObject other = obj as NativeObject;
            return other != null && other.Object == Object;
        }

        public override int GetHashCode()
        {
            return Object.GetHashCode();
        }
    }
}
