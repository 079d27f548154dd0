using System;

using BrileRix;
using BrileRix.Framework;
using BrileRix.Framework.Lang;
using BrileRix.Framework.Text;
using BrileRix.Framework.Util;
using Microsoft.JScript;
using BrileRix.Util;
using BrileRix.Util.Pool;
using BrileRix.Util.Scripting;

namespace BrileRix.Util.Scripting
{
    /// <summary> Scripting engine needs to be re-written without using the Microsoft VSA engine.
    /// XSLT will still call the engine for extentions, but it should throw a command
    /// not supported, or detect when its calling against C# (which does not have eval())
    /// </summary>
    /// 
    public partial interface ScriptingEngine : Library
    {

        /// <summary> Directly executes the specified module, allowing script to be loaded into
        /// the scripting engine.
        /// </summary>
        /// <param name="moduleBody"> 	the script to run.
        /// </param>
        /// <exception cref="ScriptingException"> Thrown if there is an error while running the script
        /// </exception>
        void DirectRun(String moduleBody);
        /// <summary>
        /// Overload taking an optional module name, language and timeout.
        /// </summary>
        void DirectRun(String moduleBody, String opt_moduleName, String opt_language, int opt_timeout);
        /// <summary> Adds the specified top-level object to the scripting engine that will be
        /// accessible while scripts are executing, where the name defaults to "AP" and the
        /// language engine defaults to ECMA script.
        /// 
        /// </summary>
        /// <param name="topLevelObject">    The top-level object to add.
        /// </param>
        void AddTopLevel(Object topLevelObject);
        void AddTopLevel(Object topLevelObject, String topLevelName);
        void AddTopLevel(Object topLevelObject, String topLevelName, int languageType);
        /// <summary>
        /// The underscore overload takes an engine language type instead of a language type.
        /// </summary>
        void _AddTopLevel(Object topLevelObject, String topLevelName, int engineLanguageType);

    }
}
