using System;

namespace BrileRix.Util.Scripting
{
    /// <summary>
    /// Thrown when a script run through ScriptingEngine.DirectRun fails to compile.
    /// </summary>
    [Serializable]
    public class ScriptingException : ExceptionWithCause
    {
        public ScriptingException(String msg) : base(msg)
        {
        }
    }
}
