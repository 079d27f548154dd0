// Part of the Mozilla Rhino stand-in (see Context): a script Context.CompileReader compiled (a
// Jint prepared script), run by Exec in the context's engine.
using Jint;

namespace Org.Mozilla.Javascript
{
    internal class CompiledScript : Script
    {
        private readonly Prepared<Acornima.Ast.Script> m_prepared;

        internal CompiledScript(Prepared<Acornima.Ast.Script> prepared)
        {
            m_prepared = prepared;
        }

        public object Exec(Context cx, Scriptable scope)
        {
            try
            {
                return cx.ToHost(cx.Engine.Evaluate(m_prepared));
            }
            catch (Jint.Runtime.JavaScriptException e)
            {
                throw cx.ToRhinoException(e);
            }
        }
    }
}
