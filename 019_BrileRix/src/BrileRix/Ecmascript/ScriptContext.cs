/*
 * Runs scripts in one script-engine context against a global scope. The constructor builds the
 * context, loads the standard objects and XML support into the static Scope, and creates a
 * ScriptEnvironment. After that, Enter publishes that environment as the global "SE". Compile
 * stores a script, which Execute runs; Call invokes a global function by name, and
 * GetVariableValue reads a global. Engine errors come back as ScriptException. An undefined result
 * becomes UNDEFINED, and an absent variable becomes UNKNOWN. Scope is static, so every
 * ScriptContext shares the scope of the one constructed last.
 */
using System;

namespace BrileRix.Ecmascript{
	
	using Logger			= BrileRix.Logging.Logger;
	
	using StringReader		= BrileRix.Framework.IO.JStringReader;
	using Bags             = BrileRix.Framework.Util;
	using Context			= Org.Mozilla.Javascript.Context;
	using EcmaError			= Org.Mozilla.Javascript.EcmaError;
	using Function			= Org.Mozilla.Javascript.Function;
	using JavaScriptException = Org.Mozilla.Javascript.JavaScriptException;
	using Scriptable		= Org.Mozilla.Javascript.Scriptable;
	using Scriptable_Constants = Org.Mozilla.Javascript.Scriptable_Constants;

	public class ScriptContext
	{
		internal Context Ctx;
		/// <summary>
		/// Shared by all instances and replaced by each constructor, so an earlier context then
		/// compiles and runs against the newest scope.
		/// </summary>
		public static Scriptable Scope;
		internal Logger Lgr;
		internal String ScriptSource;
		internal Org.Mozilla.Javascript.Script CompiledScript;
		internal ScriptEnvironment ScriptEnv;
		/// <summary>
		/// Returned by Execute, Call and GetVariableValue in place of the engine's undefined value.
		/// </summary>
		public static Object UNDEFINED = "*UNDEFINED*";
		/// <summary>
		/// Returned only by GetVariableValue, when the name has no binding in Scope at all.
		/// </summary>
		public static Object UNKNOWN = "*UNKNOWN*";
		public ScriptContext(Logger lgr)
		{
			this.Lgr = lgr;
			// Context.Lgr is static, so the logger of the last-constructed context is the one the
			// engine class sees.
			Context.Lgr = lgr;
			this.Ctx = new Context();
			// Scope must exist before XML.Init can register into it, and ScriptEnvironment is
			// created last because it keeps a back-reference to this fully set-up context.
			Scope = this.Ctx.InitStandardObjects(null);
			XML.Init(this.Ctx, Scope, false);
			this.ScriptEnv = new ScriptEnvironment(this);
		}
		public virtual ScriptEnvironment GetScriptEnvironment()
		{
			return this.ScriptEnv;
		}
		public virtual void Enter()
		{
			// Binds Ctx through Context.Enter and wraps ScriptEnv for Scope, so scripts can call
			// its methods through the global SE; Exit is the matching call.
			Context.Enter(this.Ctx);
			Scriptable envScope = Context.ToObject(this.ScriptEnv, Scope);
			Scope.Put("SE", Scope, envScope);
		}
		public virtual void AddGlobalObject(String name, Object obj)
		{
			// The object is wrapped for Scope before being bound, so scripts see a script object;
			// putting an existing name rebinds that global.
			Scriptable wrapped = Context.ToObject(obj, Scope);
			Scope.Put(name, Scope, wrapped);
		}
		public virtual Bags.IJMap GetExpressionHash()
		{
			// Created lazily and stored on Ctx, so repeated calls return the same map for this
			// context.
			if(this.Ctx.APexpressionHash == null)
			{
				this.Ctx.APexpressionHash = new Bags.JHashMap();
			}
			return this.Ctx.APexpressionHash;
		}
		public virtual void Compile(String scriptSource, String filename)
		{
			this.ScriptSource = scriptSource;
			StringReader sr = new StringReader(scriptSource);
			try
			{
				// The 1 is the starting line number reported for errors; any SystemException from
				// compilation is rethrown as a ScriptException carrying its full text.
				this.CompiledScript = this.Ctx.CompileReader(Scope, sr, filename, 1, null);
			}
			catch(System.SystemException e)
			{
				throw new ScriptException(e.ToString());
			}
		}
		public virtual Object Execute()
		{
			Object result = null;
			// CompiledScript is set only by a successful Compile, so running without one is a
			// usage error, not a script error.
			if(this.CompiledScript == null)
			{
				throw (new System.InvalidOperationException("The ScriptContext has no compiled script and so can't be executed"));
			}
			try
			{
				result = this.CompiledScript.Exec(this.Ctx, Scope);
			}
			catch(EcmaError e)
			{
				throw new ScriptException(e.ToString());
			}
			catch(JavaScriptException e)
			{
				throw new ScriptException(e.Message);
			}
			// Reference comparison against the engine's undefined value maps it to UNDEFINED;
			// every other result, including null, passes through unchanged.
			if(result == Context.GetUndefinedValue())
			{
				result = UNDEFINED;
			}
			return result;
		}
		public virtual Object Call(String functionName, Object[] args)
		{
			Object result = null;
			if(this.CompiledScript == null)
			{
				throw (new System.InvalidOperationException("The ScriptContext has no compiled script and so can't be executed"));
			}
			// The name is looked up only as a property of Scope, so the function must already be
			// bound there as a global.
			Object jsEntry = Scope.Get(functionName, Scope);
			if(!(jsEntry is Function))
			{
				throw (new System.InvalidOperationException("'" + functionName + "' is undefined or not a function."));
			}
			Function func = (Function)jsEntry;
			if(args == null)
			{
				args = new Object[0];
			}
			else
			{
				// ScriptObject arguments are replaced in the caller's own array by their native
				// objects; for example, {so, 5} becomes {so.GetNativeScriptObject(), 5}.
				for(int i = 0, n = args.Length; i < n; ++i)
				{
					if(args[i] is ScriptObject)
					{
						args[i] = ((ScriptObject)args[i]).GetNativeScriptObject();
					}
				}
			}
			try
			{
				// Scope serves both as the call scope and as the function's this object.
				result = func.Call(this.Ctx, Scope, Scope, args);
			}
			catch(EcmaError e)
			{
				throw new ScriptException(e.ToString());
			}
			catch(JavaScriptException e)
			{
				throw new ScriptException(e.Message);
			}
			if(result == Context.GetUndefinedValue())
			{
				result = UNDEFINED;
			}
			return result;
		}
		public virtual Object GetVariableValue(String name)
		{
			var result = Scope.Get(name, Scope);
			// Distinguishes a variable that exists but holds undefined (UNDEFINED) from one with
			// no binding (UNKNOWN).
			if(result == Context.GetUndefinedValue())
			{
				result = UNDEFINED;
			}
			else if(result == Scriptable_Constants.NOT_FOUND)
			{
				result = UNKNOWN;
			}
			return result;
		}
		public virtual void Exit()
		{
			Context.Exit();
		}
	}
}
