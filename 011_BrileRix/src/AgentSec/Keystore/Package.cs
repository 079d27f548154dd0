/*
 * Defines the keystore package name and its error text manager, created with the agent package's
 * manager passed as parent.
 */
using System;
using BrileRix.AgentNS;
using BrileRix.Util.Text;
namespace BrileRix.AgentSec.Keystore
{
public class Package {
    public const String NAME="com.brilerix.agent.keystore";
    public static readonly BrileRix.Util.Text.TextManager Errors = BrileRix.Util.Text.TextManager.GetTextManager(NAME, "Error", BrileRix.AgentNS.Package.Errors, typeof(BrileRix.AgentSec.Keystore.Package));
}
}
