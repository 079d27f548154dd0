/*
 * Fixed set of agent kinds, each carrying a display description.
 */
namespace BrileRix.AgentNS {
using System;
using BrileRix.Framework.Lang;

public class AgentType {
    public static readonly AgentType PROXY = new AgentType("Proxy Agent");
    public static readonly AgentType IN_SERVER = new AgentType("In Server Agent");

    internal String Description;
    /// <summary>
    /// Private, so PROXY and IN_SERVER are the only instances.
    /// </summary>
    private AgentType(String desc) {
	Description = desc;
    }
    public override String ToString() {
	return Description;
    }
} // end of class AgentType
} // end of namespace BrileRix.AgentNS
