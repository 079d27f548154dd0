/*
 * Builds and holds one agent configuration. It takes a configuration XML document and reshapes it
 * into a composite root whose element children are named configurations. It then checks formats,
 * versions and imports, and runs the extension, action, web-service and messaging passes over
 * those children in import order. Every error goes through a ConfigsErrorList that routes each
 * report to the list of the named configuration being processed, so StartNamedConfigProcessing and
 * EndNamedConfigProcessing bracket every per-config pass. The same instance answers management
 * requests that read, list, put or update configurations and builds SOAP responses for them. An
 * update copies the current root into a new document, applies deletes and replacements under the
 * backplane's configuration lock, and asks the backplane for a new instance.
 */
namespace BrileRix.AgentNS.BackplaneNS
{
	using System;
	using Action = BrileRix.AgentNS.Action;
	using System.Collections;
	using System.Text;
	using System.Xml;
	using System.Xml.Xsl;

	using NodeIterator = BrileRix.DOM.NodeIterator;
	using NodeSupport = BrileRix.DOM.NodeSupport;
	using ElementSupport = BrileRix.DOM.ElementSupport;

	using Support = BrileRix.Framework.Support;
	using JBoolean = BrileRix.Framework.Lang.JBoolean;
	using JInteger = BrileRix.Framework.Lang.JInteger;
	using JLong = BrileRix.Framework.Lang.JLong;
	using StringBufferSupport = BrileRix.Framework.Lang.StringBufferSupport;
	using StringSupport = BrileRix.Framework.Lang.StringSupport;
	using JMessageFormat = BrileRix.Framework.Text.JMessageFormat;
	using JInputStream = BrileRix.Framework.IO.JInputStream;
	using IJCollection = BrileRix.Framework.Util.IJCollection;
	using IJIterator = BrileRix.Framework.Util.IJIterator;
	using IJMap = BrileRix.Framework.Util.IJMap;
	using IJSet = BrileRix.Framework.Util.IJSet;
	using JArrayList = BrileRix.Framework.Util.JArrayList;
	using JCollections = BrileRix.Framework.Util.JCollections;
	using JHashMap = BrileRix.Framework.Util.JHashMap;
	using JHashSet = BrileRix.Framework.Util.JHashSet;
	using JTreeSet = BrileRix.Framework.Util.JTreeSet;

	using Logger = BrileRix.Logging.Logger;
	using Level = BrileRix.Logging.Level;

	using DirectedGraph = BrileRix.Util.DirectedGraph;
	using Resources = BrileRix.Util.Resources;
	using TextManager = BrileRix.Util.Text.TextManager;

	using PersistentFileCollection = BrileRix.AgentNS.Storage.PersistentFileCollection;

	using ByNameObjectFactory = BrileRix.Xmlaccess.Digester.ByNameObjectFactory;
	using Digester = BrileRix.Xmlaccess.Digester.Digester;
	using StandardDigester = BrileRix.Xmlaccess.Digester.StandardDigester;
	using DocumentInstance = BrileRix.Xmlaccess.DocumentInstance;
	using DocumentInstanceFactory = BrileRix.Xmlaccess.DocumentInstanceFactory;
	using NamespaceResolver = BrileRix.Xmlaccess.NamespaceResolver;
	using XPathDestination = BrileRix.Xmlaccess.XPathDestination;
	using XPathDestinationFactory = BrileRix.Xmlaccess.XPathDestinationFactory;
	using XPathExpression = BrileRix.Xmlaccess.XPathExpression;
	using XPathExpressionFactory = BrileRix.Xmlaccess.XPathExpressionFactory;
	using XSLTFactory = BrileRix.Xmlaccess.XSLTFactory;
	using XSLTTransformer = BrileRix.Xmlaccess.XSLTTransformer;
	using SOAPCreator = BrileRix.Xmlaccess.Soap.SOAPCreator;
	using ErrorList = BrileRix.Xmlaccess.Utils.ErrorList;
	using XMLUtils = BrileRix.Xmlaccess.Utils.XMLUtils;
	using DOM = BrileRix.Xmlaccess.Xml.DOM;
	using DocumentPrettyPrinter = BrileRix.Xmlaccess.Xml.DocumentPrettyPrinter;
	using XmlNamespace = BrileRix.Xmlaccess.Xml.Namespace;
	using QName = BrileRix.Xmlaccess.Xml.QName;
	using XMLCreator = BrileRix.Xmlaccess.Xml.XMLCreator;

	using MessageListener = BrileRix.Wsutility.Messaging.Service.MessageListener;
	using OperationExtension = BrileRix.Wsutility.Wsdl.OperationExtension;

	/// <summary>
	/// Implements AgentConfig on top of the digester; AddRule wraps each class name in an
	/// AgentObjectFactory, so every object the digester creates is configured against this
	/// instance.
	/// </summary>
	public class AgentConfigStandard : StandardDigester, AgentConfig
	{
		/// <summary>
		/// Local names of the two accepted root elements, both in the configuration namespace bound
		/// to the ap prefix; StartConfiguration accepts either as the given node itself, or
		/// searches for them further down with COMPOSITE_XPATH and CONFIG_XPATH.
		/// </summary>
		internal const string CFG_TAG = "configuration";
		internal const string COMPOSITE_TAG = "compositeConfiguration";


		// tags and their semantic namespaces
		internal const string FORMAT_TAG = "format";

		/// <summary>
		/// Attribute holding a named configuration's namespace and the key of NamedConfigs;
		/// XmlElement.GetAttribute returns "" when it is missing, and "" marks the unnamed
		/// configuration.
		/// </summary>
		internal const string TNS_TAG = "targetNamespace";

		internal const string IMPORT_TAG = "import";

		internal const string VERSION_TAG = "version";

		/// <summary>
		/// Marker attribute set by PrepareForCheckVersion on configurations an update replaces or
		/// adds; the three-argument CheckVersion checks only marked elements unless told to check
		/// all, and strips the marker before checking.
		/// </summary>
		internal const string CHECK_VERSION_TAG = "brilerixCheckVersion";

		internal const string URL_TAG = "url";

		internal const string CFG_NAME_TAG = "configurationName";

		internal const string CFG_TYPE_TAG = "configurationType";

		internal const string DEL_CFGS_TAG = "deleteConfigurations";

		internal const string DEL_CFG_TAG = "deleteConfiguration";

		internal const string CFGS_TAG = "configurations";

		internal const string WEB_SVC_NAME_TAG = "webServiceName";

		internal const string NICKNAME_TAG = "nickname";

		internal const string DEFAULT_NS_TAG = "defaultNS";

		/// <summary>
		/// Local name and target namespace given to the wrapper that ConvertToComposite builds
		/// around an old-style configuration; DoUpdateConfigurations compares against this
		/// namespace to leave the wrapper out of version marking.
		/// </summary>
		internal const string OLD_CONFIG_TAG = "oldConfiguration";

		internal const string OLD_CONFIG_NS = "http:/namespace.brilerix.com/configuration/oldConfiguration";

		/// <summary>
		/// Values stored in Status; StartConfiguration also reuses EMPTY_CONFIG and ERROR_CONFIG,
		/// that is 1 and 2, as the default major format number for a plain and for a composite
		/// root.
		/// </summary>
		private const int EMPTY_CONFIG = 1;

		private const int ERROR_CONFIG = 2;

		private const int PARTIAL_CONFIG = 3;

		private const int FULL_CONFIG = 4;

		/// <summary>
		/// DOM node-type codes (element 1, text 3) compared with NodeSupport.GetNodeType in the
		/// child walks throughout this class.
		/// </summary>
		private const int ELEMENT_NODE = 1;

		private const int TEXT_NODE = 3;

		/// <summary>
		/// Base logger name; the configuration and conversion loggers append ".config" and
		/// ".configConvert" to it.
		/// </summary>
		private static readonly string CLASS_NAME = "com.brilerix.agent.backplane" + ".AgentConfigStandard";

		/// <summary>
		/// Attribute name used to declare the ap prefix on generated elements through
		/// SetAttributeNS.
		/// </summary>
		internal static readonly string XMLNS_AP = "xmlns:" + "ap";

		private static readonly TextManager TxtMgr = Package.Errors;

		private static Logger Logger = Logger.GetLogger(CLASS_NAME);

		private static Logger ConfigLogger = Logger.GetLogger(Support.ToString(CLASS_NAME) + ".config");

		private static Logger M_configConvertLogger = Logger.GetLogger(Support.ToString(CLASS_NAME) + ".configConvert");

		/// <summary>
		/// Registered actions keyed by QName in registration order; SetActionComplete and
		/// WsCompleteActions walk them by position, and GetActions by iterator.
		/// </summary>
		private OrderedMap Actions = new OrderedMap();

		/// <summary>
		/// Filled by AddTargetWebService and only ever tested for membership.
		/// </summary>
		private IJSet TargetWebServices = new JHashSet();

		/// <summary>
		/// Extension configs keyed by name. Their insertion order, with modules before facilities,
		/// is the order in which every configuration step calls them.
		/// </summary>
		private OrderedMap ModuleConfigs = new OrderedMap();

		private OrderedMap FacilityConfigs = new OrderedMap();

		/// <summary>
		/// Named configurations keyed by target namespace. ReadNamedConfigurations fills it in
		/// import order and AddRequiredConfigurations appends to it; every per-config pass and
		/// every listing walks this order.
		/// </summary>
		private OrderedMap NamedConfigs = new OrderedMap();

		/// <summary>
		/// Web services keyed by QName; every method that changes or copies the map locks on this
		/// map itself.
		/// </summary>
		private OrderedMap WebServices = new OrderedMap();

		private OrderedMap GlobalConfDocs = new OrderedMap();

		/// <summary>
		/// Named XPath expressions keyed by QName; AddNamedXPathExpression keeps the first of two
		/// with the same name and reports the second.
		/// </summary>
		private OrderedMap NamedXPathExprs = new OrderedMap();

		/// <summary>
		/// References to named XPath definitions, recorded by the Parse methods under the
		/// referenced name, so a later reference to the same name replaces the earlier one.
		/// </summary>
		private OrderedMap NamedXPathExprRefs = new OrderedMap();

		private CoreWebService CoreWebService = null;

		private Backplane Backplane;

		/// <summary>
		/// The configuration this one replaces, read by the version checks and
		/// AddRequiredConfigurations; ConfigurationActive drops it once this instance takes over.
		/// </summary>
		private AgentConfigStandard ActiveConfig = null;

		/// <summary>
		/// Root element being configured. After StartConfiguration it is the composite root, and
		/// the request handlers below treat null as an agent that has no configuration at all.
		/// </summary>
		private XmlElement TheACFNode = null;

		/// <summary>
		/// Old-style configuration element and the namespace names listed beside it, both read from
		/// the oldConfiguration wrapper by ReadNamedConfigurations and used when an old-style put
		/// arrives later.
		/// </summary>
		private XmlElement M_oldConfig = null;

		private IJSet M_oldNames = null;

		/// <summary>
		/// Prefix bookkeeping shared by AddPrefix and GetUniquePrefix: the set of taken prefixes,
		/// the namespace-to-prefix map, and the counter for generated tnsN names.
		/// </summary>
		private JHashSet M_prefixes = new JHashSet();

		private JHashMap M_prefixMap = new JHashMap();

		private int M_prefixNumber = 1;

		/// <summary>
		/// Version of the composite root; -1 when the instance is built as empty, then set by
		/// ReadCheckVersion.
		/// </summary>
		private long M_version;

		private static readonly FormatNumber DefFormat = new FormatNumberImpl(1, 0);

		/// <summary>
		/// Format of the root element only; each NamedConfig keeps its own format for per-config
		/// passes.
		/// </summary>
		private FormatNumber M_formatNumber = DefFormat;

		private string ManagementURL;

		internal bool DoActionHistory;

		internal bool IsComposite = false;

		/// <summary>
		/// Stays EMPTY_CONFIG until SetConfigStatus runs.
		/// </summary>
		private int Status = EMPTY_CONFIG;

		/// <summary>
		/// Starts true. Every report that does not come through ReportPartialConfigError clears it,
		/// warnings and merged lists included, and SetConfigStatus grants PARTIAL_CONFIG only while
		/// it is still true.
		/// </summary>
		private bool HasPartialErrorsOnly = true;

		/// <summary>
		/// Taken from the backplane's counter at construction, so each instance has its own number.
		/// </summary>
		private long SerialNumber;

		private ConfigsErrorList M_errorList;

		/// <summary>
		/// Created by ProcessWebServices and released by ConfigurationActive; FinishConfig also
		/// uses it, so FinishConfig has to run between those two.
		/// </summary>
		private WebServiceConfigurator M_wsCfg;

		internal PersistentFileCollection M_wsdlCollection;

		/// <summary>
		/// Per-configuration objects that extensions share through GetConfigurationObject and
		/// PutConfigurationObject; both throw once this map is null.
		/// </summary>
		private JHashMap M_perConfigObjects = new JHashMap();

		/// <summary>
		/// Set by CheckVersion when an "initial" version is taken at the agent's start;
		/// IsInitialConfig reports it.
		/// </summary>
		private bool M_initialConfig = false;

		internal OperationTable Operations = new OperationTable();

		// composite configuration stuff

		private static readonly string COMPOSITE_XPATH = "//" + "ap" + ":" + Support.ToString(COMPOSITE_TAG);

		/// <summary>
		/// Search for a root element anywhere below a node, with ap resolved by M_defaultResolver;
		/// used when the node StartConfiguration receives is not itself a root element.
		/// </summary>
		private static readonly string CONFIG_XPATH = "//" + "ap" + ":" + Support.ToString(CFG_TAG);

		/// <summary>
		/// Named configuration being processed and its namespace, null for the unnamed one. Both
		/// are set only between StartNamedConfigProcessing and EndNamedConfigProcessing and are
		/// read by the QName builders and GetCurrentFormatNumber.
		/// </summary>
		private NamedConfig CurNamedConfig = null;

		private string CurNS = null;

		/// <summary>
		/// Heads of singly linked lists of context documents; each registration is pushed onto the
		/// front.
		/// </summary>
		internal GlobalCtxDoc GlobalDocs = null;

		internal ManagedCtxDoc ManagedDocs = null;

		/// <summary>
		/// Names of all global and managed context documents together, so one name cannot be
		/// registered in both lists.
		/// </summary>
		internal JTreeSet CtxDocuments = null;

		internal JArrayList CtxCallbacks = null;

		/// <summary>
		/// Built-in handlers keyed by operation name; RegisterMessageHandler allows only one per
		/// operation.
		/// </summary>
		private JHashMap MessageHandlers = new JHashMap();

		internal static Namespace M_defaultResolver = new Namespace();

		/// <summary>
		/// DocumentInstance created lazily for the ACF node's document and reused by
		/// GetNodeIterator for every node of that document.
		/// </summary>
		internal DocumentInstance M_diForXPath = null;

		private static readonly string GET_CFG_RESP = "getConfiguration" + "Response";

		/// <summary>
		/// Instance with no active configuration and no source document; with isEmpty the version
		/// is -1, which the version checks read as "nothing versioned yet".
		/// </summary>
		public AgentConfigStandard(Backplane backplane, bool isEmpty) : this(backplane, (AgentConfig) null, (ConfigDocAndMap) null, isEmpty)
		{
		}

		/// <summary>
		/// Takes a serial number from the backplane. The error list gets configDoc's separate-lists
		/// mode and node map, or the shared mode when configDoc is null.
		/// </summary>
		internal AgentConfigStandard(Backplane backplane, AgentConfig active, ConfigDocAndMap configDoc, bool isEmpty)
		{
			this.Backplane = backplane;
			ActiveConfig = (AgentConfigStandard) active;

			if (isEmpty)
			{
				M_version = -1;
			}

			SerialNumber = backplane.BumpConfigSerialNumber();


			M_errorList = new ConfigsErrorList(configDoc);
		}

		/// <summary>
		/// Builds an instance that records a failed configuration. errConf's errors are copied,
		/// with one more message when isPersistent, and its root, old configuration and composite
		/// flag are kept so the read requests below can still return what was sent. Status stays
		/// EMPTY_CONFIG.
		/// </summary>
		internal AgentConfigStandard(Backplane backplane, AgentConfigStandard errConf, Exception t, bool isPersistent)
		{
			M_errorList = new ConfigsErrorList(false);
			this.Backplane = backplane;
			ActiveConfig = null;
			SerialNumber = backplane.BumpConfigSerialNumber();

			if (errConf != null && errConf.HasErrors())
			{
				ReportErrors(errConf.GetErrorList());
				if (isPersistent)
				{
					ReportError(AgentConfig_Constants.ERROR, null, null, TxtMgr, "persistent-error", null);
				}

				TheACFNode = errConf.TheACFNode;
				M_oldConfig = errConf.M_oldConfig;
				IsComposite = errConf.IsComposite;
			}

			// The exception t is recorded only when isPersistent; otherwise it is dropped here.
			if (t != null && isPersistent)
			{
				ReportError(AgentConfig_Constants.ERROR, null, t, TxtMgr, "persistent-exception", new object[]{t.ToString()});
			}
		}

		public virtual long GetSerialNumber()
		{
			return SerialNumber;
		}

		public virtual OperationTable GetOperationTable()
		{
			return Operations;
		}

		public virtual ProtocolGroupList GetGroupListFor(MessageListener listener, string path, bool log)
		{
			return Operations.GetGroupListFor(this, listener, path, log);
		}

		/// <summary>
		/// Assumes the backplane's messaging system is a StandardMessagingSystem; the cast throws
		/// otherwise.
		/// </summary>
		public virtual AgentMessageListenerManager GetListenerManager()
		{
			StandardMessagingSystem ms = (StandardMessagingSystem) Backplane.GetMessagingSystem();
			return ms.GetListenerManager();
		}

		/// <summary>
		/// Every rule added here creates its objects through AgentObjectFactory, which configures
		/// them against this instance right after creation.
		/// </summary>
		public override void AddRule(string parent, string tag, string className)
		{
			base.AddRule(parent, tag, new AgentObjectFactory(this, className));
		}

		/// <summary>
		/// Digester object factory that instantiates by class name and then hands the new object
		/// this configuration and the matched node.
		/// </summary>
		internal class AgentObjectFactory : ByNameObjectFactory
		{
			private AgentConfigStandard Parent;

			public AgentObjectFactory(AgentConfigStandard parent, string name) : base(name)
			{
				Parent = parent;
			}

			/// <summary>
			/// Returns null when Instantiate yields null or when the object is not an
			/// AgentConfigurable; in the second case WrongTypeError reports it against the node.
			/// The cast and Configure share one try block, so an InvalidCastException raised inside
			/// Configure is reported the same way.
			/// </summary>
			public override object NewInstance(Digester dig, XmlNode node)
			{
				AgentConfigurable result = null;
				try
				{
					result = (AgentConfigurable)(Instantiate(dig, node));
					if (result != null)
					{
						result.Configure(Parent, node);
					}
				}
				catch (System.InvalidCastException)
				{
					WrongTypeError(dig, node, "AgentConfigurable");
				}

				return result;
			}
		}

