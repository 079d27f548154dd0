// Stand-in for Mozilla Rhino's org.mozilla.javascript.Context (Rhino is served by no registry).
// The scripts are compiled and run by Jint (NuGet package Jint): each Context owns one Jint engine,
// whose global object is the scope InitStandardObjects gives. Host values cross into scripts here:
// a Scriptable is seen through ScriptableInstance, a Function as a callable function, other host
// objects through Jint's interop wrapper; script values come back as string, JDouble, JBoolean, null,
// Undefined.Instance or a NativeObject/NativeFunction. Lgr and APexpressionHash are the two
// members this program added to its Context.
using System;
using System.Runtime.CompilerServices;
using Acornima;
using BrileRix.Framework.IO;
using BrileRix.Framework.Lang;
using BrileRix.Framework.Util;
using BrileRix.Logging;
using Jint;
using Jint.Native;
using Jint.Native.Object;
using Jint.Runtime;
using Jint.Runtime.Interop;

namespace Org.Mozilla.Javascript
{
    public class Context
    {
        /// <summary>The logger of the script contexts.</summary>
        public static Logger Lgr;

        /// <summary>Expressions the program keeps with the context.</summary>
        public IJMap APexpressionHash;

        [ThreadStatic]
        private static Context s_current;

        private readonly Engine m_engine;
        private NativeObject m_global;
        private readonly ConditionalWeakTable<object, JsValue> m_wrappers = new ConditionalWeakTable<object, JsValue>();

        /// <summary>Host methods that scripts call may return Scriptables; those are seen as ScriptableInstance too.</summary>
        public Context()
        {
            m_engine = new Engine(options =>
            {
                Options.WrapObjectDelegate wrapClrObject = options.Interop.WrapObjectHandler;
                options.Interop.WrapObjectHandler = (engine, target, type) =>
                    target is Scriptable ? (ObjectInstance)ToJs(target) : wrapClrObject(engine, target, type);
            });
        }

        internal Engine Engine
        {
            get { return m_engine; }
        }

        /// <summary>The top-level scope with the standard objects (the engine's global object); scope is not used.</summary>
        public Scriptable InitStandardObjects(ScriptableObject scope)
        {
            if (m_global == null)
            {
                m_global = new NativeObject(this, m_engine.Global);
            }
            return m_global;
        }

        /// <summary>Makes cx the context of the current thread.</summary>
        public static Context Enter(Context cx)
        {
            s_current = cx;
            return cx;
        }

        public static void Exit()
        {
            s_current = null;
        }

        public static Context GetContext()
        {
            if (s_current == null)
            {
                throw new InvalidOperationException("No Context is entered on the current thread");
            }
            return s_current;
        }

        public static object GetUndefinedValue()
        {
            return Undefined.Instance;
        }

        /// <summary>value as an object scripts can use; needs an entered context.</summary>
        public static Scriptable ToObject(object value, Scriptable scope)
        {
            Scriptable scriptable = value as Scriptable;
            if (scriptable != null)
            {
                return scriptable;
            }
            Context cx = GetContext();
            JsValue js = cx.ToJs(value);
            if (!(js is ObjectInstance))
            {
                js = cx.m_engine.Intrinsics.Object.Call(JsValue.Undefined, new JsValue[] { js });
            }
            return new NativeObject(cx, (ObjectInstance)js);
        }

        /// <summary>The error to throw for a runtime error of the given message key.</summary>
        public static SystemException ReportRuntimeError0(string messageId)
        {
            string message = "msg.undefined".Equals(messageId) ? "undefined has no properties" : messageId;
            return new EcmaError("TypeError", message, null, 0);
        }

        /// <summary>A script array holding elements.</summary>
        public Scriptable NewArray(Scriptable scope, object[] elements)
        {
            JsValue[] items = new JsValue[elements.Length];
            for (int i = 0; i < elements.Length; i++)
            {
                items[i] = ToJs(elements[i]);
            }
            return new NativeObject(this, new JsArray(m_engine, items));
        }

