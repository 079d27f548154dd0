/*
 * Yields an AuthenticationDefinition in two ways: Compile against a Digester, or Evaluate with a
 * runtime Context and Action. IsDynamic and GetSynopsis describe the reference.
 */
using System;
using BrileRix.DOM;
using BrileRix.Framework;
using BrileRix.Util.Text;
using BrileRix.Xmlaccess.Digester;
using BrileRix.Xmlaccess.Xml;

namespace BrileRix.AgentNS
{
    public interface AuthenticationReference
    {
        String GetSynopsis();
        
        Boolean IsDynamic();

        AuthenticationDefinition Compile(Digester config);

        AuthenticationDefinition Evaluate(Context ctx,Action action);
    }
}
