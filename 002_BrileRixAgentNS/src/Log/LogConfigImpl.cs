/*
 * Collects the agent's log destination configuration. StartConfigSteps registers digester rules
 * that map handler element names to handler types, creates a new publisher next to the
 * subscription module's current one, and adds a built-in context snapshot destination.
 * ConfigReadStep then builds a LogDestinationImpl for each logDestination node and a registered
 * LogAction for each log node, keeping every destination in a shared reference table. Named
 * destinations that are not references become sources of the new publisher, which replaces the old
 * one in ConfigurationComplete. The message history manager is started, completed or aborted in
 * step with this configuration pass.
 */
using System;
using System.Xml;

using BrileRix.AgentNS.BackplaneNS.Intrinsics;

using LogRecord = BrileRix.AgentNS.BackplaneNS.Intrinsics.LogRecord;
using BrileRix.AgentNS.Log.Traffic;
using BrileRix.AgentNS.Ref;
using BrileRix.AgentNS.Subscribe;
using BrileRix.DOM;
using BrileRix.Framework;
using BrileRix.Framework.Util;
using BrileRix.Logging;
using BrileRix.Xmlaccess.Digester;
using BrileRix.Xmlaccess.Xml;

namespace BrileRix.AgentNS.Log {

public class LogConfigImpl : LogConfig, ExtensionConfig, ReferenceTable {

    private const string PACKAGE_NAME = "com.brilerix.agent.log";
    private const string CLASS_LOCAL = "LogConfig";
    private const string PUBLISHING_DOMAIN = "urn:brilerix.com/amf/publishers/logDestination";
    private static readonly  string CLASS_NAME = PACKAGE_NAME + "." + CLASS_LOCAL;
    private static readonly  QName CONTEXT_SNAPSHOT_DEST_NAME = new QName(null, "com.brilerix.agent.ContextSnapshotDestination");
    /// <summary>
    /// Matches ap:logDestination elements at any depth below the node it is evaluated against.
    /// </summary>
    private static readonly  string DEST_XPATH = ".//" + "ap" + ":logDestination";
    private static readonly  string LOG_XPATH = ".//" + "ap" + ":log";
    private static Logger Logger = Logger.GetLogger(CLASS_NAME);
    private static readonly  string FILE_HANDLER_CLASS = typeof(FileHandler).AssemblyQualifiedName;
    private static readonly  string CONTAINER_HANDLER_CLASS = typeof(ContainerHandler).AssemblyQualifiedName;
    private static readonly  string JAVALOG_HANDLER_CLASS = typeof(JavaLogHandler).AssemblyQualifiedName;
    private static readonly  string WEBSERVICE_HANDLER_CLASS = typeof(WebServiceHandler).AssemblyQualifiedName;
    private static readonly  string MESSAGE_HISTORY_HANDLER_CLASS = typeof(MessageHistoryHandler).AssemblyQualifiedName;
    private readonly   LogFacility Facility;
    /// <summary>
    /// Every destination, including the context snapshot one, is stored and looked up here by
    /// QName. It is created in _AP_Init, so it exists before anything else in the constructor runs.
    /// </summary>
    private   ReferenceTableSupport Dests;
    /// <summary>
    /// NewPub is built during this configuration pass, and OldPub is the subscription module's
    /// publisher for the same domain at the start of the pass. Both stay null when no subscription
    /// module is found.
    /// </summary>
    private  Publisher NewPub, OldPub;
    private  SubscriptionModule Subscribe;
    private  LogDestination ContextSnapshotDest;
    private readonly   MessageHistoryManager Traffic;
    public LogConfigImpl(LogFacility facility, MessageHistoryManager traffic) {
        _AP_Init();
        this.Facility = facility;
        this.Traffic = traffic;
    }

    public virtual string GetName() {
        return this.Facility.GetName();
    }
    public virtual string GetVersion() {
        return this.Facility.GetVersion();
    }
    public virtual Publisher GetPublisher() {
        return this.NewPub;
    }

    public virtual LogRecord NewRecord(string creator) {
        return new LogRecordImpl(creator);
    }