		/// <summary>
		/// Null and unnamed actions throw. Names are not checked for duplicates: OrderedMap.Add
		/// replaces the map entry but appends to the list, so both actions stay in positional
		/// walks.
		/// </summary>
		public virtual void RegisterAction(Action action)
		{
			if (action == null)
			{
				throw new System.ArgumentException("null actions may not be registered");
			}
			if (action.GetQName() == null)
			{
				throw new System.ArgumentException("actions cannot be registered without a name");
			}

			Actions.Add(action.GetQName(), action);
		}

		public virtual bool ActionExists(QName name)
		{
			return Actions.ContainsKey(name);
		}

		/// <summary>
		/// Adds to confActions each action whose QName namespace equals the argument; actions
		/// without a namespace never match, so passing null adds nothing.
		/// </summary>
		public virtual void GetActions(string @namespace, IJCollection confActions)
		{
			IJIterator actionIter = Actions.Iterator();
			while (actionIter.HasNext())
			{
				Action action = (Action) actionIter.Next();
				string ns = action.GetQName().GetNamespace();
				if (ns != null && ns.Equals(@namespace))
				{
					confActions.Add(action);
				}
			}
		}

		/// <summary>
		/// The ActionExists check makes an unknown name return null without a cast of a missing
		/// value.
		/// </summary>
		public virtual Action GetAction(QName name)
		{
			if (!ActionExists(name))
			{
				return null;
			}
			return (Action) Actions.Get(name);
		}

		/// <summary>
		/// No errors gives FULL_CONFIG, even with warnings. With errors, PARTIAL_CONFIG needs
		/// allowPartial and no ordinary report so far, else ERROR_CONFIG. Example: one partial
		/// error plus one warning from ReadFormat gives ERROR_CONFIG, because the warning cleared
		/// HasPartialErrorsOnly.
		/// </summary>
		internal virtual void SetConfigStatus(bool allowPartial)
		{
			if (HasErrors())
			{
				if (allowPartial && HasPartialErrorsOnly)
				{
					Status = PARTIAL_CONFIG;
				}
				else
				{
					Status = ERROR_CONFIG;
				}
			}
			else
			{
				Status = FULL_CONFIG;
			}

			Logger.Log(Level.FINEST, "status = {0}, allowPartial= {1}, hasPartialErrorsOnly={2}", new object[] {new JInteger(Status), new JBoolean(allowPartial), new JBoolean(HasPartialErrorsOnly)});
		}

		internal virtual bool IsFullyConfigured()
		{
			return Status == FULL_CONFIG;
		}

		internal virtual bool IsPartiallyConfigured()
		{
			return Status == PARTIAL_CONFIG;
		}

		internal virtual bool IsEmptyConfig()
		{
			return Status == EMPTY_CONFIG;
		}

		public virtual bool IsConfigurationNode(XmlNode n)
		{
			return WebServiceConfigurator.IsConfigurationNode(n);
		}

		public virtual void CheckConfigurationNS(XmlElement elm, string tns)
		{
			WebServiceConfigurator.CheckConfigurationNS(this, elm, tns);
		}

		/// <summary>
		/// Compiles every registered action against this configuration; DoConfiguration runs it
		/// after the extensions' read step and before the extensions compile.
		/// </summary>
		public virtual void SetActionComplete()
		{
			for (int i = 0; i < Actions.Size(); i++)
			{
				Action act = (Action) Actions.Get(i);
				act.Compile(this);
			}
		}

		/// <summary>
		/// Second action pass; DoConfiguration runs it after ProcessWebServices, so actions can
		/// resolve the web services built there.
		/// </summary>
		private void WsCompleteActions()
		{
			for (int i = 0; i < Actions.Size(); i++)
			{
				Action act = (Action) Actions.Get(i);
				act.WsComplete(this);
			}
		}

		/// <summary>
		/// Keyed by the config's name; a second config with the same name replaces the map entry,
		/// yet both stay in iteration order and both are stepped.
		/// </summary>
		public virtual void AddFacilityConfig(ExtensionConfig ec)
		{
			FacilityConfigs.Add(ec.GetName(), ec);
		}

		public virtual void AddModuleConfig(ExtensionConfig ec)
		{
			ModuleConfigs.Add(ec.GetName(), ec);
		}

		public virtual ExtensionConfig GetFacilityConfig(string name)
		{
			return (ExtensionConfig) (FacilityConfigs.Get(name));
		}

		public virtual ExtensionConfig GetModuleConfig(string name)
		{
			return (ExtensionConfig) (ModuleConfigs.Get(name));
		}

		internal virtual IJIterator GetFacilityConfigs()
		{
			return FacilityConfigs.Iterator();
		}

		internal virtual IJIterator GetModuleConfigs()
		{
			return ModuleConfigs.Iterator();
		}

		public virtual Backplane GetBackplane()
		{
			return Backplane;
		}

		public virtual AgentConfig GetActiveConfiguration()
		{
			return ActiveConfig;
		}

		/// <summary>
		/// Marks this instance as the active one: drops the replaced configuration and cleans up
		/// the web-service configurator, which ProcessWebServices must have created, since M_wsCfg
		/// is used without a null check.
		/// </summary>
		internal virtual void ConfigurationActive()
		{
			ActiveConfig = null;
			M_wsCfg.Cleanup();
			M_wsCfg = null;
		}

		/// <summary>
		/// A service whose QName is already registered is reported and not added, so the first
		/// registration stays; a CoreWebService also becomes the core reference.
		/// </summary>
		internal virtual void AddWebService(WebService ws, XmlNode wsNode)
		{
			lock (WebServices)
			{
				WebService dup = (WebService) WebServices.Get(ws.GetQName());
				if (dup != null)
				{
					ReportError(AgentConfig_Constants.ERROR, wsNode, null, TxtMgr, "duplicate-web-service", new object[]{ws.GetName()});
					return;
				}

				WebServices.Add(ws.GetQName(), ws);

				if (ws is CoreWebService)
				{
					CoreWebService = (CoreWebService) ws;
				}
			}
		}

		/// <summary>
		/// Unlike AddWebService, replaces an entry with the same QName in place, keeping its
		/// position in the order.
		/// </summary>
		internal virtual void ReplaceWebService(WebService ws)
		{
			lock (WebServices)
			{
				WebServices.Put(ws.GetQName(), ws);

				if (ws is CoreWebService)
				{
					CoreWebService = (CoreWebService) ws;
				}
			}
		}

		internal virtual OperationTable.WebServiceCollection GetWebServicesByURL(string url)
		{
			return Operations.GetWebServicesByURL(url);
		}

		public virtual WebService GetWebService(QName name)
		{
			lock (WebServices)
			{
				return (WebService) WebServices.Get(name);
			}
		}

		/// <summary>
		/// Returns the values of a clone taken under the lock, so callers can walk the result while
		/// services are added or replaced.
		/// </summary>
		public virtual IJCollection GetAllWebServices()
		{
			lock (WebServices)
			{
				return ((OrderedMap) (WebServices.Clone())).Values();
			}
		}

		public virtual void AddTargetWebService(QName service)
		{
			lock (WebServices)
			{
				TargetWebServices.Add(service);
			}
		}

		public virtual bool IsTargetWebService(QName service)
		{
			return TargetWebServices.Contains(service);
		}

		/// <summary>
		/// A named document is stored in GlobalConfDocs and, if it has content, registered as a
		/// global context document too. A duplicate name is reported and not stored; a document
		/// without a name is ignored.
		/// </summary>
		public virtual void AddGlobalConfDocument(GlobalDocument doc, XmlNode n)
		{
			QName docName = doc.GetName();
			if (docName != null)
			{
				if (GlobalConfDocs.ContainsKey(docName))
				{
					ReportError(AgentConfig_Constants.ERROR, n, null, TxtMgr, "duplicate-global-doc", new object[]{docName});
				}
				else
				{
					GlobalConfDocs.Put(docName, doc);

					XmlDocument tmpDoc = doc.GetContent();
					if (tmpDoc != null)
					{
						try
						{
							AddGlobalContextDocument(docName, DocumentInstanceFactory.Create(tmpDoc, true));
						}
						catch (DuplicateDocumentException e)
						{
							ReportError(AgentConfig_Constants.ERROR, n, e, TxtMgr, "duplicate-global-doc", new object[]{docName});
						}
					}
				}
			}
		}

		public virtual IJIterator GetGlobalConfDocuments()
		{
			return GlobalConfDocs.Iterator();
		}

		/// <summary>
		/// Unnamed expressions are ignored; for a duplicate name the first one stays and the second
		/// is reported.
		/// </summary>
		public virtual void AddNamedXPathExpression(NamedXPathExpression expr, XmlNode n)
		{
			QName exprName = expr.GetName();
			if (exprName != null)
			{
				if (NamedXPathExprs.ContainsKey(exprName))
				{
					ReportError(AgentConfig_Constants.ERROR, n, null, TxtMgr, "duplicate-xpath-expr", new object[]{exprName});
				}
				else
				{
					NamedXPathExprs.Put(exprName, expr);
				}
			}
		}

		public virtual IJIterator GetNamedXPathExpressionRefs()
		{
			return NamedXPathExprRefs.Iterator();
		}

		/// <summary>
		/// Reports no-named-object when a reference of the given type names nothing. Accepted types
		/// are actionList, authenticationDef, globalDocument, webService and xpathExpression; any
		/// other type string gets no-such-type instead. An actionList name must resolve to an
		/// ActionList, not just any action.
		/// </summary>
		public virtual void CheckObjectName(XmlNode node, string objectType, QName objName)
		{
			if (objectType.Equals("actionList"))
			{
				Action act = GetAction(objName);
				if (act is ActionList)
				{
					return;
				}
			}
			else if (objectType.Equals("authenticationDef"))
			{
				if (AgentAuthnUtils.GetAuthnDef(this, objName) != null)
				{
					return;
				}
			}
			else if (objectType.Equals("globalDocument"))
			{
				if (GlobalConfDocs.Get(objName) != null)
				{
					return;
				}
			}
			else if (objectType.Equals("webService"))
			{
				if (GetWebService(objName) != null)
				{
					return;
				}
			}
			else if (objectType.Equals("xpathExpression"))
			{
				if (NamedXPathExprs.Get(objName) != null)
				{
					return;
				}
			}
			else
			{
				ReportError(AgentConfig_Constants.ERROR, node, null, TxtMgr, "no-such-type", new object[]{objectType});
				return;
			}
			ReportError(AgentConfig_Constants.ERROR, node, null, TxtMgr, "no-named-object", new object[]{objectType, objName});
		}

		/// <summary>
		/// Same null guard as PutConfigurationObject; an unknown name returns whatever JHashMap.Get
		/// gives for a missing key.
		/// </summary>
		public virtual object GetConfigurationObject(string name)
		{
			if (M_perConfigObjects == null)
			{
				throw new System.InvalidOperationException("putconfigurationObject called after configuration completed.");
			}
			return M_perConfigObjects.Get(name);
		}

		public virtual void PutConfigurationObject(string name, object obj)
		{
			if (M_perConfigObjects == null)
			{
				throw new System.InvalidOperationException("putconfigurationObject called after configuration completed.");
			}
			M_perConfigObjects.Put(name, obj);
		}

		public virtual NamedXPathExpression GetNamedXPathExpression(QName name)
		{
			return (NamedXPathExpression) NamedXPathExprs.Get(name);
		}

		internal virtual CoreWebService GetCoreWebService()
		{
			return CoreWebService;
		}

		internal virtual IJIterator GetWSIterator()
		{
			lock (WebServices)
			{
				// webServices is copied because unregister might happen when the iterator is being used
				return ((OrderedMap) (WebServices.Clone())).Iterator();
			}
		}

		/// <summary>
		/// Reads the document into this instance: finds the root, sets the url attribute, converts
		/// an old-style root, then reads format and version, builds NamedConfigs in import order,
		/// adds required configurations and checks per-config versions. Returns false only when no
		/// root element exists or no named configuration results; every other problem is only
		/// reported, so callers still check HasErrors.
		/// </summary>
		internal virtual bool StartConfiguration(ConfigDocAndMap configDocMap, StandardBackplane bp, bool ignoreVersion)
		{
			XmlNode configDoc = configDocMap.M_configDoc;
			IJMap nodeInfoMap = configDocMap.M_nodeInfoMap;
			bool isUpdateForOldConfig = false;

			// if this is a put/update, change the error list for digester messages
			// so that errors for new configurations are kept separate from
			// errors for existing configurations.

			M_errorList.SetNodeMap(nodeInfoMap);

			// Default major format: 1 for a plain root and 2 for a composite one, taken from the
			// status constants.
			int defMajor = EMPTY_CONFIG;
			if (XmlNamespace.IsNodeNamed(configDoc, "http://namespace.brilerix.com/amf", COMPOSITE_TAG))
			{
				TheACFNode = (XmlElement) configDoc;
				defMajor = ERROR_CONFIG;
				IsComposite = true;
			}
			else if (XmlNamespace.IsNodeNamed(configDoc, "http://namespace.brilerix.com/amf", CFG_TAG))
			{
				TheACFNode = (XmlElement) configDoc;
			}
			else
			{
				// The node is not a root element itself, so the search looks below it, preferring
				// a composite root over a plain one; the first match of each search wins.
				NodeIterator compositeList = GetNodeIterator(configDoc, COMPOSITE_XPATH);
				XmlNode checkForComposite = null;
				if (compositeList != null)
				{
					checkForComposite = compositeList.NextNode();
				}
				if (checkForComposite != null)
				{
					defMajor = ERROR_CONFIG;
					IsComposite = true;
				}
				else
				{
					NodeIterator configList = GetNodeIterator(configDoc, CONFIG_XPATH);
					if (configList != null)
					{
						checkForComposite = configList.NextNode();
					}
					if (checkForComposite == null)
					{
						// With no root found, TheACFNode is still set to the given node, so the
						// read requests below have something to return.
						TheACFNode = (XmlElement) configDoc;
						ReportError(AgentConfig_Constants.ERROR, configDoc, null, TxtMgr, "no-config-element", null);
						return false;
					}
				}
				TheACFNode = (XmlElement) checkForComposite;
			}

			// if url is absent, insert from backplane config
			XmlAttribute urlAtt = TheACFNode.GetAttributeNode(URL_TAG);
			string currentMgmtURL = bp.GetManagementURL();
			if (urlAtt == null && currentMgmtURL!=null)
			{
				TheACFNode.SetAttribute(URL_TAG, currentMgmtURL);
			}
			else if (urlAtt != null)
			{
				// An existing url attribute is always overwritten with the backplane's URL.
				urlAtt.Value=currentMgmtURL;
			}
			ManagementURL = currentMgmtURL;

			// A plain root is converted here, so every later step sees a composite root. The
			// conversion fills nodeInfoMap, which lets errors in converted children point back to
			// the old element's path.
			if (!IsComposite)
			{
				if (nodeInfoMap == null)
				{
					nodeInfoMap = new JHashMap();
					M_errorList.SetNodeMap(nodeInfoMap);
				}
				TheACFNode = ConvertToComposite(TheACFNode, nodeInfoMap);
				IsComposite = true;
				isUpdateForOldConfig = true;
			}

			M_formatNumber = ReadFormat(TheACFNode, defMajor);
			ReadCheckVersion(ignoreVersion);
			ReadNamedConfigurations(nodeInfoMap);
			AddRequiredConfigurations();
			// When not updating, every configuration is checked and mismatches are ignored. In an
			// update only configurations marked by PrepareForCheckVersion are checked, using the
			// caller's ignoreVersion.
			if (!configDocMap.M_updateConfig)
			{
				ignoreVersion = true;
			}
			CheckNamedConfigurationVersions(ignoreVersion, !configDocMap.M_updateConfig);

			// After an old-style root has been converted, the kept old configuration receives the
			// new composite version, so later reads of it show the same number.
			if (isUpdateForOldConfig && M_oldConfig != null)
			{
				urlAtt = M_oldConfig.GetAttributeNode(VERSION_TAG);
				string newVersion = JLong.ToString(M_version);
				if (urlAtt != null)
				{
					urlAtt.Value=newVersion;
				}
				else
				{
					M_oldConfig.SetAttribute(VERSION_TAG, newVersion);
				}
			}

			if (NamedConfigs.Size() == 0)
			{
				ReportError(AgentConfig_Constants.ERROR, null, null, TxtMgr, "composite-no-configs", null);
				return false;
			}

			return true;
		}

		/// <summary>
		/// Parses the format attribute as major.minor and falls back to (defaultMajor, 0) when it
		/// is absent or bad. Examples: "2.1" gives 2 and 1; "3" reports nominor-format-number;
		/// "2.1.3" fails on the minor part "1.3"; "-1.0" is negative; a major above MAX_FORMAT only
		/// warns but still falls back.
		/// </summary>
		protected internal virtual FormatNumber ReadFormat(XmlElement cfgElm, int defaultMajor)
		{

			int Major = defaultMajor;
			int Minor = 0;

			if (cfgElm == null)
			{
				IllegalCallBeforeConfigure("readFormat");
			}

			XmlAttribute fAttr = cfgElm.GetAttributeNode(FORMAT_TAG);
			if (fAttr != null)
			{
				string fValue = fAttr.Value;

				int periodIndex = fValue.IndexOf(".");
				if (periodIndex == -1)
				{
					ReportError(AgentConfig_Constants.ERROR, cfgElm, null, TxtMgr, "nominor-format-number", new object[]{fValue});
				}
				else
				{
					string MajorStr = StringSupport.Substring(fValue, 0, periodIndex);
					string MinorStr = fValue.Substring(periodIndex + 1);
					try
					{
						Major = JInteger.ParseInt(MajorStr);
					}
					catch (System.FormatException e)
					{
						ReportError(AgentConfig_Constants.ERROR, cfgElm, null, TxtMgr, "malformed-format-number", new object[]{"major", MajorStr, fValue, e});
						Major = defaultMajor;
						Minor = 0;
						return new FormatNumberImpl(Major, Minor); // can't continue this parsing, so outta here.
					}

					try
					{
						Minor = JInteger.ParseInt(MinorStr);
					}
					catch (System.FormatException e)
					{
						ReportError(AgentConfig_Constants.ERROR, cfgElm, null, TxtMgr, "malformed-format-number", new object[]{"minor", MinorStr, fValue, e});
						Major = defaultMajor;
						Minor = 0;
						return new FormatNumberImpl(Major, Minor); // can't continue this parsing, so outta here.
					}

					// Both numbers passed parsing, so only their ranges are left to check here.
					if (Major < 0 || Minor < 0)
					{
						ReportError(AgentConfig_Constants.ERROR, cfgElm, null, TxtMgr, "negative-format-number", new object[]{fValue});
						Major = defaultMajor;
						Minor = 0;
					}
					else if (Major > AgentConfig_Constants.MAX_FORMAT)
					{
						ReportError(AgentConfig_Constants.WARNING, cfgElm, null, TxtMgr, "high-major-format", new object[]{fValue, new JInteger(Major), new JInteger(AgentConfig_Constants.MAX_FORMAT)});
						Major = defaultMajor;
						Minor = 0;
					}

				}
			}
			else
			{
				Major = defaultMajor;
				Minor = 0;
			}

			FormatNumber retVal = new FormatNumberImpl(Major, Minor);

			return retVal;

		}

