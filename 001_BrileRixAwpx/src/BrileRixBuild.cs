/*
 * Holds fixed build identifiers as compile-time constants and composes them into text:
 * GetFullBuildString joins number, branch, label, changelist and date into one sentence,
 * GetBuildString gives the shorter branch/number form, and Main prints the full string through
 * JSystem.Out.
 */
using System;

namespace BrileRix.Awpx
{
    public class BrileRixBuild
    {
        public const String BUILD_NUMBER = "3266";
        public const String BUILD_DATE = "2005-08-10";
        public const String BUILD_BRANCH = "express-vs2005";
        public const String BUILD_LABEL = "express_whidbey_beta_1";
        public const String BUILD_CHANGELIST = "47187";

        public static void Main(String[] args)
        {
            BrileRix.Framework.Lang.JSystem.Out.Println(GetFullBuildString());
        }

        public static String GetFullBuildString()
        {
            return "Build "+BUILD_NUMBER+" of "+BUILD_BRANCH+" ("+BUILD_LABEL+
                "/"+BUILD_CHANGELIST+") on "+BUILD_DATE;
        }

        public static String GetBuildString()
        {
            return BUILD_BRANCH+"/"+BUILD_NUMBER;
        }
        
    }
}
