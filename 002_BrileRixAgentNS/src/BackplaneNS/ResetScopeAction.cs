/*
 * Internal action that resets the context's scope manager and lets the current phase continue; it
 * takes no configuration, so it is built with a null config.
 */
using BrileRix.Logging;
using BrileRix.Xmlaccess.Intrinsics;
using BrileRix.Xmlaccess.Xml;

namespace BrileRix.AgentNS.BackplaneNS {

public class ResetScopeAction: Action
{
    public ResetScopeAction(): base((AgentConfig) null)
    {
        SetDescription("Reset variable scope");
    }


    public override string GetSynopsis() {
        return "reset scope";
    }


    public override Result Notify(Context ctx) {
        ctx.GetScopeManager().Reset();

        return Result.CONTINUE_PHASE;
    }

    public override bool IsInternal() {
        return true;
    }

}

}