		/// <summary>
		/// Checks the composite root's version against the active configuration's version, or -1
		/// when none exists; a missing active configuration also makes this a startup check.
		/// Mismatches are ignored when this root is composite and the active one is not.
		/// </summary>
		internal virtual void ReadCheckVersion(bool ignoreVersion)
		{
			if (TheACFNode == null)
			{
				IllegalCallBeforeConfigure("readFormat");
			}
			if (IsComposite && ActiveConfig != null && !ActiveConfig.IsComposite)
			{
				ignoreVersion = true;
			}
			// The current M_version is the fallback, so a malformed or mismatched version leaves
			// M_version unchanged.
			M_version = CheckVersion(TheACFNode, ActiveConfig == null ? -1 : ActiveConfig.GetVersion(), ignoreVersion, ActiveConfig == null, M_version);
		}

		/// <summary>
		/// Marks a configuration an update replaced or added, so the checking pass later picks it
		/// out.
		/// </summary>
		internal virtual void PrepareForCheckVersion(XmlElement newElm)
		{
			newElm.SetAttribute(CHECK_VERSION_TAG, "yes");
		}

		/// <summary>
		/// Checks one named configuration against the configuration with the same namespace in the
		/// active configuration; that one's version is the current version, or -1 when there is
		/// none. Unmarked elements are skipped unless checkAll is set. The result is discarded here
		/// because CheckVersion writes it into the element's version attribute.
		/// </summary>
		internal virtual void CheckVersion(XmlElement newElm, bool ignoreVersion, bool checkAll)
		{
			long checkVersion = -1;
			XmlAttribute cvAtt = newElm.GetAttributeNode(CHECK_VERSION_TAG);
			if (!checkAll && cvAtt == null)
			{
				return;
			}
			string tns = newElm.GetAttribute(TNS_TAG);
			NamedConfig nc = null;
			if (ActiveConfig != null)
			{
				nc = (NamedConfig) ActiveConfig.NamedConfigs.Get(tns);
				if (nc != null)
				{
					checkVersion = nc.GetVersion();
				}
			}
			newElm.RemoveAttribute(CHECK_VERSION_TAG);
			CheckVersion(newElm, checkVersion, ignoreVersion, false, checkVersion);
		}

		/// <summary>
		/// Copies onto newElm the version string of the configuration with the same namespace in
		/// conf, which is "1" when that one has no attribute; does nothing when conf has no such
		/// configuration.
		/// </summary>
		internal virtual void UpdateVersion(AgentConfigStandard conf, XmlElement newElm)
		{
			string tns = newElm.GetAttribute(TNS_TAG);
			NamedConfig nc = (NamedConfig) conf.NamedConfigs.Get(tns);
			if (nc != null)
			{
				newElm.SetAttribute(VERSION_TAG, nc.GetVersionString());
			}
		}

		/// <summary>
		/// Derives the version of cfgElm from its version attribute and curVersion, writes it back
		/// and returns it. On malformed or mismatched input it reports an error and returns the
		/// fallback version instead.
		/// </summary>
		internal virtual long CheckVersion(XmlElement cfgElm, long curVersion, bool ignoreVersion, bool isStartup, long version)
		{
			long configVersion = 0;
			XmlAttribute vAttr = cfgElm.GetAttributeNode(VERSION_TAG);
			string vValue;

			if (vAttr != null)
			{
				vValue = vAttr.Value;

				try
				{
					if (curVersion == -1 && vValue.Equals("initial"))
					{
						// Only the agent's start (the active configuration is the empty one) takes
						// "initial" as the initial configuration; a running agent versions it as new.
						M_initialConfig = ActiveConfig == null || ActiveConfig.GetVersion() == -1;
						version = 0;
					}
					else
					{
						// Any value that is not a long lands in the catch, including "initial"
						// when curVersion is not -1.
						configVersion = JLong.ParseLong(vValue);
					}
				}
				catch (System.FormatException e)
				{
					ReportError(AgentConfig_Constants.ERROR, cfgElm, null, TxtMgr, "malformed-version-number", new object[]{vValue, e});
					return version;
				}
			}

			// Once an "initial" version has been seen at the agent's start, this instance treats
			// every later call the same way: version 0 and the attribute removed.
			if (M_initialConfig)
			{
				version = 0;
				cfgElm.RemoveAttribute(VERSION_TAG);
			}
			else if (isStartup)
			{
				// At startup the sent number is taken as it stands; without an attribute the
				// version becomes 1 and that is written.
				version = configVersion;
				if (vAttr == null)
				{
					version = 1;
					vValue = JLong.ToString(version);
					cfgElm.SetAttribute(VERSION_TAG, vValue);
				}
			}
			else
			{
				// A real current version above 0 must match. Otherwise it is an error, or with
				// ignoreVersion the current version is used. Example: current 5, sent 4 gives
				// version-mismatch, or with ignoreVersion 5, which is bumped to 6 below.
				if (curVersion > 0 && configVersion != curVersion)
				{
					if (!ignoreVersion)
					{
						ReportError(AgentConfig_Constants.ERROR, cfgElm, null, TxtMgr, "version-mismatch", new object[]{new JLong(curVersion), new JLong(configVersion)});
						return version;
					}
					else
					{
						configVersion = curVersion;
					}
				}
				version = configVersion;
				// The number is bumped except when nothing was versioned before (curVersion of 0
				// or less) and a positive number was sent, which is kept. Examples: current 5,
				// sent 5 gives 6; current -1, sent 3 gives 3; current -1 with no attribute gives
				// 0, bumped to 1.
				if (!(curVersion <= 0 && configVersion > 0))
				{
					if (version <= 0L)
					{
						version = 1;
					}
					else
					{
						version++;
					}
				}
				vValue = JLong.ToString(version);
				if (vAttr != null)
				{
					vAttr.Value = vValue;

				}
				else
				{
					cfgElm.SetAttribute(VERSION_TAG, vValue);
				}
			}

			return version;
		}

		/// <summary>
		/// Throws a SystemException naming the method; used when no root element has been set yet.
		/// </summary>
		private void IllegalCallBeforeConfigure(string methodName)
		{
			throw new SystemException(Support.ToString(CLASS_NAME) + "." + Support.ToString(methodName) + " called before configure.");
		}

		/// <summary>
		/// Collects the root's element children into NamedConfig records, rejects duplicate
		/// namespaces, reads each configuration's import elements and fills NamedConfigs in the
		/// topological order of the import graph. The oldConfiguration wrapper feeds M_oldConfig
		/// and M_oldNames instead, the WSDL index element is passed over, and elements that are not
		/// configuration nodes are skipped without a message.
		/// </summary>
		internal virtual void ReadNamedConfigurations(IJMap nodeInfoMap)
		{
			if (TheACFNode == null)
			{
				IllegalCallBeforeConfigure("readNamedConfiguration");
			}

			DirectedGraph configGraph = new DirectedGraph();
			OrderedMap ConfigNodes = new OrderedMap();
			for (XmlNode n = TheACFNode.FirstChild; n != null; n = n.NextSibling)
			{
				if (NodeSupport.GetNodeType(n) != ELEMENT_NODE)
				{
					continue;
				}
				if (XmlNamespace.IsNodeNamed(n, "http://namespace.brilerix.com/amf", OLD_CONFIG_TAG))
				{
					// Each wrapper found starts a new name set.
					M_oldNames = new JTreeSet();
					for (XmlNode m = n.FirstChild; m != null; m = m.NextSibling)
					{
						if (NodeSupport.GetNodeType(m) != ELEMENT_NODE)
						{
							continue;
						}
						XmlElement mElement = (XmlElement) m;
						if (XmlNamespace.IsNodeNamed(mElement, "http://namespace.brilerix.com/amf", CFG_TAG))
						{
							M_oldConfig = mElement;
							continue;
						}
						if (XmlNamespace.IsNodeNamed(mElement, "http://namespace.brilerix.com/amf", TNS_TAG))
						{
							M_oldNames.Add(mElement.GetAttribute("name"));
						}
					}
				}
				else if (XmlNamespace.IsNodeNamed(n, "http://namespace.brilerix.com/amf", "WebServiceWSDLIndex"))
				{

					// ignore the WSDLIndex element

				}
				else if (IsConfigurationNode(n))
				{
					XmlElement elm = (XmlElement) n;
					string tns = elm.GetAttribute(TNS_TAG);
					CheckConfigurationNS(elm, tns);
					// A second configuration with the same namespace is reported and dropped, so
					// the first one stays; an empty namespace gets the unnamed-configuration
					// message.
					if (ConfigNodes.Get(tns) != null)
					{
						if (tns.Equals(""))
						{
							ReportError(AgentConfig_Constants.ERROR, elm, null, TxtMgr, "duplicate-unnamed-config", null);
						}
						else
						{
							ReportError(AgentConfig_Constants.ERROR, elm, null, TxtMgr, "duplicate-named-config", new object[]{tns});
						}
						continue;
					}
					string nodeInfo = null;
					if (nodeInfoMap != null)
					{
						// The path the element had in the client's document, if known, so errors
						// in this configuration can be reported against it.
						nodeInfo = (string) nodeInfoMap.Get(elm);
					}
					NamedConfig nc = new NamedConfig(this, tns, elm, nodeInfo);
					ConfigNodes.Add(tns, nc);
					// Registers the configuration's nickname as its preferred prefix; AddPrefix
					// adds a number on a clash.
					AddPrefix(tns, elm.GetAttribute(NICKNAME_TAG));
					try
					{
						configGraph.AddNode(tns, nc);
					}
					catch (DirectedGraph.DuplicateKeyException e)
					{
						ReportError(AgentConfig_Constants.ERROR, elm, null, TxtMgr, "import-add-node-error", new object[]{tns, e});
					}
				}
			}

			for (IJIterator i = ConfigNodes.Values().Iterator(); i.HasNext();)
			{
				NamedConfig nc = (NamedConfig) i.Next();
				// GetElementsByTagName searches all descendants of the configuration root, not
				// just its children.
				XmlNodeList importList = nc.Root.GetElementsByTagName(IMPORT_TAG, "http://namespace.brilerix.com/amf");
				for (int j = 0; j < importList.Count; j++)
				{
					XmlElement elm = (XmlElement) importList.Item(j);
					string tns = null;
					XmlAttribute tnsAtt;
					if ((tnsAtt = elm.GetAttributeNode(TNS_TAG)) != null)
					{
						tns = tnsAtt.Value;
					}
					if (tnsAtt == null)
					{
						ReportError(AgentConfig_Constants.ERROR, elm, null, TxtMgr, "import-no-namespace", new object[]{nc.IsUnnamed() ? "DEFAULT" : nc.TargetNS});
					}
					else if (tns.Equals(nc.TargetNS))
					{
						ReportError(AgentConfig_Constants.ERROR, elm, null, TxtMgr, "import-same-namespace", new object[]{nc.TargetNS});
					}
					else
					{
						NamedConfig portNC = (NamedConfig) ConfigNodes.Get(tns);
						if (portNC == null)
						{
							ReportError(AgentConfig_Constants.ERROR, elm, null, TxtMgr, "import-unknown-namespace", new object[]{nc.TargetNS, tns});
						}
						else if (nc.HasImport(portNC))
						{
							ReportError(AgentConfig_Constants.ERROR, elm, null, TxtMgr, "import-duplicate", new object[]{nc.TargetNS, tns});
						}
						else
						{
							nc.AddImport(portNC);
							try
							{
								// Each edge runs from the imported namespace to the importer. The
								// import is recorded on nc before the edge is added, so it stays
								// recorded even when AddEdge fails.
								configGraph.AddEdge(tns, nc.TargetNS);
							}
							catch (DirectedGraph.UnknownKeyException e)
							{
								ReportError(AgentConfig_Constants.ERROR, null, null, TxtMgr, "import-add-edge-error", new object[]{e, nc.TargetNS, tns});
							}
						}
					}
				}
			} // for NC configs

			// topological sort on the configs based on imports
			try
			{
				for (IJIterator sortedIter = configGraph.GetTopologicalOrder().Iterator(); sortedIter.HasNext();)
				{
					NamedConfig nc = (NamedConfig) sortedIter.Next();
					NamedConfigs.Add(nc.TargetNS, nc);
				}
			}
			catch (DirectedGraph.LoopException e)
			{ // no topologcal order -- circular dependency
				// The loop keys are quoted and separated by spaces in the message, for example "a"
				// "b".
				StringBuilder str = new StringBuilder();
				for (IJIterator loopKeyIter = e.GetLoopKeys().Iterator(); loopKeyIter.HasNext();)
				{
					str.Append("\"");
					StringBufferSupport.Append(str, loopKeyIter.Next());
					str.Append("\" ");
				}
				ReportError(AgentConfig_Constants.ERROR, null, null, TxtMgr, "import-circular", new object[]{str});

				// we've already reported an error that we couldn't do a topolocial sort
				// now for completness we'll add the unsorted ordered map as named configs
				// this will at least allow us to see all the errors that the digester finds
				for (IJIterator sortedIter = ConfigNodes.Values().Iterator(); sortedIter.HasNext();)
				{
					NamedConfig nc = (NamedConfig) sortedIter.Next();
					NamedConfigs.Add(nc.TargetNS, nc);
				}
				// Sort compares TargetNS strings through NamedConfig.CompareTo, so without an
				// import order the configurations still come in a fixed order.
				NamedConfigs.Sort();
			}

			// free up the configGraph and configNodes

			ConfigNodes = null;
			configGraph = null;
		}

		/// <summary>
		/// Runs each configuration's version check inside the error-list bracket, so problems are
		/// reported against that configuration.
		/// </summary>
		internal virtual void CheckNamedConfigurationVersions(bool ignoreVersion, bool checkAll)
		{
			for (IJIterator i = NamedConfigs.Iterator(); i.HasNext();)
			{
				NamedConfig nc = (NamedConfig) i.Next();
				XmlElement cfgElm = nc.Root;

				StartNamedConfigProcessing(nc);
				CheckVersion(cfgElm, ignoreVersion, checkAll);
				EndNamedConfigProcessing();
			}
		}

		/// <summary>
		/// The passes run in a fixed order: extensions start, every named configuration is read by
		/// the extensions, actions compile, extensions compile, web services are read and compiled,
		/// actions complete against them, extensions end, and last the messaging system is
		/// configured. Each step uses what the earlier ones leave, for example WsCompleteActions
		/// needs ProcessWebServices to have run first.
		/// </summary>
		internal virtual void DoConfiguration(StandardMessagingSystem messagingSystem)
		{
			StartConfigSteps();
			ConfigureExtensions();
			SetActionComplete();
			CompileExtensions();
			ProcessWebServices();
			WsCompleteActions();
			EndConfigSteps();
			ConfigMessagingSystem();
		}

		/// <summary>
		/// Web services get their own configurator with the same start, per-config read, compile
		/// and end steps as the extensions; it stays in M_wsCfg for FinishConfig and
		/// ConfigurationActive.
		/// </summary>
		internal virtual void ProcessWebServices()
		{
			M_wsCfg = new WebServiceConfigurator();
			M_wsCfg.StartConfigSteps(this);

			for (IJIterator i = NamedConfigs.Iterator(); i.HasNext();)
			{
				NamedConfig nc = (NamedConfig) i.Next();
				XmlElement cfgElm = nc.Root;

				StartNamedConfigProcessing(nc);
				M_wsCfg.ConfigReadStep(this, cfgElm, ConfigStep.CONFIGURE);
				EndNamedConfigProcessing();
			}

			M_wsCfg.ConfigProcessStep(this, ConfigStep.COMPILE);

			M_wsCfg.EndConfigSteps(this);
		}

		/// <summary>
		/// Same four-step cycle for the messaging system's configurator, after all extension steps
		/// have ended.
		/// </summary>
		internal virtual void ConfigMessagingSystem()
		{

			ExtensionConfig currentConf = StandardMessagingSystem.GetConfigurator();
			currentConf.StartConfigSteps(this);

			for (IJIterator i = NamedConfigs.Iterator(); i.HasNext();)
			{
				NamedConfig nc = (NamedConfig) i.Next();
				XmlElement cfgElm = nc.Root;

				StartNamedConfigProcessing(nc);
				currentConf.ConfigReadStep(this, cfgElm, ConfigStep.CONFIGURE);
				EndNamedConfigProcessing();
			}

			currentConf.ConfigProcessStep(this, ConfigStep.COMPILE);

			currentConf.EndConfigSteps(this);
		}

		/// <summary>
		/// Modules are always stepped before facilities, here and in every other extension pass.
		/// </summary>
		internal virtual void StartConfigSteps()
		{
			for (IJIterator i = GetModuleConfigs(); i.HasNext();)
			{
				ExtensionConfig currentConf = (ExtensionConfig) i.Next();
				currentConf.StartConfigSteps(this);
			}
			for (IJIterator i = GetFacilityConfigs(); i.HasNext();)
			{
				ExtensionConfig currentConf = (ExtensionConfig) i.Next();
				currentConf.StartConfigSteps(this);
			}
		}

		internal virtual void EndConfigSteps()
		{
			for (IJIterator i = GetModuleConfigs(); i.HasNext();)
			{
				ExtensionConfig currentConf = (ExtensionConfig) i.Next();
				currentConf.EndConfigSteps(this);
			}
			for (IJIterator i = GetFacilityConfigs(); i.HasNext();)
			{
				ExtensionConfig currentConf = (ExtensionConfig) i.Next();
				currentConf.EndConfigSteps(this);
			}
		}

		/// <summary>
		/// For each named configuration in order, every module and then every facility reads that
		/// configuration's element, with errors routed to that configuration's list.
		/// </summary>
		internal virtual void ConfigureExtensions()
		{
			if (TheACFNode == null)
			{
				IllegalCallBeforeConfigure(".configureExtension");
			}

			// loop thru all configs - parse the action and module configs
			for (IJIterator i = NamedConfigs.Iterator(); i.HasNext();)
			{
				NamedConfig nc = (NamedConfig) i.Next();
				XmlElement cfgElm = nc.Root;

				StartNamedConfigProcessing(nc);

				// process the Module configs
				for (IJIterator ii = GetModuleConfigs(); ii.HasNext();)
				{
					ExtensionConfig config = (ExtensionConfig) ii.Next();
					config.ConfigReadStep(this, cfgElm, ConfigStep.CONFIGURE);
				}

				for (IJIterator ii = GetFacilityConfigs(); ii.HasNext();)
				{
					ExtensionConfig config = (ExtensionConfig) ii.Next();
					config.ConfigReadStep(this, cfgElm, ConfigStep.CONFIGURE);
				}

				EndNamedConfigProcessing();
			} // for NC

		}

