/*
 * Plugs logging into the backplane. Initialize creates the MessageHistoryManager,
 * InitializationComplete fetches the subscription module and throws if it is missing, and
 * GetConfigurator returns a fresh LogConfigImpl that shares this facility and manager. The
 * facility also keeps a filename-keyed map of file handler instances and a static token-to-type
 * map.
 */
using System;

using BrileRix.AgentNS.Subscribe;
using BrileRix.AgentNS.Log.Traffic;
using BrileRix.Framework.Util;
using BrileRix.Logging;

namespace BrileRix.AgentNS.Log {

public class LogFacility : Facility {

    private const string PACKAGE_NAME = "com.brilerix.agent.log";
    private const string CLASS_LOCAL = "LogFacility";
    private const string FACILITY_NAME = "com.brilerix.log";
    private const string FACILITY_DESC = "Logging mechanisms";
    private const string FACILITY_VER = "0.1";
    private static readonly  string CLASS_NAME = PACKAGE_NAME + "." + CLASS_LOCAL;
    private static Logger Logger = Logger.GetLogger(CLASS_NAME);
    internal  Backplane Backplane;
    internal  SubscriptionModule Subscribe;
    /// <summary>
    /// Keyed by each instance's GetFilename value. PutFile replaces any earlier entry with the same
    /// name.
    /// </summary>
    internal  JHashMap Files;
    internal  MessageHistoryManager Traffic;

    // mapping from log data to logger class
    private static readonly  IJMap LoggerClasses = new JHashMap();
    public LogFacility() : base(FACILITY_NAME, FACILITY_DESC, FACILITY_VER) {
        _AP_Init();
    }

    public override ExtensionConfig GetConfigurator() {
        // Traffic is still null if this is called before Initialize.
        return new LogConfigImpl(this, Traffic);
    }

    public override void Initialize(Backplane bp) {
        this.Backplane = bp;

        Traffic = new MessageHistoryManager();
        Traffic.Initialize(bp, this);
    }

    public virtual MessageHistoryManager GetMessageHistoryManager() {
        return Traffic;
    }

    /// <summary>
    /// Runs after Initialize, so Backplane is already set.
    /// </summary>
    public override void InitializationComplete() {
        string MODULE = "com.brilerix.subscribe";
        Subscribe = (SubscriptionModule) Backplane.GetModule(MODULE);
        if (Subscribe == null) {
        throw new InvalidOperationException("Subscription module isn't available as " +
            MODULE + "!");
        }
    }

    public override void Destroy(Backplane bp) {
        if (Traffic != null) {
        // Flushes history only if Initialize created the manager.
        Traffic.FlushAll();
        }
    }

    public virtual FileHandler.FileInstance GetFile(string filename) {
        return (FileHandler.FileInstance) Files.Get(filename);
    }

    public virtual void PutFile(FileHandler.FileInstance file) {
        Files.Put(file.GetFilename(), file);
    }

    /// <summary>
    /// Returns a fixed "1.0", independent of the version string passed to the base constructor.
    /// </summary>
    public override string GetVersion() {
        return "1.0";
    }

    public static void AddLoggerClass(string token, Type klass) {
        // LoggerClasses is static, so locking on the type object serialises puts and gets across
        // all instances.
        lock (typeof(LogFacility)) {
        LoggerClasses.Put(token, klass);
        }
    }
    public static Type GetLoggerClass(string token) {
        lock (typeof(LogFacility)) {
        return (Type) LoggerClasses.Get(token);
        }
    }
    private void _AP_Init() {
        Files = new JHashMap();
    }
}
}
