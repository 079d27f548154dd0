/*
 * Holds the integer codes that ScriptingEngineFactory.Create receives to choose a scripting
 * language.
 */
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
    public abstract class ScriptingEngine_Constants
    {
        /// <summary>
        /// ECMAScript and VBScript get the distinct codes 1 and 2.
        /// </summary>
        public const int ST_ECMASCRIPT = 1;
        public const int ST_VBSCRIPT = 2;
    }
}
