/*
 * Represents one log destination: a list of LogHandler objects built from the children of a
 * logDestination node, plus a ReferenceableSupport that supplies its name and can mark it as a
 * reference to another destination. The context snapshot destination instead gets a single
 * JavaLogHandler at level FINER. Log hands each record to every handler in order. Then, if the
 * owning configuration's publisher has subscribers for this destination's name, Log wraps the
 * message text in a SOAP envelope and publishes it as UTF-8 bytes. The synopsis is fixed during
 * configuration.
 */
using System;
using System.Text;
using System.Xml;

using BrileRix.AgentNS.BackplaneNS.Intrinsics;

using LogRecord = BrileRix.AgentNS.BackplaneNS.Intrinsics.LogRecord;
using BrileRix.AgentNS.Ref;
using BrileRix.AgentNS.Subscribe;
using BrileRix.DOM;
using BrileRix.Framework.IO;
using BrileRix.Framework.Lang;
using BrileRix.Framework.Util;
using BrileRix.Logging;
using BrileRix.Xmlaccess.Soap;
using BrileRix.Xmlaccess.Utils;
using BrileRix.Xmlaccess.Xml;
using static BrileRix.Xmlaccess.Xml.XMLCreator;

namespace BrileRix.AgentNS.Log {

class LogDestinationImpl : AgentConfigItem, LogDestination, Referenceable {

    private const string PACKAGE_NAME = "com.brilerix.agent.log";
    private static readonly  string CLASS_NAME = PACKAGE_NAME + ".LogDestination";
    private static Logger Logger = Logger.GetLogger(CLASS_NAME);
    /// <summary>
    /// These element templates are shared by all instances. The static constructor adds the
    /// namespace declaration once.
    /// </summary>
    private static XMLElm LogMessage = new XMLElm("ap" + ":log");
    private static XMLElm MessageArg = new XMLElm("message");
    /// <summary>
    /// Stays null until a constructor sets it. Every name and reference method dereferences it.
    /// </summary>
    private  ReferenceableSupport Ref = null;
    private  JArrayList Handlers;
    private readonly  Publisher Pub;
    /// <summary>
    /// Stays null for reference destinations, because Configure returns early. GetSynopsis then
    /// asks the target instead.
    /// </summary>
    private  string Synopsis = null;

    static LogDestinationImpl() {
        LogMessage.AddAttr(new XMLNamespace("ap", "http://namespace.brilerix.com/amf"));
    }

    public LogDestinationImpl(AgentConfig conf, XmlNode root, LogConfig parent) : base (conf, root) {
        // _AP_Init must run first, so that Handlers exists before Configure adds to it.
        _AP_Init();

        // Read from the parent before Configure runs. It is null when the parent found no
        // subscription module.
        this.Pub = parent.GetPublisher();
        // The parent must really be a LogConfigImpl, or the cast throws InvalidCastException.
        Configure(conf, root, (LogConfigImpl) parent);
    }

    public LogDestinationImpl(AgentConfig conf, QName name, LogConfig parent) : base (conf) {
        _AP_Init();

        Pub = parent.GetPublisher();


        // for context snapshot destination
        this.Ref = new ReferenceableSupport(conf, name, this);

        // This destination has no configuration node, and this handler is its only one.
        JavaLogHandler jdkLog = new JavaLogHandler();
        jdkLog.Configure(conf, CLASS_NAME, "FINER");
        jdkLog.SetDestinationName(GetPrintableName());
        Handlers.Add(jdkLog);
    }

    public virtual string GetSynopsis() {
        if (Ref.IsReference()) {
        // The reference is resolved again on every call, and the target supplies the synopsis.
        return ((LogDestination) Ref.ResolveRef()).GetSynopsis();
        }
        return Synopsis;
    }