		/// <summary>
		/// Compilation runs once over all extensions, outside any per-config bracket, so its errors
		/// go to the base list.
		/// </summary>
		internal virtual void CompileExtensions()
		{
			if (TheACFNode == null)
			{
				IllegalCallBeforeConfigure("configureExtension");
			}

			// process the Module configs
			for (IJIterator i = GetModuleConfigs(); i.HasNext();)
			{
				ExtensionConfig config = (ExtensionConfig) i.Next();
				config.ConfigProcessStep(this, ConfigStep.COMPILE);
			}

			for (IJIterator i = GetFacilityConfigs(); i.HasNext();)
			{
				ExtensionConfig config = (ExtensionConfig) i.Next();
				config.ConfigProcessStep(this, ConfigStep.COMPILE);
			}
		}

		/// <summary>
		/// Tells every extension whether configuration finished or was abandoned, modules first.
		/// </summary>
		internal virtual void NotifyExtensions(bool isComplete)
		{
			for (IJIterator i = GetModuleConfigs(); i.HasNext();)
			{
				ExtensionConfig config = (ExtensionConfig) i.Next();
				if (isComplete)
				{
					config.ConfigurationComplete(this);
				}
				else
				{
					config.ConfigurationAbort(this);
				}
			}

			for (IJIterator i = GetFacilityConfigs(); i.HasNext();)
			{
				ExtensionConfig config = (ExtensionConfig) i.Next();
				if (isComplete)
				{
					config.ConfigurationComplete(this);
				}
				else
				{
					config.ConfigurationAbort(this);
				}
			}
		}

		/// <summary>
		/// Makes nmConf current and routes every error reported until EndNamedConfigProcessing to
		/// its PrefixErrorList. There is one slot, not a stack, so a nested call would replace the
		/// current list and the matching end would clear it.
		/// </summary>
		private void StartNamedConfigProcessing(NamedConfig nmConf)
		{
			CurNS = null;
			CurNamedConfig = nmConf;
			if (CurNamedConfig.IsUnnamed())
			{
				CurNS = null;
			}
			else
			{
				CurNS = CurNamedConfig.TargetNS;
			}
			PrefixErrorList pel = nmConf.GetErrorList(M_errorList);
			M_errorList.PushErrorList(pel);
		}

		private void EndNamedConfigProcessing()
		{
			CurNS = null;
			CurNamedConfig = null;
			M_errorList.PopErrorList();
		}

		public virtual string GetCurrentNS()
		{
			return CurNS;
		}

		/// <summary>
		/// Same as GetCurrentNS but returns a printable name for the unnamed configuration.
		/// </summary>
		public virtual string GetCurrentNSName()
		{
			if (CurNS == null)
			{
				return "UNNAMED";
			}
			return CurNS;
		}

		/// <summary>
		/// Returns the prefix already bound to ns, or binds a new tnsN. The counter only grows and
		/// skips taken prefixes. Example: when a nickname already took "tns1", the first call here
		/// yields "tns2"; null ns gives null.
		/// </summary>
		public virtual string GetUniquePrefix(string ns)
		{
			if (ns == null)
			{
				return null;
			}

			string s = (string) M_prefixMap.Get(ns);
			if (s == null)
			{
				do
				{
					s = "tns" + M_prefixNumber++;
				} while (M_prefixes.Contains(s));

				M_prefixes.Add(s);
				M_prefixMap.Put(ns, s);
			}

			return (s);
		}

		/// <summary>
		/// Binds ns to its nickname, or "tns" when there is none, adding 1, 2, ... until unused; an
		/// existing binding for ns is always replaced. Example: nicknames "x", "x" and none give
		/// "x", "x1" and "tns".
		/// </summary>
		internal virtual void AddPrefix(string ns, string preferredPrefix)
		{
			if (ns == null)
			{
				return;
			}

			if (preferredPrefix == null || preferredPrefix.Length == 0)
			{
				preferredPrefix = "tns";
			}

			string s = preferredPrefix;
			int i = 1;
			while (M_prefixes.Contains(s))
			{
				s = Support.ToString(preferredPrefix) + (i++);
			}
			M_prefixes.Add(s);
			M_prefixMap.Put(ns, s);
		}

		/// <summary>
		/// Valid only during a per-config pass; returns that configuration's format, not the
		/// root's.
		/// </summary>
		public virtual FormatNumber GetCurrentFormatNumber()
		{
			if (CurNamedConfig == null)
			{
				throw new System.InvalidOperationException("No current configuration for getCurrentFormat().");
			}
			return CurNamedConfig.M_formatNumber;
		}

		public virtual QName BuildDefinitionQName(string localName)
		{
			return (BuildDefinitionQName(localName, true));
		}

		/// <summary>
		/// Gives a local name the current namespace, which is null for the unnamed configuration. A
		/// colon is only a warning in the unnamed configuration but an error in a named one;
		/// without a colon the name must be an NCName when mustBeNCName is set. The QName is built
		/// even after an error; a null name throws.
		/// </summary>
		public virtual QName BuildDefinitionQName(string localName, bool mustBeNCName)
		{
			if (localName == null)
			{
				throw new System.ArgumentException("Null value passed to \"localName\" argument of" + Support.ToString(CLASS_NAME) + ".buildDefinitionName");
			}
			if (localName.IndexOf(":") >= 0)
			{
				if (CurNS == null)
				{
					ReportError(AgentConfig_Constants.WARNING, null, null, TxtMgr, "qname-colon-warning", new object[]{localName});
				}
				else
				{
					ReportError(AgentConfig_Constants.ERROR, null, null, TxtMgr, "qname-colon", new object[]{CurNS, localName});
				}
			}
			else if (mustBeNCName)
			{
				if (!XMLUtils.IsNCName(localName))
				{
					ReportError(AgentConfig_Constants.ERROR, null, null, TxtMgr, "qname-not-ncname", new object[]{CurNS, localName});
				}
			}

			return new QName(CurNS, localName);
		}

		/// <summary>
		/// Resolves a prefixed name against the element's namespace declarations, using the
		/// configuration's defaultNS attribute for unprefixed names when present; an empty
		/// defaultNS value passes null.
		/// </summary>
		public virtual QName BuildReferenceQName(string qnameValue, XmlElement context)
		{
			bool useDefaultNS = false;
			string defaultNS = null;
			if (CurNamedConfig != null && CurNamedConfig.HasDefaultNS())
			{
				useDefaultNS = true;
				defaultNS = CurNamedConfig.GetDefaultNS();
			}

			QName qnameObject = null;

			try
			{
				if (useDefaultNS)
				{
					qnameObject = new QName(qnameValue, context, defaultNS);
				}
				else
				{
					qnameObject = new QName(qnameValue, context);
				}
			}
			catch (QName.UnknownNamespaceException q)
			{
				// Inside a named configuration an unknown prefix is an error; in the unnamed
				// configuration it is accepted silently and the whole value becomes a name without
				// namespace.
				if (CurNS != null)
				{
					ReportError(AgentConfig_Constants.ERROR, context, null, TxtMgr, "qname-unknown-namespace", new object[]{q.GetPrefix(), q.GetQname()});
					return (new QName(q.GetPrefix(), qnameValue));
				}
				return (new QName(null, qnameValue));
			}

			string nameNS = qnameObject.GetNamespace();
			// The resolved namespace must be importable from the current configuration;
			// NamedConfig.CanReference decides which references need no import.
			if (CurNamedConfig != null && !CurNamedConfig.CanReference(nameNS))
			{
				ReportError(AgentConfig_Constants.ERROR, context, null, TxtMgr, "qname-namespace-not-imported", new object[]{CurNS == null ? "DEFAULT" : CurNS, nameNS == null ? "DEFAULT" : nameNS, qnameObject.GetLocalname()});
			}

			return qnameObject;
		}

		public virtual long GetVersion()
		{
			return M_version;
		}

		public virtual FormatNumber GetFormatNumber()
		{
			return M_formatNumber;
		}

		internal virtual XmlElement GetACFNode()
		{
			return TheACFNode;
		}

		public virtual string GetManagementURL()
		{
			return ManagementURL;
		}

		public override bool HasErrors()
		{
			return M_errorList.HasErrors();
		}

		public override bool HasWarnings()
		{
			return M_errorList.HasWarnings();
		}

		/// <summary>
		/// Every public report path ends in the private overload below, which clears
		/// HasPartialErrorsOnly unless the report is partial, then hands the message to
		/// M_errorList.
		/// </summary>
		public override void ReportError(ErrorList.Severity severity, XmlNode atNode, Exception rootCause, string msg, object[] @params)
		{
			ReportError(severity, atNode, rootCause, msg, @params, false);
		}

		/// <summary>
		/// The one place besides ReportErrors that clears HasPartialErrorsOnly.
		/// </summary>
		private void ReportError(ErrorList.Severity severity, XmlNode atNode, Exception rootCause, string msg, object[] @params, bool isPartialConfigError)
		{
			if (!isPartialConfigError)
			{
				HasPartialErrorsOnly = false;
			}

			M_errorList.ReportError(severity, atNode, rootCause, msg, @params);
		}

		public override void ReportError(ErrorList.Severity severity, XmlNode atNode, Exception rootCause, TextManager txtMgr, string msgID, object[] @params)
		{
			ReportError(severity, atNode, rootCause, txtMgr, msgID, @params, false);
		}

		/// <summary>
		/// The only way to report without clearing HasPartialErrorsOnly, so extensions use it for
		/// problems that still allow a partial configuration.
		/// </summary>
		public virtual void ReportPartialConfigError(ErrorList.Severity severity, XmlNode atNode, Exception rootCause, TextManager txtMgr, string msgID, object[] @params)
		{
			ReportError(severity, atNode, rootCause, txtMgr, msgID, @params, true);
		}

		/// <summary>
		/// Resolves msgID to its pattern text and hands it on with params, unformatted, to the
		/// error list.
		/// </summary>
		protected internal virtual void ReportError(ErrorList.Severity severity, XmlNode atNode, Exception rootCause, TextManager txtMgr, string msgID, object[] @params, bool isPartialConfigError)
		{
			string msg = GetMsg(txtMgr, msgID, @params);
			ReportError(severity, atNode, rootCause, msg, @params, isPartialConfigError);
		}

		/// <summary>
		/// Looks up the message pattern. If the lookup throws, it builds a fallback naming the
		/// missing ID with one placeholder per parameter, so later formatting still shows the
		/// values. Example with two params: "... With arguments : #0 = ({0}),#1 = ({1}),".
		/// </summary>
		public virtual string GetMsg(TextManager txtMgr, string msgID, object[] @params)
		{
			string msg;

			try
			{
				msg = txtMgr.GetString(msgID);
			}
			catch (System.Threading.ThreadAbortException)
			{
				// Thread aborts are rethrown rather than turned into a message.
				throw;
			}
			catch (Exception)
			{
				StringBuilder s = new StringBuilder();
				StringBufferSupport.Append(s, "SYSTEM ERROR : Missing error message for tag ");
				StringBufferSupport.Append(s, msgID);
				StringBufferSupport.Append(s, " in TextManager ");
				StringBufferSupport.Append(s, txtMgr.GetName());
				StringBufferSupport.Append(s, ".");
				if (@params != null)
				{
					StringBufferSupport.Append(s, " With arguments : ");
					for (int i = 0; i < @params.Length; i++)
					{
						StringBufferSupport.Append(s, "#");
						StringBufferSupport.Append(s, i);
						s.Append(" = ({");
						StringBufferSupport.Append(s, i);
						StringBufferSupport.Append(s, "}),");
					}
				}
				msg = s.ToString();
			}

			return msg;
		}

		/// <summary>
		/// Same lookup and fallback as GetMsg, with params substituted by JMessageFormat.
		/// </summary>
		public virtual string GetFormattedMsg(TextManager txtMgr, string msgId, object[] @params)
		{
			string patternTxt = GetMsg(txtMgr, msgId, @params);
			return JMessageFormat.Format(patternTxt, @params);
		}

		/// <summary>
		/// Merged lists always clear HasPartialErrorsOnly, even when they hold only warnings.
		/// </summary>
		public override void ReportErrors(ErrorList errs)
		{
			HasPartialErrorsOnly = false;

			M_errorList.ReportErrors(errs);
		}

		public virtual IJCollection GetErrors()
		{
			return M_errorList.GetErrors();
		}

		public override ErrorList GetErrorList()
		{
			return M_errorList;
		}

		public virtual void DumpToLog(Logger logger)
		{
			StringBuilder buf = new StringBuilder();
			DumpToStr(buf);
			logger.Log(Level.INFO, buf.ToString());
		}

		/// <summary>
		/// Actions pass through a JTreeSet first, which orders them and drops duplicates, before
		/// one line each is written; the operation table follows.
		/// </summary>
		public virtual void DumpToStr(StringBuilder buf)
		{
			JTreeSet uniqSet = new JTreeSet(Actions.Values());
			buf.Append("Actions:\n");

			for (IJIterator uniqIter = uniqSet.Iterator(); uniqIter.HasNext();)
			{
				Action action = (Action) uniqIter.Next();

				buf.Append("    ");
				buf.Append(action.GetDescriptiveName());
				buf.Append(" - ");
				buf.Append(action.GetType().FullName);
				buf.Append("\n");
			}

			Operations.DumpToStr(buf, ""); // indent
		}

		/// <summary>
		/// Adds every global document, then every managed document built on demand by its builder.
		/// Both lists are newest-first, so with A registered before B the context receives B then
		/// A, and a builder sees the globals plus the managed documents registered after its own.
		/// </summary>
		public virtual void BuildContext(Context ctx, bool log)
		{
			GlobalCtxDoc gDoc = GlobalDocs;
			ManagedCtxDoc mDoc;

			if (log)
			{
				Logger.Log(Level.FINE, "Building Context");
			}
			while (gDoc != null)
			{
				if (log)
				{
					Logger.Log(Level.FINE, "Adding Global Context Document {0}", gDoc.Name);
				}
				ctx.Add(gDoc.Name, gDoc.Document);
				gDoc = gDoc.Next;
			}

			mDoc = ManagedDocs;

			while (mDoc != null)
			{
				if (log)
				{
					Logger.Log(Level.FINE, "Adding Managed Context Document {0}", mDoc.Name);
				}
				ctx.Add(mDoc.Name, mDoc.Builder.GetDocument(mDoc.Name, ctx));
				mDoc = mDoc.Next;
			}
		}

		/// <summary>
		/// Throws DuplicateDocumentException when the name is already taken by a global or managed
		/// document; otherwise records the name and pushes the document onto the front of
		/// GlobalDocs.
		/// </summary>
		public virtual void AddGlobalContextDocument(QName name, DocumentInstance doc)
		{
			Logger.Log(Level.FINE, "Registering global context document {0}", name);
			if (CtxDocuments != null)
			{
				if (CtxDocuments.Contains(name))
				{
					throw new DuplicateDocumentException("Duplicate global documents named " + Support.ToString(name) + "found.");
				}
			}
			else
			{
				CtxDocuments = new JTreeSet();
			}
			CtxDocuments.Add(name);

			GlobalCtxDoc gDoc = new GlobalCtxDoc();
			gDoc.Name = name;
			gDoc.Document = doc;
			gDoc.Next = GlobalDocs;
			GlobalDocs = gDoc;
		}

		public virtual void AddPriorGetContextDocumentCallback(PrepareContextDocumentCallBack callback)
		{
			if (CtxCallbacks == null)
			{
				CtxCallbacks = new JArrayList();
			}

			CtxCallbacks.Add(callback);
		}

		/// <summary>
		/// Linear search from the newest entry; names are unique across both lists, so at most one
		/// entry matches.
		/// </summary>
		public virtual DocumentInstance FindGlobalDocument(QName docName)
		{
			GlobalCtxDoc doc;

			for (doc = GlobalDocs; doc != null; doc = doc.Next)
			{
				if (doc.Name.Equals(docName))
				{
					return doc.Document;
				}
			}

			return null;
		}

		/// <summary>
		/// Same rules as AddGlobalContextDocument; the builder is called only when BuildContext
		/// runs.
		/// </summary>
		public virtual void AddManagedContextDocument(QName name, ContextDocumentBuilder builder)
		{
			Logger.Log(Level.FINE, "Registering managed context document {0}", name);
			if (CtxDocuments != null)
			{
				if (CtxDocuments.Contains(name))
				{
					throw new DuplicateDocumentException("Duplicate global documents named " + Support.ToString(name) + "found.");
				}
			}
			else
			{
				CtxDocuments = new JTreeSet();
			}
			CtxDocuments.Add(name);

			ManagedCtxDoc cDoc = new ManagedCtxDoc();
			cDoc.Name = name;
			cDoc.Builder = builder;
			cDoc.Next = ManagedDocs;
			ManagedDocs = cDoc;
		}

		public virtual ContextDocumentBuilder FindManagedDocument(QName builderName)
		{
			ManagedCtxDoc doc;

			for (doc = ManagedDocs; doc != null; doc = doc.Next)
			{
				if (doc.Name.Equals(builderName))
				{
					return doc.Builder;
				}
			}

			return null;
		}

		/// <summary>
		/// A second handler for the same operation throws. CheckBuiltInOperation runs before the
		/// handler is stored, so if it throws nothing is registered.
		/// </summary>
		public virtual void RegisterMessageHandler(string operationName, Action action)
		{
			if (MessageHandlers.Get(operationName) != null)
			{
				throw new System.ArgumentException("AgentConfigStandard.registerMessageHandler:The operation " + Support.ToString(operationName) + " already has a handler registered for it.");
			}

			ManagementRegistration.CheckBuiltInOperation(Backplane, operationName);

			Logger.Log(Level.FINEST, "Adding built-in action {0} for operation {1}.", new object[] {action.GetName(), operationName});
			MessageHandlers.Put(operationName, action);
		}

		public virtual XPathDestination ParseXPathDestination(XmlElement elm)
		{
			return (ParseXPathDestination(elm, true));
		}

