// Stand-in for Mozilla Rhino's org.mozilla.javascript.Function: a script object that can be called.
namespace Org.Mozilla.Javascript
{
    public interface Function : Scriptable
    {
        /// <summary>Calls the function with thisObj as "this"; args and result are host values.</summary>
        object Call(Context cx, Scriptable scope, Scriptable thisObj, object[] args);
    }
}
