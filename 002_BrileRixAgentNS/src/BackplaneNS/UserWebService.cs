/*
 * Holds a web service declared in the agent configuration and decides how the agent manages it.
 * The constructor stores the WSDL port, the runtime URLs, the protocol and the flags, and
 * GetManagementStyle derives a style from those flags that the endpoint queries use.
 * PrepareForRuntime builds one Operation per WSDL operation, MergeOpsIn merges message-event
 * operations into them by ACF name, and AddOpsToTable registers them in the operation table. Those
 * last two methods only see the operations PrepareForRuntime has added. The listener and sender
 * configs come from setters after construction, and the dispatch-key, endpoint and WSDL-generation
 * methods use them.
 */
using BrileRix.AgentNS.Redirect;
using BrileRix.Framework;
using BrileRix.Framework.Lang;
using BrileRix.Framework.Text;
using BrileRix.Framework.Util;
using BrileRix.Logging;
using BrileRix.Util;
using BrileRix.Util.Text;
using BrileRix.Wsutility.Wsclient;
using BrileRix.Wsutility.Wsdl;
using BrileRix.Xmlaccess;

namespace BrileRix.AgentNS.BackplaneNS
{
/// <summary> A web service described in the configuration.
///
/// <para>$RCSfile$   $Revision: #6 $</para>
/// </summary>
public class UserWebService : WebService
{
   // A XSL transform which generates a WSDL document for a web service
   // with <service> and <port> elements.
   internal const string WsdlXform =
   "<?xml version=\"1.0\"?>"+
   "<xsl:stylesheet version=\"1.0\" " +
      "      xmlns:xsl=\"http://www.w3.org/1999/XSL/Transform\" " +
      "      xmlns:wsdl=\"http://schemas.xmlsoap.org/wsdl/\" " +
      "      xmlns:soap=\"http://schemas.xmlsoap.org/wsdl/soap/\" " +
      "      xmlns:e=\"http://com.brilerix.messaging/\">" +
   "<xsl:template match=\"@*|node()\">" +
	"\t<xsl:copy>" +
	    "\t    <xsl:apply-templates select=\"@*|node()\"/>" +
	"\t</xsl:copy>" +
   "</xsl:template>" +
   "<xsl:template match=\"wsdl:definitions\">" +
	"\t<xsl:copy>" +
	    "\t    <xsl:apply-templates select=\"@*|node()\"/>" +

        "          <wsdl:service name=\"{0}\">"+
            "              <wsdl:port name=\"{1}\" binding=\"{2}\">"+
                "                  {3}"+
            "              </wsdl:port>" +
        "          </wsdl:service>"+

	"\t</xsl:copy>" +
   "</xsl:template>" +
   "<xsl:template match=\"wsdl:service\"/>" +
   "<xsl:output method = \"xml\"/>"+
   "</xsl:stylesheet>";

   private static readonly string CLASS_NAME       = "com.brilerix.agent.backplane" + ".UserWebService";
   private static readonly TextManager TxtMgr      = Package.Errors;
   /// <summary>
   /// Logs at FINE under the class name plus ".merge" from PrepareForRuntime and MergeOpsIn.
   /// </summary>
   private static Logger MergeLogger               = Logger.GetLogger(CLASS_NAME + ".merge");

   /////////////////////////////////////////////
   //
   // initializers, ctors and dtors, data members
   //
   /////////////////////////////////////////////

