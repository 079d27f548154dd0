// Stand-in for the members of Mozilla Rhino's org.mozilla.javascript.ScriptRuntime that are used:
// the type hints of Scriptable.GetDefaultValue and the NaN value. Numbers are JDouble, booleans JBoolean.
using System;
using BrileRix.Framework.Lang;

namespace Org.Mozilla.Javascript
{
    public class ScriptRuntime
    {
        public static readonly Type StringClass = typeof(string);
        public static readonly Type NumberClass = typeof(JDouble);
        public static readonly Type BooleanClass = typeof(JBoolean);
        public static readonly object NaNobj = new JDouble(double.NaN);

        private ScriptRuntime()
        {
        }
    }
}
