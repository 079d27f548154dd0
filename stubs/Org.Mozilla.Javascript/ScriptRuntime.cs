// Stand-in for the members of Mozilla Rhino's org.mozilla.javascript.ScriptRuntime that are used:
// the type hints of Scriptable.GetDefaultValue and the NaN value. Numbers are doubles, booleans bools.
using System;

namespace Org.Mozilla.Javascript
{
    public class ScriptRuntime
    {
        public static readonly Type StringClass = typeof(string);
        public static readonly Type NumberClass = typeof(double);
        public static readonly Type BooleanClass = typeof(bool);
        public static readonly object NaNobj = double.NaN;

        private ScriptRuntime()
        {
        }
    }
}
