/*
 * Acts as an agent configuration extension that turns web-service configuration elements into
 * runtime web services. StartConfigSteps must run first: it opens or creates a versioned WSDL file
 * collection and creates the management registration that ConfigReadStep later uses.
 * ConfigReadStep handles each element: it collects template configurations, feeds management and
 * per-service configuration to their registrations, and records webServiceRegistration children by
 * name in M_wsRegMap. ConfigProcessStep then builds every recorded registration into the operation
 * table, while CommitWSDLCollection or Cleanup either stores or discards the new WSDL version. A
 * static registry shared by all instances lists extra element names, and the namespace each one
 * must use.
 */
using System;
using System.Text;
using System.Xml;
using BrileRix.Framework;
using BrileRix.Framework.Lang;
using BrileRix.Framework.Util;
using BrileRix.DOM;
using BrileRix.System_Mappings;
using BrileRix.Instruments;
using BrileRix.Xmlaccess;
using BrileRix.Xmlaccess.Digester;
using BrileRix.Xmlaccess.Utils;
using BrileRix.Xmlaccess.Xml;
using BrileRix.XmlSchema;
using BrileRix.Util.Text;
using Xml = BrileRix.Xmlaccess.Xml;

using BrileRix.AgentNS;
using BrileRix.AgentNS.Log;
using BrileRix.AgentNS.Storage;

using BrileRix.Protocol;

namespace BrileRix.AgentNS.BackplaneNS
{
    internal class WebServiceConfigurator : ExtensionConfig
    {
        internal const string WEB_SVC_CONFIG_TAG = "webServiceConfiguration";
        internal const string OP_EVTS_TAG = "operationEvents";
        internal const string DEFN_CONFIG_TAG = "definitionConfiguration";
        internal const string TEMPLATE_CONFIG_TAG = "templateConfiguration";
        internal const string MGMT_CONFIG_TAG = "managementConfiguration";
        internal const string WEB_SVC_REGS_TAG = "webServiceRegistrations";
        internal const string WSDL_COLLECTION_TAG = "WebServiceWSDLIndex";
        internal const string WSNAME_TAG = "webServiceName";
        internal const string WSDL_COLLECTION_NS = "http:/namespace.brilerix.com/configuration/WebServiceWSDLIndex";

        internal const string DEFAULT_WEB_SVC_REGS_NS =
            "urn:com.brilerix.amf.configurations.webServiceRegistration";

        internal const string HTTP_SENDER_CLASS = 
            "com.brilerix.agent.backplane.HttpEndpoint";

        static string CLASS_NAME = "com.brilerix.agent.backplane" + ".WebServiceConfigurator";
        static BrileRix.Util.Text.TextManager M_txtMgr = Package.Errors;
        internal static string CFG_NAME = BrileRix.Framework.Support.ToString(CLASS_NAME) + ".Configurator";
        /// <summary>
        /// XPath union that matches operationEvents or messageEvents descendants under the "ap"
        /// prefix; such elements are only legal inside the tags handled by the first branches of
        /// ConfigReadStep.
        /// </summary>
        internal static string OP_EVT_XPATH = ".//" + "ap" + ":operationEvents|" + ".//" + "ap" + ":messageEvents";
        internal static string WEB_SVC_REG_XPATH = ".//" + "ap" + ":webServiceRegistration";
        /// <summary>
        /// Registrations read by ConfigReadStep, keyed by registration name; the first entry for a
        /// name is kept and later duplicates are reported instead of stored.
        /// </summary>
        internal JArrayList WsList;
        internal PersistentFileCollection M_newWSDLCollection, M_oldWSDLCollection;
        /// <summary>
        /// Template configurations gathered during the read steps and handed to every registration
        /// when runtime services are built.
        /// </summary>
        JArrayList M_templateConfigs;
        ManagementRegistration M_mgmtReg;
        JTreeMap M_wsRegMap;

        internal WebServiceConfigurator()
        {
            // Creates only the per-instance collections; SettingsCfgs is static and shared by
            // every configurator.
            _AP_Init();
        }

