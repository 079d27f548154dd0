/*
 * Shared constants for agent configuration: the supported config format numbers, the element
 * namespace, and aliases for the error severities. The aliases let configuration code report
 * problems through this class instead of ErrorList directly.
 */
namespace BrileRix.AgentNS {
using System.Xml.Xsl;
using BrileRix.Framework.Lang;
using BrileRix.Framework.Util;
using BrileRix.Util;
using BrileRix.Logging;
using BrileRix.Util.Text;
using BrileRix.Xmlaccess;
using BrileRix.Xmlaccess.Xml;
using BrileRix.Xmlaccess.Utils;
using BrileRix.Xmlaccess.Digester;
using BrileRix.Xmlaccess.XPath;
using BrileRix.AgentNS.BackplaneNS;

public abstract class AgentConfig_Constants {
    public const int INITIAL_FORMAT = 1;
    public const int NAMED_CONFIG_FORMAT = 2;
    public const int MULTI_CONFIG_FORMAT = 3;
    /// <summary>
    /// Equals the highest of the three format numbers above; keep it in step if a format is added.
    /// </summary>
    public const int MAX_FORMAT = 3;

    /// <summary>The namespace of the agent configuration elements.</summary>
    public const string NAMESPACE = "http://namespace.brilerix.com/amf";
    
    /// <summary>
    /// Aliases the ErrorList severities; ActionList reports its configuration errors through these.
    /// </summary>
    public static readonly ErrorList.Severity FATAL = ErrorList.FATAL;
    public static readonly ErrorList.Severity ERROR = ErrorList.ERROR;
    public static readonly ErrorList.Severity WARNING = ErrorList.WARNING;
} // end of class AgentConfig_Constants

} // end of namespace BrileRix.AgentNS