		/// <summary>
		/// A ref attribute makes a reference to a named destination, recorded in
		/// NamedXPathExprRefs, and is an error when referenceOK is false. Otherwise the destination
		/// attribute is required and parsed directly. Every failure reports and returns null.
		/// </summary>
		public virtual XPathDestination ParseXPathDestination(XmlElement elm, bool referenceOK)
		{
			XPathDestination ret = null;
			string refString = DOM.GetAttr(elm, null, "ref");
			if (refString != null)
			{
				if (!referenceOK)
				{
					// These two Parse methods take text straight from TxtMgr.GetString, without
					// GetMsg's fallback for a missing ID.
					ReportError(AgentConfig_Constants.ERROR, elm, null, TxtMgr.GetString("illegal-xpath-ref"), null);
					return ret;
				}
				QName realName = BuildReferenceQName(refString, elm);
				if (realName != null)
				{
					ret = new XPathDestinationRef(this, realName, elm);
					NamedXPathExprRefs.Put(realName, ret);
				}
			}
			else
			{
				string destString = GetRequiredAttr(elm, null, "destination", "xpath pattern");
				if (destString != null)
				{
					// Prefixes in the expression resolve against the namespaces in scope at elm.
					NamespaceResolver nrs = XMLUtils.GetNamespacesForElement(elm);

					try
					{
						ret = XPathDestinationFactory.Create(destString, nrs);
					}
					catch (XsltException e)
					{
						ReportError(AgentConfig_Constants.ERROR, elm, null, TxtMgr.GetString("invalid-xpath-1"), new object[]{destString, e});
					}
				}
			}

			return ret;
		}

		public virtual XPathExpression ParseXPathExpression(XmlElement elm)
		{
			return ParseXPathExpression(elm, true);
		}

		/// <summary>
		/// Same flow as ParseXPathDestination but reads the pattern attribute and builds an
		/// XPathExpression.
		/// </summary>
		public virtual XPathExpression ParseXPathExpression(XmlElement elm, bool referenceOK)
		{
			XPathExpression ret = null;
			string refString = DOM.GetAttr(elm, null, "ref");
			if (refString != null)
			{
				if (!referenceOK)
				{
					ReportError(AgentConfig_Constants.ERROR, elm, null, TxtMgr.GetString("illegal-xpath-ref"), null);
					return ret;
				}
				QName realName = BuildReferenceQName(refString, elm);
				if (realName != null)
				{
					ret = new XPathExpressionRef(this, realName, elm);
					NamedXPathExprRefs.Put(realName, ret);
				}
			}
			else
			{
				string destString = GetRequiredAttr(elm, null, "pattern", "xpath pattern");
				if (destString != null)
				{
					NamespaceResolver nrs = XMLUtils.GetNamespacesForElement(elm);

					try
					{
						ret = XPathExpressionFactory.Create(destString, nrs);
					}
					catch (XsltException e)
					{
						ReportError(AgentConfig_Constants.ERROR, elm, null, TxtMgr.GetString("invalid-xpath-1"), new object[]{destString, e});
					}
				}
			}

			return ret;
		}

		/// <summary>
		/// Compiles with the default resolver; compile failures come back as ArgumentException
		/// naming the string.
		/// </summary>
		public virtual NodeIterator GetNodeIterator(XmlNode node, string xpathExpr)
		{
			return GetNodeIterator(node, xpathExpr, (NamespaceResolver)M_defaultResolver);
		}

		public virtual NodeIterator GetNodeIterator(XmlNode node, string xpathExpr, NamespaceResolver resolver)
		{
			XPathExpression xpath = null;
			try
			{
				xpath = XPathExpressionFactory.Create(xpathExpr, resolver);
			}
			catch (Exception e)
			{
				throw new System.ArgumentException("Exception creating XPathExpression from string '" + Support.ToString(xpathExpr) + "'. Root cause : " + Support.ToString(e));
			}

			return (GetNodeIterator(node, xpath, (NamespaceResolver)M_defaultResolver));
		}

		public virtual NodeIterator GetNodeIterator(XmlNode node, XPathExpression xpathExpr)
		{
			return (GetNodeIterator(node, xpathExpr, null));
		}

		/// <summary>
		/// Evaluates against a DocumentInstance: the cached one when node is in the ACF node's
		/// document, otherwise a fresh one for each call. An XmlDocument has no OwnerDocument, so a
		/// document node is wrapped as itself. Evaluation failures come back as ArgumentException.
		/// </summary>
		public virtual NodeIterator GetNodeIterator(XmlNode node, XPathExpression xpathExpr, NamespaceResolver resolver)
		{
			DocumentInstance di = null;
			if (TheACFNode != null && TheACFNode.OwnerDocument == node.OwnerDocument)
			{
				if (M_diForXPath == null)
				{
					M_diForXPath = DocumentInstanceFactory.Create(TheACFNode.OwnerDocument, false);
				}
				di = M_diForXPath;
			}
			else
			{
				di = DocumentInstanceFactory.Create((node as XmlDocument) ?? node.OwnerDocument, false);
			}

			try
			{
				return (di.Evaluate(xpathExpr, node, resolver).AsNodeSet());
			}
			catch (Exception e)
			{
				throw new System.ArgumentException("Exception evaluating XPathExpression '" + Support.ToString(xpathExpr.ToString()) + "'. Root cause : " + Support.ToString(e));
			}
		}

		internal virtual JHashMap GetMessageHandlers()
		{
			return MessageHandlers;
		}

		/// <summary>
		/// Answers a get request with a SOAP message. Without a targetNamespace attribute it
		/// returns the kept old-style configuration if there is one, otherwise the configuration
		/// with the requested namespace. An unknown namespace yields configurationNotFound, not a
		/// fault.
		/// </summary>
		public virtual string GetConfiguration(XmlNode request)
		{
			XmlElement req = (XmlElement) request;
			SOAPCreator res = new SOAPCreator();
			XmlAttribute tnsAttr = req.GetAttributeNode(TNS_TAG);

			res.SoapHeader();
			// With no root, a request without a namespace gets an empty configuration element, and
			// one with a namespace gets a fault.
			if (TheACFNode == null)
			{
				if (tnsAttr == null)
				{
					res.BeginElement(GET_CFG_RESP, "http://namespace.brilerix.com/amf");
					res.WriteText("\n");
					res.BeginElement(CFG_TAG);
					res.EndElement();
					res.EndElement();
				}
				else
				{
					NoCfgFault(res);
				}
			}
			else
			{
				string nsAtt = req.GetAttribute(TNS_TAG);
				res.BeginElement("ap" + ":" + Support.ToString(GET_CFG_RESP));
				res.AddNamespaceAttr("ap", "http://namespace.brilerix.com/amf");
				res.WriteText("\n");

				// Errors and warnings are written before the configuration. When errors left
				// NamedConfigs empty, the configurations are read now so the lookup below can find
				// them; that read may add further errors to the list.
				if (HasErrors() || HasWarnings())
				{
					res.WriteRaw(GetErrorList().ToXML());
					if (HasErrors() && NamedConfigs.Size() == 0)
					{
						ReadNamedConfigurations(null);
					}
				}

				M_configConvertLogger.Log(Level.INFO, "m_oldConfig=" + Support.ToString(M_oldConfig) + ", ACFNode=" + Support.ToString(TheACFNode));
				if (M_oldConfig != null && tnsAttr == null)
				{
					string err;
					// A write failure replaces the whole response with a fault string.
					if ((err = WriteNode(res, M_oldConfig)) != null)
					{
						return err;
					}

					res.WriteText("\n");
				}
				else
				{
					// A missing attribute reads as "", so this then looks up the unnamed
					// configuration.
					NamedConfig nc = (NamedConfig) NamedConfigs.Get(nsAtt);
					if (nc == null)
					{
						res.BeginElement("ap" + ":" + "configurationNotFound");
						res.AddAttr(TNS_TAG, nsAtt);
						res.EndElement();
					}
					else
					{
						string err;
						if ((err = WriteNode(res, nc.Root)) != null)
						{
							return err;
						}

						res.WriteText("\n");
					}
				}

				res.EndElement();
			}
			res.SoapTrailer();

			return res.ToString();
		}

		/// <summary>
		/// Returns the whole composite root, or a fault when there is no root or the root is a
		/// plain configuration.
		/// </summary>
		public virtual string GetCompositeConfiguration()
		{
			SOAPCreator retVal = new SOAPCreator();

			retVal.SoapHeader();
			if (TheACFNode == null)
			{
				NoCfgFault(retVal);
			}
			else if (XmlNamespace.IsNodeNamed(TheACFNode, "http://namespace.brilerix.com/amf", COMPOSITE_TAG))
			{
				retVal.BeginElement("ap" + ":" + "getCompositeConfigurationResponse");
				retVal.AddNamespaceAttr("ap", "http://namespace.brilerix.com/amf");
				string err;
				if ((err = WriteNode(retVal, TheACFNode)) != null)
				{
					return err;
				}

				retVal.EndElement();
			}
			else
			{
				retVal.BeginSoapFaultDetail("Server.IllegalState", "Server does not have a composite configuration.", null);
				retVal.BeginElement("ap" + ":" + "noCompositeConfiguration");
				retVal.AddNamespaceAttr("ap", "http://namespace.brilerix.com/amf");
				retVal.EndElement();
			}
			retVal.SoapTrailer();

			return retVal.ToString();
		}

		/// <summary>
		/// Returns null on success, or a complete fault envelope that callers return in place of
		/// their partial response.
		/// </summary>
		internal static string WriteNode(SOAPCreator creator, XmlNode n)
		{
			try
			{
				creator.WriteNode(n);
			}
			catch (XsltException)
			{
				return FaultString("Server.IllegalState", "Transformer exception getting compositeConfiguration");
			}
			return null;
		}

		/// <summary>
		/// Writes one configurationName per named configuration in NamedConfigs order, with its
		/// namespace ("" for null), the root element's local name as type, and the web service name
		/// qualified under a tns prefix declared for its namespace. A service name that cannot be
		/// resolved is left out without a message.
		/// </summary>
		public virtual string ListConfigurations()
		{
			SOAPCreator retVal = new SOAPCreator();
			retVal.SoapHeader();
			if (TheACFNode == null)
			{
				NoCfgFault(retVal);
			}
			else
			{
				retVal.BeginElement("ap:listConfigurationsResponse");
				retVal.AddNamespaceAttr("ap", "http://namespace.brilerix.com/amf");

				for (IJIterator i = NamedConfigs.Iterator(); i.HasNext();)
				{
					NamedConfig nc = (NamedConfig) i.Next();
					XmlElement cfg = nc.Root;

					retVal.BeginElement("ap:" + Support.ToString(CFG_NAME_TAG));
					string tns = nc.TargetNS;
					if (tns == null)
					{
						tns = "";
					}
					retVal.AddAttr(TNS_TAG, tns);
					retVal.AddAttr(CFG_TYPE_TAG, cfg.LocalName);

					XmlAttribute sAttribute = cfg.GetAttributeNode(WEB_SVC_NAME_TAG);
					if (sAttribute != null)
					{
						string sn = sAttribute.Value;
						try
						{
							QName sname = new QName(sn, nc.Root);
							if (sname.GetNamespace() != null)
							{
								retVal.AddAttr(WEB_SVC_NAME_TAG, "tns:" + Support.ToString(sname.GetLocalname()));
								retVal.AddNamespaceAttr("tns", sname.GetNamespace());
							}
							else
							{
								retVal.AddAttr(WEB_SVC_NAME_TAG, sname.GetLocalname());
							}
						}
						catch (Exception)
						{
						}
					}

					// Remaining attributes are copied from last to first; attributes with a
					// namespace and those already written or named xmlns are skipped.
					XmlNamedNodeMap attrList = cfg.Attributes;
					for (int j = attrList.Count - 1; j >= 0; j--)
					{
						sAttribute = (XmlAttribute) attrList.Item(j);
						if (NodeSupport.GetNamespaceURI(sAttribute) != null)
						{
							continue;
						}
						string tag = sAttribute.Name;
						if (tag.Equals(TNS_TAG) || tag.Equals(CFG_TYPE_TAG) || tag.Equals(WEB_SVC_NAME_TAG) || tag.Equals("xmlns"))
						{
							continue;
						}
						retVal.AddAttr(tag, sAttribute.Value);
					}
					retVal.EndElement();
				}
				retVal.EndElement();
			}
			retVal.SoapTrailer();

			return retVal.ToString();
		}

		/// <summary>
		/// Returns each requested configuration in request order, or configurationNotFound for an
		/// unknown namespace.
		/// </summary>
		public virtual string GetConfigurations(XmlNode n)
		{
			SOAPCreator retVal = new SOAPCreator();
			retVal.SoapHeader();
			if (TheACFNode == null)
			{
				NoCfgFault(retVal);
			}
			else
			{
				retVal.BeginElement("ap:getConfigurationsResponse");
				retVal.AddNamespaceAttr("ap", "http://namespace.brilerix.com/amf");
				retVal.BeginElement("ap:" + Support.ToString(CFGS_TAG));
				for (XmlNode m = n.FirstChild; m != null; m = m.NextSibling)
				{
					if (NodeSupport.GetNodeType(m) != ELEMENT_NODE)
					{
						continue;
					}
					// The first child outside the configuration namespace, or not a
					// configurationName, replaces the whole response with a client fault, so
					// output built so far is dropped.
					if (!("http://namespace.brilerix.com/amf".Equals(NodeSupport.GetNamespaceURI(m))))
					{
						return NotApNS(m);
					}
					if (!(CFG_NAME_TAG.Equals(m.LocalName)))
					{
						return UnexpectedNode(m, "getConfigurations", CFG_NAME_TAG);
					}
					XmlElement elm = (XmlElement) m;
					string tns = elm.GetAttribute(TNS_TAG);
					NamedConfig c = (NamedConfig) NamedConfigs.Get(tns);
					if (c == null)
					{
						retVal.BeginElement("ap:configurationNotFound");
						retVal.AddAttr(TNS_TAG, tns);
						retVal.EndElement();
					}
					else
					{
						string err;
						if ((err = WriteNode(retVal, c.Root)) != null)
						{
							return err;
						}

						retVal.WriteText("\n");
					}
				}
				retVal.EndElement(); // configurations
				retVal.EndElement();
			}

			retVal.SoapTrailer();

			return retVal.ToString();
		}

		/// <summary>
		/// Parses a request made of deleteConfigurations and configurations children; any other
		/// element, a foreign namespace or a repeated namespace ends it with a client fault before
		/// anything changes.
		/// </summary>
		public virtual string UpdateConfigurations(StandardBackplane bp, XmlNode n)
		{
			JTreeSet toDelete = new JTreeSet();
			OrderedMap toUpdate = new OrderedMap();
			string err;
			bool ignoreVersion;
			XmlElement top = (XmlElement) n;

			bool logFine = ConfigLogger.IsLoggable(Level.FINE);
			// Only the exact value "true" turns version checks off.
			ignoreVersion = top.GetAttribute("ignoreVersion").Equals("true");

			if (logFine)
			{
				ConfigLogger.Log(Level.FINE, "updateConfigurations ignoreVersion=\"{0}\"", new object[]{new JBoolean(ignoreVersion)});
			}

			for (XmlNode m = n.FirstChild; m != null; m = m.NextSibling)
			{
				if (NodeSupport.GetNodeType(m) != ELEMENT_NODE)
				{
					continue;
				}
				if (!("http://namespace.brilerix.com/amf".Equals(NodeSupport.GetNamespaceURI(m))))
				{
					return NotApNS(m);
				}

				if (DEL_CFGS_TAG.Equals(m.LocalName))
				{
					if ((err = ReadDeletes((XmlElement) m, toDelete)) != null)
					{
						return err;
					}
				}
				else if (CFGS_TAG.Equals(m.LocalName))
				{
					if ((err = ReadUpdates((XmlElement) m, toUpdate)) != null)
					{
						return err;
					}
				}
				else
				{
					return UnexpectedNodeMulti(m, "updateConfigurations", Support.ToString(DEL_CFGS_TAG) + " " + Support.ToString(CFGS_TAG));
				}
			}

			SOAPCreator resultMsg = new SOAPCreator();
			// separateErrLists is true, so each named configuration reports into its own list and
			// paths point into the request.
			DoUpdateConfigurations(bp, toUpdate, toDelete, "updateConfigurations", ignoreVersion, resultMsg, null, null, true);
			return resultMsg.ToString();
		}

