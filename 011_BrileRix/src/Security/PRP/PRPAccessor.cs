/*
 * Declares access to stored policies: lookups by Target, factories for new policies and targets,
 * add, update and remove calls that return a PRPStatus, autosave and explicit save, cache
 * clearing, the group name, and a link to an AccessManager, which hands out accessors per group.
 */
using System;

namespace BrileRix.Security.PRP
{
    public interface PRPAccessor
    {   

        // Accessors
        PRPResult GetPolicy (Target target);
        PRPResult GetMatchingPolicies (Target target);
        bool Contains(Target target);
        PRPResult ListPolicies();

        // Interface convenience methods
        Policy NewPolicy();
        Target NewTarget();
        Target NewTarget(String webServiceName, String operation, int phase);

        // Modifiers
        PRPStatus Add (Policy policy);
        PRPStatus Update (Policy policy);
        PRPStatus Remove (Policy policy);
        PRPStatus Remove (Target target);

        PRPStatus SetAutoSave(bool auto);
        PRPStatus Save();

        String GetGroupName();

        AccessManager GetAccessManager();

        void ClearCache();
        void ClearCache(bool force);
    }
}
