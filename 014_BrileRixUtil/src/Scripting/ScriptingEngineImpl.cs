using System;
using System.Collections;
using System.Text;
using System.Reflection;

using Microsoft.Vsa;

namespace BrileRix.Util.Scripting {
	/// <summary> ScriptingEngine implementation.
	/// <p><h3> Notes </h3>
	/// <ul>
	/// <li> This uses the MS 7.0 Scripting Engine
	/// <li> the script should define class defining Main() 
	/// </ul>
	/// @since 5.0
	/// 
	/// </summary>
	public class ScriptingEngineImpl : ScriptingEngine, IVsaSite {

		/// <summary>
		/// These are internal engine codes; AddTopLevel maps ScriptingEngine_Constants onto them.
		/// </summary>
		private const int JSCRIPT = 1;
		private const int VBSCRIPT = 2;

		/// <summary>
		/// This sentinel is compared by reference in GetReturnValue, which reports null until Call
		/// or SetReturnValue stores another value.
		/// </summary>
		private static string NOTSET = "NOTSET";
		private static BrileRix.Logging.Logger Lgr = BrileRix.Logging.Logger.GetLogger("com.brilerix.util.scripting");

		private object 
			rv;
		private IVsaEngine engine ;
		private IVsaCodeItem codeItem;

		private IVsaItems items;
		private bool initialized = false;
		private Hashtable  globalNames = new Hashtable();
		private Hashtable  assemblyHash = new Hashtable();
		private int languageType;
		private StringBuilder errors = null;

		public ScriptingEngineImpl(int languageType) {
			String className = null;
			switch(languageType){
				case JSCRIPT:  
					engine = new Microsoft.JScript.Vsa.VsaEngine();
					engine.RootMoniker = "brilerix://jscriptengine";
					className = "JScriptEngine";
					break;
				case VBSCRIPT:
					engine = new Microsoft.VisualBasic.Vsa.VsaEngine();
					engine.RootMoniker = "brilerix://vbscriptengine";
					className = "VBScriptEngine";
					break;
				default:
					// Any other code returns before setup, leaving engine, items and codeItem
					// null.
					return;
			}
			this.languageType = languageType;
			// The site is assigned before InitNew; the engine needs it for the IVsaSite callbacks
			// below.
			engine.Site = this; 
	    
			engine.InitNew(); 

			// For VBScript, Execute and Call look up RootNamespace + ".Script", e.g.
			// "VBScriptEngine.Script".
			engine.RootNamespace = className;

			engine.GenerateDebugInfo = true;

			items = engine.Items; 

			//-- always add these 2 system level referencies 
			AddReference("system.dll"); 
			AddReference("mscorlib.dll");
			// References the host assembly so scripts can use its types, including this class
			// exposed as "SE".
			AddReference(System.Reflection.Assembly.GetExecutingAssembly().Location);

			// The item name "Script" is the type name looked up later for VBScript.
			codeItem = (IVsaCodeItem) items.CreateItem("Script",
				VsaItemType.Code,VsaItemFlag.None);

			if(languageType == JSCRIPT) {
				engine.SetOption("print",true);
			}



			// "SE" is typed as this class and resolved through GetGlobalInstance from globalNames,
			// so scripts reach Trace and returnValue through it.
			IVsaGlobalItem global = (IVsaGlobalItem) 
				items.CreateItem("SE",VsaItemType.AppGlobal,VsaItemFlag.None);
			global.TypeString = GetType().FullName;
			globalNames.Add("SE", this);

		}

		private void AddReference(string assemblyName) {
			// The table is keyed by the exact string, so repeated requests, as DeclareGlobalObject
			// makes for each base type, add one reference item.
			IVsaReferenceItem item = (IVsaReferenceItem) assemblyHash[assemblyName];
			if(item == null) {
				item = (IVsaReferenceItem) items.CreateItem(assemblyName ,
					VsaItemType.Reference,VsaItemFlag.None);
				item.AssemblyName =assemblyName;
				assemblyHash.Add(assemblyName,item);
			}
		}