		/// <summary>
		/// Builds a new composite document from the current configuration plus the requested
		/// deletes and updates, configures the backplane with it and writes the outcome into
		/// resultMsg. toDelete, toUpdate and existingNodeInfo are emptied. Returns null when errors
		/// arise before configuring. A given verAttr sets the root version and turns off per-config
		/// version marking.
		/// </summary>
		public virtual AgentConfigStandard DoUpdateConfigurations(StandardBackplane bp, OrderedMap toUpdate, JTreeSet toDelete, string msgName, bool ignoreVersion, SOAPCreator resultMsg, JHashMap existingNodeInfo, XmlAttribute verAttr, bool separateErrLists)
		{
			AgentConfigStandard newConfig = null;
			M_errorList.ClearErrors();

			JArrayList removedConfigs = new JArrayList();
			JArrayList updatedConfigs = new JArrayList();
			OrderedMap newConfNodeToOldModel = new OrderedMap();

			bool logFine = ConfigLogger.IsLoggable(Level.FINE);

			if (logFine)
			{
				int updCnt = (toUpdate != null ? toUpdate.Size() : 0);
				int delCnt = (toDelete != null ? toDelete.Size() : 0);
				ConfigLogger.Log(Level.FINE, "doUpdateConfigurations(msg=\"{0}\", ignoreVersion=\"{1}\", updCnt={2}, delCnt={3}", new object[]{msgName, new JBoolean(ignoreVersion), new JInteger(updCnt), new JInteger(delCnt)});
			}

			// Everything from reading the current configuration to configuring the new one runs
			// under the backplane's configuration lock, so updates through this method run one at
			// a time.
			lock (bp.GetConfigurationLock())
			{

				AgentConfigStandard curConfig = (AgentConfigStandard) bp.GetConfig();

				// synthesize a new configuration Xml doc to be installed
				XmlDocument newConfDoc = DocumentInstanceFactory.NewDocument();
				XmlElement newConfNode;
				// A plain or missing current root is wrapped in a new compositeConfiguration with
				// the ap prefix; a composite root is imported as it is.
				if (! (curConfig.TheACFNode != null && curConfig.IsComposite))
				{

					newConfNode = newConfDoc.CreateElement(COMPOSITE_TAG, "http://namespace.brilerix.com/amf");
					ElementSupport.SetAttributeNS(newConfNode, "http://www.w3.org/2000/xmlns/", XMLNS_AP, "http://namespace.brilerix.com/amf");
					newConfNode.Prefix = "ap";
					newConfDoc.AppendChild(newConfNode);
					if (curConfig.TheACFNode != null)
					{
						newConfNode.AppendChild(XMLUtils.ImportNode(curConfig.TheACFNode, newConfDoc));
					}
				}
				else
				{
					newConfNode = (XmlElement) XMLUtils.ImportNode(curConfig.TheACFNode, newConfDoc);
					newConfDoc.AppendChild(newConfNode);
				}
				// The root version is taken from the old-style configuration on that path.
				if (verAttr != null)
				{
					newConfNode.SetAttribute(VERSION_TAG, verAttr.Value);
				}

				// walk over the old configurations to find deletes....
				if (toDelete != null)
				{
					// Matches are collected first and removed after the walk, because a removed
					// node has no NextSibling and would end the walk.
					for (XmlNode m = newConfNode.FirstChild; m != null; m = m.NextSibling)
					{
						if (NodeSupport.GetNodeType(m) != ELEMENT_NODE)
						{
							continue;
						}
						XmlElement conf = (XmlElement) m;
						string tns = conf.GetAttribute(TNS_TAG);

						if (toDelete.Contains(tns))
						{
							removedConfigs.Add(conf);
							toDelete.Remove(tns);
							if (logFine)
							{
								ConfigLogger.Log(Level.FINER, "will be deleting {0}", new object[]{tns});
							}
						}
					}

					for (int i = 0; i < removedConfigs.Size(); i++)
					{
						XmlElement conf = (XmlElement) (removedConfigs.Get(i));
						conf.ParentNode.RemoveChild(conf);
					}

					// catch any deletes that are leftover
					for (IJIterator iter = toDelete.Iterator(); iter.HasNext();)
					{
						string tns = (string) iter.Next();
						ReportError(AgentConfig_Constants.ERROR, null, null, TxtMgr, "config-delete-unknown", new object[]{tns});
					}
					toDelete.Clear(); // all deletes handled in loop above
				} // hadDeletes

				JHashMap curNodeInfo = new JHashMap(); // new-xml-node -> XPATH
				// loop through everything that was updated, if we SHOULD update it, then
				// replace the old XML node with the new one
				if (toUpdate != null)
				{
					for (XmlNode m = newConfNode.FirstChild; m != null; m = m.NextSibling)
					{
						if (NodeSupport.GetNodeType(m) != ELEMENT_NODE)
						{
							continue;
						}
						XmlElement conf = (XmlElement) m;
						string tns = conf.GetAttribute(TNS_TAG);
						XmlElement newConf;

						if ((newConf = (XmlElement) toUpdate.Get(tns)) != null)
						{
							string cnfNodeKey = null;
							// The error-path key for the element comes from existingNodeInfo if
							// given, else "/name" when all configurations share one list, else the
							// element's path in the request. It is taken before the import, while
							// the element still sits in the request document.
							if (existingNodeInfo != null)
							{
								cnfNodeKey = (string) existingNodeInfo.Get(newConf);
							}
							if (cnfNodeKey == null)
							{
								if (!separateErrLists)
								{
									cnfNodeKey = "/" + Support.ToString(newConf.Name);
								}
								else
								{
									cnfNodeKey = XMLUtils.GetXPathForNode(newConf);
								}
							}

							newConf = (XmlElement) XMLUtils.ImportNode(newConf, newConfDoc);

							curNodeInfo.Put(newConf, cnfNodeKey);
							newConfNodeToOldModel.Add(conf, newConf);
							updatedConfigs.Add(newConf);
							toUpdate.Remove(tns);
							if (logFine)
							{
								ConfigLogger.Log(Level.FINER, "will be updating {0}", new object[]{tns});
							}
						}
					} // for

					// Replacements are applied after the walk for the same reason as removals, and
					// each one is then marked for the version check.
					for (IJIterator iter = newConfNodeToOldModel.KeySet().Iterator(); iter.HasNext();)
					{
						XmlElement conf = (XmlElement) iter.Next();
						XmlElement newConf = (XmlElement) newConfNodeToOldModel.Get(conf);
						if (newConf == null)
						{
							throw new System.InvalidOperationException("New element not found in updateConfigurations");
						}
						conf.ParentNode.ReplaceChild(newConf, conf);
						string tns = newConf.GetAttribute(TNS_TAG);
						// The oldConfiguration wrapper and updates with a supplied root version
						// are not marked.
						if (verAttr == null && !tns.Equals(OLD_CONFIG_NS))
						{
							PrepareForCheckVersion(newConf);
						}
					}

					// add rest in to doc to be configured
					for (IJIterator iter = toUpdate.Values().Iterator(); iter.HasNext();)
					{
						XmlElement conf = (XmlElement) iter.Next();
						string cnfNodeKey = null;
						if (existingNodeInfo != null)
						{
							cnfNodeKey = (string)existingNodeInfo.Get(conf);
						}
						if (cnfNodeKey == null)
						{
							if (!separateErrLists)
							{
								cnfNodeKey = "/" + Support.ToString(conf.Name);
							}
							else
							{
								cnfNodeKey = XMLUtils.GetXPathForNode(conf);
							}
						}
						string tns = conf.GetAttribute(TNS_TAG);
						conf = (XmlElement) XMLUtils.ImportNode(conf, newConfDoc);

						curNodeInfo.Put(conf, cnfNodeKey);
						updatedConfigs.Add(conf);
						// Configurations with no existing match are appended at the end of the
						// root.
						newConfNode.AppendChild(conf);
						if (verAttr == null && !tns.Equals(OLD_CONFIG_NS))
						{
							PrepareForCheckVersion(conf);
						}

						if (logFine)
						{
							ConfigLogger.Log(Level.FINER, "adding new conf {0}", new object[]{tns});
						}
					}
					toUpdate.Clear();
				}

				// The entries this update needed were copied into curNodeInfo above.
				if (existingNodeInfo != null)
				{
					existingNodeInfo.Clear();
				}

				// Removals and replacements leave stray text nodes between children; see
				// NormalizeDocument.
				NormalizeDocument(newConfNode);

				if (ConfigLogger.IsLoggable(Level.FINEST))
				{
					DocumentPrettyPrinter printer = new DocumentPrettyPrinter(newConfNode);
					ConfigLogger.Log(Level.FINEST, "About to configure with {0}", new object[]{printer.ToString()});
				}

				// Any error so far, such as an unknown delete, skips configuring, and newConfig
				// stays null.
				if (!(HasErrors()))
				{
					// updateConfig is true, so StartConfiguration checks only the configurations
					// marked above.
					newConfig = bp.ConfigureBackplane(new ConfigDocAndMap(newConfNode, curNodeInfo, separateErrLists, true), false, ignoreVersion);
				}

			} // configuration lock

			resultMsg.SoapHeader();
			resultMsg.BeginElement("ap:" + Support.ToString(msgName) + "Response");
			resultMsg.AddNamespaceAttr("ap", "http://namespace.brilerix.com/amf");
			// This instance's errors for the request are moved away. M_errorList gets a fresh list
			// with the same mode and node map, and the old list is merged into the new
			// configuration's list when there is one.
			ConfigsErrorList ourErrorList = M_errorList;
			M_errorList = new ConfigsErrorList(ourErrorList);
			if (newConfig != null && newConfig.M_errorList != null)
			{
				if (ourErrorList != null)
				{
					newConfig.M_errorList.ReportErrors(ourErrorList);
				}
				ourErrorList = newConfig.M_errorList;
			}

			// Only errors suppress the success part. With warnings only, configurationOkay is
			// followed by the warnings, the deleted namespaces and each updated configuration.
			if ((ourErrorList != null) && ourErrorList.HasErrors())
			{
				resultMsg.WriteRaw(ourErrorList.ToXML());
			}
			else
			{
				resultMsg.BeginElement("ap:configurationOkay");
				resultMsg.EndElement();
				if ((ourErrorList != null) && ourErrorList.HasWarnings())
				{
					resultMsg.WriteRaw(ourErrorList.ToXML());
				}


				for (int i = 0; i < removedConfigs.Size(); i++)
				{
					XmlElement conf = (XmlElement) (removedConfigs.Get(i));
					resultMsg.BeginElement("ap:" + Support.ToString(DEL_CFG_TAG));
					resultMsg.AddAttr(TNS_TAG, conf.GetAttribute(TNS_TAG));
					resultMsg.WriteText("DELETED");
					resultMsg.EndElement();
				}
				for (IJIterator iter = updatedConfigs.Iterator(); iter.HasNext();)
				{
					XmlElement conf = (XmlElement) iter.Next();
					// Each written configuration first takes the version it received in the new
					// configuration.
					UpdateVersion(newConfig, conf);
					WriteNode(resultMsg, conf);
				}
			}

			resultMsg.EndElement();
			resultMsg.SoapTrailer();

			return newConfig;
		}

		private void NormalizeDocument(XmlNode cfgDoc)
		{
			/*
			 * This method removes duplicate whitespace nodes that can appear as the result
			 * of removing or replacing nodes in the document
			 */
			XmlDocument cfgOwnerDoc = cfgDoc.OwnerDocument;
			XmlNode child = cfgDoc.FirstChild;
			bool wsPending = false; // whitespace node encountered
			bool applyWS = true; // it's OK to insert a ws node (last node was not a ws node)
			// Among cfgDoc's children, runs of text nodes shrink to their first node: "\n","\n",A
			// keeps one newline. An element gets "\n" inserted before it when applyWS is set,
			// which is at the start and after an element that got none. Example: A,B,C becomes
			// "\n",A,B,"\n",C.
			while (child != null)
			{
				if (NodeSupport.GetNodeType(child) == TEXT_NODE)
				{
					// wsPending is true only right after a text node, so this text node continues
					// a run. The walk steps back to the kept node, so NextSibling below lands
					// after the removed run.
					if (wsPending)
					{
						XmlNode kid = child;
						child = child.PreviousSibling;
						while (kid != null && NodeSupport.GetNodeType(kid) == TEXT_NODE)
						{
							XmlNode tmp = kid;
							kid = kid.NextSibling;
							cfgDoc.RemoveChild(tmp);
						}
					}
					else
					{
						wsPending = true;
						applyWS = false;
					}
				}
				else
				{
					if (applyWS) // put in a ws node between siblings if necessary
					{
						XmlNode ws = cfgOwnerDoc.CreateTextNode("\n");
						cfgDoc.InsertBefore(ws, child);
						applyWS = false;
					}
					else
					{
						wsPending = false;
						applyWS = true;
					}
				}

				child = child.NextSibling;
			}
		}


		/// <summary>
		/// Accepts the base Backplane type but needs a StandardBackplane; the cast throws
		/// otherwise.
		/// </summary>
		public virtual string PutConfiguration(Backplane bp, XmlNode n, string msg, bool ignoreVersion)
		{

			StandardBackplane sbp = (StandardBackplane) bp;

			return PutConfiguration(sbp, n, msg, ignoreVersion);
		}

		/// <summary>
		/// The element must be a configuration node or an old-style configuration root. An
		/// old-style root goes through conversion; any other configuration becomes a single update
		/// keyed by its namespace.
		/// </summary>
		public virtual string PutConfiguration(StandardBackplane bp, XmlNode n, string msg, bool ignoreVersion)
		{
			XmlElement cfg = (XmlElement) n;
			if ((!(IsConfigurationNode(cfg))) && (!(XmlNamespace.IsNodeNamed(cfg, "http://namespace.brilerix.com/amf", CFG_TAG))))
			{
				return FaultString("Client.IllegalState", GetFormattedMsg(TxtMgr, "no-config-element", null));
			}

			if (XmlNamespace.IsNodeNamed(cfg, "http://namespace.brilerix.com/amf", CFG_TAG))
			{
				return DoUpdateForOldConfig(bp, cfg, msg, ignoreVersion);
			}


			OrderedMap sendMap = new OrderedMap();
			sendMap.Add(cfg.GetAttribute(TNS_TAG), cfg);
			SOAPCreator soapMsg = new SOAPCreator();

			// separateErrLists is false, so errors share one list and keep "/name" paths.
			DoUpdateConfigurations(bp, sendMap, null, msg, ignoreVersion, soapMsg, null, null, false);
			return soapMsg.ToString();
		}

		/// <summary>
		/// Writes a server fault carrying an agentNotConfigured detail element.
		/// </summary>
		private void NoCfgFault(SOAPCreator creator)
		{
			creator.BeginSoapFaultDetail("Server.IllegalState", "Server has no configuration.", null);
			creator.BeginElement("ap" + ":" + "agentNotConfigured");
			creator.AddNamespaceAttr("ap", "http://namespace.brilerix.com/amf");
			creator.EndElement();
		}

		private string NotApNS(XmlNode n)
		{
			string msg = GetFormattedMsg(TxtMgr, "not-amf-ns", new object[]{n.Name});
			return FaultString("Client.IllegalState", msg);
		}

		private string UnexpectedNode(XmlNode n, string containing, string expected)
		{
			string msg = GetFormattedMsg(TxtMgr, "unexpected-node", new object[]{n.Name, containing, expected});
			return FaultString("Client.IllegalState", msg);
		}

		private string UnexpectedNodeMulti(XmlNode n, string containing, string expectedList)
		{
			string msg = GetFormattedMsg(TxtMgr, "unexpected-node-multi", new object[]{n.Name, containing, expectedList});
			return FaultString("Client.IllegalState", msg);
		}


		private string MultiTnsElm(string msg, string elm, string tns)
		{
			string outStr = GetFormattedMsg(TxtMgr, "multiple-tns-subelement", new object[]{msg, elm, tns});
			return FaultString("Client.IllegalState", outStr);
		}

		/// <summary>
		/// Builds a standalone fault envelope that callers return in place of anything they were
		/// building.
		/// </summary>
		private static string FaultString(string code, string reason)
		{
			SOAPCreator tmp = new SOAPCreator();
			tmp.SoapHeader();
			tmp.BeginSoapFault(code, reason, null);
			tmp.SoapTrailer();
			return tmp.ToString();
		}

		/// <summary>
		/// Collects deleteConfiguration namespaces. A repeat, a foreign-namespace element or any
		/// other element ends parsing with a client fault; null means success.
		/// </summary>
		private string ReadDeletes(XmlElement delCfgsElm, JTreeSet toDelete)
		{
			for (XmlNode n = delCfgsElm.FirstChild; n != null; n = n.NextSibling)
			{
				if (NodeSupport.GetNodeType(n) != ELEMENT_NODE)
				{
					continue;
				}
				if (!("http://namespace.brilerix.com/amf".Equals(NodeSupport.GetNamespaceURI(n))))
				{
					return NotApNS(n);
				}
				if (DEL_CFG_TAG.Equals(n.LocalName))
				{
					string tns = ((XmlElement) n).GetAttribute(TNS_TAG);
					if (toDelete.Contains(tns))
					{
						return MultiTnsElm("updateConfigurations", DEL_CFG_TAG, tns);
					}
					toDelete.Add(tns);

				}
				else
				{
					return UnexpectedNode(n, DEL_CFGS_TAG, DEL_CFG_TAG);
				}
			}

			return null;
		}

		/// <summary>
		/// Same rules as ReadDeletes, but keyed by each configuration's namespace, storing the
		/// request element itself.
		/// </summary>
		private string ReadUpdates(XmlElement cfgsElm, OrderedMap toUpdate)
		{
			for (XmlNode n = cfgsElm.FirstChild; n != null; n = n.NextSibling)
			{
				if (NodeSupport.GetNodeType(n) != ELEMENT_NODE)
				{
					continue;
				}
				if (!("http://namespace.brilerix.com/amf".Equals(NodeSupport.GetNamespaceURI(n))))
				{
					return NotApNS(n);
				}
				if (IsConfigurationNode(n))
				{
					string tns = ((XmlElement) n).GetAttribute(TNS_TAG);
					if (toUpdate.Get(tns) != null)
					{
						return MultiTnsElm("updateConfigurations", n.Name, tns);
					}
					toUpdate.Add(tns, n);

				}
				else
				{
					return UnexpectedNodeMulti(n, CFGS_TAG, WebServiceConfigurator.GetConfigurationNodeList());
				}
			}

			return null;
		}

		/// <summary>
		/// Writes one webServiceRegistration element; only a UserWebService gets the full detail,
		/// any other service is reported as not initialized.
		/// </summary>
		private void AppendRegistration(SOAPCreator creator, WebService ws)
		{
			creator.BeginElement("ap:webServiceRegistration");

			creator.BeginElement("ap:name");
			creator.WriteText(ws.GetName());
			creator.EndElement();

			creator.BeginElement("ap:managed");
			creator.AddAttr("managementStyle", ws.GetManagementStyleText());
			creator.WriteText(ws.IsManaged() ? "true" : "false");
			creator.EndElement();

			creator.BeginElement("ap:managementEnabled");
			creator.WriteText(ws.IsManagementEnabled() ? "true" : "false");
			creator.EndElement();

			creator.BeginElement("ap:listenerType");
			creator.WriteText(ws.IsEmbedded(this) ? "embedded" : "external");
			creator.EndElement();

			if (ws is UserWebService)
			{
				creator.BeginElement("ap:initialized");
				creator.WriteText("true");
				creator.EndElement();
				creator.BeginElement("ap:wsdl");
				UserWebService uws = (UserWebService) ws;
				creator.WriteText(uws.GetTargetWSDL());
				creator.EndElement();
				creator.BeginElement("ap:service");
				creator.WriteText(uws.GetService());
				creator.EndElement();
				creator.BeginElement("ap:port");
				creator.WriteText(uws.GetPortName());
				creator.EndElement();
				creator.BeginElement("ap:applicationProtocol");
				creator.WriteText(uws.GetProtocol().GetName());
				creator.EndElement();
				creator.BeginElement("ap:owningConfiguration");
				creator.WriteText(uws.GetOwningNS());
				creator.EndElement();
				creator.BeginElement("ap:publishedURL");
				// The published URL and the managed WSDL are written only when the service is
				// sendable; otherwise their elements stay empty.
				if (uws.IsSendable())
				{
					creator.WriteText(uws.GetRuntimeURL());
				}
				creator.EndElement();
				creator.BeginElement("ap:operations");
				for (IJIterator i = uws.GetWSDLOperations(); i.HasNext();)
				{
					OperationExtension op = (OperationExtension) i.Next();
					creator.BeginElement("ap:operation");
					creator.AddAttr("name", op.GetOperation().GetName());
					creator.AddAttr("type", AbstractOperation.getType(op.IsOneWay()));
					creator.EndElement();
				}
				creator.EndElement();
				creator.BeginElement("ap:managedServiceWSDL");
				if (uws.IsSendable())
				{
					creator.WriteText(uws.GetManagedWSDL(this, Backplane.GetBaseURL()));
				}
				creator.EndElement();
				string managedEndPoint = uws.GetManagedEndpoint(this, Backplane.GetBaseURL());
				creator.BeginElement("ap:managedServiceEndpoint");
				if( managedEndPoint != null){
					creator.WriteText(uws.GetManagedEndpoint(this, Backplane.GetBaseURL()));
				}
				creator.EndElement();
				creator.BeginElement("ap:transportProtocol");
				creator.WriteText(uws.GetTransportProtocol());
				creator.EndElement();
			}
			else
			{
				creator.BeginElement("ap:initialized");
				creator.WriteText("false");
				creator.EndElement();
			}


			creator.EndElement(); // webServiceRegistration
		}

