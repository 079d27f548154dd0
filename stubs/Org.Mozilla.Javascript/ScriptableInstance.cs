// Part of the Mozilla Rhino stand-in (see Context): a host Scriptable as the scripts see it (a Jint
// object). Reading a property asks the Scriptable and then its prototypes, with the Scriptable as
// start; writing puts it on the Scriptable; conversion to a primitive asks GetDefaultValue.
using System.Collections.Generic;
using Jint;
using Jint.Native;
using Jint.Native.Object;
using Jint.Native.Symbol;
using Jint.Runtime;
using Jint.Runtime.Descriptors;
using Jint.Runtime.Interop;

namespace Org.Mozilla.Javascript
{
    internal class ScriptableInstance : ObjectInstance
    {
        private readonly Context m_context;
        internal readonly Scriptable Scriptable;

        internal ScriptableInstance(Context cx, Scriptable scriptable) : base(cx.Engine)
        {
            m_context = cx;
            Scriptable = scriptable;
        }

        private static bool IsIndex(JsValue property, out int index)
        {
            index = -1;
            return property.IsNumber() ? (index = (int)property.AsNumber()) >= 0 && index == property.AsNumber()
                : int.TryParse(property.ToString(), out index) && index >= 0 && index.ToString() == property.ToString();
        }

        public override JsValue Get(JsValue property, JsValue receiver)
        {
            if (property.IsSymbol())
            {
                if (property == GlobalSymbolRegistry.ToPrimitive)
                {
                    return new ClrFunction(Engine, "toPrimitive", (thisObj, args) => ToPrimitive(args));
                }
                return JsValue.Undefined;
            }
            int index;
            object value = IsIndex(property, out index) ? ScriptableObject.GetProperty(Scriptable, index)
                : ScriptableObject.GetProperty(Scriptable, property.ToString());
            return value == Scriptable_Constants.NOT_FOUND ? JsValue.Undefined : m_context.ToJs(value);
        }

        private JsValue ToPrimitive(JsValue[] args)
        {
            string hint = args.Length > 0 ? args[0].ToString() : "default";
            System.Type type = hint == "string" ? ScriptRuntime.StringClass : hint == "number" ? ScriptRuntime.NumberClass : null;
            return m_context.ToJs(Scriptable.GetDefaultValue(type));
        }

        /// <summary>
        /// This always reports success, even when the Scriptable keeps a read-only value, so a
        /// strict-mode assignment there throws no TypeError as it would on an ordinary script
        /// object.
        /// </summary>
        public override bool Set(JsValue property, JsValue value, JsValue receiver)
        {
            int index;
            if (IsIndex(property, out index))
            {
                Scriptable.Put(index, Scriptable, m_context.ToHost(value));
            }
            else
            {
                Scriptable.Put(property.ToString(), Scriptable, m_context.ToHost(value));
            }
            return true;
        }

        public override bool HasProperty(JsValue property)
        {
            if (property.IsSymbol())
            {
                return false;
            }
            int index;
            bool isIndex = IsIndex(property, out index);
            for (Scriptable holder = Scriptable; holder != null; holder = holder.GetPrototype())
            {
                if (isIndex ? holder.Has(index, Scriptable) : holder.Has(property.ToString(), Scriptable))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// This also reports success when a PERMANENT property stays, so a strict-mode delete does
        /// not throw.
        /// </summary>
        public override bool Delete(JsValue property)
        {
            int index;
            if (IsIndex(property, out index))
            {
                Scriptable.Delete(index);
            }
            else
            {
                Scriptable.Delete(property.ToString());
            }
            return true;
        }

        /// <summary>
        /// Each own property is described as writable, enumerable and configurable, whatever
        /// attributes the Scriptable holds.
        /// </summary>
        public override PropertyDescriptor GetOwnProperty(JsValue property)
        {
            if (property.IsSymbol() || !Scriptable.Has(property.ToString(), Scriptable))
            {
                return PropertyDescriptor.Undefined;
            }
            return new PropertyDescriptor(m_context.ToJs(Scriptable.Get(property.ToString(), Scriptable)), true, true, true);
        }

        public override List<JsValue> GetOwnPropertyKeys(Types types)
        {
            List<JsValue> keys = new List<JsValue>();
            if ((types & Types.String) != 0)
            {
                foreach (object id in Scriptable.GetIds())
                {
                    keys.Add(id.ToString());
                }
            }
            return keys;
        }
    }
}
