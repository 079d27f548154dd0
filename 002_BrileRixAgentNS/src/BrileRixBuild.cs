/*
 * Build identification constants and their text forms. Main prints the full form: "Build <number>
 * of <branch> (<label>/<changelist>) on <date>". GetBuildString gives the short form
 * "<branch>/<number>".
 */
namespace BrileRix.AgentNS {
using System;
using BrileRix.Framework.Lang;

public class BrileRixBuild {
    public const String BUILD_NUMBER    = "3266";
    public const String BUILD_DATE      = "2005-08-10";
    public const String BUILD_BRANCH    = "express-vs2005";
    public const String BUILD_LABEL     = "express_whidbey_beta_1";
  public const String BUILD_CHANGELIST = "47187";

    /// <summary>
    /// Command-line entry point that only prints the full build string.
    /// </summary>
    public static void Main(System.String[] args) {
	JSystem.Out.Println(GetFullBuildString());
    }
    
    public static String GetFullBuildString() {
	return "Build " + BUILD_NUMBER + " of " + BUILD_BRANCH + " (" + BUILD_LABEL + "/" + BUILD_CHANGELIST + ") on " + BUILD_DATE;
    }
    public static String GetBuildString() {
	return BUILD_BRANCH + "/" + BUILD_NUMBER;
    }
} // end of class BrileRixBuild
} // end of namespace BrileRix.AgentNS
