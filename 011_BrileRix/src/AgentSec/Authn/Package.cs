using System;
using Util = BrileRix.Util;

namespace BrileRix.AgentSec.Authn 
{
public class Package 
{

    public const String NAME = "com.brilerix.agent.authn";   
    /// <summary>The namespace and prefix of this package's configuration elements.</summary>
    public const String NS = BrileRix.Xmlaccess.Xml.Namespace.AP;
    public const String PREFIX = BrileRix.Xmlaccess.Xml.Namespace.AP_PREFIX;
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
