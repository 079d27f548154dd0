/*
 * Wires an agent's modules and facilities into a messaging system, orders each processing phase's
 * subphases, and manages the agent's live configuration. Initialize must run once, before anything
 * else: it builds the modules, totally orders the declared subphases and installs a bare initial
 * configuration. ProcessFirstMessage then loads any persisted configuration. Every later
 * configuration change goes through ConfigureBackplane, which holds ConfigurationLock while it
 * builds, finishes, saves and installs a new AgentConfigStandard. The nested ConfigMsgAction and
 * PingAgentMsgAction answer the SOAP management messages by routing them to the current
 * configuration or to the backplane.
 */
using System;
using System.Text;
using System.Threading;
using System.Xml;
using BrileRix.DOM;
using BrileRix.Xmlaccess;
using BrileRix.Xmlaccess.Digester;
using BrileRix.Xmlaccess.Soap;
using BrileRix.Xmlaccess.Utils;
using BrileRix.Xmlaccess.Xml;
using BrileRix.AgentNS;
using BrileRix.Framework.IO;
using BrileRix.Framework.Lang;
using BrileRix.Framework.Text;
using BrileRix.Framework.Util;
using BrileRix.Logging;
using BrileRix.Modman;
using BrileRix.Modman.Model;
using BrileRix.Util;
using BrileRix.Util.Text;
using BrileRix.Framework.Net;

namespace BrileRix.AgentNS.BackplaneNS
{
	/// <summary>
	/// The standard backplane for an agent.  It handles 
	/// configuration and messaging between the container and
	/// action handlers.
	/// </summary>
	public class StandardBackplane :  ModmanBackplane, Backplane
	{

		/// <summary>
		/// Line separator used between the lines of the ping response, read from the line.separator
		/// property.
		/// </summary>
		private static readonly String NL = JSystem.GetProperty("line.separator");

		/// <summary>
		/// Used as the logger name and inside the argument-error texts thrown by AddSubphase and
		/// OrderSubphases.
		/// </summary>
		private static readonly String CLASS_NAME = ("com.brilerix.agent.backplane" + ".StandardBackplane");

		private static Logger  Logger = Logger.GetLogger(CLASS_NAME);

		//Web service resources
		private const string MGMT_WSDL = "com/brilerix/agent/backplane/resources/agent.wsdl";
		private const string MGMT_SERIALNUMBER = "buildNumber.txt";

		// NOTE: If you change these management URLs they HAVE to be updated in ASServerMgr as well.
		// The formats of the management URLs.
		public const string PROXY_MGMT  = "/management";
		/// <summary>
		/// Error and warning text catalogue; the string keys passed to ReportError and GetFormatted
		/// are looked up here.
		/// </summary>
		private static TextManager TxtMgr = Package.Errors;
		/// <summary>
		/// Path suffixes that SetManagementURL appends to, or strips from, a management URL, chosen
		/// by whether the agent type is PROXY.
		/// </summary>
		public const string IN_SERVER_URL = "/brilerix";
		public const string IN_SERVER_MGMT  = "/brilerix/management";
		public const string IN_SERVER_PROTECTED_MGMT  = "/brilerix/protected/management";

		/// <summary>
		/// Element name that the RemoveStartupMsg stylesheet filters out of the management WSDL
		/// shown to users.
		/// </summary>
		internal const String STARTUP_MSG = "startupMessage";

		/// <summary>
		/// Stage numbers passed to MessagingSystem.Initialize, in this order, as Initialize moves
		/// through module creation and initialization.
		/// </summary>
		internal const int MS_INIT_INITIAL = 1;
		internal const int MS_INIT_FACILITIES_CREATED = 2;
		internal const int MS_INIT_FACILITIES_INITIALIZED = 3;

		/// <summary>
		/// Filled by FindExtensions from the base class module list; each entry is either a Module
		/// or a Facility.
		/// </summary>
		private JArrayList Modules = new JArrayList();
		private JArrayList Facilities = new JArrayList();
		private StandardMessagingSystem MessagingSystem;
		private AgentType AgentType;
		private Container Container;
		private String BaseURL;
		private String ManagementURL;
		/// <summary>
		/// Starts at zero and is only changed by BumpConfigSerialNumber.
		/// </summary>
		private long ConfigSerialNumber = 0;
		private String ProtectedURLPrefix;
		private bool EnforceActionRules;

		/// <summary>
		/// The installed configuration. It is replaced only while holding CurrentConfigLock, and
		/// GetConfig reads it under that same lock.
		/// </summary>
		private AgentConfigStandard CurrentConfig = null;
		private Object CurrentConfigLock = new Object();
		/// <summary>
		/// True only when the container exposes a configuration loader. It turns on the
		/// serial-number checks for persisted and incoming configurations and the stamping of saved
		/// ones.
		/// </summary>
		private bool ReadWriteSerialNumber = false;
	
		/// <summary>
		/// True only while ProcessFirstMessage reads the persisted configuration; AboutToReadWSDL
		/// forwards to the container only while it is set.
		/// </summary>
		internal  bool ProcessingFirstMessage = false;
		/// <summary>
		/// process name to subprocess names
		/// </summary>
		internal JTreeMap PhaseToSubphaseNames = new JTreeMap();
		/// <summary>
		/// process name -> SubProcessOrderDesc where the before
		/// and after are subprocess names
		/// </summary>
		internal JHashMap PhaseToSubphaseOrders = new JHashMap();

		/// <summary>
		/// Identity XSLT stylesheet that copies every node and attribute except elements whose name
		/// attribute is startupMessage. GetManagementWSDL uses it to hide that operation from
		/// user-facing WSDL.
		/// </summary>
		internal const string RemoveStartupMsg =
			"<?xml version=\"1.0\"?>" +
			"<xsl:stylesheet version=\"1.0\"" +
					"       xmlns:xsl=\"http://www.w3.org/1999/XSL/Transform\">"
			+ "<xsl:template match=\"@*|node()\">"
			+ "\t<xsl:copy>"
			+ "\t    <xsl:apply-templates select=\"@*|node()\"/>"
			+ "\t</xsl:copy>"
			+ "</xsl:template>"
			+ "<xsl:template match=\"//*[@name='startupMessage']\"/>"
			+ "<xsl:output method = \"xml\"/>"
			+ "</xsl:stylesheet>";

		//This lock is used to protect the configuration valiable
		//CurrentConfig change. BC do not want ConfigMsgAction
		//spins on configurationLock for getConfiguration.

		internal Object ConfigurationLock = new Object();

		/// <summary>
		/// The test managementURL property is treated as a complete management URL (prefixOnly
		/// false). If it is unset, SetManagementURL clears both URLs, and any failure is ignored.
		/// ProtectedURLPrefix is still null at this point, so no protected prefix is stripped from
		/// this URL.
		/// </summary>
		public StandardBackplane(Container container, bool actionRules):base((ModmanContainer) container)
		{
			EnforceActionRules =  actionRules;
			MessagingSystem = new StandardMessagingSystem();
			Container =  container;
			AgentType =  container.GetAgentType();
			try
			{
				SetManagementURL(JSystem.GetProperty("com.brilerix.agent.test.managementURL"), false);
			}
			catch (System.Exception )
			{
			}
		}

		/// <summary>
		/// Action rules are enforced unless JBoolean.GetBoolean reports the ignoreAgentRules
		/// setting as true.
		/// </summary>
		public StandardBackplane(Container container):this(container,  !JBoolean.GetBoolean("com.brilerix.agent.backplane.ignoreAgentRules"))
		{
			
		}

		/// <summary>
		/// Updates the current config serial number to be the next one
		/// in line and returns it.
		/// </summary>
		/// <returns></returns>
		public virtual long BumpConfigSerialNumber() 
		{
			// Pre-increments and stores the value. For example, the first call moves the number
			// from 0 to 1 and returns 1.
			return ConfigSerialNumber = ConfigSerialNumber + 1;
		}


		/// <summary>
		/// Initializes the StandardBackplane without the extra protected URL information.
		/// </summary>
		public virtual void Initialize() 
		{
			// A null prefix makes SetManagementURL skip the protected-prefix stripping.
			Initialize(null);
		}

		/// <summary>
		/// Initializes the StandardBackplane.
		/// </summary>
		/// <param name="protectedURLPrefix">
		/// The prefix before "/brilerix/protected". Usually this is an empty
		/// string except for Websphere that substitues "\" for it.
		/// </param>
		public virtual void Initialize(String protectedURLPrefix) 
		{
			// Stored first so that any management URL set later in this method is trimmed by it.
			ProtectedURLPrefix =  protectedURLPrefix;
			// Errors from loading descriptions and creating modules are collected here and checked
			// only after the facilities-created stage.
			ErrorList errs = ErrorList.Create();
			LoadDescriptions(errs);
			MessagingSystem.Initialize(this, MS_INIT_INITIAL);
			// Clears subphases registered globally on ProcessingPhase, so that TotalOrderSubphases
			// starts from an empty set.
			ProcessingPhase.ClearSubphases();
			CreateModules(errs);
			// Must follow CreateModules so that the Modules and Facilities lists are filled before
			// stage 2 of the messaging system runs.
			FindExtensions();
			MessagingSystem.Initialize(this,  MS_INIT_FACILITIES_CREATED);
			if (errs.HasErrors()) 
			{
				throw new System.SystemException("Unable to initialize modules: " + errs.ToString());
			}
			// Module initialization runs before the subphase sort and stage 3.
			InitializeModules();
			// Turns the subphase declarations and ordering rules gathered in PhaseToSubphaseNames
			// and PhaseToSubphaseOrders into a fixed order for each phase. Any cycle, ambiguity or
			// unknown name stops initialization with an exception.
			TotalOrderSubphases(errs);
			if (errs.HasErrors()) 
			{
				throw new System.SystemException("Unable to order subphases: " + errs.ToString());
			}
			MessagingSystem.Initialize(this, MS_INIT_FACILITIES_INITIALIZED);
			InitializeModulesComplete();
			// Must run before ProcessFirstMessage or ConfigureBackplane, because both read
			// ReadWriteSerialNumber.
			SetReadWriteSerialNumber();
			DocumentInstance docinst;
			try 
			{
				// Any failure other than a thread abort is treated as having no stored
				// configuration document.
				docinst = Container.GetDocument("configuration");
			} 
			catch (ThreadAbortException e) 
			{
				Exception t = e;
				Exception se = e;
				if (t == se) 
				{
					throw;
				}
				throw se;
			} 
			catch (System.Exception ) 
			{
				docinst = null;
			}
			if (docinst != null) 
			{
				XmlElement elt = docinst.GetDOM().DocumentElement;
				// A url attribute on a stored configuration or compositeConfiguration root is
				// taken as the complete management URL. It replaces any URL set by the
				// constructor.
				if (Namespace.IsNodeNamed(elt, "http://namespace.brilerix.com/amf", "configuration") || Namespace.IsNodeNamed(elt, "http://namespace.brilerix.com/amf", "compositeConfiguration")) 
				{
					XmlAttribute attr = elt.GetAttributeNode("url");
					if (attr != null) 
					{
						SetManagementURL(attr.Value, false);
					}
				}
			}
			// A bare initial configuration is installed here so that CurrentConfig is never null
			// once Initialize returns; ProcessFirstMessage later replaces it with the persisted
			// one.
			AgentConfigStandard config = new AgentConfigStandard(this, (AgentConfig) null, (AgentConfigStandard.ConfigDocAndMap) null, true);
			CurrentConfig = config;
			MessagingSystem.FinishConfig(config);
			MessagingSystem.SetNewConfig(config);
		}


