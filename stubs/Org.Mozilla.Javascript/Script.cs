// Stand-in for Mozilla Rhino's org.mozilla.javascript.Script: a compiled script.
namespace Org.Mozilla.Javascript
{
    public interface Script
    {
        /// <summary>Runs the script in scope and returns the value of its last statement.</summary>
        object Exec(Context cx, Scriptable scope);
    }
}
