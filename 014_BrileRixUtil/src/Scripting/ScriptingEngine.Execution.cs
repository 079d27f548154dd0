/*
 * Declares the execution side of the partial scripting engine interface: running a script or a
 * named function with arguments, tracing, exposing host objects by name and type, and getting or
 * setting a return value.
 */
using System;

namespace BrileRix.Util.Scripting
{
  public partial interface ScriptingEngine
  {
    System.Text.StringBuilder Execute( string script );

    void Trace( string s );

    void DeclareGlobalObject( string name, Object obj, System.Type cls );

    Object GetReturnValue();

    void SetReturnValue( Object rv );

    System.Text.StringBuilder Call( string functionName, Object [] args );
  }
}
