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
    /// <summary>
    /// Scripting engine needs to be re-written without using the Microsoft VSA engine.
    /// XSLT will still call the engine for extentions, but it should throw a command
    /// not supported, or detect when its calling against C# (which does not have eval())
    /// </summary>
    public class ScriptingEngineFactory : Object
    {
        /// <summary> Returns a new Scripting engine of the specified language type.
        /// 
        /// </summary>
        /// <param name="languageType">    Either ScriptingEngine_Constants.ST_ECMASCRIPT or ScriptingEngine_Constants.ST_VBSCRIPT.
        /// </param>
        /// <returns> A new scripting engine.
        /// </returns>
        /// 
        public static ScriptingEngine Create(int languageType)
        {
            // The language code is passed as given; Create itself does not check it.
            return new ScriptingEngineImpl(languageType);
        }
    }
}