		//-- implements ScriptingEngine.Execute
		public StringBuilder Execute(string script) {
			if(engine.IsRunning) {
				// A running engine is reset before new source is compiled into it.
				engine.Reset();
			}
			codeItem.SourceText = script;

			// Both fields are reset per run: OnCompilerError fills errors during Compile, and rv
			// stays NOTSET unless the script sets a value.
			rv = NOTSET;
			errors = null;

			Lgr.Fine("Start Compile");

			if(engine.Compile()) {
				Lgr.Fine("Script Compiled");

				engine.Run();     

				if(languageType == VBSCRIPT) { 

					Assembly compiledAssembly = engine.Assembly;
			
					Type scriptClass = compiledAssembly.GetType(engine.RootNamespace + ".Script");
					// VBScript code does not run by Run alone; the static parameterless Main of
					// the Script class is invoked here.
					MethodInfo entryPoint = scriptClass.GetMethod("Main" );            
					entryPoint.Invoke(null, null);
				}
				Lgr.Fine("Script Completed");
			} else {
				Lgr.Fine("Script Compile Errors");
			}

			// Null means the script compiled without errors. Exceptions thrown while running
			// propagate instead of landing here.
			return errors;

		}

		//-- implements ScriptingEngine.Call 
		public StringBuilder Call(string functionName, object[] args) {
			errors = null;
			if(engine != null) {
				Assembly compiledAssembly = engine.Assembly;
				if(languageType == JSCRIPT) {  //JScript creates dynamic class
					// JScript methods take the instance and the engine first. Call("f", {1, 2})
					// invokes f(null, engine, 1, 2).
					Type type = compiledAssembly.GetType("JScript 0") ;
					if(type != null) {
						MethodInfo mInfo = type.GetMethod(functionName);
						if(mInfo != null) {
							int len = 0;
							if(args != null) {
								len = args.Length;
							}
							object[] margs = new object[len + 2];
							margs[0] = null;//this
							margs[1] = engine;
							int index = 0;
							for(int i=2; index<len; i++) {
								margs[i] = Framework.Lang.ReflectionSupport.Unbox(args[index++]);
							}
							// Only JScript results are stored in rv; a VBScript function's return
							// value is discarded, so such scripts set returnValue themselves.
							rv = mInfo.Invoke(null, margs);
						} else {
							Lgr.Severe("Method '"+functionName + "' not found within class " + type.FullName);
						}
					} else {
						Lgr.Severe("Class 'JScript 0' not found");
					}
				} else {
					Type type = compiledAssembly.GetType(engine.RootNamespace + ".Script");
					MethodInfo mInfo = type == null ? null : type.GetMethod(functionName);
					if(mInfo == null) {
						Lgr.Severe("Method '"+functionName + "' not found within class " + engine.RootNamespace + ".Script");
						return errors;
					}

					for(int i = 0; args != null && i<args.Length; i++) {
						// The arguments are unboxed in place, so the caller's array is modified.
						args[i] = Framework.Lang.ReflectionSupport.Unbox(args[i]);
					}
					ParameterInfo[] pinfos = mInfo.GetParameters();
					mInfo.Invoke(null, args);
				}
			}
			return errors;
		}

		//-- implements ScriptingEngine.DirectRun
		public void DirectRun(string moduleBody) {
			DirectRun(moduleBody, null, null, 0);
		}

		/// <summary> The module name only names the script in the error; the engine runs its own
		/// language and has no timeout.
		/// </summary>
		public void DirectRun(string moduleBody, string opt_moduleName, string opt_language, int opt_timeout) {
			StringBuilder compileErrors = Execute(moduleBody);
			if(compileErrors != null) {
				throw new ScriptingException((opt_moduleName == null ? "script" : opt_moduleName) + ": " + compileErrors);
			}
		}

		//-- implements ScriptingEngine.AddTopLevel
		public void AddTopLevel(object topLevelObject) {
			AddTopLevel(topLevelObject, "AP");
		}

		public void AddTopLevel(object topLevelObject, string topLevelName) {
			AddTopLevel(topLevelObject, topLevelName, ScriptingEngine_Constants.ST_ECMASCRIPT);
		}

		public void AddTopLevel(object topLevelObject, string topLevelName, int languageType) {
			// Any language code other than ST_VBSCRIPT is treated as JScript.
			_AddTopLevel(topLevelObject, topLevelName, languageType == ScriptingEngine_Constants.ST_VBSCRIPT ? VBSCRIPT : JSCRIPT);
		}