		/// <summary>
		/// Serial-number handling is on exactly when the container returns a non-null configuration
		/// loader; an exception from the container counts as no loader.
		/// </summary>
		private void  SetReadWriteSerialNumber()
		{
			JUrl pstore = null;
			try 
			{
				pstore = Container.GetConfigurationLoader();
			} 
			catch (System.Exception ) 
			{
			}
			if (pstore == null) 
			{
				ReadWriteSerialNumber = false;
			} 
			else 
			{
				ReadWriteSerialNumber = true;
			}
		}

		/// <summary>
		/// This is used to set the Management URL for the agent within the
		/// backplane.
		/// </summary>
        /// <param name="url">Url that is the agent is reachable from.</param>
		/// <param name="prefixOnly">True if the url is only the host/port info,
		/// false if the "url" is the complete "/brilerix/management" type URL.
		/// The Standard backplane passes true - the JBI backplane passes false.</param>
		private void SetManagementURL(String url, bool prefixOnly) 
		{
			// A null or empty url clears both URLs, and the method returns before the
			// protected-prefix step.
			if (url == null || url.Length == 0) 
			{
				ManagementURL = null;
				BaseURL = null;
				return;
			}
			if (prefixOnly) 
			{
				BaseURL = url;
				if (AgentType == AgentNS.AgentType.PROXY) 
				{
					ManagementURL = url + PROXY_MGMT;
				} 
				else 
				{
					ManagementURL = url + IN_SERVER_MGMT;
				}
			} 
			else 
			{
				ManagementURL = url;
				int laxurl = url.Length;
				int startsub;
				if (AgentType == AgentNS.AgentType.PROXY) 
				{
					startsub = laxurl - PROXY_MGMT.Length;
				} 
				else 
				{
					startsub = laxurl - IN_SERVER_MGMT.Length;
				}
				BaseURL = StringSupport.Substring(url, 0, startsub);
			}
			// When the base ends with the protected prefix, for example a container-supplied
			// segment, that trailing segment is cut so BaseURL names only the host part.
			if(ProtectedURLPrefix != null && BaseURL.EndsWith(ProtectedURLPrefix))
			{
				BaseURL = StringSupport.Substring(BaseURL, 0, BaseURL.Length - ProtectedURLPrefix.Length);
			}
			Logger.Log(Level.INFO, "managementUrl: " + ManagementURL +"\nbaseUrl: "+BaseURL +"\nprotectedURLPrefix: "+ProtectedURLPrefix+"\n");
		}


		/// <summary>
		/// This returns the Management Url
		/// </summary>
		/// <returns>Value of ManagementURL.</returns>
		public virtual String GetManagementURL() 
		{
			// Null until a URL is set, either by the constructor property, the stored
			// configuration's url attribute or the first message.
			return ManagementURL;
		}

		/// <summary>
		/// This returns the base Url
		/// </summary>
		/// <returns>Value of BaseURL.</returns>
		public virtual String GetBaseURL() 
		{

			return BaseURL;
		}

		/// <summary>
		/// Determines if the backplane is enforcing the action rules.
		/// </summary>
		/// <returns>True if action rules are being enforced, false otherwise.</returns>
		public virtual bool EnforcesActionRules() 
		{
			return EnforceActionRules;
		}

		/// <summary>
		/// This is called when the first message is sent. It determines if a
		/// URL needs to be set and tries to read any persistent configuration.
		/// </summary>
		/// <param name="containerURL">The URL the container sent. 
		/// This is used if no URL is set for the agent.</param>
		public virtual void FirstMessage(String containerURL) 
		{
			// FirstMessage and StartupAgent are two entry points that both lead to
			// ProcessFirstMessage.
			ProcessFirstMessage(containerURL);
		}

		public virtual void StartupAgent(String url) 
		{
			ProcessFirstMessage(url);
		}

		/// <summary>
		/// This is called when the first message is sent. It determines if a
		/// URL needs to be set and tries to read any persistent configuration.
		/// </summary>
		/// <param name="containerURL">The URL the container sent. 
		/// This is used if no URL is set for the agent.</param>
		public virtual void ProcessFirstMessage(String containerURL) 
		{
			// Runs under ConfigurationLock so that no management message can configure the
			// backplane while the persisted configuration is loaded.
			DocumentInstance docinst = null;
			AgentConfigStandard newconfig = null;
			System.Exception exc = null;
			lock(ConfigurationLock)
			{
				try 
				{
					// Raised for the duration of the load so that WSDL reads triggered during
					// configuration are reported to the container through AboutToReadWSDL.
					ProcessingFirstMessage = true;
					docinst = Container.GetDocument("configuration");
					// The container's URL is used only when no management URL has been set yet,
					// and it is treated as a host and port prefix.
					if (ManagementURL == null) 
					{
						SetManagementURL(containerURL, true);
					}
					if (docinst != null) 
					{
						XmlElement docElem = docinst.GetDOM().DocumentElement;
						// A persisted document whose serial number differs from the current one is
						// discarded, and the agent falls back to the default initial
						// configuration.
						if (ReadWriteSerialNumber)
						{
							bool sameSerialNumber = SerialNumberHelper.IsSerialNumberSame(docElem);
							if (!sameSerialNumber) 
							{
								docinst = null;
								Logger.Log(Level.SEVERE, "Unknown configuration elements present in persistent configuration,configure with empty configuration.\n");
							}
							Logger.Log(Level.FINEST, "isSerialNumberSame = {0}\n.", new JBoolean(sameSerialNumber));
						}
						if (docinst != null) 
						{
							// Treated as persistent, with the version ignored. A result with
							// errors that is not partial is returned without being installed.
							newconfig = ConfigureBackplane(docElem, true, true);
						}
					}
				} 
				catch (ThreadAbortException e) 
				{
					Exception t = e;
					Exception se = e;
					if (t == se) 
					{
						throw;
					}
					throw se;
				} 
				catch (System.Exception e) 
				{
					// Any failure while reading leaves docinst null, so it also leads to the
					// default initial configuration below.
					exc = e;
					docinst = null;
					Logger.Log(Level.SEVERE, "Exception \"{0}\" while getting persistent configuration.\n:{1}", exc, StackTrace.GetStackTrace(exc));
				}
				finally 
				{
					// Always tells the container that WSDL reading is over, with a null URL, and
					// clears the flag, even when the load failed.
					Container.AboutToReadWSDL(null);
					ProcessingFirstMessage = false;
				}
				// Reached when there is no stored document, on a serial-number mismatch, or after
				// an exception. The built-in initial configuration is applied and a warning is
				// recorded on it.
				if (docinst == null) 
				{
					XmlElement node = AgentConfigStandard.BuildInitialConfig();
					newconfig = ConfigureBackplane(node, true, true);
					newconfig.ReportError(AgentConfig_Constants.WARNING, null, null, TxtMgr, "config-default-initial", null);
					Logger.Log(Level.INFO, "Backplane configured with default initial configuration");
				} 
				else if (!(exc == null && newconfig != null && !newconfig.HasErrors())) 
				{
					// Reached when the persisted configuration was applied with errors. A partial
					// configuration has already been installed by ConfigureBackplane and is kept
					// as it is.
					if (newconfig != null && newconfig.HasErrors()) 
					{
						Logger.Log(Level.SEVERE, "The persistent configuration contains errors:{0}", newconfig.GetErrorList().ToString());
						if (newconfig.IsPartiallyConfigured()) 
						{
							Logger.Log(Level.INFO, "Backplane configured with partial configuration");
							return ;
						}
					}
					Logger.Log(Level.INFO, "Backplane configured with empty configuration.");
					// Wraps the failed configuration into an empty one. It is installed only if
					// the current configuration is not already fully configured, so a complete
					// configuration installed meanwhile is never overwritten.
					newconfig = new AgentConfigStandard(this, newconfig, exc, true);
					// Lock order is CurrentConfigLock, then the messaging system lock, the same
					// order ConfigureBackplane uses.
					lock (CurrentConfigLock)
					{
						if (!CurrentConfig.IsFullyConfigured()) 
						{
							MessagingSystem.FinishConfig(newconfig);
							CurrentConfig = newconfig;
							lock (MessagingSystem.GetLock())
							{
								MessagingSystem.SetNewConfig(newconfig);
							}
						}
					}
				}
				else 
				{
					Logger.Log(Level.INFO, "Backplane configured with persistent configuration");
				}
			}
		}


		/// <summary>
		/// Forwards only while ProcessFirstMessage is running; at any other time the call does
		/// nothing.
		/// </summary>
		internal virtual void AboutToReadWSDL(String wsdlURL) 
		{
			if (ProcessingFirstMessage) 
			{
				Container.AboutToReadWSDL(wsdlURL);
			}
		}

		/// <summary>
		/// Retries a partial configuration by reapplying its own ACF node. Locks on
		/// ConfigurationLock are reentrant, so the nested ConfigureBackplane call can take the lock
		/// again.
		/// </summary>
		internal virtual void TryToConfig(Context ctx) 
		{
			lock (ConfigurationLock)
			{
				Logger.Log(Level.FINE, "Backplane looking for partial configuration.");
				if (CurrentConfig.IsPartiallyConfigured()) 
				{
					Logger.Log(Level.FINE, "Backplane found partial configuration.");
					try 
					{
						// Failures are ignored here; the outcome shows only in whether
						// CurrentConfig became fully configured.
						ConfigureBackplane(CurrentConfig.GetACFNode(), true, true);
					} 
					catch (ThreadAbortException e) 
					{
						Exception t = e;
						Exception se = e;
						if (t == se) 
						{
							throw;
						}
						throw se;
					} 
					catch (System.Exception) 
					{
					}
					// The context is given whatever configuration is now current, which may still
					// be partial.
					if (ctx != null) 
					{
						ctx.SetConfig(CurrentConfig);
					}
					if (CurrentConfig.IsFullyConfigured()) 
					{
						Logger.Log(Level.INFO, "Backplane configured with persistent configuration.");
					} 
					else 
					{
						Logger.Log(Level.INFO, "Backplane still partially configured.");
					}
				}
			}
			// Outside the lock, the message in the context is answered by a ConfigMsgAction in
			// initial mode. In that mode dump and context requests are refused, and unknown
			// messages get a not-configured or configuration-errors fault.
			if (ctx != null) 
			{
				StandardBackplane.ConfigMsgAction configMsgAction = new StandardBackplane.ConfigMsgAction(this, true);
				configMsgAction.Notify(ctx);
			}
		}

