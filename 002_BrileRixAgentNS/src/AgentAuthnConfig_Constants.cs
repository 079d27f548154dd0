namespace BrileRix.AgentNS {
using System;
using BrileRix.Logging;
using BrileRix.Xmlaccess.Xml;
using BrileRix.Xmlaccess.Digester;

public abstract class AgentAuthnConfig_Constants {
    /// <summary>
    /// Key used to look up the authentication module's configuration.
    /// </summary>
    public const String AUTHN_MODULE_NAME = "com.brilerix.agentAuthentication";
} // end of class AgentAuthnConfig_Constants

} // end of namespace BrileRix.AgentNS