		/// <summary>
		/// Walks a snapshot of the services and leaves out the core web service.
		/// </summary>
		public virtual string ListWebServiceRegistrations()
		{
			SOAPCreator res = new SOAPCreator();

			res.SoapHeader();
			if (TheACFNode == null)
			{
				NoCfgFault(res);
			}
			else
			{
				res.BeginElement("ap:listWebServiceRegistrationsResponse");
				res.AddNamespaceAttr("ap", "http://namespace.brilerix.com/amf");
				for (IJIterator i = GetWSIterator(); i.HasNext();)
				{

					WebService ws = (WebService) i.Next();
					if (ws.IsCore())
					{
						// do not register the core web service
						continue;
					}

					AppendRegistration(res, ws);

				}

				res.EndElement();
			}
			res.SoapTrailer();

			return res.ToString();
		}

		/// <summary>
		/// Reads the service name from a webServiceName child and resolves its prefix against that
		/// element. A missing child, an unknown service or an unknown prefix each yields a client
		/// fault.
		/// </summary>
		public virtual string GetWebServiceRegistration(XmlNode request)
		{
			SOAPCreator res = new SOAPCreator();

			XmlElement req = (XmlElement) request;
			XmlElement wsName = (XmlElement) DOM.GetChild(req, "http://namespace.brilerix.com/amf", WEB_SVC_NAME_TAG);
			if (wsName == null)
			{
				res.SoapFault("Client.IllegalState", "No web service name specified", null);
			}
			else
			{

				string qname = XMLUtils.GetNodeString(wsName);
				try
				{
					QName name = new QName(qname, wsName);
					WebService ws = GetWebService(name);
					if (ws == null)
					{
						string tns = name.GetNamespace();
						if (tns == null)
						{
							tns = TxtMgr.GetText("unnamed-configuration");
						}
						string msg = TxtMgr.GetFormatted("webservice-not-found", new object[]{name.GetLocalname(), tns});
						res.SoapFault("Client.IllegalState", msg, null);
					}
					else
					{
						// An uninitialized service is initialized with a fresh digester and then
						// looked up again by QName, so the registration written is whatever the
						// map holds afterwards.
						if (!(ws.IsInitialized()))
						{
							Digester dig = new StandardDigester();
							ws.Initialize(this, dig);
							ws = GetWebService(ws.GetQName());
						}
						res.SoapHeader();
						res.BeginElement("ap:getWebServiceRegistrationResponse");
						res.AddNamespaceAttr("ap", "http://namespace.brilerix.com/amf");
						AppendRegistration(res, ws);
						res.EndElement();
						res.SoapTrailer();
					}

				}
				catch (QName.UnknownNamespaceException q)
				{
					res.SoapFault("Client.IllegalState", "Invalid service name specified", q);
				}
			}
			return res.ToString();
		}


		/// <summary>
		/// Loads the named stylesheet from the resources, transforms a copy of src placed as the
		/// root of a new document, and returns the result's root element. With copyNSDecls the
		/// namespace declarations of src are copied onto that root. Any failure is rethrown as
		/// SystemException naming the file and the node.
		/// </summary>
		private XmlElement RunXSL(string xslFileName, XmlElement src, bool copyNSDecls)
		{
			XmlNode tmp;
			try
			{
				JInputStream inStream = Resources.GetResourceAsStream("com/brilerix/agent/backplane/resources/" + Support.ToString(xslFileName), this.GetType());
				DocumentInstance xsl = DocumentInstanceFactory.Create(inStream, false);
				XSLTTransformer tx = XSLTFactory.NewTransformer(xsl.GetDOM());

				XmlDocument dummyDoc = DocumentInstanceFactory.NewDocument();
				tmp = XMLUtils.ImportNode(src, dummyDoc);
				dummyDoc.AppendChild(tmp);

				DocumentInstance xml = DocumentInstanceFactory.Create(dummyDoc, false);

				DocumentInstance retVal = xml.TransformToDocument(tx, tmp);
				XmlElement transformedNode = retVal.GetDOM().DocumentElement;
				if (copyNSDecls)
				{
					XMLUtils.CopyNSDecls(src, transformedNode);
				}

				if (M_configConvertLogger.IsLoggable(Level.FINEST))
				{
					DocumentPrettyPrinter printer = new DocumentPrettyPrinter(transformedNode);
					M_configConvertLogger.Log(Level.FINEST, printer.ToString());
				}

				return (transformedNode);

			}
			catch (System.Exception e)
			{
				throw new System.SystemException("Error during runXSL. File = " + Support.ToString(xslFileName) + ", node = " + Support.ToString(src.Name) + " - " + Support.ToString(e));
			}
		}

		/// <summary>
		/// Turns an old-style configuration into a composite root. A format equal to
		/// INITIAL_FORMAT, which is also assumed when no format attribute exists, goes through
		/// f2tof3.xsl first; config2b4.xsl always runs. The original is copied into an
		/// oldConfiguration wrapper appended to the result.
		/// </summary>
		private XmlElement ConvertToComposite(XmlElement oldConfig, IJMap nodeInfoMap)
		{
			XmlElement retVal = oldConfig;

			FormatNumber fnum = ReadFormat(oldConfig, AgentConfig_Constants.INITIAL_FORMAT);

			if (fnum.GetMajorFormatNumber() == AgentConfig_Constants.INITIAL_FORMAT)
			{
				retVal = RunXSL("f2tof3.xsl", retVal, false);
			}

			retVal = RunXSL("config2b4.xsl", retVal, true);

			XmlDocument retDoc = retVal.OwnerDocument;
			XmlElement oldConfigWrap = retDoc.CreateElement(OLD_CONFIG_TAG, "http://namespace.brilerix.com/amf");
			oldConfigWrap.Prefix = "ap";
			ElementSupport.SetAttributeNS(oldConfigWrap, "http://www.w3.org/2000/xmlns/", XMLNS_AP, "http://namespace.brilerix.com/amf");
			oldConfigWrap.SetAttribute(TNS_TAG, OLD_CONFIG_NS);
			retDoc.DocumentElement.AppendChild(oldConfigWrap);
			oldConfigWrap.AppendChild(XMLUtils.ImportNode(oldConfig, retDoc));

			string oldConfigXPath = XMLUtils.GetXPathForNode(oldConfig);

			// Each element child is mapped to the original's path for error reports and listed by
			// namespace in the wrapper. The wrapper is already a child here, so it is mapped too
			// and receives a name entry carrying OLD_CONFIG_NS.
			XmlNode theNode = retVal.FirstChild;
			while (theNode != null)
			{
				if (NodeSupport.GetNodeType(theNode) == ELEMENT_NODE)
				{

					XmlElement cfg = (XmlElement) theNode;
					nodeInfoMap.Put(cfg, oldConfigXPath);

					XmlElement tns = retDoc.CreateElement(TNS_TAG, "http://namespace.brilerix.com/amf");
					tns.Prefix = "ap";
					tns.SetAttribute("name", cfg.GetAttribute(TNS_TAG));
					oldConfigWrap.AppendChild(tns);
				}
				theNode = theNode.NextSibling;
			}

			if (M_configConvertLogger.IsLoggable(Level.FINEST))
			{
				DocumentPrettyPrinter printer = new DocumentPrettyPrinter(retDoc);
				M_configConvertLogger.Log(Level.FINEST, "Converted oldConfiguration to:" + Support.ToString(printer.ToString()));
			}

			return retVal;
		}

		/// <summary>
		/// Handles a put of an old-style configuration. Every child of the converted root is an
		/// update, and every name kept with the current old configuration that is no longer
		/// produced is a delete. The old version attribute becomes verAttr, so the new root takes
		/// that version and per-config marks are skipped.
		/// </summary>
		private string DoUpdateForOldConfig(StandardBackplane bp, XmlElement cfg, string msg, bool ignoreVersion)
		{
			JHashMap nodeInfoMap = new JHashMap(); // XmlElements -> XPath expr
			XmlElement newCfg = ConvertToComposite(cfg, nodeInfoMap);
			JTreeSet toDelete = new JTreeSet();
			OrderedMap toUpdate = new OrderedMap();
			XmlAttribute oldVersion = cfg.GetAttributeNode(VERSION_TAG);

			for (XmlNode n = newCfg.FirstChild; n != null; n = n.NextSibling)
			{
				if (NodeSupport.GetNodeType(n) != ELEMENT_NODE)
				{
					continue;
				}
				XmlElement elm = (XmlElement) n;
				string tns = elm.GetAttribute(TNS_TAG);
				toUpdate.Add(tns, n);
			}
			// This instance's name list, read when it was configured; null when the current
			// configuration has no oldConfiguration wrapper, and then nothing is deleted.
			if (M_oldNames != null)
			{
				for (IJIterator i = M_oldNames.Iterator(); i.HasNext();)
				{
					string name = (string) i.Next();
					if (toUpdate.Get(name) == null)
					{
						toDelete.Add(name);
					}
				}
			}

			SOAPCreator sentMsg = new SOAPCreator();
			AgentConfigStandard newConfig = DoUpdateConfigurations(bp, toUpdate, toDelete, msg, ignoreVersion, sentMsg, nodeInfoMap, oldVersion, false);
			string result;
			if (newConfig == null)
			{
				result = sentMsg.ToString();
			}
			else
			{
				// if we were able to configure, then we need to write out the the old configuration
				// use the new version number
				StringBuilder retVal = new StringBuilder();
				// The stored old-style configuration takes the new composite version before it is
				// written into the response.
				if (newConfig.M_oldConfig != null)
				{
					XmlAttribute verAttr = newConfig.M_oldConfig.GetAttributeNode(VERSION_TAG);
					string newVersion = JLong.ToString(newConfig.M_version);
					if (verAttr != null)
					{
						verAttr.Value = (newVersion);
					}
					else
					{
						newConfig.M_oldConfig.SetAttribute(VERSION_TAG, newVersion);
					}
				}

				// When a new configuration was built, its own errors decide the response; on
				// success the stored old-style configuration is embedded after configurationOkay.
				if (newConfig.HasErrors())
				{
					retVal.Append("<soap:Envelope xmlns:soap=\"");
					retVal.Append("http://schemas.xmlsoap.org/soap/envelope/");
					retVal.Append("\">\n");
					retVal.Append("<soap:Body>");
					retVal.Append("<ap:putConfigurationResponse xmlns:ap=\"");
					retVal.Append("http://namespace.brilerix.com/amf");
					retVal.Append("\">\n");
					retVal.Append(newConfig.GetErrorList().ToXML());
					retVal.Append("</ap:putConfigurationResponse>");
					retVal.Append("</soap:Body>");
					retVal.Append("</soap:Envelope>");
				}
				else
				{
					retVal.Append("<soap:Envelope xmlns:soap=\"");
					retVal.Append("http://schemas.xmlsoap.org/soap/envelope/");
					retVal.Append("\">\n");
					retVal.Append("<soap:Body>");
					retVal.Append("<ap:putConfigurationResponse xmlns:ap=\"");
					retVal.Append("http://namespace.brilerix.com/amf");
					retVal.Append("\">\n");
					retVal.Append("<ap:configurationOkay/>\n");
					retVal.Append(StandardBackplane.GetEmbeddedXML(newConfig.M_oldConfig));
					if (newConfig.HasWarnings())
					{
						retVal.Append(newConfig.GetErrorList().ToXML());
					}
					retVal.Append("</ap:putConfigurationResponse>");
					retVal.Append("</soap:Body>");
					retVal.Append("</soap:Envelope>");
				}

				result = retVal.ToString();
			}

			return result;
		}

		/// <summary>
		/// An empty composite root with the ap prefix declared and version 1, in a document of its
		/// own.
		/// </summary>
		internal static XmlElement BuildInitialConfig()
		{
			XmlDocument doc = DocumentInstanceFactory.NewDocument();
			XmlElement newConfNode = doc.CreateElement(COMPOSITE_TAG, "http://namespace.brilerix.com/amf");
			ElementSupport.SetAttributeNS(newConfNode, "http://www.w3.org/2000/xmlns/", XMLNS_AP, "http://namespace.brilerix.com/amf");
			newConfNode.SetAttribute(VERSION_TAG, "1");
			newConfNode.Prefix = "ap";
			doc.AppendChild(newConfNode);
			return newConfNode;
		}

		/// <summary>
		/// Appends an empty element for each required configuration whose namespace is missing from
		/// NamedConfigs, so every required configuration exists. Its version comes from the active
		/// configuration's entry with that namespace, or is "1" when there is no active
		/// configuration. Each addition follows a newline text node, and one more newline closes
		/// the run.
		/// </summary>
		internal virtual void AddRequiredConfigurations()
		{
			if (TheACFNode == null)
			{
				return;
			}
			bool addedConfig = false;
			XmlDocument doc = TheACFNode.OwnerDocument;
			for (IJIterator reqIter = WebServiceConfigurator.GetRequiredConfigs(); reqIter.HasNext();)
			{
				WebServiceConfigurator.RequiredConfig reqConfig = (WebServiceConfigurator.RequiredConfig) reqIter.Next();
				QName qname = reqConfig.GetQName();
				string tns = reqConfig.GetTargetNS();
				if (NamedConfigs.Get(tns) != null)
				{
					continue;
				}

				XmlElement newConfig = doc.CreateElement(qname.GetLocalname(), qname.GetNamespace());
				// The configuration namespace gets the ap prefix; any other namespace gets tns.
				string pfx = "tns";
				if ("http://namespace.brilerix.com/amf".Equals(qname.GetNamespace()))
				{
					pfx = "ap";
				}
				ElementSupport.SetAttributeNS(newConfig, "http://www.w3.org/2000/xmlns/", "xmlns:" + Support.ToString(pfx), qname.GetNamespace());
				newConfig.Prefix = (pfx);
				newConfig.SetAttribute(TNS_TAG, tns);
				TheACFNode.AppendChild(doc.CreateTextNode("\n"));
				TheACFNode.AppendChild(newConfig);
				NamedConfig nc = new NamedConfig(this, tns, newConfig, null);
				NamedConfigs.Add(tns, nc);
				if (ActiveConfig != null)
				{
					// When the active configuration lacks this namespace, UpdateVersion sets
					// nothing and the element has no version attribute.
					UpdateVersion(ActiveConfig, newConfig);
				}
				else
				{
					newConfig.SetAttribute(VERSION_TAG, "1");
				}
				addedConfig = true;
			}

			if (addedConfig)
			{
				TheACFNode.AppendChild(doc.CreateTextNode("\n"));
			}
		}

		/// <summary>
		/// Needs M_wsCfg, so it runs after ProcessWebServices and before ConfigurationActive.
		/// </summary>
		internal virtual void FinishConfig()
		{
			M_wsCfg.CommitWSDLCollection(this);
		}

		/// <summary>
		/// Stores the root under the name "configuration", whether the root is composite or not.
		/// </summary>
		internal virtual void WriteToStorage(Container container)
		{

			container.PutDocument(CFG_TAG, TheACFNode);
		}

		internal virtual bool IsInitialConfig()
		{
			return (M_initialConfig);
		}

		/// <summary>
		/// Node of the newest-first list of global context documents.
		/// </summary>
		internal class GlobalCtxDoc
		{
			internal QName Name;
			internal DocumentInstance Document;
			internal GlobalCtxDoc Next;
		}

		internal class ManagedCtxDoc
		{
			internal QName Name;
			internal ContextDocumentBuilder Builder;
			internal ManagedCtxDoc Next;
		}

		/// <summary>
		/// Map plus a list of values in insertion order. Add does not check for an existing key:
		/// the map entry is replaced but both values stay in the list. Put replaces in place, found
		/// by IndexOf of the old value, so when two keys hold equal values the first occurrence is
		/// the one replaced.
		/// </summary>
		public class OrderedMap : ICloneable
		{

			internal JHashMap TheMap;

			internal JArrayList TheList;

			internal OrderedMap()
			{
				TheMap = new JHashMap();
				TheList = new JArrayList();
			}

			public virtual void Add(object key, object value)
			{
				TheMap.Put(key, value);
				TheList.Add(value);
			}

			public virtual object Get(object key)
			{
				return (TheMap.Get(key));
			}

			public virtual object Get(int i)
			{
				return (TheList.Get(i));
			}

			public virtual IJIterator Iterator()
			{
				return (TheList.Iterator());
			}

			public virtual bool ContainsKey(object key)
			{
				return (TheMap.ContainsKey(key));
			}

			public virtual int Size()
			{
				return (TheList.Size());
			}

			/// <summary>
			/// Returns the internal list itself. Clear installs new collections, so a list obtained
			/// earlier keeps its old contents.
			/// </summary>
			public virtual IJCollection Values()
			{
				return (TheList);
			}

			/// <summary>
			/// A key mapped to null counts as absent, and the value is appended.
			/// </summary>
			public virtual object Put(object key, object value)
			{
				object retVal = TheMap.Get(key);
				if (retVal != null)
				{
					TheList.Set(TheList.IndexOf(retVal), value);
					TheMap.Put(key, value);
				}
				else
				{
					Add(key, value);
				}
				return (value);
			}

			/// <summary>
			/// Removes the first list entry equal to the mapped value; an unknown key changes
			/// nothing and returns null.
			/// </summary>
			public virtual object Remove(object key)
			{
				object retVal = TheMap.Get(key);
				if (retVal != null)
				{
					TheList.Remove(TheList.IndexOf(retVal));
					TheMap.Remove(key);
				}
				return (retVal);
			}

			/// <summary>
			/// Reorders only the list, so iteration order changes while lookups by key stay the
			/// same.
			/// </summary>
			public virtual void Sort()
			{
				JCollections.Sort(TheList);
			}

			public virtual void Sort(IComparer comparator)
			{
				JCollections.Sort(TheList, comparator);
			}

			public virtual IJSet KeySet()
			{
				return TheMap.KeySet();
			}

			/// <summary>
			/// New OrderedMap holding clones of both collections; callers take such copies under a
			/// lock to walk them later.
			/// </summary>
			public virtual object Clone()
			{
				OrderedMap newMap = new OrderedMap();
				newMap.TheMap = (JHashMap) TheMap.Clone();
				newMap.TheList = (JArrayList) TheList.Clone();
				return newMap;
			}

			/// <summary>
			/// Replaces both collections rather than emptying them.
			/// </summary>
			public virtual void Clear()
			{
				TheMap = new JHashMap();
				TheList = new JArrayList();
			}
		}

		/// <summary>
		/// One child of the composite root: its namespace, element, format, imports and a lazily
		/// created error list. Ordering compares TargetNS strings and is used when imports form a
		/// loop.
		/// </summary>
		internal class NamedConfig : IComparable
		{
			private void InitBlock()
			{
				Imports = new JHashSet();
			}

			private AgentConfigStandard Parent;

