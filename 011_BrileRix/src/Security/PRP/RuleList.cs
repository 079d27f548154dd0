using System;

using BrileRix.Framework.Util;
using BrileRix.Security.PRP.Util;

namespace BrileRix.Security.PRP
{
    /// <summary>
    /// Ordered rules of a policy; GetRules returns a copy of them.
    /// </summary>
    public interface RuleList : IJList, IJCollection, CheckReader
    {
        /* 
         * Get all rules.
         * If rulesNum  is zero and rules == null then return null;
         * 
         * Returns defensive copy of rules.
         */
        Rule[]          GetRules ();

        /// <summary>
        /// Adds an empty rule and returns it so the caller can fill it in.
        /// </summary>
        Rule            AddRule ();
        void            AddRule     (Rule rule);
        Rule            GetRule     (int index);
        String          ValueOf     ();
    }
}
