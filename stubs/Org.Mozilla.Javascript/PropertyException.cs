// Stand-in for Mozilla Rhino's org.mozilla.javascript.PropertyException: a property could not be
// defined from a host class (no such method).
using System;

namespace Org.Mozilla.Javascript
{
    [Serializable]
    public class PropertyException : Exception
    {
        public PropertyException(string message) : base(message)
        {
        }
    }
}
