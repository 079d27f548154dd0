// Stand-in for the Visual Basic VSA engine (Microsoft.VisualBasic.Vsa.VsaEngine), which no .NET since 1.x
// and no Mono has, and which no served package replaces: every compile reports that Visual Basic
// scripts cannot be compiled here, so the caller gets a compiler error and nothing runs.
using System;
using Microsoft.Vsa;

namespace Microsoft.VisualBasic.Vsa
{
    public class VsaEngine : BaseVsaEngine
    {
        public override bool Compile()
        {
            ReportError(0, "no Visual Basic script engine on this platform");
            return false;
        }

        public override void Run()
        {
            throw new InvalidOperationException("the script is not compiled");
        }
    }
}
