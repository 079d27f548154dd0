/*
 * Reads an mtsConfiguration element from a new agent configuration and reconciles the running
 * message log listeners with it in two phases. StartConfigSteps resets the settings and the
 * pending lists, and chooses the storage and bookmark directories. ConfigReadStep parses the
 * settings and the mtsLogReader children. ConfigProcessStep then sorts every active listener into
 * the stop or update list and creates listeners for configurations that match no running listener.
 * ConfigurationComplete applies those lists and installs this object as the module's current
 * configurator, while ConfigurationAbort drops them, so these steps must run in that order on one
 * instance.
 */
namespace BrileRix.MTS
{
    using System;
    using System.Reflection;
    using System.Xml;
    using BrileRix.AgentNS;
    using BrileRix.AgentNS.BackplaneNS;
    using BrileRix.DOM;
    using BrileRix.Framework.IO;
    using BrileRix.Framework.Lang;
    using BrileRix.Framework.Util;
    using BrileRix.MsgLog;
    using BrileRix.Util.Text;
    using BrileRix.Wsutility.Messaging.Service;
    using BrileRix.Xmlaccess.Digester;
    using BrileRix.Xmlaccess.Utils;
    using BrileRix.Xmlaccess.Xml;
    using BrileRix.Logging;

public class MTSModuleConfigurator : ExtensionConfig
{
    private const String CLASS_LOCAL = "MTSModuleConfigurator";
    private static readonly String CLASS_NAME =
	Package.NAME + "." + CLASS_LOCAL;
    private static readonly Logger Logger = Logger.GetLogger(CLASS_NAME);
    private static readonly TextManager Errors = Package.Errors;

    private const String CFG_NS = "http://namespace.brilerix.com/amf";

    /// <summary>
    /// Matches mtsConfiguration elements at any depth below the node given to ConfigReadStep, using
    /// the ap prefix.
    /// </summary>
    private static readonly String MTS_CONFIG_XPATH =
	".//" + "ap" + ":" + "mtsConfiguration";

    private const bool DEFAULT_MTS_ENABLED = true;
    private const int DEFAULT_NUM_MTS_THREADS = 5;
    private const long DEFAULT_RESPONSE_TIMEOUT = 60000L; // of 1 minute
    private const int DEFAULT_MAX_EXCHANGE_Q_SIZE = -1;   // of unlimited size

    /// <summary>
    /// Becomes true after the first mtsConfiguration element is read; any further element in the
    /// same run is reported as an error and ignored.
    /// </summary>
    private bool IsConfigured;
    private MTSModule MtsModule;
    StandardBackplane Backplane;
    MessageService MsgSvc;
    MTSExchangeProcessingManager MtsManager;

    JFile StorageDir;
    JFile BookmarkDir;