		/// <summary> An object meant for the other language's engine is not added to this one.
		/// </summary>
		public void _AddTopLevel(object topLevelObject, string topLevelName, int engineLanguageType) {
			// An object meant for the other language is ignored without notice.
			if(engineLanguageType == languageType) {
				// topLevelObject must be non-null; its runtime type becomes the declared global
				// type.
				DeclareGlobalObject(topLevelName, topLevelObject, topLevelObject.GetType());
			}
		}

		public void Trace(string s) {   
			Lgr.Info("SCRIPT: "+ s);
		}

		public void DeclareGlobalObject(string name,object obj,Type cls) {
			Type cx = cls;
			// Each base type's assembly is referenced so the compiler can resolve inherited
			// members.
			while(cx != null) {
				AddReference(cx.Assembly.Location);
				cx = cx.BaseType;
			}
			IVsaGlobalItem global = (IVsaGlobalItem) items.
				CreateItem(name,VsaItemType.AppGlobal,VsaItemFlag.None);
			global.TypeString = cls.FullName;
			// Hashtable.Add throws ArgumentException for a name already declared; "SE" is taken by
			// the constructor.
			globalNames.Add(name,obj);

		} 

		public object GetReturnValue() {
			if(rv == (object)NOTSET) {
				return null;
			}
			return Framework.Lang.ReflectionSupport.Box(rv);
		}

		public void SetReturnValue(object value) {
			rv = value;

		}


		//-------------
		public void VBTrace(string s) {
			Trace(s);
		}

		/// <summary>
		/// This lower-case alias is reachable from scripts through the SE global.
		/// </summary>
		public void trace(string s) {
			Trace(s);
		}

		public object returnValue {
			get {
				return GetReturnValue();
			}
			set {
				SetReturnValue(value);
			}
		}



		/// <summary> A call back to a host to get the compiled state.  
		/// The host can either pickle the state away, or ignore this
		/// call and get the state at run time via Assembly and ModuleBuilder.
		/// </summary>
		void IVsaSite.GetCompiledState(out byte[] pe, out byte[] debugInfo) {
			// No compiled state is kept; Call and Execute read engine.Assembly instead.
			pe = debugInfo = null;
		}


		/// <summary> GetEventSourceInstance is called at codegen time to translate the 
		/// ItemName_EventSourceName notation into a _an object reference_.
		/// 
		/// This method is only called for APPGLOBAL items--not EXPANDO.
		/// 
		/// Because no EXPANDO items exist, the addition of a new event handler
		/// never requires a recomple.
		/// 
		/// The name is an arbitrary blob managed by the host.
		/// </summary>
		object IVsaSite.GetEventSourceInstance(string itemName, string eventSourceName) {
			return null;
		}

		/// <summary> GetGlobalInstance is called at codegen time to translate an _AppGlobal_ name into an _object reference_.
		/// This object is used to late bind global methods and fields.
		/// 
		/// A 'null' result indicates that the engine should perform its own binding
		/// </summary>

		object IVsaSite.GetGlobalInstance(String name) {
			// An unknown name gives null, which leaves binding to the engine.
			return globalNames[name];
		}

		/// <summary> Notify is fired just before running global initialization code.
		/// 
		/// There is one Notify type defined by the engine:  
		///    "OnBeforeRun" is fired at the beginning of IVsaEngine.Run, before
		///    global var initialization.  
		///    "info" is an IVsaEngine.
		/// </summary>

		void IVsaSite.Notify(string notify, object info) {
		}

		/// <summary>
		/// This method is called when the engine is doing its build.
		/// The host provides whatever check or record keeping util it wants.
		/// If it returns false, the compilation is halted.
		/// </summary>
		bool IVsaSite.OnCompilerError(IVsaError error) {

			string errMsg = String.Format("Error of severity {0} on line {1}: {2}",
				error.Severity, error.Line, error.Description);
			if(errors == null) 
				errors = new StringBuilder();
			else 
				errors.Append('\n');
			errors.Append(errMsg);
     
			// Returning true keeps compiling, so every error is collected, one per line.
			return true;
		}
   
	}
}