   private BrileRix.Xmlaccess.Xml.QName M_qname;
   /// <summary>
   /// Returned by GetTargetWSDL, which GetManagedWSDL uses directly for embedded services.
   /// </summary>
   protected internal string M_wsdlURL;
   /// <summary>
   /// Gives the parsed WSDL document that GenerateWSDLAtAddr returns or transforms.
   /// </summary>
   protected internal BrileRix.Wsutility.Wsdl.WSDLReader M_wsdlReader;
   /// <summary>
   /// May be null; several getters return null or an empty collection in that case, but
   /// GetTransportProtocol and the transform path of GenerateWSDLAtAddr read it directly and need a
   /// port.
   /// </summary>
   private Port M_wsdlPort;
   private string M_targetNS;
   private string M_location;
   private string M_runtimeURL;
   private string M_wsdlRuntimeURL;
   /// <summary>
   /// The constructor always replaces this SOAP default with its protocol argument.
   /// </summary>
   private Protocol M_protocol = SOAPProtocol.GetInstance();
   private bool M_managed;
   private bool M_passive;
   private bool M_synthetic;
   /// <summary>
   /// Computed once in the constructor: the service is managed and the agent type is IN_SERVER.
   /// </summary>
   private bool M_embedded;
   private bool M_enabled;
   /// <summary>
   /// Set from conf.IsTargetWebService, so PrepareForRuntime also builds operations for an
   /// unmanaged service that is a target.
   /// </summary>
   private bool M_target;
   /// <summary>
   /// Operation name to OperationExtension, as passed to the constructor.
   /// </summary>
   protected internal IJMap M_wsdlOperations;
   /// <summary>
   /// The Operation objects that PrepareForRuntime appends and sorts; AddOpsToTable later swaps in
   /// a new list.
   /// </summary>
   protected internal JArrayList M_operations = new JArrayList();
   
   private string M_owningNS;
   /// <summary>
   /// The listener and sender configs stay null until their setters run; the methods that read them
   /// without a check need those setters to have run first.
   /// </summary>
   private ListenerConfig M_listenerConfig;
   private SenderConfig M_senderConfig;

   internal UserWebService(AgentConfig conf,
                  BrileRix.Xmlaccess.Xml.QName qname,
	          Port wsdlPort,
                  string runtimeURL,
                  string wsdlRuntimeURL,
	          Protocol protocol,
	          string location,
	          string targetNS,
	          string wsdlURL,
	          WSDLReader wsdlReader,
	          IJMap operations,
                  OperationTable opTable,
	          bool passive,
	          bool managed,
	          bool enabled,
                  bool synthetic)
   {
      M_wsdlPort = wsdlPort;
      M_runtimeURL = runtimeURL;
      M_wsdlRuntimeURL = wsdlRuntimeURL;
      M_protocol = protocol;
      M_owningNS = qname.GetNamespace();
      M_location = location;
      M_targetNS = targetNS;
      M_wsdlReader = wsdlReader;
      M_wsdlURL = wsdlURL;
      M_qname = qname;
      M_passive = passive;
      M_managed = managed;
      M_enabled = enabled;
      M_wsdlOperations = operations;
      M_target = conf.IsTargetWebService(qname);
      M_synthetic = synthetic;
      // Must match the formula in IsEmbedded(AgentConfig), which asserts the two agree.
      M_embedded = M_managed && conf.GetBackplane().GetAgentType() == AgentType.IN_SERVER;

      // A synthetic service cannot be embedded; the error is reported through conf, but
      // construction still completes.
      if (M_synthetic && M_embedded) {
         conf.ReportError(AgentConfig_Constants.ERROR,
                          null,
                          null,
                          TxtMgr,
                          "embedded-must-forward",
                          new object[] { GetName() });
      }
   }


