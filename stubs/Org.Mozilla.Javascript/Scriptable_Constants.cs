// Stand-in for the constants of Mozilla Rhino's org.mozilla.javascript.Scriptable.
namespace Org.Mozilla.Javascript
{
    public abstract class Scriptable_Constants
    {
        /// <summary>What Scriptable.Get returns for a property the object does not have.</summary>
        public static readonly object NOT_FOUND = new object();
    }
}
