// Stand-in for Mozilla Rhino's org.mozilla.javascript.EcmaError: an error the script engine raises
// (syntax, type or reference error), with the script name and line where it happened.
using System;

namespace Org.Mozilla.Javascript
{
    [Serializable]
    public class EcmaError : SystemException
    {
        private readonly string m_errorName;
        private readonly string m_sourceName;
        private readonly int m_lineNumber;

        public EcmaError(string errorName, string message, string sourceName, int lineNumber) : base(message)
        {
            m_errorName = errorName;
            m_sourceName = sourceName;
            m_lineNumber = lineNumber;
        }

        /// <summary>The error's name, e.g. "TypeError".</summary>
        public string GetName()
        {
            return m_errorName;
        }

        public string GetSourceName()
        {
            return m_sourceName;
        }

        public int GetLineNumber()
        {
            return m_lineNumber;
        }

        /// <summary>For example "TypeError: x is not a function (rules.js#3)".</summary>
        public override string ToString()
        {
            string where = m_sourceName == null ? "" : " (" + m_sourceName + "#" + m_lineNumber + ")";
            return m_errorName + ": " + Message + where;
        }
    }
}
