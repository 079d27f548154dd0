// Part of the Mozilla Rhino stand-in (see Context): a function of the scripts (a Jint function)
// that the host calls.
using Jint.Native;
using Jint.Native.Object;

namespace Org.Mozilla.Javascript
{
    public class NativeFunction : NativeObject, Function
    {
        internal NativeFunction(Context cx, ObjectInstance function) : base(cx, function)
        {
        }

        public virtual object Call(Context cx, Scriptable scope, Scriptable thisObj, object[] args)
        {
            object[] values = new object[args.Length];
            for (int i = 0; i < args.Length; i++)
            {
                values[i] = Context.ToJs(args[i]);
            }
            try
            {
                JsValue self = thisObj == null ? JsValue.Undefined : Context.ToJs(thisObj);
                return Context.ToHost(Context.Engine.Invoke(Object, self, values));
            }
            catch (Jint.Runtime.JavaScriptException e)
            {
                throw Context.ToRhinoException(e);
            }
        }
    }
}