   public virtual bool IsCore()
   {
      return false;
   }
   /// <summary>
   /// The checks run in a fixed order, so the first one that matches wins: an unmanaged service is
   /// REGISTERED whatever its other flags are, and a managed service that is both synthetic and
   /// embedded is SYNTHETIC because synthetic is tested first.
   /// </summary>
   public virtual int GetManagementStyle()
   {
      if (!IsManaged())
         return WebService_Constants.MGMT_STYLE_REGISTERED;
      if (IsManagementPassive())
         return WebService_Constants.MGMT_STYLE_LOG_READING;
      if (M_synthetic)
         return WebService_Constants.MGMT_STYLE_SYNTHETIC;
      if (M_embedded)
         return WebService_Constants.MGMT_STYLE_EMBEDDED;
      return WebService_Constants.MGMT_STYLE_PROXIED;
   }
   public virtual string GetManagementStyleText()
   {
	// The style value is used as an index into MGMT_STYLES, so each style constant must be a valid
	// index into that array.
	return WebService_Constants.MGMT_STYLES[GetManagementStyle()];
   }
   /// <summary>
   /// True for the synthetic, embedded and proxied styles; false for registered and log-reading.
   /// </summary>
   public virtual bool HasManagedEndpoint()
   {
      switch (GetManagementStyle())
      {
      default:
         return false;
      case WebService_Constants.MGMT_STYLE_SYNTHETIC:
      case WebService_Constants.MGMT_STYLE_EMBEDDED:
      case WebService_Constants.MGMT_STYLE_PROXIED:
         return true;
      }
   }
   /// <summary>
   /// True for registered and proxied, so a proxied service has both kinds of endpoint.
   /// </summary>
   public virtual bool HasUnmanagedEndpoint()
   {
      switch (GetManagementStyle())
      {
      default:
         return false;
      case WebService_Constants.MGMT_STYLE_REGISTERED:
      case WebService_Constants.MGMT_STYLE_PROXIED:
         return true;
      }
   }
   /// <summary>
   /// Of the five styles, only log-reading (a managed, passive service) gives false.
   /// </summary>
   public virtual bool IsSendable()
   {
      return HasManagedEndpoint() || HasUnmanagedEndpoint();
   }
   public virtual bool IsManagement()
   {
      return IsCore();
   }
   public virtual bool IsManagementEnabled()
   {
      return M_enabled;
   }
   public virtual bool IsManaged()
   {
      return M_managed;
   }
   public virtual bool IsManagementPassive()
   {
      return M_passive;
   }
   public virtual bool IsSynthetic(AgentConfig conf)
   {
      return M_synthetic;
   }
   /// <summary>
   /// Recomputes the embedded flag from the current config and asserts it matches the value cached
   /// at construction.
   /// </summary>
   public virtual bool IsEmbedded(AgentConfig conf)
   {
      bool ret = M_managed && conf.GetBackplane().GetAgentType() == AgentType.IN_SERVER;
      Assert.Check(ret == M_embedded, "Somehow, web service thinks it is both embedded and not-embedded");
      return ret;
   }
   public virtual bool IsEmbedded()
   {
      return M_embedded;
   }
   /// <summary>
   /// A service is external when it is unmanaged or when the agent itself is a proxy.
   /// </summary>
   public virtual bool IsExternal(AgentConfig conf)
   {
      return !M_managed || conf.GetBackplane().GetAgentType() == AgentType.PROXY;
   }
   public virtual string GetLocation()
   {
      return M_location;
   }
   public virtual string GetName()
   {
      return M_qname.GetLocalname();
   }
   public virtual BrileRix.Xmlaccess.Xml.QName GetQName()
   {
      return M_qname;
   }
   public virtual string GetOwningNS()
   {
      return M_owningNS;
   }
   public virtual AuthenticationReference GetDefaultAuthnReference()
   {
      return M_senderConfig.GetAuthnRef();
   }
   public virtual void SetListenerConfig(ListenerConfig conf)
   {
      M_listenerConfig = conf;
   }
   public virtual void SetSenderConfig(SenderConfig conf)
   {
      M_senderConfig = conf;
   }
   public virtual string GetListenerName()
   {
      return M_listenerConfig.GetName();
   }
   public virtual string GetDispatchKey()
   {
      return OperationTable.MakeDispatchKey(M_listenerConfig.GetName(), GetRuntimeURL());
   }
   /// <summary>
   /// The operation-relative path is appended to the runtime URL before the key is built, under the
   /// listener's name.
   /// </summary>
   public virtual string GetDispatchKey(string opRelative)
   {
      return OperationTable.MakeDispatchKey(M_listenerConfig.GetName(), Support.ToString(GetRuntimeURL()) + Support.ToString(opRelative));
   }
   /// <summary>
   /// Always keyed under "defaultListener"; null when the service has no WSDL runtime URL.
   /// </summary>
   public virtual string GetWSDLDispatchKey()
   {
      return M_wsdlRuntimeURL == null ? null :
                                        OperationTable.MakeDispatchKey("defaultListener",
                                                                       M_wsdlRuntimeURL);
   }
   public virtual string GetService()
   {
      return M_wsdlPort == null ? null : M_wsdlPort.GetService().GetName().GetLocalname();
   }
   public virtual string GetPortName()
   {
      return M_wsdlPort == null ? null : M_wsdlPort.GetName();
   }
   public virtual Port GetPort()
   {
      return M_wsdlPort;
   }
   public virtual string GetTargetURL()
   {
      return M_location;
   }
   public virtual string GetTargetWSDL()
   {
      return M_wsdlURL;
   }
   /// <summary> Get the WSDL URL for the managed endpoints.
   /// </summary>
   public virtual string GetManagedWSDL(AgentConfigStandard config, string baseURL)
   {
      if (M_embedded)
         return GetTargetWSDL();
      return Support.ToString(baseURL) + Support.ToString(M_wsdlRuntimeURL) + "?wsdl" + (HasSharedWSDLRelativeURL(config) ?
                ("&" + Support.ToString(GetName())) : "");
   }
   /// <summary> Get the endpoint URL for the managed endpoints.
   /// </summary>
   /// <returns> the endpoint URL if there is an endpoint, null otherwise.</returns>
   public virtual string GetManagedEndpoint(AgentConfigStandard config, string baseURL)
   {
      // Checks run in order: a service with no endpoint gives null, an embedded one gives its
      // target URL, and otherwise the endpoint is built from the first operation in M_operations.
      if (!IsSendable())
         return null;
      if (M_embedded)
         return GetTargetURL();
      if (M_operations.Size() <= 0)
         return null;
      Operation op = (Operation) M_operations.Get(0);
      WSEndpoint ep;
      // A transport failure while building the endpoint gives null instead of an exception.
      try {
         ep = CreateTargetEndpoint(op.GetOperationExtension());
      } catch (BrileRix.Protocol.TransportException) {
         return null;
      }
      if (ep == null)
         return null;
      return ep.GetLocation();
   }
   public virtual string GetTargetNamespace()
   {
      return M_targetNS;
   }
   public virtual Protocol GetProtocol()
   {
      return M_protocol;
   }
   public virtual string GetTransportProtocol()
   {
      return M_wsdlPort.GetBinding().GetTransportProtocolName();
   }
   public virtual IJCollection GetOperations()
   {
      return (M_wsdlPort == null) ? (IJCollection)new JArrayList() : this.M_wsdlOperations.Values();
   }
   public virtual OperationExtension GetOperation(string name)
   {
      return M_wsdlPort == null ? null : (OperationExtension)M_wsdlOperations.Get(name);
   }
   /// <summary> Create an endpoint from the specified operation.
   /// </summary>
   public virtual BrileRix.Wsutility.Wsclient.WSEndpoint CreateDirectEndpoint(OperationExtension opExt)
   {
      // Returns null until SetSenderConfig has supplied a config, which then maps the operation to
      // a WSDL destination.
      if (M_senderConfig == null)
         return null;
      WSDLDestination dest = M_senderConfig.GetWSDLDestination(opExt);
      return WSClient.CreateEndpoint(dest);
   }