    public virtual void Log(Context ctx, Action action, LogRecord rec) {
        for (int i = 0, n = Handlers.Size(); i < n; i++) {
        LogHandler h = (LogHandler) Handlers.Get(i);

        try {
        h.Log(ctx, action, rec);
        }
        catch (ActionException e) {
        Logger.Log(Level.WARNING, "A unclassified problem has prevented the " +
            GetPrintableName() + " log action from logging: " + e.Message + ".");
        // An ActionException is logged as a warning and rethrown. The remaining handlers and the
        // publish step are then skipped.
        throw;
        }
        catch (System.Threading.ThreadAbortException) {
        throw;
        }
        catch (Exception e) {

        // Any other failure is logged as SEVERE with its stack trace, and the loop goes on to the
        // next handler.
        JStringWriter  buff = new JStringWriter();
        JPrintWriter pw = new JPrintWriter(buff);
        ThrowableSupport.printStackTraceToWriter(e, pw);

        Logger.Log(Level.SEVERE, "An internal failure has prevented the " +
            GetPrintableName() + " log action from logging: " + e.ToString() +
            "\n: Stack trace follows:\n" + buff.ToString());
        }
        }

        // This is equivalent to Pub != null && Pub.HasSubscribers(name). Without subscribers, no
        // message is built.
        if (!(Pub == null || !Pub.HasSubscribers(GetQName()))) {
        SOAPCreator msg = new SOAPCreator();
        msg.SoapHeader();
        msg.BeginElement(LogMessage);
        XMLUtil.AddSenderInformation(GetConfig(), msg, GetQName());

        msg.BeginElement(MessageArg);
        msg.WriteText(rec.GetMessageString());

        msg.SoapTrailer();
        try {
        // The envelope text is sent to subscribers of this destination's QName as UTF-8 bytes.
        Pub.Publish(GetQName(), StringSupport.GetBytes(msg.ToString(), "UTF-8"));
        }
        catch (System.Threading.ThreadAbortException) {
        throw;
        }
        catch (Exception) {
        }
        }
    }

    private void Configure(AgentConfig conf, XmlNode root, LogConfigImpl parent)  {
        BaseConfigure(conf, root);

        // A reference has no handlers of its own, so the children are never read.
        this.Ref = new ReferenceableSupport(conf, root, parent, this);
        if (Ref.IsReference()) {
        return;
        }

        // Counts containerLog elements. The first is kept, and each later one is reported as an
        // error and skipped.
        int containerNum = 0;
        for (XmlNode n = root.FirstChild; n != null; n = n.NextSibling) {
        // Nodes outside the amf namespace are skipped, as are description elements below.
        if (!"http://namespace.brilerix.com/amf".Equals(NodeSupport.GetNamespaceURI(n))) {
        continue;
        }
        string name = n.LocalName;
        if (name == null) {
        continue;
        }

        LogHandler h = null;
        if (name.Equals("description")) {
        continue;
        }

        if (name.Equals("containerLog")) {
        if (++containerNum > 1) {
        conf.ReportError(ErrorList.ERROR, n, null,
            "multiple containerLogs in a single log destination aren''t allowed");
        continue;
        }
        }

        // The child element is turned into a handler object through the configuration. A null
        // result is still added to the list but gets no destination name.
        h = (LogHandler) conf.Digest(n);
        if (h != null) {
        h.SetDestinationName(GetPrintableName());
        }
        Handlers.Add(h);
        }

        // For a generated name, the synopsis lists the handler names. For example, two handlers
        // named A and B give "(A B)", while one handler gives just "A" with no parentheses.
        // Otherwise the synopsis is the QName text.
        if (Ref.HasGeneratedName()) {
        StringBuilder buf = new StringBuilder();
        if (Handlers.Size() > 1) {
        buf.Append("(");
        }
        for (int i = 0; i < Handlers.Size(); i++) {
        LogHandler h = (LogHandler) Handlers.Get(i);
        if (i > 0) {
        buf.Append(" ");
        }
        if (h != null) {
        buf.Append(h.GetHandlerName());
        }
        }
        if (Handlers.Size() > 1) {
        buf.Append(")");
        }
        Synopsis = buf.ToString();
        }
        else {
        Synopsis = GetQName().ToString();
        }
    }

    public virtual QName GetQName() {
        return Ref.GetQName();
    }
    public virtual string GetPrintableName() {
        return Ref.GetPrintableName();
    }
    public virtual bool IsReference() {
        return Ref.IsReference();
    }
    public virtual bool HasGeneratedName() {
        return Ref.HasGeneratedName();
    }
    public virtual Referenceable CompileRef() {
        return Ref.CompileRef();
    }

    public virtual Referenceable ResolveRef() {
        return Ref.ResolveRef();
    }

    public virtual QName GetPublishedName() {
        return GetQName();
    }

    /// <summary>
    /// Forwards completion to each handler in list order, skipping null entries.
    /// </summary>
    public virtual void WsComplete(AgentConfig conf) {
        for (int i = 0, n = Handlers.Size(); i < n; i++) {
        LogHandler handler = (LogHandler) Handlers.Get(i);
        if (handler != null) {
        handler.WsComplete(conf);
        }
        }
    }

    private void _AP_Init() {
        this.Ref = null;
        Handlers = new JArrayList();
    }
}
}
