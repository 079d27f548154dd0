/*
 * Holds the agent authentication extension's name, description and version, and the state its
 * configurator needs. The host passes the backplane to Initialize and later calls
 * InitializationComplete, which fetches the default Encryptor. The current configurator starts as
 * an empty one built in the constructor. A configurator replaces it only when its configuration
 * run completes.
 */
using BrileRix.AgentNS;

using BrileRix.DOM;

using BrileRix.Framework;

using BrileRix.Framework.Util;

using BrileRix.Logging;

using BrileRix.System_Mappings;

using BrileRix.Util.Security;

using BrileRix.Util.Text;

using BrileRix.Xmlaccess;

using BrileRix.Xmlaccess.Digester;

using BrileRix.Xmlaccess.Xml;

namespace BrileRix.AgentSec.Authn {
  public class AgentAuthnModule : BrileRix.AgentNS.Module {

    private const string CLASS_LOCAL = "AgentAuthnModule";

    private static readonly string CLASS_NAME = Package.NAME + "." + CLASS_LOCAL;

    private static Logger Logger = Logger.GetLogger(CLASS_NAME);

    private static TextManager Errors = Package.Errors;

    public const string MODULE_NAME = "com.brilerix.agentAuthentication";
    private const string MODULE_DESC = "BrileRix's Agent Authentication module";
    private const string MODULE_VER = "1.0";

    private BrileRix.AgentNS.Backplane Backplane = null;

    private Encryptor Encryptor = null;

    private AgentAuthnModuleConfigurator AgAuthnConfig;

    public AgentAuthnModule () : base(MODULE_NAME,MODULE_DESC,MODULE_VER) {
      AgAuthnConfig = new AgentAuthnModuleConfigurator(this);
    }

    /// <summary>
    /// Each call returns a new configurator with its own definition map, so a configuration run
    /// never changes the definitions in current use until it completes.
    /// </summary>
    public override ExtensionConfig GetConfigurator () {
      return new AgentAuthnModuleConfigurator(this); }

    public virtual AgentAuthnModuleConfigurator GetCurrentConfigurator () {
      return AgAuthnConfig; }

    public virtual void SetCurrentConfigurator (AgentAuthnModuleConfigurator config) {
      AgAuthnConfig = config; }

    public override void Initialize (BrileRix.AgentNS.Backplane bp) {
      Backplane = bp;
    }

    /// <summary>
    /// Until this runs, GetEncryptor returns null, and the configurator passes that value to every
    /// AuthnDef it builds.
    /// </summary>
    public override void InitializationComplete () {
      // acquire the Encryptor implementation from the factory
      Encryptor = EncryptorFactory.GetDefaultEncryptor();
    }

    public virtual Encryptor GetEncryptor () {
      return Encryptor; }
  }
}