   /// <summary> Create an endpoint from the specified operation.
   /// </summary>
   public virtual BrileRix.Wsutility.Wsclient.WSEndpoint CreateTargetEndpoint(OperationExtension opExt)
   {
      // An unmanaged service, or one with no listener config, bypasses address rewriting;
      // otherwise the listener builds the endpoint from the runtime URL.
      if (!M_managed || M_listenerConfig == null)
      {
         // Just go directly to the web service, no address manipulation
         return CreateDirectEndpoint(opExt);
      }
      return M_listenerConfig.CreateTargetEndpoint(M_runtimeURL, opExt);
   }
   public virtual string GenerateWSDLAtAddr(StandardBackplane backplane,
                                    string serviceAddress)
   {
      DocumentInstance doc = M_wsdlReader.GetDocumentInstance();
      // With no WSDL document, the result is only an XML declaration line.
      if (doc == null)
      {
         return "<?xml version=\"1.0\" encoding=\"utf-8\" ?>\n";
      }

      // An in-server agent returns the WSDL source unchanged; other agent types rewrite the
      // service address.
      if (backplane.GetAgentType() == AgentType.IN_SERVER)
      {
         return StringSupport.CreateString(doc.GetSource());
      }
      else
      {
         try
         {
            string addressElement =
               M_listenerConfig.GenerateWsdlAddressElement(this,
                                                           serviceAddress);
      
            // Fills WsdlXform's placeholders {0} to {3} with the service local name, port name,
            // binding name and listener-built address element. The stylesheet copies the WSDL,
            // drops any existing wsdl:service, and appends a single service with that port.
            string xform = JMessageFormat.Format(WsdlXform,
                                                 new object[] {
                                                    M_wsdlPort.GetService().GetLocalname(),
                                                    M_wsdlPort.GetName(),
                                                    M_wsdlPort.GetBindingNameString(),
                                                    addressElement });
            DocumentInstance xformDoc = DocumentInstanceFactory.Create(xform, false);
            XSLTTransformer xslt = XSLTFactory.NewTransformer(xformDoc.GetDOM());

            return doc.TransformToString(xslt);
         }
         catch (System.Threading.ThreadAbortException) { throw; }
         catch (System.Exception ex)
         {
            // Any other failure is returned inline as an ERROR element holding the exception text,
            // not thrown.
            return "<ERROR>" + Support.ToString(ex.ToString()) + "</ERROR>";
         }
      }
   }
   /// <summary>
   /// Does nothing for an unmanaged service. Otherwise it registers the service, checks each
   /// operation's actions, and adds the default forward action before registering the operation.
   /// </summary>
   protected internal virtual void AddOpsToTable(AgentConfig conf, OperationTable opTable)
   {
      if (!M_managed)
         return;
      JArrayList newOps = new JArrayList();

      opTable.RegisterWebService(conf, this);

      for (IJIterator it = M_operations.Iterator(); it.HasNext();)
      {
         Operation op = (Operation)it.Next();

         op.CheckActions(conf);

         AddDefaultAction(conf, op);

         // need to do the increment in the web service, since we're
         // removing the empty operations. we don't want empty operations
         // to show up in the deployment.getConsumerOperationCount() call.

         if (RemoveEmptyOps() && op.GetActionStatus() == Operation.OP_NOACTIONS)
            continue;

         Operation op2 = opTable.AddOperation(conf, this,
                                              op.GetOperationExtension(), op);
         // A non-null result is treated as a clash with an operation already in the table, and the
         // error key depends on whether that operation belongs to this service or another one. The
         // operation is still kept in newOps.
         if (op2 != null) {
           if (op2.GetWebService() == this) {
              conf.ReportError(AgentConfig_Constants.ERROR,
                               null,
                               null,
                               TxtMgr,
                               "duplicate-op-same-ws",
                               new object[] { GetName(),
                                              op.GetACFName(),
                                              op2.GetACFName() });
           } else {
              conf.ReportError(AgentConfig_Constants.ERROR,
                               null,
                               null,
                               TxtMgr,
                               "duplicate-op-two-ws",
                               new object[] { GetName(),
                                              op.GetACFName(),
                                              op2.GetWebService().GetName(),
                                              op2.GetACFName(),
								GetRuntimeURL() });
           }
         }

         newOps.Add(op);
      }

      // A new list is built and swapped in so that skipped operations are dropped without changing
      // M_operations during iteration.
      M_operations = newOps; // can't remove while iterating
   }