        /// <summary>
        /// Chooses the base WSDL collection in this order: the active configuration's collection,
        /// then one reopened from the index element stored in the ACF node, then a newly created
        /// one. It then works on a new version of that base. When storage is missing or has no
        /// file-collection support, both collection fields are left untouched.
        /// </summary>
        public virtual void StartConfigSteps(AgentConfig theConfig)
        {
            AgentConfigStandard conf = (AgentConfigStandard)theConfig;
            AgentConfigStandard oldConf = (AgentConfigStandard)theConfig.GetActiveConfiguration
            ();

            StandardBackplane sb = (StandardBackplane)conf.GetBackplane();
            PersistentStorage store = sb.GetContainer().GetPersistentStorage();

            XmlElement elm;
            if (store != null && store.SupportsFileCollections())
            {
                if (oldConf != null && oldConf.M_wsdlCollection != null)
                {
                    M_oldWSDLCollection = oldConf.M_wsdlCollection;
                }
                else
                {
                    elm = Xml.DOM.GetChildElement(conf.GetACFNode(),
                                                  Namespace.AP,
                                                  WSDL_COLLECTION_TAG);

                    if (elm != null)
                    {
                        elm = Xml.DOM.GetFirstChildElement(elm);
                        if (elm != null)
                        {
                            // An index that cannot be opened is ignored on purpose, so the code
                            // falls through to creating a fresh collection below.
                            try
                            {
                                M_oldWSDLCollection = store.OpenFileCollection(elm);
                            }
                            catch (Exception e)
                            {
                            }
                        }
                    }

                    if (M_oldWSDLCollection == null)
                    {
                        M_oldWSDLCollection = store.CreateFileCollection("WebServiceWSDL");
                    }
                }
                
                // Changes go into a new version, which is visible through conf, so the old
                // collection stays intact until CommitWSDLCollection or Cleanup decides its fate.
                M_newWSDLCollection =  M_oldWSDLCollection.NewVersion();
                conf.M_wsdlCollection = M_newWSDLCollection;
            }

            // get the management registration from the message event 
            // configuration nodes.
            M_mgmtReg = new ManagementRegistration(this, conf);
        }
				
        public virtual void EndConfigSteps(AgentConfig theConfig)
        {
        }

        /// <summary>
        /// Commits the new WSDL version and writes its index document into the ACF node under a
        /// WebServiceWSDLIndex wrapper. The imported index replaces the wrapper's first child
        /// element, or is appended if the wrapper is empty. If no wrapper exists, one is created
        /// with the AP namespace declaration and targetNamespace. Any failure is printed to the
        /// console and not rethrown, so the configuration continues without the index.
        /// </summary>
        internal virtual void CommitWSDLCollection(AgentConfigStandard conf)
        {
            if (M_newWSDLCollection != null)
            {
                try
                {
                    DocumentInstance di = M_newWSDLCollection.Commit();
                    XmlElement elm = di.GetDOM().DocumentElement;

                    XmlElement confElm = conf.GetACFNode ();
                    XmlElement lastElm = Xml.DOM.GetChildElement (confElm, 
                            Namespace.AP, WSDL_COLLECTION_TAG);

                    // import node into acf document
                    elm = (XmlElement) XMLUtils.ImportNode (elm, confElm.OwnerDocument);

                    if (lastElm != null) {
                        XmlElement wfElm = Xml.DOM.GetFirstChildElement (lastElm);
                        if (wfElm != null) {
                            BrileRix.System_Mappings.Xml_Mappings.XmlNode.replaceChild (lastElm, elm, wfElm);
                        } else {
                            BrileRix.System_Mappings.Xml_Mappings.XmlNode.appendChild (lastElm, elm);
                        }
                    } else {
                        // create node and add index as child
                        lastElm = Xml.DOM.CreateChildElement (confElm,  
                            Namespace.AP, Namespace.AP_PREFIX, 
                            WSDL_COLLECTION_TAG); 
                        Xml.DOM.AddNamespaceAttr (lastElm, Namespace.AP_PREFIX,
                            Namespace.AP);
                        BrileRix.System_Mappings.Xml_Mappings.XmlElement.setAttribute (lastElm, "targetNamespace",
                            WSDL_COLLECTION_NS);
                        BrileRix.System_Mappings.Xml_Mappings.XmlNode.appendChild (lastElm, elm); 
                    }

                } catch (Exception e) {
                    ThrowableSupport.printStackTraceToConsole (e);
                }
            }
        }