    public virtual void StartConfigSteps(AgentConfig conf) {
        // GetModule can yield null. In that case no publishers are created and Publish does
        // nothing.
        this.Subscribe = (SubscriptionModule) conf.GetBackplane().GetModule("com.brilerix.subscribe");
        conf.PushNamespaceURI("http://namespace.brilerix.com/amf");
        conf.AddRule("logDestination", "fileLog", FILE_HANDLER_CLASS);
        conf.AddRule("logDestination", "containerLog", CONTAINER_HANDLER_CLASS);
        conf.AddRule("logDestination", "javaLog", JAVALOG_HANDLER_CLASS);
        // "javaLog" and "programLog" map to the same handler type, and "file" below is a second
        // name for "fileLog".
        conf.AddRule("logDestination", "programLog", JAVALOG_HANDLER_CLASS);
        conf.AddRule("logDestination", "messageHistoryLog", MESSAGE_HISTORY_HANDLER_CLASS);
        conf.AddRule("logDestination", "webServiceLog", WEBSERVICE_HANDLER_CLASS);
        conf.AddRule("logDestination", "file", FILE_HANDLER_CLASS);
        // Popping here keeps the amf namespace from applying to rules that other code adds later.
        conf.PopNamespaceURI();

        if (Subscribe != null) {
        OldPub = Subscribe.GetPublisher(PUBLISHING_DOMAIN);
        NewPub = new Publisher(PUBLISHING_DOMAIN);
        }

        // This destination is created before any document is read, so GetContextSnapshotDest finds
        // it whatever the configuration contains.
        ContextSnapshotDest = new LogDestinationImpl(conf, CONTEXT_SNAPSHOT_DEST_NAME, this);
        Add(ContextSnapshotDest.GetQName(), ContextSnapshotDest);
        Publish(OldPub, ContextSnapshotDest);

        Traffic.StartConfigSteps(conf);
    }

    public virtual void ConfigReadStep(AgentConfig conf, XmlNode configDoc, ConfigStep step) {
        NodeIterator i = conf.GetNodeIterator(configDoc, DEST_XPATH);
        if (i != null) {
        for (XmlNode n; (n = i.NextNode()) != null; ) {
            LogDestinationImpl l = new LogDestinationImpl(conf, n, this);
            Add(l.GetQName(), l);
            // References and destinations with generated names go into the table but get no
            // publisher source. Only explicitly named definitions can be subscribed to.
            if (!l.IsReference() && !l.HasGeneratedName()) {
            Publish(OldPub, l);
            }
        }
        }
        i = conf.GetNodeIterator(configDoc, LOG_XPATH);

        if (i != null) {
        for (XmlNode n; (n = i.NextNode()) != null; ) {

            // Each ap:log element becomes an action that is handed this object and registered with
            // the configuration.
            LogAction action = new LogAction(conf, n, this);
            conf.RegisterAction(action);
        }
        }
    }

    /// <summary>
    /// Does nothing without a new publisher or a published name. Otherwise it first offers the
    /// source together with the old publisher, and only if that call returns false is the source
    /// added on its own.
    /// </summary>
    private void Publish(Publisher oldPub, LogDestination dest) {
        QName src = dest.GetPublishedName();
        if (NewPub != null && src != null) {
        if (!NewPub.AddSource(oldPub, src)) {
        NewPub.AddSource(src);
        }
        }
    }

    public virtual void ConfigProcessStep(AgentConfig newConf, ConfigStep step) {
    }
    public virtual void EndConfigSteps(AgentConfig newConf) {
    }
    public virtual void ConfigurationComplete(AgentConfig newConf) {
        // Installs the publisher built during this pass in place of the previous one.
        this.Subscribe.ReplacePublisher(this.NewPub);

        Traffic.ConfigurationComplete(newConf);
    }

    public virtual void ConfigurationAbort(AgentConfig newConf) {
        // On abort NewPub is never installed, so the previous publisher stays in use.
        Traffic.ConfigurationAbort(newConf);
    }

    public virtual LogDestination GetContextSnapshotDest() {
        try {
        // Looks up the fixed name registered in StartConfigSteps. A ReferenceException becomes an
        // InvalidOperationException that carries the original message.
        return (LogDestination) Reference(CONTEXT_SNAPSHOT_DEST_NAME);
        }
        catch (ReferenceException e) {
        throw new InvalidOperationException(
            "unable to find context snapshot log destination: " + e.Message);
        }
    }

    public virtual Referenceable Reference(QName name) {
        return Dests.Reference(name);
    }

    public virtual Referenceable Reference(XmlElement root) {
        return Dests.Reference(root);
    }
    public virtual void Add(QName name, Referenceable item) {
        Dests.Add(name, item);
    }
    public virtual void CompileRefs() {
        Dests.CompileRefs();
    }

    private void _AP_Init() {
        Dests = new ReferenceTableSupport();
    }
}
}
