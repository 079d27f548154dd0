using System;
using Util = BrileRix.Util;

namespace BrileRix.AgentSec.Authn 
{
public class Package 
{

    public const String NAME = "com.brilerix.agent.authn";   
    public static readonly Util.Text.TextManager Errors;
    /// <summary>
    /// Error texts for this package fall back to the agent package's messages.
    /// </summary>
    static Package() 
    {
	// Load in the error messages

	Errors = Util.Text.TextManager.GetTextManager(NAME,
			   "Error",
			   BrileRix.AgentNS.Package.Errors,
			   typeof(Package));
    }
}

}