        /// <summary>
        /// Dispatches on the element name, and then, for every element, scans for
        /// webServiceRegistration descendants. Because the first branch runs before the scan, a
        /// webServiceConfiguration element can only refer to registrations stored by earlier calls.
        /// M_mgmtReg must already exist, so StartConfigSteps has to come first.
        /// </summary>
        public virtual void ConfigReadStep(AgentConfig conf, XmlNode elm, ConfigStep step)
        {
            XmlNode node = null;

            if (Xml.Namespace.IsNodeNamed(elm,
                                          Namespace.AP,
                                          TEMPLATE_CONFIG_TAG))
            {
                TemplateConfiguration templctr = new TemplateConfiguration(conf);
                templctr.ConfigureMessageEvent(this, conf, elm);
                M_templateConfigs.Add(templctr);
            }
            else if (Xml.Namespace.IsNodeNamed(elm,
                                          Namespace.AP,
                                          MGMT_CONFIG_TAG))
            {
                M_mgmtReg.ConfigureMessageEvent(this, conf, elm);
            }
            else if (Xml.Namespace.IsNodeNamed(elm,
                                          Namespace.AP,
                                          WEB_SVC_CONFIG_TAG))
            {
                WebServiceRegistration wsreg = GetRegFromMsgEvtConfig(conf, elm);
                // A missing registration has already been reported in GetRegFromMsgEvtConfig; a
                // registration without a valid WSDL is skipped silently.
                if (wsreg != null && wsreg.HasValidWSDL()) 
                {
                    wsreg.ConfigureMessageEvent(this, conf, elm);
                }
            }
            else
            {

                // Any other element must not hold operation or message events; only the first
                // match is reported.
                NodeIterator ni = conf.GetNodeIterator(elm, OP_EVT_XPATH);
                if (ni != null && (node = ni.NextNode()) != null)
                {
                    conf.ReportError(AgentConfig_Constants.ERROR, node,
                                     null, M_txtMgr,
                                     "illegal-msg-evt",
                                     elm.Name, conf.GetCurrentNS());
                }
            }

            NodeIterator wsrIter = null;
            XmlNode snode = null;

            wsrIter = conf.GetNodeIterator(elm, WEB_SVC_REG_XPATH);
            if (wsrIter != null)
            {
                snode = wsrIter.NextNode();
            }

            while (snode != null)
            {
                XmlElement wsElm = (XmlElement) snode;
                // Registrations are only legal inside webServiceRegistrations. The first misplaced
                // one produces a single error, and the return skips all remaining matches in this
                // element.
                if (!Xml.Namespace.IsNodeNamed(elm,Namespace.AP,WEB_SVC_REGS_TAG))
                {
                    conf.ReportError( AgentConfig_Constants.ERROR, wsElm,
                                      null, M_txtMgr, "illegal-web-svc-reg",
                                      elm.Name, conf.GetCurrentNS());
                    return;
                }

                // Missing attributes read as an empty string, so managed and managementEnabled
                // default to true and only the exact value "false" turns them off.
                // noImplicitForward is true only for exactly "true". For example, managed="False"
                // still yields managed = true.
                bool managed         = !wsElm.GetAttribute("managed").Equals("false");
                bool mgmServices     = !wsElm.GetAttribute("managementEnabled").Equals("false");
                bool noImplicit      = wsElm.GetAttribute("noImplicitForward").Equals("true");
                WebServiceRegistration wsreg = new WebServiceRegistration(this, conf, wsElm, managed, mgmServices, noImplicit);
                if (M_wsRegMap.Get(wsreg.GetName()) != null)
                {
                    conf.ReportError( AgentConfig_Constants.ERROR, wsElm,
                        null, M_txtMgr, "duplicate-web-service", 
                        wsreg.GetName(),conf.GetCurrentNSName());
                }
                else
                {
                    M_wsRegMap.Put(wsreg.GetName(), wsreg);
                }

                snode = wsrIter.NextNode();
            }

        }

        /// <summary>
        /// Resolves the required webServiceName attribute to a QName relative to elm and looks it
        /// up among stored registrations. A null name makes this return null at once. An unknown
        /// name reports ws-reg-not-found and returns null.
        /// </summary>
        private WebServiceRegistration GetRegFromMsgEvtConfig(AgentConfig conf, 
                XmlNode node)
        {
            XmlElement elm = (XmlElement) node;
            string wsName = conf.GetRequiredAttr(elm, null, WSNAME_TAG, 
                "web service registration name");
            if (wsName == null) {
                return null;
            }
            QName qname = conf.BuildReferenceQName(wsName, elm);
            WebServiceRegistration wsreg = (WebServiceRegistration) M_wsRegMap.Get(qname);
            if (wsreg == null) {
                conf.ReportError(AgentConfig_Constants.ERROR, elm,
                                 null, M_txtMgr, "ws-reg-not-found",
                                 qname, conf.GetCurrentNS());
                
            }
            return wsreg;
        }