			internal string TargetNS;

			internal XmlElement Root;
			/// <summary>
			/// Path of the element in the client's document, if known; it becomes the replacement
			/// prefix of this configuration's error list.
			/// </summary>
			internal string M_originalNodeInfo;

			/// <summary>
			/// Namespaces this configuration imports, as strings, with "" for the unnamed
			/// configuration.
			/// </summary>
			internal JHashSet Imports;

			internal FormatNumber M_formatNumber;

			internal PrefixErrorList M_errList = null;

			internal XmlAttribute DefaultNS;

			internal NamedConfig(AgentConfigStandard parent, string tns, XmlElement root, string nodeInfo)
			{
				Parent = parent;
				InitBlock();
				TargetNS = tns;
				Root = root;
				M_formatNumber = Parent.ReadFormat(root, AgentConfig_Constants.INITIAL_FORMAT);
				DefaultNS = root.GetAttributeNode(DEFAULT_NS_TAG);
				M_originalNodeInfo = nodeInfo;
			}

			internal virtual bool HasDefaultNS()
			{
				return (DefaultNS != null);
			}

			/// <summary>
			/// An empty defaultNS value means names without namespace, returned as null.
			/// </summary>
			internal virtual string GetDefaultNS()
			{
				if (DefaultNS == null)
				{
					return null;
				}
				string retVal = DefaultNS.Value;
				if (retVal.Length == 0)
				{
					return (null);
				}
				return retVal;
			}

			/// <summary>
			/// Both null and "" count as unnamed.
			/// </summary>
			internal virtual bool IsUnnamed()
			{
				return (TargetNS == null || TargetNS.Equals(""));
			}

			/// <summary>
			/// No import is needed to reference the configuration's own namespace, the
			/// configuration namespace, or, from the unnamed configuration, a name without
			/// namespace. Anything else must be imported, with null looked up as "". Example:
			/// configuration "a" naming something in "b" needs an import of "b"; naming something
			/// without namespace needs an import of the unnamed configuration.
			/// </summary>
			internal virtual bool CanReference(string importedNS)
			{
				if ((TargetNS != null || importedNS != null) && (importedNS != null || !TargetNS.Equals("")) && (TargetNS == null || !TargetNS.Equals(importedNS)) && !"http://namespace.brilerix.com/amf".Equals(importedNS))
				{
					if (importedNS == null)
					{
						importedNS = "";
					}
					return HasImport(importedNS);
				}
				return (true);
			}

			internal virtual bool HasImport(string importedNS)
			{
				return Imports.Contains(importedNS);
			}

			internal virtual bool HasImport(NamedConfig importedConfig)
			{
				return Imports.Contains(importedConfig.TargetNS);
			}

			internal virtual void AddImport(NamedConfig importedConfig)
			{
				Imports.Add(importedConfig.TargetNS);
			}

			public virtual int CompareTo(object o)
			{
				NamedConfig other = (NamedConfig) o;
				return this.TargetNS.CompareTo(other.TargetNS);
			}

			/// <summary>
			/// Created on first call and cached, so every later pass reuses the same view even when
			/// a different errList is passed.
			/// </summary>
			internal virtual PrefixErrorList GetErrorList(ConfigsErrorList errList)
			{
				if (M_errList == null)
				{
					M_errList = errList.CreatePrefixErrorList(TargetNS, Root, M_originalNodeInfo);
				}

				return M_errList;
			}

			/// <summary>
			/// A missing version attribute reads as "1".
			/// </summary>
			internal virtual string GetVersionString()
			{
				XmlAttribute vAttr = Root.GetAttributeNode(VERSION_TAG);
				if (vAttr != null)
				{
					return vAttr.Value;
				}
				return "1";
			}

			/// <summary>
			/// A missing or unparsable version counts as 1.
			/// </summary>
			internal virtual long GetVersion()
			{
				XmlAttribute vAttr = Root.GetAttributeNode(VERSION_TAG);
				if (vAttr != null)
				{
					try
					{
						return JLong.ParseLong(vAttr.Value);
					}
					catch (Exception)
					{
					}
				}

				return 1;
			}
		}

		internal class FormatNumberImpl : FormatNumber
		{
			/// <summary>
			/// The major version number </summary>
			internal int Major;

			/// <summary>
			/// The minor version number </summary>
			internal int Minor;

			internal FormatNumberImpl(int major, int minor)
			{
				Major = major;
				Minor = minor;
			}

			public virtual int GetMajorFormatNumber()
			{
				return (Major);
			}

			public virtual int GetMinorFormatNumber()
			{
				return (Minor);
			}
		}

		/// <summary>
		/// Bundles a document with its node-to-path map and the flags for separate error lists and
		/// update mode.
		/// </summary>
		internal class ConfigDocAndMap
		{
			internal XmlNode M_configDoc;
			internal IJMap M_nodeInfoMap;
			internal bool M_separateErrLists;
			internal bool M_updateConfig;
			internal bool M_oldConfig;


			/// <summary>
			/// Shared error list and not an update.
			/// </summary>
			internal ConfigDocAndMap(XmlNode node, IJMap map) : this(node, map, false, false)
			{
			}

			internal ConfigDocAndMap(XmlNode node, IJMap map, bool separateErrLists, bool updateConfig)
			{
				M_configDoc = node;
				M_nodeInfoMap = map;
				M_separateErrLists = separateErrLists;
				M_updateConfig = updateConfig;
			}
		}

		/// <summary>
		/// A view onto a base list for one named configuration. Counts, clearing and output all
		/// come from the base, so with shared lists every view reports the totals of all
		/// configurations.
		/// </summary>
		internal class PrefixErrorList : ErrorList
		{
			internal string M_curNodePrefix;
			internal string M_replacePrefix;
			internal ErrorList M_baseErrorList;
			internal string M_ns;

			internal PrefixErrorList(string ns, XmlNode rootNode, string replacePrefix, ErrorList baseList)
			{
				M_ns = ns;
				M_baseErrorList = baseList;
				M_curNodePrefix = XMLUtils.GetXPathForNode(rootNode);
				M_replacePrefix = replacePrefix;
			}

			internal virtual string GetNS()
			{
				return M_ns;
			}

			public virtual ErrorList GetBaseErrorList()
			{
				return M_baseErrorList;
			}

			public override void ClearErrors()
			{
				M_baseErrorList.ClearErrors();
			}

			public override int GetErrorCount()
			{
				return M_baseErrorList.GetErrorCount();
			}

			public override int GetWarningCount()
			{
				return M_baseErrorList.GetWarningCount();
			}
			/// <summary>
			/// Paths under the configuration root are rewritten to the client's path. Example: root
			/// path "/c/x[2]", replace prefix "/old", error at "/c/x[2]/a" gives "/old/a". Without
			/// a replace prefix paths pass through unchanged.
			/// </summary>
			public override void RawReportError(ErrorList.Severity severity, string atNodeXPath, Exception rootCause, string msg, object[] @params)
			{
				if (M_replacePrefix != null && atNodeXPath != null && atNodeXPath.StartsWith(M_curNodePrefix))
				{
					atNodeXPath = Support.ToString(M_replacePrefix) + Support.ToString(atNodeXPath.Substring(M_curNodePrefix.Length));
				}
				M_baseErrorList.RawReportError(severity, atNodeXPath, rootCause, msg, @params);
			}

			public override void ReportErrors(ErrorList errs)
			{
				M_baseErrorList.ReportErrors(errs);
			}

			public override IJCollection GetErrors()
			{
				return M_baseErrorList.GetErrors();
			}

			public override string ToString()
			{
				return (M_baseErrorList).ToString();
			}

			public override string ToString(bool includeStackTraces)
			{
				return M_baseErrorList.ToString(includeStackTraces);
			}

			public override string ToXML()
			{
				return M_baseErrorList.ToXML();
			}

			public override void ToXML(XMLCreator xc)
			{
				M_baseErrorList.ToXML(xc);
			}
		}

		/// <summary>
		/// Error list that maps DOM nodes back to paths in the client's document through a
		/// node-to-path map, falling back to the base list's own node handling.
		/// </summary>
		internal class NodeMapErrorList : ErrorList
		{
			internal ErrorList M_baseErrorList;
			internal IJMap M_nodeMap;

			internal NodeMapErrorList()
			{
				M_baseErrorList = ErrorList.Create();
			}

			internal virtual void SetNodeMap(IJMap nodeMap)
			{
				M_nodeMap = nodeMap;
			}

			public virtual ErrorList GetBaseErrorList()
			{
				return M_baseErrorList;
			}

			public override void ClearErrors()
			{
				M_baseErrorList.ClearErrors();
			}

			public override int GetErrorCount()
			{
				return M_baseErrorList.GetErrorCount();
			}

			public override int GetWarningCount()
			{
				return M_baseErrorList.GetWarningCount();
			}

			/// <summary>
			/// A node with a mapped ancestor is reported by its rewritten path; otherwise the node
			/// goes to the base list as it is.
			/// </summary>
			public override void ReportError(ErrorList.Severity severity, XmlNode atNode, Exception rootCause, string msg, object[] @params)
			{
				string atNodeXPath = FindXPathFor(atNode);
				if (atNodeXPath == null)
				{
					M_baseErrorList.ReportError(severity, atNode, rootCause, msg, @params);
				}
				else
				{
					RawReportError(severity, atNodeXPath, rootCause, msg, @params);
				}
			}
			public override void RawReportError(ErrorList.Severity severity, string atNodeXPath, Exception rootCause, string msg, object[] @params)
			{
				M_baseErrorList.RawReportError(severity, atNodeXPath, rootCause, msg, @params);
			}

			public override void ReportErrors(ErrorList errs)
			{
				M_baseErrorList.ReportErrors(errs);
			}

			public override IJCollection GetErrors()
			{
				return M_baseErrorList.GetErrors();
			}

			public override string ToString()
			{
				return (M_baseErrorList).ToString();
			}

			public override string ToString(bool includeStackTraces)
			{
				return M_baseErrorList.ToString(includeStackTraces);
			}

			public override string ToXML()
			{
				return M_baseErrorList.ToXML();
			}

			public override void ToXML(XMLCreator xc)
			{
				M_baseErrorList.ToXML(xc);
			}

			/// <summary>
			/// Walks up from atNode to the nearest mapped node. Example: a mapped node at "/c/x[1]"
			/// with value "/configuration", and an error at "/c/x[1]/y", gives "/configuration/y".
			/// Returns null when there is no map or no mapped ancestor.
			/// </summary>
			private string FindXPathFor(XmlNode atNode)
			{
				if (M_nodeMap == null)
				{
					return null;
				}

				XmlNode cur = atNode;
				while (cur != null)
				{
					string baseXPath = (string) M_nodeMap.Get(cur);
					if (baseXPath != null)
					{
						if (atNode == cur)
						{
							return baseXPath;
						}
						string atXPath = XMLUtils.GetXPathForNode(atNode);
						string basePath = XMLUtils.GetXPathForNode(cur);
						return Support.ToString(baseXPath) + Support.ToString(atXPath.Substring(basePath.Length));
					}
					cur = cur.ParentNode;
				}

				return null;
			}
		}

		/// <summary>
		/// Top-level list of one configuration. It keeps its own error and warning counts and
		/// forwards each report to the pushed PrefixErrorList, else to its base. In separate mode
		/// each named configuration's view gets its own NodeMapErrorList and the output methods
		/// gather all of them; otherwise they return the base's output.
		/// </summary>
		internal class ConfigsErrorList : ErrorList
		{
			internal NodeMapErrorList M_baseErrorList;
			internal PrefixErrorList M_curErrorList;
			internal int M_errCnt = 0;
			internal int M_warnCnt = 0;
			internal bool M_separateLists;
			internal JArrayList M_configLists = new JArrayList();

			internal IJMap M_nodeMap;

			internal ConfigsErrorList(bool separateLists)
			{
				this.M_separateLists = separateLists;
				M_baseErrorList = new NodeMapErrorList();
			}

			internal ConfigsErrorList(ConfigDocAndMap configDoc) : this((configDoc!=null)?configDoc.M_separateErrLists:false)
			{
				if (configDoc!=null)
				{
					SetNodeMap(configDoc.M_nodeInfoMap);
				}
			}

			/// <summary>
			/// Takes the mode and node map of errList but none of its errors.
			/// </summary>
			internal ConfigsErrorList(ConfigsErrorList errList) : this(errList.M_separateLists)
			{
				SetNodeMap(errList.M_nodeMap);
			}

			internal virtual void SetNodeMap(IJMap nodeMap)
			{
				M_baseErrorList.SetNodeMap(nodeMap);
				M_nodeMap = nodeMap;
			}

			/// <summary>
			/// In separate mode each view gets its own NodeMapErrorList over the same node map;
			/// otherwise all views write into the base. Every view is kept for GetErrors, ToString
			/// and ToXML.
			/// </summary>
			internal virtual PrefixErrorList CreatePrefixErrorList(string ns, XmlNode rootNode, string replacePrefix)
			{
				NodeMapErrorList base_;

				if (M_separateLists)
				{
					base_ = new NodeMapErrorList();
					base_.SetNodeMap(M_nodeMap);
				}
				else
				{
					base_ = M_baseErrorList;
				}
				PrefixErrorList retVal = new PrefixErrorList(ns, rootNode, replacePrefix, base_);
				M_configLists.Add(retVal);

				return (retVal);
			}

			/// <summary>
			/// Replaces the current target rather than stacking it; PopErrorList always returns to
			/// the base.
			/// </summary>
			internal virtual void PushErrorList(PrefixErrorList list)
			{
				M_curErrorList = list;
			}

			internal virtual void PopErrorList()
			{
				M_curErrorList = null;
			}

			/// <summary>
			/// In separate mode each view is cleared too, since each has its own base list.
			/// </summary>
			public override void ClearErrors()
			{
				M_errCnt = 0;
				M_warnCnt = 0;
				M_baseErrorList.ClearErrors();
				if (M_separateLists)
				{
					for (int i = 0; i < M_configLists.Size(); i++)
					{
						PrefixErrorList l = (PrefixErrorList) M_configLists.Get(i);
						l.ClearErrors();
					}
				}
			}

			public override int GetErrorCount()
			{
				return M_errCnt;
			}

			public override int GetWarningCount()
			{
				return M_warnCnt;
			}

			/// <summary>
			/// Every severity other than WARNING counts as an error.
			/// </summary>
			public override void ReportError(ErrorList.Severity severity, XmlNode atNode, Exception rootCause, string msg, object[] @params)
			{
				if (! (severity == ErrorList.WARNING))
				{
					M_errCnt++;
				}
				else
				{
					M_warnCnt++;
				}

				if (M_curErrorList != null)
				{
					M_curErrorList.ReportError(severity, atNode, rootCause, msg, @params);
				}
				else
				{
					M_baseErrorList.ReportError(severity, atNode, rootCause, msg, @params);
				}
			}

			public override void RawReportError(ErrorList.Severity severity, string atNodeXPath, Exception rootCause, string msg, object[] @params)
			{
				if (! (severity == ErrorList.WARNING))
				{
					M_errCnt++;
				}
				else
				{
					M_warnCnt++;
				}

				if (M_curErrorList != null)
				{
					M_curErrorList.RawReportError(severity, atNodeXPath, rootCause, msg, @params);
				}
				else
				{
					M_baseErrorList.RawReportError(severity, atNodeXPath, rootCause, msg, @params);
				}
			}

			/// <summary>
			/// Adds the other list's counts; a null list adds nothing but is still forwarded.
			/// </summary>
			public override void ReportErrors(ErrorList errs)
			{
				if (errs != null)
				{
					M_errCnt += errs.GetErrorCount();
					M_warnCnt += errs.GetWarningCount();
				}

				if (M_curErrorList != null)
				{
					M_curErrorList.ReportErrors(errs);
				}
				else
				{
					M_baseErrorList.ReportErrors(errs);
				}
			}

			/// <summary>
			/// In separate mode the base errors come first, then each configuration's in creation
			/// order.
			/// </summary>
			public override IJCollection GetErrors()
			{
				if (!M_separateLists)
				{
					return M_baseErrorList.GetErrors();
				}

				JArrayList theErrors = new JArrayList();
				theErrors.AddAll(M_baseErrorList.GetErrors());

				for (int i = 0; i < M_configLists.Size(); i++)
				{
					PrefixErrorList l = (PrefixErrorList) (M_configLists.Get(i));
					theErrors.AddAll(l.GetErrors());
				}

				return theErrors;
			}

			public override string ToString()
			{
				return ToString(true);
			}

			public override string ToString(bool includeStackTraces)
			{
				StringBuilder buf = new StringBuilder();

				if (!M_separateLists)
				{
					return M_baseErrorList.ToString(includeStackTraces);
				}

				buf.Append(M_baseErrorList.ToString(includeStackTraces));

				for (int i = 0; i < M_configLists.Size(); i++)
				{
					PrefixErrorList l = (PrefixErrorList) (M_configLists.Get(i));
					buf.Append("\n*** Errors for ");
					buf.Append(l.GetNS());
					buf.Append(" ***\n");
					buf.Append(l.ToString(includeStackTraces));
				}

				return buf.ToString();
			}

			/// <summary>
			/// In separate mode it writes one configurationErrors element with the totals; base
			/// entries go under forUnknownConfiguration, and each view that has entries goes under
			/// forConfiguration with its namespace.
			/// </summary>
			public override string ToXML()
			{
				StringBuilder buf = new StringBuilder();

				if (!M_separateLists)
				{
					return M_baseErrorList.ToXML();
				}

				buf.Append("<ap:configurationErrors errorCount=\"");
				buf.Append(M_errCnt);
				buf.Append("\" warningCount=\"");
				buf.Append(M_warnCnt);
				buf.Append("\" xmlns:ap=\"");
				buf.Append("http://namespace.brilerix.com/amf");
				buf.Append("\">\n");
				if (M_baseErrorList.GetErrorCount() != 0 || M_baseErrorList.GetWarningCount() != 0)
				{
					buf.Append("<ap:forUnknownConfiguration>\n");
					buf.Append(M_baseErrorList.ToXML());
					buf.Append("</ap:forUnknownConfiguration>\n");
				}

				for (int i = 0; i < M_configLists.Size(); i++)
				{
					PrefixErrorList l = (PrefixErrorList) (M_configLists.Get(i));
					if (l.GetErrorCount() != 0 || l.GetWarningCount() != 0)
					{
						buf.Append("<ap:forConfiguration targetNamespace=\"");
						buf.Append(l.GetNS());
						buf.Append("\">\n");
						buf.Append(l.ToXML());
						buf.Append("</ap:forConfiguration>\n");

					}
				}

				buf.Append("</ap:configurationErrors>\n");

				return buf.ToString();
			}

			public override void ToXML(XMLCreator xc)
			{
				xc.WriteRaw(ToXML());
			}
		}
	}
}