		/// <summary>
		/// Reads all processing phase subphase declarations from a DOM structure.
		/// </summary>
		/// <param name="subphases">The subphases element.</param>
		/// <param name="errs">The error list to report errors on.</param>
		/// <param name="module">The module the subphases are declared in.</param>
		/// <seealso cref="AddSubphase(Phase,QName)"></seealso>
		/// <seealso cref="OrderSubphases(Phase,QName,QName)"></seealso>
		internal virtual void ReadSubphases(XmlElement subphases, ErrorList errs, ModuleDesc module) 
		{
			// Each child element names a phase by its local name; elements outside the amf
			// namespace are reported and skipped.
			XmlElement phaseElem = BrileRix.Xmlaccess.Xml.DOM.GetFirstChildElement(subphases);
			while (phaseElem != null) 
			{
				if ("http://namespace.brilerix.com/amf".Equals(NodeSupport.GetNamespaceURI(phaseElem))) 
				{
					ReadPhaseSubphases(phaseElem, errs, module);
				} 
				else 
				{
					errs.ReportError(ErrorList.ERROR, phaseElem, null, TxtMgr, "modules-subphase-unknown-element", new object[] {phaseElem.Name, module.GetName()});
				}
				// Moves to the next element sibling, so text and comment nodes between phase
				// elements are skipped.
				phaseElem = BrileRix.Xmlaccess.Xml.DOM.GetNextElement(phaseElem); //do get_next_element instead of next_sibling
			}
		}