        /// <summary>
        /// Builds every stored registration into conf's operation table using the collected
        /// templates, then builds the management registration without templates.
        /// </summary>
        public virtual void ConfigProcessStep(AgentConfig theConf, ConfigStep step)
        {
            AgentConfigStandard conf = (AgentConfigStandard)theConf;
            OperationTable ot = conf.Operations;
            IJIterator si = M_wsRegMap.Values().Iterator();
            while (si.HasNext())
            {
                WebServiceRegistration wsreg = (WebServiceRegistration)si.Next();
                wsreg.BuildRuntimeWebService(conf, ot, M_templateConfigs);
            }
            M_mgmtReg.BuildRuntimeWebService(conf, ot, null);
        }

        public virtual void ConfigurationComplete(AgentConfig theConfig)
        {
        }

        /// <summary>
        /// On abort, nothing is committed; the new WSDL version's files are reclaimed.
        /// </summary>
        public virtual void ConfigurationAbort(AgentConfig conf)
        {
            Cleanup();
        }

        /// <summary>
        /// Setting the field to null makes repeated calls harmless and keeps CommitWSDLCollection
        /// from committing a reclaimed version.
        /// </summary>
        internal virtual void Cleanup()
        {
            if (M_newWSDLCollection != null)
            {
                M_newWSDLCollection.ReclaimFiles();
                M_newWSDLCollection = null;
            }
        }

        public virtual string GetName()
        {
            return CFG_NAME;
        }

        /// <summary>
        /// Finds this configurator under CFG_NAME; the cast throws if some other module is
        /// registered under that name.
        /// </summary>
        public static WebServiceConfigurator GetWSConfigurator(AgentConfig conf)
        {
            return (WebServiceConfigurator)conf.GetModuleConfig(CFG_NAME);
        }
        
        public virtual string GetVersion()
        {
            return "1.0";
        }

        /// <summary>
        /// Cached result of GetConfigurationNodeList, built once under the type lock.
        /// </summary>
        static string ConfigNodeList;

        /// <summary>
        /// Registry entry for an extra configuration element: its qualified name, the target
        /// namespace it belongs to, and whether that namespace is enforced.
        /// </summary>
        internal class RequiredConfig
        {
            internal QName M_nodeName;
            internal string M_targetNS;
            internal bool M_nsRequired;
            internal RequiredConfig(QName nodeName, string targetNS, bool nsRequired)
            {
                M_nodeName = nodeName;
                M_targetNS = targetNS;
                M_nsRequired = nsRequired;
            }
            internal virtual QName GetQName()
            {
                return M_nodeName;
            }
            internal virtual string GetTargetNS()
            {
                return M_targetNS;
            }
            internal virtual bool IsNsRequired()
            {
                return M_nsRequired;
            }
        }
        static JTreeMap SettingsCfgs = new JTreeMap();

        /// <summary>
        /// Accepts the fixed AP configuration tags, including the WSDL index wrapper. Any other
        /// element is accepted only if its namespace and local name were registered in
        /// SettingsCfgs.
        /// </summary>
        public static bool IsConfigurationNode(XmlNode n)
        {
            bool result = Xml.Namespace.IsNodeNamed(n,
                                                     Namespace.AP,
                                                     WEB_SVC_CONFIG_TAG)
                           || Xml.Namespace.IsNodeNamed(n,
                                                        Namespace.AP,
                                                        TEMPLATE_CONFIG_TAG)
                           || Xml.Namespace.IsNodeNamed(n,
                                                        Namespace.AP,
                                                        DEFN_CONFIG_TAG)
                           || Xml.Namespace.IsNodeNamed(n,
                                                        Namespace.AP,
                                                        MGMT_CONFIG_TAG)
                           || Xml.Namespace.IsNodeNamed(n,
                                                        Namespace.AP,
                                                        WSDL_COLLECTION_TAG);

            if (!result)
            {
                QName key = new QName(NodeSupport.GetNamespaceURI(n), n.LocalName);
                return SettingsCfgs.Get(key) != null;
            }
            else return result;
        }