        /// <summary>
        /// Compiles the script that reader holds; a syntax error is thrown as an EcmaError
        /// "SyntaxError" with its line (counted from lineno).
        /// </summary>
        public Script CompileReader(Scriptable scope, JReader reader, string sourceName, int lineno, object securityDomain)
        {
            string source = reader.NativeReader.ReadToEnd();
            try
            {
                return new CompiledScript(Engine.PrepareScript(source, sourceName));
            }
            catch (ScriptPreparationException e)
            {
                ParseErrorException parseError = e.InnerException as ParseErrorException;
                if (parseError == null)
                {
                    throw new EcmaError("SyntaxError", e.Message, sourceName, lineno);
                }
                throw new EcmaError("SyntaxError", parseError.Description, sourceName, parseError.LineNumber + lineno - 1);
            }
        }

        internal Scriptable GetObjectPrototype()
        {
            return new NativeObject(this, m_engine.Intrinsics.Object.PrototypeObject);
        }

        /// <summary>A host value as a script value.</summary>
        internal JsValue ToJs(object value)
        {
            if (value == null)
            {
                return JsValue.Null;
            }
            if (value == Undefined.Instance)
            {
                return JsValue.Undefined;
            }
            if (value is JsValue)
            {
                return (JsValue)value;
            }
            if (value is NativeObject)
            {
                return ((NativeObject)value).Object;
            }
            Scriptable scriptable = value as Scriptable;
            if (scriptable != null)
            {
                JsValue wrapper;
                if (!m_wrappers.TryGetValue(scriptable, out wrapper))
                {
                    wrapper = scriptable is Function ? WrapFunction((Function)scriptable) : new ScriptableInstance(this, scriptable);
                    m_wrappers.Add(scriptable, wrapper);
                }
                return wrapper;
            }
            if (value is JBoolean)
            {
                return ((JBoolean)value).BooleanValue();
            }
            if (value is JNumber)
            {
                return ((JNumber)value).DoubleValue();
            }
            return JsValue.FromObject(m_engine, value);
        }

        private JsValue WrapFunction(Function function)
        {
            FunctionObject functionObject = function as FunctionObject;
            string name = functionObject != null ? functionObject.GetFunctionName() : "";
            return new ClrFunction(m_engine, name, (thisObj, args) =>
                ToJs(function.Call(this, m_global, ToHost(thisObj) as Scriptable, ToHost(args))));
        }

        /// <summary>A script value as a host value.</summary>
        internal object ToHost(JsValue value)
        {
            if (value.IsUndefined())
            {
                return Undefined.Instance;
            }
            if (value.IsNull())
            {
                return null;
            }
            if (value.IsString())
            {
                return value.AsString();
            }
            if (value.IsNumber())
            {
                return new JDouble(value.AsNumber());
            }
            if (value.IsBoolean())
            {
                return JBoolean.ValueOf(value.AsBoolean());
            }
            if (value is ScriptableInstance)
            {
                return ((ScriptableInstance)value).Scriptable;
            }
            if (value is IObjectWrapper)
            {
                return ((IObjectWrapper)value).Target;
            }
            if (value.IsCallable())
            {
                return new NativeFunction(this, (ObjectInstance)value);
            }
            if (value is ObjectInstance)
            {
                return new NativeObject(this, (ObjectInstance)value);
            }
            return value.ToObject();
        }

        internal object[] ToHost(JsValue[] values)
        {
            object[] result = new object[values.Length];
            for (int i = 0; i < values.Length; i++)
            {
                result[i] = ToHost(values[i]);
            }
            return result;
        }

        /// <summary>
        /// A script error as Rhino reports it: an Error object (one the engine raised or the
        /// script threw) as an EcmaError, any other thrown value as a JavaScriptException.
        /// </summary>
        internal Exception ToRhinoException(Jint.Runtime.JavaScriptException e)
        {
            ObjectInstance error = e.Error as ObjectInstance;
            JsValue errorPrototype = m_engine.Intrinsics.Error.Get("prototype");
            for (ObjectInstance proto = error; proto != null; proto = proto.Prototype)
            {
                if (proto == errorPrototype)
                {
                    return new EcmaError(TypeConverter.ToString(error.Get("name")), TypeConverter.ToString(error.Get("message")),
                                         e.Location.SourceFile, e.Location.Start.Line);
                }
            }
            return new JavaScriptException(ToHost(e.Error), TypeConverter.ToString(e.Error));
        }
    }
}