    // MTS CONFIGURATION:
    private bool MtsEnabled;
    private int NumMtsThreads;
    private long ResponseTimeoutMillis;
    private int MaxExchangeQueueSize;
    /// <summary>
    /// Filled by ConfigReadStep; ConfigProcessStep removes each configuration it matches to a
    /// running listener, so whatever remains describes listeners that must be created.
    /// </summary>
    private IJList NewMsgLogListenerConfigs;
    /// <summary>
    /// These three pending lists are filled by ConfigProcessStep and emptied by either
    /// ConfigurationComplete or ConfigurationAbort.
    /// </summary>
    private IJList ToBeStopped;
    private IJList ToBeUpdated;
    private IJList ToBeStarted;

internal MTSModuleConfigurator(MTSModule mts)
{
    MtsModule = mts;
}

public virtual void StartConfigSteps(AgentConfig newConf)
{
    String msg = Errors.GetText("configuring-mts-module", "startConfigSteps");
    Logger.Log(Level.FINE,  msg);

    Backplane = (StandardBackplane) MtsModule.GetBackplane();
    MsgSvc = Backplane.GetMessagingSystem();

    IsConfigured = false;

    String dir = null;
    // The persistent directory is preferred; a container that throws NotSupportedException for it
    // falls back to its log directory.
    try {
	dir = Backplane.GetContainer().GetPersistentDirectory();
    }
    catch (NotSupportedException) {
	dir = Backplane.GetContainer().GetLogDirectory();
    }
    StorageDir = new JFile(dir);

    // If building this path fails, the error is reported on newConf and BookmarkDir keeps whatever
    // value it had before.
    try {
	// Bookmarks are kept under StorageDir/brilerix/MessageLogBookmarks.
	BookmarkDir = new JFile(new JFile(StorageDir, "brilerix"), "MessageLogBookmarks");
    }
    catch (System.Exception ex) {
	msg = Errors.GetText("unexpected-config-exception", "startConfigSteps", ex);
	Logger.Severe(msg);
	newConf.ReportError(ErrorList.ERROR, null, ex, msg, null);
    }

    // If no mtsConfiguration element is found, these values stay as set here: MTS stays disabled
    // and ConfigProcessStep will stop every active listener.
    MtsEnabled = false;
    NumMtsThreads = -1;
    ResponseTimeoutMillis = DEFAULT_RESPONSE_TIMEOUT;
    MaxExchangeQueueSize = -1;
    NewMsgLogListenerConfigs = new JLinkedList();
    ToBeStopped = new JLinkedList();
    ToBeUpdated = new JLinkedList();
    ToBeStarted = new JLinkedList();

    // The rule is registered under CFG_NS, and the push must stay paired with the pop below.
    newConf.PushNamespaceURI(CFG_NS);

    // For the proxy, register a rule for the "useMtsListener" attribute
    // of "listenerConfig".
    if (Backplane.GetAgentType() == AgentType.PROXY) {
	newConf.AddRule("listenerConfig", "useMtsListener", MTSConstants_Constants.MTS_LISTENER_USAGE_CLASS);
    }

    newConf.PopNamespaceURI();
}
public virtual void EndConfigSteps(AgentConfig newConf)
{
    Logger.Log(Level.FINE,
	       Errors.GetText("configuring-mts-module", "endConfigSteps"));
}

public virtual void ConfigReadStep(AgentConfig newConf,
				   XmlNode configDoc, ConfigStep step)
{
    String msg = Errors.GetText("configuring-mts-module", "configReadStep");

    Logger.Fine(msg);

    bool isRead = false;

    NodeIterator iter = newConf.GetNodeIterator(configDoc, MTS_CONFIG_XPATH);

    if (iter != null) {
	// The loop ends at the first node that is not an element, as well as at the end of the
	// iteration.
	for(XmlNode node = iter.NextNode();
	    node != null && node is XmlElement; node = iter.NextNode()) {
	    msg = Errors.GetText("found-ap-element", "mtsConfiguration");
	    Logger.Config(msg);

	    if (IsConfigured) {
		msg = Errors.GetText("multiple-mts-configs");
		Logger.Severe(msg);
		newConf.ReportError(ErrorList.ERROR, node, null, msg, null);
	    }

	    else {
		XmlElement cfgElem = (XmlElement) node;

		String attrName = null;
		String attrType = null;
		// attrName and attrType are set before each parse so the catch can name the attribute that
		// failed. Attributes after the failing one keep their reset values: a bad numberMtsThreads
		// leaves NumMtsThreads at -1 and MaxExchangeQueueSize at -1.
		try {
		    attrName = "enable"; attrType = "a boolean";
		    MtsEnabled = GetBoolAttr(cfgElem, attrName, DEFAULT_MTS_ENABLED);

		    attrName = "numberMtsThreads"; attrType = "an integer";
		    NumMtsThreads = GetIntAttr(cfgElem, attrName, DEFAULT_NUM_MTS_THREADS);

		    attrName = "responseTimeoutMillis"; attrType = "a long";
		    ResponseTimeoutMillis = GetLongAttr(cfgElem, attrName, DEFAULT_RESPONSE_TIMEOUT);

		    attrName = "maxExchangeQueueSize"; attrType = "an integer";
		    MaxExchangeQueueSize = GetIntAttr(cfgElem, attrName, DEFAULT_MAX_EXCHANGE_Q_SIZE);
		}
		catch (FormatException) {
		    String attrVal = cfgElem.GetAttribute(attrName);
		    msg = Errors.GetText("bad-attr-value-type", attrName, attrType, attrVal);
		    Logger.Severe(msg);
		    newConf.ReportError(ErrorList.ERROR, cfgElem, null, msg, null);
		}

		// Reader configurations are collected only when MTS is enabled, and only from mtsLogReader
		// children in CFG_NS; other children are ignored.
		NewMsgLogListenerConfigs = new JLinkedList();
		if (MtsEnabled) {
		    for (XmlElement mllElem = BrileRix.Xmlaccess.Xml.DOM.GetFirstChildElement(cfgElem, CFG_NS);
			 mllElem != null;
			 mllElem = BrileRix.Xmlaccess.Xml.DOM.GetNextElement(mllElem, CFG_NS)) {

			if ("mtsLogReader".Equals(mllElem.LocalName)) {
			    MessageLogListener.Configuration config =
				new MessageLogListener.Configuration(mllElem, StorageDir);
			    NewMsgLogListenerConfigs.Add(config);
			}
		    }
		}

		IsConfigured = true;
		isRead = true;
	    }
	}
    }

    if (isRead) {
	// With MTS enabled and all defaults, the arguments are "is", "5", "60000" and "-1".
	String[] settingArgs = new String[] {
	    (MtsEnabled ? "is" : "is NOT"),
	    "" + NumMtsThreads,
	    "" + ResponseTimeoutMillis,
	    "" + MaxExchangeQueueSize
	};

	msg = Errors.GetText("mts-module-settings", settingArgs);

	JSystem.Err.Println(msg);
	Logger.Config(msg);

	// Each reader configuration is numbered in list order, starting at 0.
	int mllIndex = 0;
	for (IJIterator iterMll = NewMsgLogListenerConfigs.Iterator(); iterMll.HasNext();) {
	    MessageLogListener.Configuration config =
		(MessageLogListener.Configuration) iterMll.Next();

	    msg = config.FormatConfig(mllIndex);
	    JSystem.Err.Println(msg);
	    Logger.Config(msg);
	    ++mllIndex;
	}
    }
}

public virtual void ConfigProcessStep(AgentConfig newConf, ConfigStep step)
{
    String msg = Errors.GetText("configuring-mts-module", "configProcessStep");
    Logger.Log(Level.FINE, msg);

    if (MtsEnabled) {

	// A matched configuration is removed from the new list, so it cannot match a second listener
	// and is not treated as a new one.
	for (IJIterator iterMll = MTSModule.ActiveMsgLogListeners.Iterator();
	     iterMll.HasNext();) {
	    MessageLogListener mll = (MessageLogListener) iterMll.Next();

	    MessageLogListener.Configuration mllConfig =
		FindMatchingMll(mll, NewMsgLogListenerConfigs);
	    if (mllConfig == null) {
		mll.PrepareToBeStopped();
		ToBeStopped.Add(mll);
	    }
	    else {
		mll.PrepareToBeUpdated(mllConfig);
		ToBeUpdated.Add(mll);
		NewMsgLogListenerConfigs.Remove(mllConfig);
	    }
	}

	// IIF there are any left... THEY ARE NEW !!!
	if (NewMsgLogListenerConfigs != null &&
	    !NewMsgLogListenerConfigs.IsEmpty()) {

	    for (IJIterator iter = NewMsgLogListenerConfigs.Iterator();
		 iter.HasNext();) {
		MessageLogListener.Configuration mllCfg =
		    (MessageLogListener.Configuration) iter.Next();

		// The new listener gets the messaging service and the bookmark directory before it is
		// prepared.
		MessageLogListener newMll = new MessageLogListener();
		newMll.Init(MsgSvc);
		newMll.Config(newConf, BookmarkDir, mllCfg);

		try {
		    newMll.PrepareToBeStarted();
		}
		catch (MessageLogRuntimeException e) {
		    // A missing implementation type is reported with the inner exception as cause. An
		    // IllegalLogPositionException is reported with its own message and no cause, and any
		    // other failure is reported with the exception itself as cause.
		    System.Exception inner = e.InnerException;
		    if ((inner != null) && (inner is ReflectionTypeLoadException)) {
			msg = Errors.GetText("cannot-find-log-reader-impl-class", inner.Message);
		    }
		    else if (e is IllegalLogPositionException) {
			msg = e.Message;
			inner = null;
		    }
		    else {
			msg = Errors.GetText("exception-starting-log-reader", e);
			inner = e;
		    }
		    Logger.Severe(msg);
		    XmlElement cfgErrorElem = newMll.GetLogReaderConfiguration().GetLogReaderElem();
		    newConf.ReportError(ErrorList.ERROR, cfgErrorElem, inner, msg, null);
		}
		catch (System.IO.IOException e) {
		    msg = Errors.GetText("exception-starting-log-reader", e);
		    Logger.Severe(msg);
		    XmlElement cfgErrorElem = newMll.GetLogReaderConfiguration().GetLogReaderElem();
		    newConf.ReportError(ErrorList.ERROR, cfgErrorElem, e, msg, null);
		}

		// The listener is queued for starting whether or not preparation threw.
		ToBeStarted.Add(newMll);
	    }
	}
    }
    else {

	// With MTS disabled, every active listener is prepared for stopping.
	for (IJIterator iterMll = MTSModule.ActiveMsgLogListeners.Iterator();
	     iterMll.HasNext();) {
	    MessageLogListener mll = (MessageLogListener) iterMll.Next();
	    mll.PrepareToBeStopped();
	    ToBeStopped.Add(mll);
	}
    }
}

public virtual void ConfigurationComplete(AgentConfig newConf)
{
    String msg = Errors.GetText("configuring-mts-module", "configurationComplete");
    Logger.Log(Level.FINE, msg);
    
    MtsManager = MTSExchangeProcessingManager.GetMtsManager();
    // When MTS is enabled, the manager reads the new settings from this configurator. When it is
    // disabled, the manager is unconfigured only if the previous configurator had MTS enabled.
    if (MtsEnabled) {
	MtsManager.UseNewConfig(this);
    }
    else {
	if (MtsModule.GetCurrentConfigurator().IsMtsEnabled()) {
	    MtsManager.UnConfigure();
	}
    }

    // Stopped listeners leave the active set first, updates come next, and new listeners are added
    // and started last. Each list is cleared so that a later call does not apply it again.
    for (IJIterator iterMll = ToBeStopped.Iterator(); iterMll.HasNext();) {
	MessageLogListener mll = (MessageLogListener) iterMll.Next();
	mll.Stop();
	MTSModule.ActiveMsgLogListeners.Remove(mll);
    }
    ToBeStopped.Clear();

    // Do this BEFORE bringing "new" MLL's online
    for (IJIterator iterMll = ToBeUpdated.Iterator(); iterMll.HasNext();) {
	MessageLogListener mll = (MessageLogListener) iterMll.Next();
	mll.Update();
    }
    ToBeUpdated.Clear();

    for (IJIterator iterMll = ToBeStarted.Iterator(); iterMll.HasNext();) {
	MessageLogListener mll = (MessageLogListener) iterMll.Next();
	MTSModule.ActiveMsgLogListeners.Add(mll);
	mll.Start();
    }
    ToBeStarted.Clear();

    // Installing this configurator last means that the check on the current configurator during
    // the next run sees this run's MtsEnabled.
    MtsModule.SetCurrentConfigurator(this);
}
/// <summary>
/// Each pending listener is told to drop its prepared change; the active set is never modified
/// here.
/// </summary>
public virtual void ConfigurationAbort(AgentConfig newConf)
{
    String msg = Errors.GetText("configuring-mts-module", "configurationAbort");
    Logger.Log(Level.FINE, msg);

    for (IJIterator iterMll = ToBeStopped.Iterator(); iterMll.HasNext();) {
	MessageLogListener mll = (MessageLogListener) iterMll.Next();
	mll.ForgetAboutStopping();
    }
    ToBeStopped.Clear();

    for (IJIterator iterMll = ToBeUpdated.Iterator(); iterMll.HasNext();) {
	MessageLogListener mll = (MessageLogListener) iterMll.Next();
	mll.ForgetAboutUpdating();
    }
    ToBeUpdated.Clear();

    for (IJIterator iterMll = ToBeStarted.Iterator(); iterMll.HasNext();) {
	MessageLogListener mll = (MessageLogListener) iterMll.Next();
	mll.ForgetAboutStarting();
    }
    ToBeStarted.Clear();
}

/// <summary>
/// Returns the first configuration, in list order, that the listener accepts through
/// IsUpdatableWith. It returns null for a null or empty list, or when nothing matches.
/// </summary>
private static MessageLogListener.Configuration FindMatchingMll(MessageLogListener mll, IJList mllCfgList)
{
    MessageLogListener.Configuration match = null;

    if (mllCfgList != null && !mllCfgList.IsEmpty()) {
	for (IJIterator iter = mllCfgList.Iterator();
	     (match == null) && iter.HasNext();) {
	    MessageLogListener.Configuration mllCfg =
		(MessageLogListener.Configuration) iter.Next();

	    if (mll.IsUpdatableWith(mllCfg)) {
		match = mllCfg;
	    }
	}
    }

    return match;
}

public virtual bool IsMtsEnabled() { return MtsEnabled; }
public virtual int GetNumMtsThreads() { return NumMtsThreads; }
public virtual long GetResponseTimeoutMillis() { return ResponseTimeoutMillis; }
public virtual int GetMaxExchangeQueueSize() { return MaxExchangeQueueSize; }
public virtual JFile GetBookmarkDir() { return BookmarkDir; }

/// <summary>
/// A missing attribute gives the default, and an empty or blank value gives true. A value with a
/// leading digit is parsed as an integer and is true when nonzero, so "0" is false and "2" is true;
/// "1x" is false when the parse throws. Otherwise only "true", "on" or "yes", in any case, give
/// true, so "-1" or "no" give false.
/// </summary>
internal static bool GetBoolAttr(XmlElement elem, String attrName,
				 bool defaultValue)
{
    XmlAttribute attr = elem.GetAttributeNode(attrName);
    if (attr == null) {
	return defaultValue;
    }

    String val = attr.Value;
    if (val == null) {
	return true;
    }
    val = val.Trim();
    if (val.Length == 0) {
	return true;
    }

    if (Char.IsDigit(val[0])) {
	bool retBool = false;
	try {
	    int tmp = JInteger.ParseInt(val);
	    retBool = (tmp != 0);
	}
	catch (FormatException) {
	    retBool = false;
	}
	return retBool;
    }

    switch (val[0]) {
    case 'T': case 't':
	if (StringSupport.EqualsIgnoreCase(val, "true")) {
	    return true;
	}
	break;
    case 'O': case 'o':
	if (StringSupport.EqualsIgnoreCase(val, "on")) {
	    return true;
	}
	break;
    case 'Y': case 'y':
	if (StringSupport.EqualsIgnoreCase(val, "yes")) {
	    return true;
	}
	break;
    }

    return false;
}

/// <summary>
/// XmlElement.GetAttribute returns an empty string for a missing attribute, so missing and empty
/// values both yield the default.
/// </summary>
internal static String GetStrAttr(XmlElement elem, String attrName,
				  String defaultValue)
{
    String s = elem.GetAttribute(attrName);
    if (s == null || "".Equals((Object)s)) {
	s = defaultValue;
    }
    return s;
}

/// <summary>
/// A missing or empty attribute gives the default; any exception from the parse reaches the caller,
/// where ConfigReadStep catches FormatException.
/// </summary>
internal static int GetIntAttr(XmlElement elem, String attrName,
			       int defaultValue)
{
    String s = elem.GetAttribute(attrName);

    int i = 0;
    if (s == null || "".Equals((Object)s)) {
	i = defaultValue;
    }
    else {
	i = JInteger.ParseInt(s);
    }

    return i;
}

/// <summary>
/// Follows the same rules as GetIntAttr, using a long parse.
/// </summary>
internal static long GetLongAttr(XmlElement elem, String attrName,
				 long defaultValue)
{
    String s = elem.GetAttribute(attrName);

    long lng = 0L;
    if (s == null || "".Equals((Object)s)) {
	lng = defaultValue;
    }
    else {
	lng = JLong.ParseLong(s);
    }

    return lng;
}

public virtual MTSModule GetMTSModule() { return MtsModule; }

/// <summary>
/// The name and version come from the module viewed as an Extension.
/// </summary>
public virtual String GetName() { return (MtsModule as Extension).GetName(); }
public virtual String GetVersion() { return (MtsModule as Extension).GetVersion(); }
}
}
