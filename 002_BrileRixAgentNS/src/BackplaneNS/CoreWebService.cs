using BrileRix.Framework;
using BrileRix.Framework.Util;
using BrileRix.Logging;
using BrileRix.Util.Text;
using BrileRix.Wsutility.Wsdl;
using BrileRix.Xmlaccess.Xml;

namespace BrileRix.AgentNS.BackplaneNS
{
/// <summary> Extends the UserWebService class, where the constructor sets certain flags and
/// the underlying record is AgentManagement.wsdl instead of a user-defined WSDL.
/// <p>
/// Built-in BrileRix services, such as BrileRixManagement are represented by subclasses of
/// the CoreWebService class.
/// </summary>
internal class CoreWebService : UserWebService
{
  #region Constructor

  /// <summary>
  /// The four trailing flags fix the built-in service's settings in the base class. Every instance
  /// is core and embedded, and never external, whatever the configuration.
  /// </summary>
  internal CoreWebService
    (
    AgentConfig conf, 
    QName qname,
    Port wsdlPort, 
    string runtimeURL,
    string wsdlRuntimeURL, 
    Protocol protocol, 
    string location,
    string targetNS, 
    string wsdl, 
    WSDLReader reader,
    IJMap operations, 
    OperationTable opTable
    ) 
      : base(conf, qname, wsdlPort, 
        runtimeURL, wsdlRuntimeURL, protocol,
        location, targetNS, wsdl, reader,
        operations, opTable,
        true, 
        true, 
        true, 
        false )
  {
    // empty
  }

  #endregion
  public override bool IsCore()
  {
    return true;
  }

  public override bool IsEmbedded(AgentConfig conf)
  {
    return true;
  }

  public override bool IsExternal(AgentConfig conf)
  {
    return false;
  }

  #region PutRegisteredHandlers

  internal virtual void PutRegisteredHandlers
    (
    AgentConfigStandard conf, 
    JHashMap confHandlers, 
    JHashMap builtInHandlers
    )
  {
    // Operations created below are added to this table as well as being bound to a handler.
    OperationTable opTable = conf.Operations;
    JHashMap opsByName = new JHashMap();

    // Indexes the operations already built for this service by configuration name, so that
    // handlers can reuse them. If two operations share a name, the later one wins.
    for (IJIterator it = M_operations.Iterator(); it.HasNext(); )
    {
      Operation op = (Operation)it.Next();
      opsByName.Put(op.GetACFName(), op);
    }

    // Registers the service before any AddOperation call below, so that operations created on
    // demand join a service the table already knows.
    opTable.RegisterWebService(conf, this);

    //
    // confHandlers is a map of BuiltInName to Action's for those BuiltInHandlers that were
    // specified in the configuration file
    // builtInHandlers is a map of BuiltInName to BuiltInAction's for built-in handlers
    //
    // We process the handlers that were specified in the configuration file first.
    //
    for (IJIterator it = confHandlers.KeySet().Iterator(); it.HasNext(); )
    {
      string op_name = (string)it.Next();
      Action action = (Action)confHandlers.Get(op_name);

      Logger.Log(Level.FINE, "Processing built-in operation {0}.", op_name);

      // An operation missing from the index is built from the WSDL operation of the same name; a
      // name absent from both is skipped with a warning and never gets a handler.
      Operation opFromConf = (Operation)opsByName.Get(op_name);

      if (opFromConf == null)
      {
        OperationExtension opExt = (OperationExtension)M_wsdlOperations.Get(op_name);

        if (opExt == null)
        {
          conf.ReportError
            (
            AgentConfig_Constants.WARNING, 
            null, 
            null, 
            "Built-in operation {0} is not in WSDL file.",
            op_name);
          Logger.Log(Level.FINE, "Built-in operation {0} is not in WSDL file.", 
              op_name);
          continue;
        }

        opFromConf = new Operation(conf, op_name, this, opExt);
        opTable.AddOperation(conf, this, opExt, opFromConf);
      }

      // Configured handlers keep the operation's existing run-without-config setting; only the
      // built-in pass below sets it.
      opFromConf.AddInputAction(action);
    }
    //
    // Now process those handlers not specified in the configuration file, taking their
    // run-without-config setting from the built-in action.
    //
    for (IJIterator it = builtInHandlers.KeySet().Iterator(); it.HasNext(); )
    {
      string op_name = (string)it.Next();

      Logger.Log(Level.FINE, "Processing built-in operation {0}.", op_name);

      // A name present in both maps is handled by the configuration pass only, so the built-in
      // action is never attached a second time. A key whose configured value is null counts as
      // unconfigured here.
      if (confHandlers.Get(op_name) != null)
      {
        Logger.Log(Level.FINE, "Built-in {0} processed in configuration handlers.", op_name);
        continue;
      }
      
      StandardMessagingSystem.BuiltInAction builtInAction =
          (StandardMessagingSystem.BuiltInAction)builtInHandlers.Get(op_name);
      Action action = builtInAction.M_action;

      Operation opFromConf = (Operation)opsByName.Get(op_name);

      if (opFromConf == null)
      {
        OperationExtension opExt = (OperationExtension)M_wsdlOperations.Get(op_name);

        if (opExt == null)
        {
          conf.ReportError
            (
            AgentConfig_Constants.WARNING, 
            null, 
            null, 
            "Built-in operation {0} is not in WSDL file.",
            op_name);
          Logger.Log(Level.FINE, "Built-in operation {0} is not in WSDL file.", 
              op_name);
          continue;
        }

        opFromConf = new Operation(conf, op_name, this, opExt);
        opTable.AddOperation(conf, this, opExt, opFromConf);
      }

      // Applied before the action is added, and only for built-in handlers with no configured
      // counterpart.
      opFromConf.SetRunWithoutConfig(builtInAction.M_runWithoutConfig);
      opFromConf.AddInputAction(action);
    }

  }
  #endregion
  /// <summary>
  /// Operations of the built-in service that end up with no handler are dropped.
  /// </summary>
  internal override bool RemoveEmptyOps()
  {
    return true;
  }
  #region Fields

  private const string WSDL_NAME = "AgentManagment.wsdl";
  private const string SERVICE_NAME = "BrileRixManagement";
  private const string PORT_NAME = "BrileRixManagementPort";
  
  internal static readonly string CLASS_NAME = "com.brilerix.agent.backplane"
                                               + ".CoreWebService";
  private static readonly TextManager TxtMgr = Package.Errors;
  private static Logger Logger = Logger.GetLogger(CLASS_NAME);

  #endregion

}
}