        /// <summary>
        /// Reports config-ns-wrong only when the element is registered, its namespace is enforced,
        /// and tns differs from the registered target namespace. Unregistered elements and entries
        /// with requiredNS false are never flagged.
        /// </summary>
        public static void CheckConfigurationNS(AgentConfig conf,
                                                XmlElement elm, string tns)
        {
            QName key = new QName(NodeSupport.GetNamespaceURI(elm), elm.LocalName);
            WebServiceConfigurator.RequiredConfig requirement = (WebServiceConfigurator.RequiredConfig)SettingsCfgs.Get(key);
            if (requirement != null
                    && requirement.IsNsRequired()
                    && !requirement.GetTargetNS().Equals(tns))
            {
                conf.ReportError( AgentConfig_Constants.ERROR, elm, null, M_txtMgr,"config-ns-wrong",elm.LocalName, tns, requirement.GetTargetNS());
            }
        }

        /// <summary>
        /// Defaults requiredNS to true; the nested lock on the same type object is re-entrant, so
        /// the inner overload does not block.
        /// </summary>
        public static void RegisterConfigurationNode(
                string @namespace, string localName, string targetNS)
        {
            lock (typeof(WebServiceConfigurator))
            {
                RegisterConfigurationNode (@namespace, localName, targetNS, true);
            }
        }

        /// <summary>
        /// The first registration for a name wins; later calls with the same namespace and local
        /// name are ignored even when their targetNS or requiredNS differ.
        /// </summary>
        public static void RegisterConfigurationNode(string @namespace, 
                string localName, string targetNS, bool requiredNS)
        {
            lock (typeof(WebServiceConfigurator))
            {
                QName cfgQname = new QName(@namespace, localName);
                if (SettingsCfgs.Get(cfgQname) == null)
                {
                    WebServiceConfigurator.RequiredConfig requirement
                        = new WebServiceConfigurator.RequiredConfig(cfgQname, targetNS, requiredNS);
                    SettingsCfgs.Put(cfgQname, requirement);
                }
            }
        }

        /// <summary>
        /// Returns a parenthesised, space-separated list of the fixed tags followed by each
        /// registered name. AP names appear as bare local names and others as the full QName
        /// string. With only the static registration, the result is "(webServiceConfiguration
        /// templateConfiguration definitionConfiguration managementConfiguration
        /// webServiceRegistrations)". The string is cached on first call, so names registered
        /// afterwards do not appear in it.
        /// </summary>
        internal static string GetConfigurationNodeList()
        {
            lock (typeof(WebServiceConfigurator))
            {
                if (ConfigNodeList == null)
                {
                    System.Text.StringBuilder sb = new System.Text.StringBuilder();
                    sb.Append("(");
                    sb.Append(WEB_SVC_CONFIG_TAG);
                    sb.Append(" ");
                    sb.Append(TEMPLATE_CONFIG_TAG);
                    sb.Append(" ");
                    sb.Append(DEFN_CONFIG_TAG);
                    sb.Append(" ");
                    sb.Append(MGMT_CONFIG_TAG);
                    IJIterator jt = SettingsCfgs.Values().Iterator();
                    while (jt.HasNext())
                    {
                        WebServiceConfigurator.RequiredConfig requirement = (WebServiceConfigurator.RequiredConfig)jt.Next();
                        QName nodeName = requirement.GetQName();
                        sb.Append(" ");
                        if (Namespace.AP.Equals(nodeName.GetNamespace()))
                        {
                            sb.Append(nodeName.GetLocalname());
                        }
                        else
                        {
                            sb.Append(nodeName.ToString());
                        }
                    }

                    sb.Append(")");
                    ConfigNodeList = sb.ToString();
                }

                return ConfigNodeList;
            }
        }

        internal static IJIterator GetRequiredConfigs()
        {
            return SettingsCfgs.Values().Iterator();
        }

        /// <summary>
        /// Registers webServiceRegistrations in the AP namespace with requiredNS false, so
        /// IsConfigurationNode accepts it and CheckConfigurationNS never reports it.
        /// </summary>
        static WebServiceConfigurator()
        {
            RegisterConfigurationNode(Namespace.AP,
                                      WEB_SVC_REGS_TAG,
                                      DEFAULT_WEB_SVC_REGS_NS,
                                      false);
        }

        private void _AP_Init()
        {
            WsList = new BrileRix.Framework.Util.JArrayList();
            M_templateConfigs = new BrileRix.Framework.Util.JArrayList();
            M_wsRegMap = new BrileRix.Framework.Util.JTreeMap();
        }

    }
}
