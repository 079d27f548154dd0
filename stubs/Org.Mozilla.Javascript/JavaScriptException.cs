// Stand-in for Mozilla Rhino's org.mozilla.javascript.JavaScriptException: a value a script threw
// with its own throw statement.
using System;

namespace Org.Mozilla.Javascript
{
    [Serializable]
    public class JavaScriptException : Exception
    {
        private readonly object m_value;

        /// <summary>value is the thrown value as a host value; the message is its string form.</summary>
        public JavaScriptException(object value, string message) : base(message)
        {
            m_value = value;
        }

        public object GetValue()
        {
            return m_value;
        }
    }
}
