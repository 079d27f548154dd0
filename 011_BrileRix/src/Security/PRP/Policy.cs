/*
 * Declares a cloneable policy with a read-only check and a PRPState, carrying a Target, a
 * RuleList, a description, unique id, version and group name.
 */
using System;

using BrileRix.Security.PRP.Util;

namespace BrileRix.Security.PRP
{
    public interface Policy : ICloneable, CheckReader, PRPState
    {

        String GetDescription(); 
        void SetDescription(String description);

        Target GetTarget ();
        void SetTarget(Target target);


        RuleList GetRuleList();
        

        String GetUniqueId();

        int GetVersion();

        void SetGroupName(String group);
        String GetGroupName();

        String ValueOf();
    }
}
