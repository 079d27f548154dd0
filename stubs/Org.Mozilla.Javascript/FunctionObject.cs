// Stand-in for Mozilla Rhino's org.mozilla.javascript.FunctionObject: a host method that scripts
// call as a function; "this" is the object the method runs on.
using System;
using System.Globalization;
using System.Reflection;
using System.Runtime.ExceptionServices;
using BrileRix.Framework.Lang;

namespace Org.Mozilla.Javascript
{
    [Serializable]
    public class FunctionObject : ScriptableObject, Function
    {
        private readonly string m_name;
        private readonly MethodInfo m_method;

        public FunctionObject(string name, MethodInfo method, Scriptable scope)
        {
            m_name = name;
            m_method = method;
            SetParentScope(scope);
        }

        public override string GetClassName()
        {
            return "Function";
        }

        public string GetFunctionName()
        {
            return m_name;
        }

        public virtual object Call(Context cx, Scriptable scope, Scriptable thisObj, object[] args)
        {
            if (!m_method.DeclaringType.IsInstanceOfType(thisObj))
            {
                throw new EcmaError("TypeError", m_name + " called on an object that is not a " + m_method.DeclaringType.Name, null, 0);
            }
            return Invoke(m_method, thisObj, args);
        }

        /// <summary>
        /// Calls method on target with args converted to its parameter types (missing ones take
        /// their default; a JBoolean or JNumber is unwrapped for other types); an exception of
        /// the method is thrown as it is.
        /// </summary>
        internal static object Invoke(MethodInfo method, object target, object[] args)
        {
            ParameterInfo[] parameters = method.GetParameters();
            object[] values = new object[parameters.Length];
            for (int i = 0; i < parameters.Length; i++)
            {
                Type type = parameters[i].ParameterType;
                object arg = i < args.Length ? args[i] : null;
                if (arg == Undefined.Instance && type != typeof(object))
                {
                    arg = type == typeof(string) ? "undefined" : null;
                }
                if (arg is JBoolean && !type.IsInstanceOfType(arg))
                {
                    arg = ((JBoolean)arg).BooleanValue();
                }
                else if (arg is JNumber && !type.IsInstanceOfType(arg))
                {
                    arg = ((JNumber)arg).DoubleValue();
                }
                if (arg == null || type.IsInstanceOfType(arg))
                {
                    // A missing or undefined argument for a value-type parameter gets that type's
                    // default here (0 for a double). Rhino pads missing arguments with undefined
                    // and converts it, so a double parameter there gets NaN.
                    values[i] = (arg == null && type.IsValueType) ? Activator.CreateInstance(type) : arg;
                }
                else if (type == typeof(string))
                {
                    values[i] = arg is double ? ((double)arg).ToString(CultureInfo.InvariantCulture) : arg.ToString();
                }
                else
                {
                    values[i] = Convert.ChangeType(arg, type, CultureInfo.InvariantCulture);
                }
            }
            try
            {
                return method.Invoke(target, values);
            }
            catch (TargetInvocationException e)
            {
                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                throw;
            }
        }
    }
}
