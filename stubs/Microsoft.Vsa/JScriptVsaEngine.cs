// Stand-in for the JScript VSA engine (Microsoft.JScript.Vsa.VsaEngine), which Mono does not have.
// The script is parsed and run by Jint (NuGet package Jint). Like the real engine, Compile makes an
// assembly with a class "JScript 0" holding one static method per top-level script function,
// taking (this, engine, arguments...); each such method calls the function in the running script.
using System;
using System.Collections;
using System.IO;
using System.Reflection;
using System.Reflection.Emit;
using Acornima;
using Acornima.Ast;
using Jint;
using Microsoft.Vsa;

namespace Microsoft.JScript.Vsa
{
    public class VsaEngine : BaseVsaEngine
    {
        private Prepared<Script> Program;
        private Assembly[] References;
        private Engine Runtime;

        public override bool Compile()
        {
            Program = default(Prepared<Script>);
            CompiledAssembly = null;
            string source = "";
            ArrayList references = new ArrayList();
            bool ok = true;
            foreach (VsaItem item in ItemList)
            {
                if (item.ItemType == VsaItemType.Code)
                {
                    source += item.SourceText + "\n";
                }
                else if (item.ItemType == VsaItemType.Reference)
                {
                    try
                    {
                        references.Add(File.Exists(item.AssemblyName)
                            ? Assembly.LoadFrom(item.AssemblyName)
                            : Assembly.LoadWithPartialName(Path.GetFileNameWithoutExtension(item.AssemblyName)));
                    }
                    catch (Exception e)
                    {
                        ReportError(0, "assembly " + item.AssemblyName + " not loaded: " + e.Message);
                        ok = false;
                    }
                }
            }
            if (!ok)
            {
                return false;
            }
            try
            {
                Program = Engine.PrepareScript(source);
            }
            catch (ScriptPreparationException e)
            {
                ParseErrorException parseError = e.InnerException as ParseErrorException;
                ReportError(parseError != null ? parseError.LineNumber : 0,
                            parseError != null ? parseError.Description : e.Message);
                return false;
            }
            References = (Assembly[]) references.ToArray(typeof(Assembly));
            CompiledAssembly = DefineFunctions();
            return true;
        }

        public override void Run()
        {
            if (CompiledAssembly == null)
            {
                // Running before a successful Compile throws InvalidOperationException in this
                // stub, unlike the Microsoft VSA engine, which throws a VsaException.
                throw new InvalidOperationException("the script is not compiled");
            }
            if (Site != null)
            {
                Site.Notify("OnBeforeRun", this);
            }
            Runtime = new Engine(options => options.AllowClr(References));
            foreach (VsaItem item in ItemList)
            {
                if (item.ItemType == VsaItemType.AppGlobal)
                {
                    Runtime.SetValue(item.Name, Site.GetGlobalInstance(item.Name));
                }
            }
            if (true.Equals(Options["print"]))
            {
                Runtime.SetValue("print", new Action<object>(Console.WriteLine));
            }
            Running = true;
            Runtime.Execute(Program);
        }

        public override void Reset()
        {
            base.Reset();
            Runtime = null;
        }

        /// <summary>
        /// Calls a top-level function of the running script; the methods of class "JScript 0" come here.
        /// </summary>
        public object CallFunction(string name, object[] args)
        {
            if (Runtime == null)
            {
                throw new InvalidOperationException("the script is not running");
            }
            return Runtime.Invoke(name, args).ToObject();
        }

        private Assembly DefineFunctions()
        {
            string name = RootNamespace == null ? "JScript" : RootNamespace;
            AssemblyBuilder assembly = AppDomain.CurrentDomain.DefineDynamicAssembly(
                new AssemblyName(name), AssemblyBuilderAccess.Run);
            TypeBuilder type = assembly.DefineDynamicModule(name).DefineType(
                "JScript 0", TypeAttributes.Public | TypeAttributes.Class);
            MethodInfo callFunction = typeof(VsaEngine).GetMethod("CallFunction");
            foreach (Statement statement in Program.Program.Body)
            {
                FunctionDeclaration function = statement as FunctionDeclaration;
                if (function == null || function.Id == null)
                {
                    continue;
                }
                int count = function.Params.Count;
                Type[] parameters = new Type[count + 2];
                for (int i = 0; i < parameters.Length; i++)
                {
                    parameters[i] = typeof(object);
                }
                parameters[1] = typeof(VsaEngine);
                MethodBuilder method = type.DefineMethod(function.Id.Name,
                    MethodAttributes.Public | MethodAttributes.Static, typeof(object), parameters);
                ILGenerator il = method.GetILGenerator();
                il.Emit(OpCodes.Ldarg_1);
                il.Emit(OpCodes.Ldstr, function.Id.Name);
                il.Emit(OpCodes.Ldc_I4, count);
                il.Emit(OpCodes.Newarr, typeof(object));
                for (int i = 0; i < count; i++)
                {
                    il.Emit(OpCodes.Dup);
                    il.Emit(OpCodes.Ldc_I4, i);
                    il.Emit(OpCodes.Ldarg, (short) (i + 2));
                    il.Emit(OpCodes.Stelem_Ref);
                }
                il.Emit(OpCodes.Callvirt, callFunction);
                il.Emit(OpCodes.Ret);
            }
            type.CreateType();
            return assembly;
        }
    }
}