		/// <summary>
		/// Reads all subphase declarations in a phase from a DOM structure.
		/// </summary>
		/// <param name="phaseNode">The phase element.</param>
		/// <param name="errs">The error list to report errors on.</param>
		/// <param name="module">The module the subphases are declared in.</param>
		/// <seealso cref="AddSubphase(Phase,QName)"></seealso>
		/// <seealso cref="OrderSubphases(Phase,QName,QName)"></seealso>
		private void ReadPhaseSubphases(XmlNode phaseNode, ErrorList errs, ModuleDesc module) 
		{
			// A local name that Phase.Get does not recognise is reported, and the whole phase
			// element is skipped.
			Phase phase = Phase.Get(phaseNode.LocalName);
			if (phase == null) 
			{
				errs.ReportError(ErrorList.ERROR, phaseNode, null, TxtMgr, "modules-subphase-unknown-phase", new object[] {phaseNode.Name, module.GetName()});
			} 
			else 
			{
				// Consecutive subphases in one phase element are ordered by document position. For
				// example, subphases A, B and C give the rules A before B and B before C.
				QName lastSubphase = null;
				for (XmlNode node = phaseNode.FirstChild; node != null; node = node.NextSibling) 
				{
					if (Namespace.IsNodeNamed(node , "http://namespace.brilerix.com/amf" , "subphase")) 
					{
						XmlElement elem = (XmlElement) node;
						// A subphase without a name is reported and skipped, and does not become
						// lastSubphase.
						String name = XMLUtil.GetAttr(elem, null, "name");
						if (name == null) 
						{
							errs.ReportError(ErrorList.ERROR, node, null, TxtMgr, "modules-subphase-missing-reqattr", new object[] {"name", node.Name, module.GetName()});
							continue;
                        }
                        QName thisSubphase = null;
						try 
						{
							// The name is resolved as a qualified name against the element's
							// namespace declarations. AddSubphase rejects a second declaration of
							// the same name in the phase with an ArgumentException.
							thisSubphase = new QName(name, elem);
							AddSubphase(phase, thisSubphase);
						} 
						catch (System.ArgumentException ) 
						{
							// A duplicate is reported and skipped, so it adds no ordering rules
							// and does not become lastSubphase.
							errs.ReportError(ErrorList.ERROR, null, null, TxtMgr, "modules-subphase-duplicate-subphase", new object[] {phase, thisSubphase, module.GetName()});
							continue;
						}
						catch (QName.UnknownNamespaceException e) 
						{
							errs.ReportError(ErrorList.ERROR, node, null, TxtMgr, "modules-subphase-unknown-namespace", new object[] {e.GetPrefix(), name, node.LocalName, module.GetName()});
							continue;
						}
						if (lastSubphase != null) 
						{
							OrderSubphases(phase, lastSubphase, thisSubphase);
						}
						lastSubphase = thisSubphase;
						// Child after and before elements add explicit rules. after X puts X
						// before this subphase, and before X puts this subphase before X. The
						// names are not checked here; unknown ones are reported by
						// TotalOrderSubphases.
						for (XmlNode orderNode = node.FirstChild; orderNode != null; orderNode = orderNode.NextSibling) 
						{
							bool isAfter = false;
							if (Namespace.IsNodeNamed(orderNode, "http://namespace.brilerix.com/amf", "after")) 
							{
								isAfter = true;
							} 
							else if (Namespace.IsNodeNamed(orderNode, "http://namespace.brilerix.com/amf", "before")) 
							{
								isAfter = false;
							} 
							else 
							{
								// Non-element children such as whitespace are skipped silently;
								// unexpected elements are reported.
								if (NodeSupport.GetNodeType(orderNode) == NodeSupport.ELEMENT_NODE) 
								{
									errs.ReportError(ErrorList.ERROR, orderNode, null, TxtMgr, "modules-subphase-unknown-ordering", new object[] {orderNode.Name, thisSubphase, module.GetName()});
								}
								continue;
							}
							name = XMLUtil.GetAttr((XmlElement) orderNode, null, "name");
							if (name == null) 
							{
								errs.ReportError(ErrorList.ERROR, node , null, TxtMgr, "modules-subphase-missing-reqattr", new object[] {"name", orderNode.Name, module.GetName()});
							} 
							else 
							{
								try 
								{
									QName otherSubphase = new QName(name, orderNode);
									if (isAfter) 
									{
										OrderSubphases(phase, otherSubphase, thisSubphase);
									} 
									else 
									{
										OrderSubphases(phase, thisSubphase, otherSubphase);
									}
								} 
								catch (QName.UnknownNamespaceException e) 
								{
									errs.ReportError(ErrorList.ERROR, orderNode, null, TxtMgr, "modules-subphase-unknown-namespace", new object[] {e.GetPrefix(), name, orderNode.LocalName, module.GetName()});
								}
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Adds a subphase to a process.
		/// </summary>
		/// <param name="phase">the phase to which the subphase is to be added</param>
		/// <param name="name">the subphase name to add.</param>
		public virtual void  AddSubphase(Phase phase, QName name)
		{
			// Each phase has a sorted set of subphase names. A name already in the set makes the
			// method throw ArgumentException, which ReadPhaseSubphases reports as a duplicate.
			if (phase == null)
			{
				throw new System.ArgumentException("Null value given for \"phase\" parameter of " + CLASS_NAME + ".addSubphase.");
			}
			JTreeSet forProcessNames = (JTreeSet) PhaseToSubphaseNames.Get(phase);
			if (forProcessNames == null)
			{
				forProcessNames = new JTreeSet();
				PhaseToSubphaseNames.Put(phase, forProcessNames);
			}
			else if (forProcessNames.Contains(name))
			{
				throw new System.ArgumentException("Duplicate subphase " + name + " given to " + CLASS_NAME + ".addSubphase.");
			}
			forProcessNames.Add(name);
		}

		/// <summary>
		/// Registers that a before subphase must be executed before an after subphase
		/// within a process
		/// </summary>
		/// <param name="phase">the phase in which the subphases reside</param>
		/// <param name="before">the subphase that must be executed first</param>
		/// <param name="after">the subphase that must be executed after before</param>
		public virtual void  OrderSubphases(Phase phase, QName before, QName after)
		{
			// Rules are added without any checks, so duplicates and unknown names are accepted
			// here. Whether the names exist is checked only in TotalOrderSubphases.
			if (phase == null)
			{
				throw new System.ArgumentException("Null value given for \"phase\" parameter of " + CLASS_NAME + ".orderSubphases.");
			}
			JArrayList forProcessNames = (JArrayList) PhaseToSubphaseOrders.Get(phase);
			if (forProcessNames == null)
			{
				forProcessNames = new JArrayList();
				PhaseToSubphaseOrders.Put(phase, forProcessNames);
			}
			forProcessNames.Add(new SubphaseOrderDesc(this, before, after));
		}

		/// <summary>
		/// Totally orders all subphases in all processes.  This is only called
		/// once during initialization.
		/// </summary>
		/// <param name="errs"></param>
		internal virtual void  TotalOrderSubphases(ErrorList errs)
		{
			// Visits only phases that have declared subphases, in the sorted order of the tree
			// map. A phase that has ordering rules but no declared names is never sorted.
			IJIterator iter = PhaseToSubphaseNames.EntrySet().Iterator();
			while (iter.HasNext())
			{
				IJMap_Entry entry = (IJMap_Entry) iter.Next();
				Phase curphase = (Phase) entry.GetKey();
				JTreeSet thissubphases = (JTreeSet) entry.GetValue();
				// A new graph and a new local error list for each phase. localErrors reach errs
				// only in the PartialOrderException branch.
				DirectedGraph graph = new DirectedGraph();
				ErrorList localErrors = ErrorList.Create();
				try
				{
					//make a directed graph that is our subphases
					for (IJIterator sptIter = thissubphases.Iterator(); sptIter.HasNext(); )
					{
						QName name = (QName) sptIter.Next();
						Subphase subphase = new Subphase(curphase , name);
						graph.AddNode(name, subphase);
					}
					//make all requirements graph edges
					JArrayList subphaseOrders = (JArrayList) PhaseToSubphaseOrders.Get(curphase);
					if (subphaseOrders != null)
					{
						for (int spoInd = 0; spoInd < subphaseOrders.Size(); spoInd++)
						{
							SubphaseOrderDesc spod = (SubphaseOrderDesc) subphaseOrders.Get(spoInd);
							// A rule naming a subphase not declared in this phase is recorded and
							// adds no edge.
							if (!graph.HasNode(spod.Before))
							{
								localErrors.ReportError(ErrorList.ERROR, null, null, TxtMgr, "modules-subphase-unknown", new object[] {curphase, spod.Before, spod.After});
							}
							else if (!graph.HasNode(spod.After))
							{
								localErrors.ReportError(ErrorList.ERROR, null, null, TxtMgr, "modules-subphase-unknown", new object[] {curphase, spod.Before, spod.After});
							}
							else
								graph.AddEdge(spod.Before, spod.After);
						}
					}
					//Get totally ordered list
					IJList totalOrder = graph.GetTotalOrder();
					//Set the order in each subphase and add the subphase to ProcessingPhase
					int order = 0;
					// Positions are numbered from 0 in graph order. For example, with A before B
					// and B before C, A gets 0, B gets 1 and C gets 2, and each is registered on
					// ProcessingPhase in that order.
					IJIterator totalOrderIter = totalOrder.Iterator();
					while (totalOrderIter.HasNext())
					{
						Subphase subphase = (Subphase) totalOrderIter.Next();
						subphase.SetOrder(order++);
						ProcessingPhase.AddSubphase(curphase, subphase);
					}
				}
				catch (DirectedGraph.UnknownKeyException e)
				{
					// Each failure is reported and the method returns at once, so phases later in
					// the map are left unordered. Initialize then throws because errs has errors.
					errs.ReportError(ErrorList.ERROR, null, null, TxtMgr, "modules-subphase-unknown", new object[] {curphase , e.GetKey() , ""});
					return;
				}
				catch (DirectedGraph.DuplicateKeyException e)
				{
					errs.ReportError(ErrorList.ERROR, null, null, TxtMgr, "modules-subphase-duplicate-nomodule", new object[] {curphase , e.GetKey()});
					return;
				}
				catch (DirectedGraph.PartialOrderException e)
				{
					// The graph reports every pair of subphases left unordered. Each pair is
					// sorted so the message is the same whichever key came first; for example,
					// pair (b, a) is reported as a, b.
					errs.ReportErrors(localErrors);
					while(e != null)
					{
						JArrayList keys = new JArrayList();
						keys.Add(e.GetFirstKey());
						keys.Add(e.GetSecondKey());
						JCollections.Sort(keys);
						errs.ReportError(ErrorList.ERROR, null, null, TxtMgr, "modules-subphase-partial-order", new object[] {curphase , keys.Get(0) , keys.Get(1)});
						e = e.GetNext();
					}
					return;
				}
				catch (DirectedGraph.LoopException e)
				{
					// The keys in the cycle are quoted and joined with spaces, for example "x" "y"
					// , for the loop error message.
					StringBuilder sb = new StringBuilder();
					for (IJIterator i = e.GetLoopKeys().Iterator(); i.HasNext(); )
					{
						Object s = i.Next();
						sb.Append("\"");
						sb.Append(s);
						sb.Append("\" ");
					}
					errs.ReportError(ErrorList.ERROR, null , null, TxtMgr, "modules-subphase-loop", new object[] {curphase , sb});
					return;
				}
			}
		}
		
		/// <summary>
		/// Builds a backplane with the default action-rule setting and fully initializes it; the
		/// result is ready for ProcessFirstMessage.
		/// </summary>
		public static StandardBackplane Create(Container container, String protectedURLprefix) 
		{
			StandardBackplane backplane = new StandardBackplane(container);
			backplane.Initialize(protectedURLprefix);
			return backplane;
		}

		public virtual void  Destroy()
		{
			DestroyModules();
		}

		public virtual AgentType GetAgentType()
		{
			return AgentType;
		}

		public virtual StandardMessagingSystem GetStandardMessagingSystem()
		{
			return MessagingSystem;
		}

		public virtual Container GetContainer()
		{
			return Container;
		}
		
		/// <summary>
		/// Applies a configuration that is not persistent and ignores its version. Any errors, even
		/// when the configuration is partial, cause an exception whose text holds the error list
		/// and a dump of how far configuration got.
		/// </summary>
		public virtual void Configure(XmlNode configDoc)
		{
			AgentConfigStandard conf = ConfigureBackplane(configDoc , false , true);
			if (conf.HasErrors())
			{
				StringBuilder msg = new StringBuilder();
				StringBufferSupport.Append(msg, "Errors creating configuration:\n");
				StringBufferSupport.Append(msg, ((System.Object) conf.GetErrorList()).ToString());
				StringBufferSupport.Append(msg, "\nSystem got this far:\n");
				conf.DumpToStr(msg);
				throw new System.SystemException(msg.ToString());
			}
		}

		/// <summary>
		/// Wraps the node with a null map and passes it to the overload below.
		/// </summary>
		internal virtual AgentConfigStandard ConfigureBackplane(XmlNode configDoc, bool isPersistent, bool ignoreVersion)
		{
			return ConfigureBackplane(new AgentConfigStandard.ConfigDocAndMap(configDoc, null), isPersistent, ignoreVersion);
		}

		internal virtual AgentConfigStandard ConfigureBackplane(AgentConfigStandard.ConfigDocAndMap configDoc, bool isPersistent, bool ignoreVersion)
		{
			AgentConfigStandard newConfig;
			XmlElement node;
			// The whole build, save and install sequence holds ConfigurationLock, so only one
			// configuration change runs at a time.
			lock (ConfigurationLock)
			{
				Logger.Log(Level.FINE, "Starting configuration");
				// The new configuration is built against the current one, which is still in force
				// until it is replaced near the end.
				newConfig = new AgentConfigStandard(this, CurrentConfig, configDoc, false);
				try
				{
					// When StartConfiguration returns false, extension configurations and
					// DoConfiguration are skipped, but the status, error and finish steps still
					// run.
					if (newConfig.StartConfiguration(configDoc, this, ignoreVersion))
					{
						AddExtensionConfigurations(newConfig);
						newConfig.DoConfiguration(MessagingSystem);
					}
					newConfig.SetConfigStatus(isPersistent);
					if (newConfig.HasErrors())
					{
						// A configuration with errors that is not partial is returned without
						// being finished, saved or installed, so the previous configuration stays
						// current. A partial one goes on to be finished and installed.
						if (!newConfig.IsPartiallyConfigured())//if it's saved as partially configured - it will be sort of get exercised routinely
						{
							Logger.Log(Level.FINE, "Errors found in configuration");
							Logger.Log(Level.FINE, ((System.Object) newConfig.GetErrorList()).ToString());
							newConfig.NotifyExtensions(false);
							return newConfig;
						}
					}
					// The messaging system finishes the configuration first, then the
					// configuration finishes itself; this order is kept in every install path.
					MessagingSystem.FinishConfig(newConfig);
						
					newConfig.FinishConfig();
					if (!newConfig.IsPartiallyConfigured())
					{
						Logger.Log(Level.FINE, "Configuration finished establishing new configuration");
					}
					else
					{
						Logger.Log(Level.FINE, "Configuration finished establishing partial configuration");
					}
				}
				catch (System.Exception e)
				{
					newConfig.ReportError(AgentConfig_Constants.ERROR, null, e, TxtMgr, "configuration-exception", new object[] {ObjectUtil.ExcToString(e)});
					Logger.Log(Level.SEVERE, "Unexpected exception \"{0}\" during configuration:\n{1}", e, StackTrace.GetStackTrace(e));
					return newConfig;
				}

				//Wait to write config until after configuration is complete and has been finished
				if (!newConfig.IsInitialConfig())//During initialization the backplane just builds the initial config. Don't save it as that.
				{
					try
					{
						// Saving is skipped for the initial configuration. If serial-number
						// handling is on, the ACF node is stamped before it is written through the
						// container.
						node = newConfig.GetACFNode();
						if (ReadWriteSerialNumber)
						{
							SerialNumberHelper.SetSerialNumber(node);
							Logger.Log(Level.FINEST, "(2) SerialNumber is set.\n.");
						}
						newConfig.WriteToStorage(Container);
					}
					catch (ThreadAbortException e)
					{
						Exception t = e;
						Exception se = e;
						if (t == se)
						{
							throw;
						}
						throw se;
					}
					catch (System.Exception e)
					{
						// A save failure is recorded on the configuration and extensions are told
						// it failed. The configuration is returned without being installed.
						newConfig.ReportError(AgentConfig_Constants.ERROR, null, e, "Can''t save the configuration.", null);
						newConfig.NotifyExtensions(false);
						Logger.Log(Level.SEVERE, "Unexpected exception \"{0}\" saving configuration:\n{1}", e, StackTrace.GetStackTrace(e));
						return newConfig;
					}
				}
			
				try
				{
					// Installing takes CurrentConfigLock, then the messaging system lock, so
					// GetConfig readers and the messaging system see the switch together.
					// Extensions are told of success while both locks are held.
					lock (CurrentConfigLock)
					{
						CurrentConfig = newConfig;
						lock (MessagingSystem.GetLock())
						{
							MessagingSystem.SetNewConfig(newConfig);
							newConfig.NotifyExtensions(true);
						}
					}
					Logger.Log(Level.FINE, "Established new configuration");
					// Runs after both inner locks are released but still under ConfigurationLock.
					newConfig.ConfigurationActive();
				}
				catch (ThreadAbortException e)
				{
					Exception t = e;
					Exception se = e;
					if (t == se)
					{
						throw;
					}
					throw se;
				}
				catch (System.Exception t)
				{
					// An install-time failure is recorded, and the failed configuration is
					// replaced by an empty one built from it. That empty configuration is then
					// finished and installed in place of the failed one.
					Exception exc = t;

					newConfig.ReportError(AgentConfig_Constants.ERROR, null, exc, TxtMgr, "config-complete-exception", new System.Object[]{exc.ToString()});
					Logger.Log(Level.SEVERE, "Unexpected exception \"{0}\" during configuration complete processing:\n{1}", exc, StackTrace.GetStackTrace(exc));

					//Create an EmptyConfig out of a failed config
					newConfig.SetConfigStatus(isPersistent);
					newConfig = new AgentConfigStandard(this, newConfig, exc, isPersistent);
					lock(CurrentConfigLock)
					{
						CurrentConfig = newConfig;
						MessagingSystem.FinishConfig(newConfig);
						lock(MessagingSystem.GetLock())
						{
							MessagingSystem.SetNewConfig(newConfig);
						}
					}
				}
			}
			// The full configuration dump is written only when FINEST logging is enabled.
			if (Logger.IsLoggable(Level.FINEST))
			{
				newConfig.DumpToLog(Logger);
			}
			return newConfig;
		}
	
		/// <summary>
		/// May return the bare initial, a partial, an empty or a full configuration; callers check
		/// its status.
		/// </summary>
		public virtual AgentConfig GetConfig()
		{
			lock (CurrentConfigLock)
			{
				return CurrentConfig;
			}
		}
	
		/// <summary>
		/// Exposes the same lock that ConfigureBackplane holds, so callers can block configuration
		/// changes.
		/// </summary>
		public virtual Object GetConfigurationLock()
		{
			return ConfigurationLock;
		}
	
	
		/// <summary>
		/// Checks Module before Facility, so a module that is both goes to Modules only; a module
		/// that is neither is left in no list.
		/// </summary>
		private void  FindExtensions()
		{
			for (IJIterator iter = M_modules.Iterator() ; iter.HasNext() ; )
			{
				ModmanModule module = (ModmanModule) iter.Next();
				if (module is Module == true)
					Modules.Add(module);
				else if (module is Facility == true)
					Facilities.Add(module);
			}
		}
	
		public virtual IJCollection GetFacilities()
		{
			return Facilities;
		}
	
		/// <summary>
		/// Returns the first facility whose name equals the argument exactly, or null if none does.
		/// </summary>
		public virtual Facility GetFacility(String name)
		{
			int size = Facilities.Size();
			for (int i = 0; i < size; i++)
			{
				Facility f = (Facility) Facilities.Get(i);
				if (f.GetName().Equals(name))
					return f;
			}
		
			return null;
		}
	
		public virtual IJCollection GetModules()
		{
			return Modules;
		}
	
		/// <summary>
		/// Returns the first module whose name equals the argument exactly, or null if none does.
		/// </summary>
		public virtual Module GetModule(String name)
		{
			int size = Modules.Size();
			for (int i = 0; i < size; i++)
			{
				Module m = (Module) Modules.Get(i);
				if (m.GetName().Equals(name))
					return m;
			}
		
			return null;
		}

		public virtual MessagingSystem GetMessagingSystem()
		{
			return MessagingSystem;
		}

		public virtual void AddFacilities(Facility [] facs)
		{
			// Relies on array covariance to pass the facilities as a ModmanModule array to the
			// base class.
			AddTestModules((ModmanModule[]) facs);
		}

		/// <summary>
		/// Modules are added before facilities; an extension whose configurator is null is skipped.
		/// </summary>
		private void AddExtensionConfigurations(AgentConfigStandard conf)
		{
			//Add module configurations
			for (IJIterator i = Modules.Iterator() ; i.HasNext();)
			{
				Module mod = (Module) i.Next();
				ExtensionConfig mconf = mod.GetConfigurator();
				if (mconf != null)
				{
					conf.AddModuleConfig(mconf);
				}
			}
			//Add facility configurations
			for (IJIterator i = Facilities.Iterator() ; i.HasNext();)
			{
				Facility mod = (Facility) i.Next();
				ExtensionConfig mconf = mod.GetConfigurator();
				if (mconf != null)
				{
					conf.AddFacilityConfig(mconf);
				}
			}
		}

		public virtual String GetManagementWSDL(String soapAddress)
		{
			return GetManagementWSDL(soapAddress,  true);
		}

		public virtual String GetManagementWSDL(String soapAddress, bool forUser)
		{
			// The WSDL template is loaded as a resource relative to this type; a missing resource
			// is an error.
			JInputStream inWsdlResource = Resources.GetResourceAsStream(MGMT_WSDL, GetType());
			if (inWsdlResource == null)
			{
				throw new System.SystemException("Cannot find resource " + MGMT_WSDL);
			}
			StringBuilder wsdl = new StringBuilder();
			JInputStreamReader wsdlReader = new JInputStreamReader(inWsdlResource);
			// Reads the template in 2048-character chunks until the reader returns -1.
			int BUFSIZE = 2048;
			char [] cBuffer = new char [BUFSIZE];
			int charsRead;
			try 
			{
				while ((charsRead = wsdlReader.Read(cBuffer, 0, BUFSIZE)) != -1)
				{
					StringBufferSupport.Append(wsdl, cBuffer, 0, charsRead);
				}

				String strTemplateWSDL = wsdl.ToString();
				// JMessageFormat substitutes soapAddress for placeholder {0} in the template.
				String str = JMessageFormat.Format(strTemplateWSDL, new System.Object[]{soapAddress});
				// For users, the filled template is parsed and run through RemoveStartupMsg, so
				// the startup operation is hidden; internal callers get the unfiltered text.
				if (forUser)
				{
					DocumentInstance docinst = DocumentInstanceFactory.Create(str, false);

					//Remove the startup message for the users
					DocumentInstance sheet = DocumentInstanceFactory.Create(RemoveStartupMsg, false);
					XSLTTransformer transformer = XSLTFactory.NewTransformer(sheet.GetDOM());
					byte [] bytes = docinst.TransformToBytes(transformer);
					return StringSupport.CreateString(bytes);
				}
				else
					return str;
			}
			catch (System.Exception e) 
			{
				System.Exception t = e;
                // Every failure, including the missing-resource error, is rethrown as a new
                // SystemException that names the resource and the cause.
                System.Exception se = new System.SystemException("Error reading resource " + MGMT_WSDL + " - " + e);
				if (t == se)
				{
					throw;
				}
				throw se;
			}
		}

		public virtual String GetWebServiceWSDL(String listenerName, String relativeURL, String qryParam, String soapAddress)
		{
			AgentConfigStandard config = (AgentConfigStandard) GetConfig();
            // Web services are grouped by a key made from the listener name and the relative URL.
            String dispatchKey = OperationTable.MakeDispatchKey(listenerName, relativeURL);
            OperationTable.WebServiceCollection wscol = config.GetWebServicesByURL(dispatchKey);
			UserWebService wm = null;
			bool ambiguousWSDLr = false;
			bool invalidWSDLr = false;
			String nodescService = null;
			// A partial configuration is retried first, then the current configuration and the web
			// service lookup are fetched again.
			if (config.IsPartiallyConfigured())
			{
				TryToConfig(null);
				config = (AgentConfigStandard) GetConfig();
				wscol = config.GetWebServicesByURL(dispatchKey);
			}

			// check for a successful endpoint match
			if (wscol != null)
			{
				// When several services share the URL, the query parameter must name one of them.
				// With no parameter the request is ambiguous; a name that matches none is invalid.
				if (wscol.Size() > 1)
				{
					// if the queryParam is not present, then we can not proceed
					if ((qryParam == null) || (qryParam.Length == 0))
					{
						ambiguousWSDLr = true;
					}
					else
					{
						wm = wscol.Get(qryParam);

						// the query parameter name is invalid
						if (wm == null)
						{
							invalidWSDLr = true;
						}
					}
				}
				else
				{
					// With a single service, a given query parameter must equal that service's
					// name, or the request is invalid. With no parameter, the service is used as
					// it is.
					wm = wscol.GetFirst();
					// we found one web service so check to make sure same as queryParam
					if ((qryParam != null) && (qryParam.Length != 0))
					{
						if (!qryParam.Equals(wm.GetName()))
						{
							wm = null;
							invalidWSDLr = true;
						}
					}
				}
			}

			// If success, get the WSDL; otherwise, generate a proper error message for the user
			if ((wm != null) && (wm.IsManagementPassive()))
			{
				// A management-passive service has no WSDL served. Its local name is kept for the
				// error text, and no WSDL is generated.
				nodescService = wm.GetQName().GetLocalname();
				wm = null;
			}
			if (wm == null)
			{
				SOAPCreator soapCreator = new SOAPCreator();
				soapCreator.SoapHeader();
				String errmsg;

				// Errors are checked in this order: not configured, ambiguous, invalid parameter,
				// passive service, then unknown URL. The first that applies becomes a
				// Server.InvalidState SOAP fault.
				if (!config.IsFullyConfigured())
				{
					errmsg = TxtMgr.GetFormatted("agent-not-configured-ws-wsdl", relativeURL);
				}
				else if (ambiguousWSDLr)
				{
					errmsg = TxtMgr.GetFormatted("ambiguous-web-service", new Object [] {relativeURL, wscol.GetNames()});
				}
				else if (invalidWSDLr)
				{
					if (wscol.Size() > 1)
					{
						errmsg = TxtMgr.GetFormatted("multiple-wsdl-name-param", new Object [] {relativeURL, qryParam, wscol.GetNames()});
					}
					else
					{
						errmsg = TxtMgr.GetFormatted("bad-wsdl-name-param", new Object [] {relativeURL, qryParam, wscol.GetNames()});
					}
				}
				else if (nodescService != null)
				{
					errmsg = TxtMgr.GetFormatted("no-wsdl-for-log-reading-svc", new Object [] {relativeURL, nodescService});
				}
				else
				{
					errmsg = TxtMgr.GetFormatted("unknown-web-service", relativeURL);
				}
				soapCreator.BeginSoapFaultDetail("Server.InvalidState", errmsg, null);
				soapCreator.SoapTrailer();
				return soapCreator.ToString();
			}
			else
			{
				return wm.GenerateWSDLAtAddr(this, soapAddress);
			}
		}

		/// <summary>
		/// Builds one WSDL definitions document that imports the WSDL of each managed, non-core web
		/// service. An agent that is not fully configured gets a definitions element holding only a
		/// documentation note.
		/// </summary>
		public virtual String GetWebServicesWSDL(String soapAddress)
		{
			AgentConfigStandard config = (AgentConfigStandard)GetConfig();
			StringBuilder wsdlBuf = new StringBuilder();
			JArrayList wsdls = new JArrayList();
			int numberoflocal = 0;//make sure there are namespaces

			StringBufferSupport.Append(wsdlBuf, "<?xml version=\"1.0\" encoding=\"utf-8\" ?>\n");
			if (!config.IsFullyConfigured())
			{
				StringBufferSupport.Append(wsdlBuf, "<definitions xmlns=\"");
				StringBufferSupport.Append(wsdlBuf, "http://schemas.xmlsoap.org/wsdl/");
				StringBufferSupport.Append(wsdlBuf, "\">\n");
				StringBufferSupport.Append(wsdlBuf, "<documentation>\n");
                StringBufferSupport.Append(wsdlBuf, TxtMgr.GetFormatted("agent-not-configured-wsdl"));
				StringBufferSupport.Append(wsdlBuf, "</documentation>\n");
				StringBufferSupport.Append(wsdlBuf, "</definitions>");
				return wsdlBuf.ToString();
			}

			StringBufferSupport.Append(wsdlBuf, "<definitions xmlns=\"");
			StringBufferSupport.Append(wsdlBuf, "http://schemas.xmlsoap.org/wsdl/");
			StringBufferSupport.Append(wsdlBuf, "\"");
			StringBufferSupport.Append(wsdlBuf, "\n    xmlns:soap=\"");
			StringBufferSupport.Append(wsdlBuf, "http://schemas.xmlsoap.org/wsdl/soap/");
			StringBufferSupport.Append(wsdlBuf, "\"");
			// Each qualifying service gets a prefix WS0, WS1 and so on, in iterator order. A
			// service with no target namespace gets a placeholder such as WS1Namespace.
			for (IJIterator wsIter = config.GetWSIterator(); wsIter.HasNext();)
			{
				UserWebService ws = (UserWebService)wsIter.Next();
				if (ws != null && !ws.IsCore() && ws.HasManagedEndpoint())
				{
					wsdls.Add(ws);
					String targetNamespace = ws.GetTargetNamespace();
					if (targetNamespace == null || targetNamespace.Equals(""))
					{
						targetNamespace = "WS"+ numberoflocal + "Namespace";
					}
					StringBufferSupport.Append(wsdlBuf, "\n    xmlns:WS");
					StringBufferSupport.Append(wsdlBuf, numberoflocal);
					StringBufferSupport.Append(wsdlBuf, "=\"");
					StringBufferSupport.Append(wsdlBuf, targetNamespace);
					StringBufferSupport.Append(wsdlBuf, "\"");
					numberoflocal++;
				}
			}

			StringBufferSupport.Append(wsdlBuf, "\n    targetNamespace=\"");
			StringBufferSupport.Append(wsdlBuf, soapAddress);
			StringBufferSupport.Append(wsdlBuf, "\">\n");

			// wsdls holds exactly the counted services in the same order, so index i gives the
			// same WSn placeholder as the declarations above. For example, services with urn:a and
			// with no namespace give WS0 bound to urn:a and WS1 bound to WS1Namespace.
			for (int i = 0; i < wsdls.Size(); i++)
			{
				UserWebService ws = (UserWebService)wsdls.Get(i);
				String targetNamespace = ws.GetTargetNamespace();
				if (targetNamespace == null || targetNamespace.Equals(""))
				{
					targetNamespace = "WS"+ i + "Namespace";
				}

				StringBufferSupport.Append(wsdlBuf, "    <import namespace=\"");
				StringBufferSupport.Append(wsdlBuf, targetNamespace);
				StringBufferSupport.Append(wsdlBuf, "\" location=\"");
				String wsdl = ws.GetManagedWSDL(config, soapAddress);
				// The value is XML-escaped for use inside a double-quoted attribute.
				StringUtil.XmlEscape(wsdlBuf, '\"' , wsdl);
				StringBufferSupport.Append(wsdlBuf, "\"/>\n");
			}
			StringBufferSupport.Append(wsdlBuf, "</definitions>");
			String webservicesWSDL = wsdlBuf.ToString();
			Logger.Log(Level.FINEST, webservicesWSDL);
			return webservicesWSDL;
		}

		/// <summary>
		/// Registers the ping handler and the configuration handler; each instance handles every
		/// message name it registers.
		/// </summary>
		internal virtual void RegisterMessageHandlers(MessagingSystem ms)
		{
			PingAgentMsgAction pingAgentMsgAction = new PingAgentMsgAction(this);
			pingAgentMsgAction.RegisterMessageHandlers(ms);

			ConfigMsgAction configMsgAction = new ConfigMsgAction(this);
			configMsgAction.RegisterMessageHandlers(ms);
		}

		internal static String GetEmbeddedXML(XmlNode n)
		{
			try
			{
				// Serializes a node with an identity transform and no XML declaration, so the text
				// can be embedded, for example in CDATA.
				IdentityTransformer transformer = XSLTFactory.NewIdentityTransformer();
				transformer.SetOutputProperty("omit-xml-declaration", "yes");
				byte [] bytes = transformer.TransformToBytes(n);
				return StringSupport.CreateString(bytes);
			}
			catch (System.Xml.Xsl.XsltException e)
			{
				// A transform failure produces the text EXCEPTION: followed by the error instead
				// of throwing.
				return "EXCEPTION: " + e;
			}
		}

		/// <summary>
		/// Passes the registration to the static WebServiceConfigurator method, so it is not stored
		/// on this backplane instance.
		/// </summary>
		public virtual void RegisterConfigurationNode(String @namespace, String tagname, String targetNS)
		{
			WebServiceConfigurator.RegisterConfigurationNode(@namespace, tagname, targetNS);
		}

		/// <summary>
		/// Handles the configuration message names registered below and several extra requests,
		/// producing a SOAP response string for each. In initial mode it refuses dump and context
		/// requests and returns a state fault for unknown messages.
		/// </summary>
		internal class ConfigMsgAction : Action
		{
			//Messages
			internal const String GET_CONFIG = "getConfiguration";
			internal const String PUT_CONFIG = "putConfiguration";
			internal const String PUT_VER_CONFIG = "putConfigurationIgnoreVersion";
			internal const String DUMP_CONFIG = "dumpConfiguration";
			internal const String PUT_COMP_CONFIG = "putCompositeConfiguration";
			internal const String GET_COMP_CONFIG = "getCompositeConfiguration";
			internal const String GET_CONFIGS =  "getConfigurations";
			internal const String UPDATE_CONFIGS = "updateConfigurations";
			internal const String LIST_CONFIGS =  "listConfigurations";
			internal const String LIST_WEBSVCS = "listWebServiceRegistrations";
			internal const String GET_WEBSVC = "getWebServiceRegistration";
			internal const String GET_CONTEXT = "getContextDocuments";
			internal const String STARTUP = "startupMessage";

			private StandardBackplane _AP_this;
			/// <summary>
			/// True for instances created by TryToConfig to answer while the agent is not yet fully
			/// configured.
			/// </summary>
			private bool InitialMessage;

			internal ConfigMsgAction(StandardBackplane _AP_this):base("com.brilerix.Configuration Message Handler")
			{
				this._AP_this = _AP_this;
				_AP_Init();
			}

			/// <summary>
			/// Runs the base constructor first, which sets InitialMessage to false, then applies
			/// the given flag.
			/// </summary>
			internal ConfigMsgAction(StandardBackplane _AP_this, bool initial):this(_AP_this)
			{
				InitialMessage = initial;
			}

			private void _AP_Init()
			{
				InitialMessage = false;
			}

			public override String GetSynopsis()
			{
				return "ConfigMsgAction";
			}

			internal virtual void RegisterMessageHandlers(MessagingSystem ms)
			{
				ms.RegisterMessageHandler(GET_CONFIG, this);
				ms.RegisterMessageHandler(PUT_CONFIG, this);
				ms.RegisterMessageHandler(PUT_VER_CONFIG, this);
				ms.RegisterMessageHandler(DUMP_CONFIG, this);
				ms.RegisterMessageHandler(PUT_COMP_CONFIG, this);
				ms.RegisterMessageHandler(GET_COMP_CONFIG, this);
				ms.RegisterMessageHandler(GET_CONFIGS, this);
				ms.RegisterMessageHandler(UPDATE_CONFIGS, this);
				ms.RegisterMessageHandler(LIST_CONFIGS, this);
				ms.RegisterMessageHandler(GET_WEBSVC, this);
				ms.RegisterMessageHandler(LIST_WEBSVCS, this);
				ms.RegisterMessageHandler(GET_CONTEXT, this);
				ms.RegisterMessageHandler(STARTUP, this);
			}


			/// <summary>
			/// This is called when a configuration message is received.
			/// </summary>
			/// <param name="ctx">The current context.</param>
			/// <returns>The action to notify next.</returns>
			public override Result Notify(Context ctx)
			{
				// Dispatches on the first of these amf-namespace child elements that is present,
				// in the order written. Only the first match is acted on.
				XmlNode reqbody = ctx.GetMessageBody();
				if (reqbody == null)
				{
					throw new System.SystemException("ConfigMsgAction passed null msg");
				}

				String response;
				XmlNode node;
				if ((node = XMLUtil.GetChild(reqbody, "http://namespace.brilerix.com/amf", GET_CONFIG)) !=null)
				{
					response = DoGetConfiguration(ctx, node);
				}
				else if ((node = XMLUtil.GetChild(reqbody, "http://namespace.brilerix.com/amf", PUT_CONFIG)) !=null)
				{
					response = DoPutConfiguration(ctx, node, false);
				}
				else if ((node = XMLUtil.GetChild(reqbody, "http://namespace.brilerix.com/amf", PUT_VER_CONFIG)) !=null)
				{
					response = DoPutConfiguration(ctx, node, true);
				}
				else if ((node = XMLUtil.GetChild(reqbody, "http://namespace.brilerix.com/amf", GET_COMP_CONFIG)) !=null)
				{
					response = DoGetCompositeConfiguration(ctx, node);
				}
				else if ((node = XMLUtil.GetChild(reqbody, "http://namespace.brilerix.com/amf", PUT_COMP_CONFIG)) !=null)
				{
					response = DoPutCompositeConfiguration(ctx, node);
				}
				else if ((node = XMLUtil.GetChild(reqbody, "http://namespace.brilerix.com/amf", GET_CONFIGS)) !=null)
				{
					response = DoGetConfigurations(ctx, node);
				}
				else if ((node = XMLUtil.GetChild(reqbody, "http://namespace.brilerix.com/amf", LIST_CONFIGS)) !=null)
				{
					response = DoListConfigurations(ctx, node);
				}
				else if ((node = XMLUtil.GetChild(reqbody, "http://namespace.brilerix.com/amf", LIST_WEBSVCS)) !=null)
				{
					response = DoListWebServiceRegistrations(ctx, node);
				}
				else if ((node = XMLUtil.GetChild(reqbody, "http://namespace.brilerix.com/amf", GET_WEBSVC)) !=null)
				{
					response = DoGetWebServiceRegistration(ctx, node);
				}
				else if ((node = XMLUtil.GetChild(reqbody, "http://namespace.brilerix.com/amf", UPDATE_CONFIGS)) !=null)
				{
					response = DoUpdateConfigurations(ctx, node);
				}
				else if ((node = XMLUtil.GetChild(reqbody, "http://namespace.brilerix.com/amf", STARTUP)) !=null)
				{
					response = DoStartup(ctx);
				}
				else if ((node = XMLUtil.GetChild(reqbody, "http://namespace.brilerix.com/amf", "traceLogger")) != null)
				{
					response = InternalLoggerAction.ReadLoggerDocument(node);
				}
				else if ((node = XMLUtil.GetChild(reqbody, "http://namespace.brilerix.com/amf", "getAgentInfo")) != null)
				{
					response = AgentInfoAction.GetAgentInfo(_AP_this);
				}
				else if ((node = XMLUtil.GetChild(reqbody, "http://namespace.brilerix.com/amf", ProcessingPhase.GET_SUBPHASES)) != null)
				{
					response = ProcessingPhase.GetSubphasesAction.GetProcessingSubphases();
				}
				else if (!InitialMessage)
				{
					// Dump and context-document requests are served only outside initial mode.
					if ((node = XMLUtil.GetChild(reqbody, "http://namespace.brilerix.com/amf", DUMP_CONFIG)) !=null)
					{
						response = DoDumpConfiguration(ctx, node);
					}
					else if ((node = XMLUtil.GetChild(reqbody, "http://namespace.brilerix.com/amf", GET_CONTEXT)) != null)
					{
						response = DoGetContext(ctx);
					}
					else
                        response = SoapFault("Client.WrongMessage", "ConfigMsgAction passed wrong msg : " + reqbody.Name);
				}
				else if (InitialMessage)
				{
					//check to see if the saved one was partial or full
					AgentConfigStandard persistentConfig = (AgentConfigStandard) ctx.GetConfig();
					// In initial mode an unrecognised message is answered with a fault. If the
					// persistent configuration has errors, the fault carries its error list;
					// otherwise it reports that the agent is not configured.
					if (persistentConfig.HasErrors())
					{
						SOAPCreator soapCreator = new SOAPCreator();
						soapCreator.SoapHeader();
						soapCreator.BeginSoapFaultDetail("Server.IllegalState", "Persistent configuration has errors.", null);
						soapCreator.WriteRaw(persistentConfig.GetErrorList().ToXML());
						soapCreator.SoapTrailer();
						response = soapCreator.ToString();
					}
					else
						response = SoapFault("Server.InvalidState", StandardBackplane.TxtMgr.GetFormatted("agent-not-configured"));

				}
				else
					response = SoapFault("Client.WrongMessage", "ConfigMsgAction passed wrong msg : " + reqbody.Name);

				// Every branch stores its response in the context, and the phase stops after this
				// handler.
				SendResponse(response, ctx);
				return BrileRix.AgentNS.Action.Result.STOP_PHASE;
			}

			internal virtual String DoGetConfiguration(Context ctx, XmlNode n)
			{
				AgentConfigStandard conf = (AgentConfigStandard) ctx.GetConfig();
				return conf.GetConfiguration(n);
			}

			/// <summary>
			/// Checks are done in order: serial number, then exactly one configuration child. Each
			/// failed check returns its fault string before the configuration is applied.
			/// </summary>
			internal virtual String DoPutConfiguration(Context ctx, XmlNode n, bool ignoreVersion)
			{
				String retstr = null;
				ctx.Add("request", null);
				retstr = MatchSerialNumber(n);
				if (retstr != null)
				{
					return retstr;
				}
				else
				{
					retstr = CheckForConfigElement(n); 
					if (retstr != null)
					{
						return retstr;
					}
					// Only valid after CheckForConfigElement has passed; GetConfigElement throws
					// when there is no configuration child.
					XmlElement node = GetConfigElement(n);
					if (node == null)
					{
						throw new System.InvalidOperationException("Unexpected null node getting configuration");
					}
					// The putConfigurationIgnoreVersion message always ignores the version.
					// Otherwise the version is ignored only when the ignoreVersion attribute is
					// exactly "true".
					if (!ignoreVersion)
					{
						String iv = ((XmlElement) n).GetAttribute("ignoreVersion");
						ignoreVersion = "true".Equals(iv);
					}
					AgentConfigStandard conf = (AgentConfigStandard) ctx.GetConfig();
					return conf.PutConfiguration(_AP_this, node, PUT_CONFIG, ignoreVersion);
				}
			}

			internal virtual String DoGetCompositeConfiguration(Context ctx, XmlNode n)
			{
				AgentConfigStandard conf = (AgentConfigStandard) ctx.GetConfig();
				return conf.GetCompositeConfiguration();
			}

			/// <summary>
			/// Applies a composite configuration directly through ConfigureBackplane, as not
			/// persistent, after the serial-number and single-element checks.
			/// </summary>
			internal virtual String DoPutCompositeConfiguration(Context ctx, XmlNode n)
			{
				String retstr = null;
				retstr = MatchSerialNumber(n);
				if (retstr != null)
				{
					return retstr;
				}
				else
				{
					retstr = CheckForElementTag(n, "compositeConfiguration"); 
					if (retstr != null)
					{
						return retstr;
					}
					XmlElement node = (XmlElement) XMLUtil.GetChild(n, "http://namespace.brilerix.com/amf", "compositeConfiguration");
					if (node == null)
					{
						throw new System.InvalidOperationException("Unexpected null node getting composite configuration");
					}
					String iv = ((XmlElement) n).GetAttribute("ignoreVersion");
					bool ignoreVersion = "true".Equals(iv);
					AgentConfigStandard conf = _AP_this.ConfigureBackplane(node, false, ignoreVersion);
					SOAPCreator soapCreator = new SOAPCreator();
					soapCreator.SoapHeader();
					soapCreator.BeginElement(PUT_COMP_CONFIG + "Response", "http://namespace.brilerix.com/amf");
					// A configuration with errors returns only the error list. Otherwise the
					// response holds configurationOkay, the applied ACF node and any warnings.
					if (conf.HasErrors())
					{
						soapCreator.WriteRaw(conf.GetErrorList().ToXML());
					}
					else
					{
						soapCreator.BeginElement("configurationOkay");
						soapCreator.EndElement();
						AgentConfigStandard.WriteNode(soapCreator, conf.GetACFNode());
						if (conf.HasWarnings())
						{
							soapCreator.WriteRaw(conf.GetErrorList().ToXML());
						}
					}
					soapCreator.EndElement();
					soapCreator.SoapTrailer();
					return soapCreator.ToString();
				}
			}

			/// <summary>
			/// Returns a Server.IllegalState fault string when serial numbers are in use and the
			/// request's serial number differs; otherwise returns null, meaning the caller may go
			/// on.
			/// </summary>
			private String MatchSerialNumber(XmlNode n)
			{
				String retstr = null;
				if (_AP_this.ReadWriteSerialNumber)
				{
					bool sameSerialNumber = SerialNumberHelper.IsSerialNumberSame((XmlElement) n);
					if (!sameSerialNumber)
					{
						retstr = "Unknown configuration elements present.";
					}
				}
				if (retstr != null)
				{
					SOAPCreator soapCreator = new SOAPCreator();
					soapCreator.SoapHeader();
					soapCreator.BeginSoapFault("Server.IllegalState", retstr, null);
					soapCreator.SoapTrailer();
					return soapCreator.ToString();
				}
				return null;
			}

			/// <summary>
			/// Skips non-element children. It fails on the first child that is not a configuration
			/// element, or on a second configuration element. Zero configuration elements pass with
			/// null.
			/// </summary>
			internal virtual String CheckForConfigElement(XmlNode n)
			{
				String errorstr = null;
				XmlNode confNode = null;
				XmlNode node;
				for (node = n.FirstChild; node != null; node = node.NextSibling)
				{
					if (NodeSupport.GetNodeType(node) != NodeSupport.ELEMENT_NODE)
					{
						continue;
					}
					if (!(WebServiceConfigurator.IsConfigurationNode(node) || Namespace.IsNodeNamed(node, "http://namespace.brilerix.com/amf", "configuration")))
					{
						errorstr = "Unknown element " + node.Name + " found. Expecting one of " + System.Convert.ToString(WebServiceConfigurator.GetConfigurationNodeList());
						break;
					}
					if (confNode != null)
					{
						errorstr = "Multiple configuration elements present. Expecting only one of " + System.Convert.ToString(WebServiceConfigurator.GetConfigurationNodeList());
						break;
					}
					confNode = node;
				}
				if (errorstr != null)
				{
					SOAPCreator soapCreator = new SOAPCreator();
					soapCreator.SoapHeader();
					soapCreator.BeginSoapFault("Server.IllegalState", errorstr, null);
					soapCreator.SoapTrailer();
					return soapCreator.ToString();
				}
				return null;
			}

			internal virtual XmlElement GetConfigElement(XmlNode n)
			{
				XmlNode node;
				for (node = n.FirstChild; node != null; node = node.NextSibling)
				{
					if (NodeSupport.GetNodeType(node) != NodeSupport.ELEMENT_NODE)
					{
						continue;
					}
					if (WebServiceConfigurator.IsConfigurationNode(node) || Namespace.IsNodeNamed(node, "http://namespace.brilerix.com/amf", "configuration"))
					{
						return (XmlElement) node;
					}
				}
				// Reached when the request has no configuration child at all.
				throw new System.SystemException("No configuration node found in getConfigElement - checkForConfigElement must be called first.");
			}
			
			/// <summary>
			/// For each element child, the local name is checked before the namespace, so a wrong
			/// name is reported even when the namespace is also wrong.
			/// </summary>
			internal virtual String CheckForElementTag(XmlNode n, String tagName)
			{
				String errorstr = null;
				XmlNode confNode = null;
				XmlNode node;
				for (node = n.FirstChild; node != null; node = node.NextSibling)
				{
					if (NodeSupport.GetNodeType(node) != NodeSupport.ELEMENT_NODE)
					{
						continue;
					}
					if (!tagName.Equals(node.LocalName))
					{
						errorstr = "Unknown element " + node.Name + " found. Expecting a " + tagName + " element in the BrileRix namespace " + "http://namespace.brilerix.com/amf";
						break;
					}
					if (!"http://namespace.brilerix.com/amf".Equals(NodeSupport.GetNamespaceURI(node)))
					{
						errorstr = "Incorrect namespace for element " + node.Name + " found. Expecting a " + tagName + " element in the BrileRix namespace " + "http://namespace.brilerix.com/amf";
						break;
					}
					if (confNode != null)
					{
						errorstr = "Multiple " + node.Name + " found. Expecting only a single " + tagName + " element in the BrileRix namespace " + "http://namespace.brilerix.com/amf";
						break;
					}
					confNode = node;
				}
				if (errorstr != null)
				{
					SOAPCreator soapCreator = new SOAPCreator();
					soapCreator.SoapHeader();
					soapCreator.BeginSoapFault("Server.IllegalState", errorstr, null);
					soapCreator.SoapTrailer();
					return soapCreator.ToString();
				}
				return null;
			}

			internal virtual String DoGetConfigurations(Context ctx, XmlNode n)
			{
				AgentConfigStandard conf = (AgentConfigStandard) ctx.GetConfig();
				return conf.GetConfigurations(n);
			}

			internal virtual String DoListConfigurations(Context ctx, XmlNode n)
			{
				AgentConfigStandard conf = (AgentConfigStandard) ctx.GetConfig();
				return conf.ListConfigurations();
			}

			internal virtual String DoGetWebServiceRegistration(Context ctx, XmlNode n)
			{
				AgentConfigStandard conf = (AgentConfigStandard) ctx.GetConfig();
				return conf.GetWebServiceRegistration(n);
			}

			internal virtual String DoListWebServiceRegistrations(Context ctx, XmlNode n)
			{
				AgentConfigStandard conf = (AgentConfigStandard) ctx.GetConfig();
				return conf.ListWebServiceRegistrations();
			}

			internal virtual String DoUpdateConfigurations(Context ctx, XmlNode n)
			{
				AgentConfigStandard conf = (AgentConfigStandard) ctx.GetConfig();
				String retstr = null;
				// Update requests are serial-number checked like put requests, then handed to the
				// current configuration together with the backplane.
				retstr = MatchSerialNumber(n);
				if (retstr != null)
				{
					return retstr;
				}
				else
				{
					return conf.UpdateConfigurations(_AP_this, n);
				}
			}


			internal virtual String DoDumpConfiguration(Context ctx, XmlNode n)
			{
				StringBuilder resp = new StringBuilder();
				StringBufferSupport.Append(resp, "<soap:Envelope xmlns:soap=\"");
				StringBufferSupport.Append(resp, "http://schemas.xmlsoap.org/soap/envelope/");
				StringBufferSupport.Append(resp, "\">\n");
				StringBufferSupport.Append(resp, "<soap:Body>");
				StringBufferSupport.Append(resp, "<dumpConfigurationResponse xmlns=\"");
				StringBufferSupport.Append(resp, "http://namespace.brilerix.com/amf");
				StringBufferSupport.Append(resp, "\">\n");
				// Dumps the backplane's current configuration, not the one held by the context.
				AgentConfigStandard config = (AgentConfigStandard) _AP_this.GetConfig();
				config.DumpToStr(resp);
				StringBufferSupport.Append(resp, "</dumpConfigurationResponse>");
				StringBufferSupport.Append(resp, "</soap:Body>");
				StringBufferSupport.Append(resp, "</soap:Envelope>");
				return resp.ToString();
			}

			internal virtual String DoGetContext(Context ctx)
			{
				AgentConfigStandard config = (AgentConfigStandard) ctx.GetConfig();
				// Registered callbacks prepare the context's documents first, so their output is
				// included in the listing.
				if (config.CtxCallbacks != null)
				{
					for (int i = 0; i < config.CtxCallbacks.Size(); i++)
					{
						PrepareContextDocumentCallBack cb = (PrepareContextDocumentCallBack) config.CtxCallbacks.Get(i);
						cb.PrepareContext(ctx);
					}
				}

				SOAPCreator soapCreator = new SOAPCreator();
				soapCreator.SoapHeader();
				soapCreator.BeginElement(CONTEXT_DOC_RESPONSE);
				soapCreator.AddNamespaceAttr("ap", "http://namespace.brilerix.com/amf");
				soapCreator.BeginElement(CONTEXT);
				// Names are copied into a sorted set so documents are listed in a stable order;
				// names with no document are skipped.
				JTreeSet names = new JTreeSet(ctx.GetNames());
				for (IJIterator iter = names.Iterator(); iter.HasNext(); )
				{
					QName qname = (QName) iter.Next();
					String ns = qname.GetNamespace();
					String ln = qname.GetLocalname();
					DocumentInstance docinst = ctx.Get(qname);
					if (docinst != null)
					{
						XmlNode node = docinst.GetDOM().DocumentElement;
						soapCreator.BeginElement(DOCUMENT);
						if (ns == null)
						{
							soapCreator.AddAttr("name", ln);
						}
						else
						{
							// A namespaced name gets a prefix from the configuration, declared on
							// the document element, so the name can be written as prefix:local.
							String prefix = config.GetUniquePrefix(ns);
							soapCreator.AddNamespaceAttr(prefix, ns);
							soapCreator.AddAttr("name", prefix + ':' + ln);
						}
						soapCreator.WriteRaw(XMLUtils.CreateCDATA(GetEmbeddedXML(node)));
						soapCreator.EndElement();	
					}
				}
				soapCreator.SoapTrailer();
				return soapCreator.ToString();
			}

			internal static readonly String CONTEXT_DOC_RESPONSE = "ap" + ":" + "getContextDocumentsResponse";
			internal static readonly String CONTEXT = "ap" + ":" + "context";
			internal static readonly String DOCUMENT = "ap" + ":" + "document";

			internal virtual String DoStartup(Context ctx)
			{
				StringBuilder resp = new StringBuilder();
				SoapHeader(resp);
				StringBufferSupport.Append(resp, "<startupMessageResponse xmlns=\"");
				StringBufferSupport.Append(resp, "http://namespace.brilerix.com/amf");
				StringBufferSupport.Append(resp, "\">\n");
				StringBufferSupport.Append(resp, "<agentURL>");
				// agentURL comes from the context's configuration, and backplaneURL is the
				// backplane's own management URL.
				StringBufferSupport.Append(resp, ctx.GetConfig().GetManagementURL());
				StringBufferSupport.Append(resp, "</agentURL>");
				StringBufferSupport.Append(resp, "<backplaneURL>");
				StringBufferSupport.Append(resp, _AP_this.ManagementURL);
				StringBufferSupport.Append(resp, "</backplaneURL>");
				StringBufferSupport.Append(resp, "</startupMessageResponse>");
				SoapTrailer(resp);
				return resp.ToString();
			}

			internal virtual void SendResponse(String resp, Context ctx)
			{
				try
				{
					// The response string is parsed into a document. If parsing fails, a
					// Server.UnexpectedException fault built from the error is stored instead, so
					// a response is always set.
					DocumentInstance respmsg = DocumentInstanceFactory.Create(resp, false);
					ctx.Add("response", respmsg);
				}
				catch (ThreadAbortException e)
				{
					Exception t = e;
					System.Exception se = (System.Exception) e;
					if (t == se)
					{
						throw;
					}
					throw se;
				}
				catch (System.Exception e)
				{
					DocumentInstance respmsg = XMLUtil.BuildFault("Server.UnexpectedException", "Unexpected Exception", null, e);
					ctx.Add("response", respmsg);
				}
			}

			internal virtual void  SoapHeader(StringBuilder resp)
			{
				StringBufferSupport.Append(resp, "<soap:Envelope xmlns:soap=\"");
				StringBufferSupport.Append(resp, "http://schemas.xmlsoap.org/soap/envelope/");
				StringBufferSupport.Append(resp, "\">\n");
				StringBufferSupport.Append(resp, "<soap:Body>");
			}

			internal virtual void  SoapTrailer(StringBuilder resp)
			{
				StringBufferSupport.Append(resp, "</soap:Body>");
				StringBufferSupport.Append(resp, "</soap:Envelope>");
			}

			internal virtual String SoapFault(String faultCode, String faultString)
			{
				SOAPCreator soapCreator = new SOAPCreator();
				soapCreator.SoapHeader();
				soapCreator.BeginSoapFault(faultCode, faultString, null);
				soapCreator.SoapTrailer();
				return soapCreator.ToString();
			}
		}
		
		/// <summary>
		/// Answers the pingAgent message with a fixed SOAP pingAgentOkay response.
		/// </summary>
		internal class PingAgentMsgAction : Action
		{
			private const String PING_MSG = "pingAgent";
			private StandardBackplane _AP_this;
			internal PingAgentMsgAction(StandardBackplane _AP_this):base("com.brilerix.PingAgent Message Handler")
			{
				this._AP_this = _AP_this;
			}

			internal virtual void RegisterMessageHandlers(MessagingSystem ms)
			{
				ms.RegisterMessageHandler(PING_MSG, this);
			}


			public override String GetSynopsis()
			{
				return "PingAgentMsgAction";
			}

			/// <summary>
			/// This is called when a ping message is received.
			/// </summary>
			/// <param name="ctx">The current context.</param>
			/// <returns>The action to notify next.</returns>
			public override Result Notify(Context ctx)
			{
				String resp = DoPingAgent();
				try
				{
					// If the fixed response fails to parse, the stack trace is printed and no
					// response is added to the context.
					DocumentInstance respmsg =
						DocumentInstanceFactory.Create(
						StringSupport.GetBytes(resp), false);

					ctx.Add("response", respmsg);
				}
				catch (ThreadAbortException e)
				{
					Exception t = e;
					System.Exception se = (System.Exception) e;
					if (t == se)
					{
						throw;
					}
					throw se;
				}
				catch (System.Exception e)
				{
					ThrowableSupport.printStackTraceToConsole(e);
				}
				return BrileRix.AgentNS.Action.Result.STOP_PHASE;
			}

			internal virtual String DoPingAgent()
			{
				StringBuilder resp = new StringBuilder();
				StringBufferSupport.Append(resp, "<soap:Envelope xmlns:soap=\""
					+ "http://schemas.xmlsoap.org/soap/envelope/" + "\">");
				StringBufferSupport.Append(resp, StandardBackplane.NL);
				StringBufferSupport.Append(resp, "<soap:Body>");
				StringBufferSupport.Append(resp, StandardBackplane.NL);

				StringBufferSupport.Append(resp, "<ap:pingAgentResponse xmlns:ap=\""
					+ "http://namespace.brilerix.com/amf" + "\">");
				StringBufferSupport.Append(resp, StandardBackplane.NL);

				StringBufferSupport.Append(resp, "<ap:pingAgentOkay/>");
				StringBufferSupport.Append(resp, StandardBackplane.NL);

				StringBufferSupport.Append(resp, "</ap:pingAgentResponse>");
				StringBufferSupport.Append(resp, StandardBackplane.NL);

				StringBufferSupport.Append(resp, "</soap:Body>");
				StringBufferSupport.Append(resp, StandardBackplane.NL);
				StringBufferSupport.Append(resp, "</soap:Envelope>");

				return resp.ToString();
			}
		}
	
		/// <summary>
		/// One ordering rule within a phase: subphase Before must run before subphase After. The
		/// names are checked only when TotalOrderSubphases builds the graph.
		/// </summary>
		internal class SubphaseOrderDesc
		{
			private StandardBackplane _AP_this;
			internal SubphaseOrderDesc(StandardBackplane _AP_this, QName before, QName after)
			{
				this._AP_this = _AP_this;
				Before = before;
				After = after;
			}

			internal QName Before;
			internal QName After;
		}
	}
}
