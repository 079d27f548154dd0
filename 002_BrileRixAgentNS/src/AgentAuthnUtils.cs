/*
 * Static helpers for the optional agent authentication module, looked up by its fixed module name
 * in the agent configuration. When the module is not configured, every helper degrades to null,
 * false or "none" rather than failing. The compile and synopsis helpers are null-safe, so a
 * missing reference passes through unchanged.
 */
namespace BrileRix.AgentNS {
using System;
using System.Xml;
using BrileRix.Framework.Lang;
using BrileRix.Logging;
using BrileRix.Xmlaccess;
using BrileRix.Xmlaccess.Xml;
using BrileRix.Xmlaccess.Digester;

public sealed class AgentAuthnUtils {
 private static readonly string CLASS_NAME = "com.brilerix.agent" + ".AgentAuthnUtils";

 private static Logger Logger = Logger.GetLogger(CLASS_NAME);

    public static AgentAuthnConfig GetAuthnConfig(AgentConfig config) {
	// The module config comes back as a general object and is cast; it is null when no
	// authentication module is registered.
	return (AgentAuthnConfig) config.GetModuleConfig(AgentAuthnConfig_Constants.AUTHN_MODULE_NAME);
    }
    
    public static Boolean IsAuthnEnabled(AgentConfig config) {
	return (GetAuthnConfig(config) != null);
    }
    
    /// <summary>
    /// Yields null without reading root when authentication is not enabled; otherwise the module
    /// parses the reference from the element.
    /// </summary>
    public static AuthenticationReference ReadReference(AgentConfig config, XmlElement
							root) {
	AuthenticationReference result = null;
	
	AgentAuthnConfig authnConfig = GetAuthnConfig(config);
	if (authnConfig != null) {
	    result = authnConfig.ReadAuthnReference(config, root);
	    // The level check avoids building the synopsis string when FINEST logging is off.
	    if (Logger.IsLoggable(Level.FINEST)) {
		Logger.Log(Level.FINEST, "Authentication Definition for " + root.Name + ": " + GetSynopsis(result));
	    }
	}
	return result;
    }

    public static AuthenticationDefinition GetAuthnDef(AgentConfig config,
						       QName name) {
	AgentAuthnConfig authnConfig = GetAuthnConfig(config);
	if (authnConfig != null)
	    return authnConfig.GetAuthnDef(name);
	else
	    return null;
    }
    
    public static AuthenticationDefinition Compile(Digester config,
						   AuthenticationReference
						   @ref) {
	// A null reference compiles to null, so callers need no separate check.
	return (@ref == null) ? null : @ref.Compile(config);
    }

    public static String GetSynopsis(AuthenticationReference authnRef) {
	return (authnRef == null) ? "none" : authnRef.GetSynopsis();
    }

    public static String GetSynopsis(AuthenticationDefinition authnDef) {

	return (authnDef == null) ? "none" : authnDef.GetSynopsis();
    }
} // end of class AgentAuthnUtils

} // end of namespace BrileRix.AgentNS