   /// <summary>
   /// Adds a forward action only when the service is managed, not passive, and the agent is a
   /// proxy. A synthetic service gets a SyntheticForwardAction carrying the forwarding-disabled
   /// text, and any other service gets an ImplicitForwardAction aimed at this service's operation.
   /// </summary>
   internal virtual void AddDefaultAction(AgentConfig conf, Operation op)
   {
      // Add default action for having pass through created
      // *only if* web service is managed and has non-passive operations
      if (!M_managed || M_passive)
         return;

      // Only a proxy uses forwarding actions to dispatch user operations
      // to the web service.
      if (AgentType.PROXY != conf.GetBackplane().GetAgentType())
         return;

      Action action;

      if (M_synthetic)
         action = new SyntheticForwardAction(conf,
                                             null,
                                             TxtMgr.GetText("forwarding-disabled",
                                                        GetName()),
                                             true);
      else
         action = new ImplicitForwardAction(conf,
                                            null,
                                            this,
                                            op.GetOperationExtension(),
                                            true);
      action.SetDescription("forwarding action for " + Support.ToString(op.GetFullACFName()));
      op.AddForwardAction(action);
   }
   /// <summary>
   /// With no port, returns an iterator over an empty list.
   /// </summary>
   protected internal virtual IJIterator GetWSDLOperations()
   {
      return M_wsdlPort == null ? new JArrayList().Iterator() : M_wsdlOperations.Values().Iterator();
   }
   internal virtual OperationExtension GetWSDLOpExt(string opName)
   {
      return (OperationExtension)M_wsdlOperations.Get(opName);
   }
   public virtual string GetRuntimeURL()
   {
      return M_runtimeURL;
   }
   internal virtual string GetWSDLRuntimeURL()
   {
      return M_wsdlRuntimeURL;
   }
   /// <summary>
   /// False when the config has no operation table.
   /// </summary>
   internal virtual bool HasSharedWSDLRelativeURL(AgentConfigStandard conf)
   {
      if (conf.Operations != null)
         return conf.Operations.HasSharedWSDLRelativeURL(conf, this);
      else
         return false;
   }
   /// <summary>
   /// Runs only for services that are managed or targets. It appends one Operation per WSDL
   /// operation, named after that operation, and then sorts the whole list.
   /// </summary>
   internal virtual void PrepareForRuntime(AgentConfig conf)
   {
      if (MergeLogger.IsLoggable(Level.FINE))
      {
         MergeLogger.Log(Level.FINE, "Preparing {0} from {1} for runtime.",
                                     new object[] { M_qname, M_owningNS } );
      }
      if(!(M_managed || M_target))
         return;

      for (IJIterator it = GetWSDLOperations(); it.HasNext(); )
      {
         OperationExtension opExt = (OperationExtension)it.Next();
         Operation op = new Operation(conf,
                                      opExt.GetOperation().GetName(),
                                      this,
                                      opExt);

         M_operations.Add(op);
      }
      JCollections.Sort(M_operations);
   }
   /// <summary>
   /// Operations are matched to message-event operations by ACF name. Operations with no match, and
   /// message-event operations with no matching operation, are left alone.
   /// </summary>
   internal virtual void MergeOpsIn(MessageEventStmt msgEvt)
   {
      if (MergeLogger.IsLoggable(Level.FINE))
      {
         MergeLogger.Log(Level.FINE, "Merging ops from {0} into {1}.",
                                     new object[] { msgEvt.GetOwningNS(), M_qname } );
      }
      IJMap opMap = msgEvt.GetOperationMap();

      for (IJIterator opsIter = M_operations.Iterator(); opsIter.HasNext(); )
      {
         Operation op = (Operation) opsIter.Next();

         MessageEventOperation meOp =
            (MessageEventOperation) opMap.Get(op.GetACFName());

         if (meOp != null)
         {
            op.MergeIn(meOp, msgEvt.GetOwningNS());
         }
      }
   }
   /// <summary>
   /// Subclasses can override this to make AddOpsToTable drop operations that have no actions.
   /// </summary>
   internal virtual bool RemoveEmptyOps()
   {
      return false;
   }
   //
   // STUBS FOR ERROR HANDLER
   //
   public virtual bool IsInitialized()
   {
      return true;
   }
   public virtual bool Initialize(AgentConfig conf,
                               BrileRix.Xmlaccess.Digester.Digester errorList)
   {
      return true;
   }
   public virtual bool HasConfigErrors()
   {
      return false;
   }
}
}
