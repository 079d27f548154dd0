/*
 * Checks that a database can host the policy storekeeper and prepares it. It writes a connection
 * configuration, starts a local storekeeper, checks for, creates or drops its tables by trying
 * alternative SQL scripts, and runs single- and multi-threaded policy tests. Validate runs these
 * steps from a console. RemoteControl runs the same steps in a process that RemoteController
 * drives over a socket, one line-based command at a time. SkCommand and ImportPolicies list,
 * export, import and activate policy groups on a storekeeper reached through a WSDL or an address.
 * Initialize must succeed before the table, completion and test methods, which all work through
 * the static Controller.
 */
namespace BrileRix.Security.PRP.Util {
	using WsClientFacade = BrileRix.Wsutility.WsClientFacade;
    using System;
    using BrileRix.Security.PRP.Storekeeper;
    using BrileRix.Util;
    using BrileRix.Xmlaccess;
    using BrileRix.Xmlaccess.Xml;
    using BrileRix.Framework;
    using BrileRix.Framework.Lang;
    using BrileRix.Framework.IO;
    using BrileRix.Framework.Net;
    using BrileRix.Framework.Util;
    using System.Text;
    using BrileRix.Wsutility;
    using BrileRix.Wsutility.Wsdl;
    using BrileRix.Logging;
    using System.Threading;
    using ConsoleHandler = BrileRix.Logging.ConsoleHandler;
    /// <summary>
    /// The table methods call the static Controller rather than this instance. Every method that
    /// reports an outcome returns one of the status constants below, together with a StringBuilder
    /// report that holds the details.
    /// </summary>
    public class DBValidator : DBController {
        private const string PACKAGE_NAME = "com.brilerix.security.prp.util";
        /// <summary>
        /// These status codes are returned by the table, initialization and test methods. On the
        /// remote side they travel as the number after the colon in the error end-of-command line,
        /// so they must keep their numeric values. STATUS_INVALID_CMD_RCVED is produced only by
        /// SkCheckTables, when the READY prompt does not arrive.
        /// </summary>
        public const int STATUS_ERROR = 1;
        public const int STATUS_DBERROR = 2;
        public const int STATUS_OK = 3;
        public const int STATUS_NOTABLE = 4;
        public const int STATUS_SOMETABLE = 5;
        public const int STATUS_INVALID_CMD_RCVED = 6;
        // commands for remote controlling
        private const string SKC_INIT1 = "_SKC_INIT1_";
        /// <summary>
        /// INIT1 from the remote side, INIT2 from the controller and an EOC_OK reply form the
        /// opening handshake. After it, the remote side sends READY before each command and closes
        /// each command with an end-of-command line.
        /// </summary>
        private const string SKC_INIT2 = "_SKC_INIT2_";
        private const string SKC_READY = "_SKC_READY_";
        /// <summary>
        /// The controller matches the end markers with StartsWith, so the error marker can carry a
        /// status suffix. For example, "_SKC_EOC_ERR:4" is read back as STATUS_NOTABLE.
        /// </summary>
        private const string SKC_EOC_OK = "_SKC_EOC_OK";
        private const string SKC_EOC_ERR = "_SKC_EOC_ERR";
        private const string SKC_CLOSE = "_SKC_CLOSE_";
        // remote commands with argument
        internal const string SKC_SET_USERNAME = "_SKC_SET_USERNAME";
        /// <summary>
        /// Each SET command is followed by exactly one more line that holds the value.
        /// RemoteControl stores these values until INIT_START uses them.
        /// </summary>
        internal const string SKC_SET_PASSWORD = "_SKC_SET_PASSWORD";
        internal const string SKC_SET_JDBCDRIVER = "_SKC_SET_JDBCDRIVER";
        internal const string SKC_SET_JDBCURL = "_SKC_SET_JDBCURL";
        // remote functions
        internal const string SKC_INIT_START = "_SKC_INIT_START_";
        /// <summary>
        /// Each of these function commands maps to one DBValidator method in RemoteControl's
        /// dispatch loop, and its status decides which end-of-command marker is sent.
        /// </summary>
        internal const string SKC_INIT_COMPLETE = "_SKC_INIT_COMPLETE_";
        internal const string SKC_SCRIPT = "_SKC_SCRIPT_";
        internal const string SKC_CHECKTABLES = "_SKC_CHECKTABLES_";
        internal const string SKC_CREATETABLES = "_SKC_CREATETABLES_";
        internal const string SKC_DROPTABLES = "_SKC_DROPTABLES_";
        internal const string SKC_SQLTEST = "_SKC_SQLTEST_";
        internal const string SKC_MTTEST = "_SKC_MTTEST_";
        public const string RESOURCE_DEFAULT_POLICIES = "com.brilerix.security.defaultPolicies.xml";
        public const string RESOURCE_DEFAULT_ACF = "com.brilerix.security.StorekeeperDefaultConfig.acf";
        /// <summary>
        /// The SQL test command attaches a capturing handler to both of these loggers, so their
        /// output can be sent back with a failure report.
        /// </summary>
        public static Logger Logger = Logger.GetLogger("com.brilerix.security.prp.storekeeper");
        public static Logger LoggerDB = Logger.GetLogger("com.brilerix.datastore");
        /// <summary>
        /// When set, the group commands print stack traces and progress details to the console.
        /// </summary>
        public static bool Debug;
        private static readonly String CLASS_NAME = PACKAGE_NAME + ".DBValidator";
        /// <summary>
        /// Logs the socket protocol traffic of both RemoteControl and RemoteController.
        /// </summary>
        private static Logger Logrem = Logger.GetLogger(CLASS_NAME);
        /// <summary>
        /// A driver value that, only when running on .NET, makes Initialize name a different
        /// controller class in the generated configuration.
        /// </summary>
        public static string DOTNET_DRIVER_CLEANINIT = "cleanDotnet";
        /// <summary>
        /// Constructing any DBValidator makes it the static Controller, so the newest instance
        /// serves every later table operation.
        /// </summary>
        public DBValidator() {
            Controller = this;
        }
        /// <summary>
        /// Lets table operations go to another controller in place of this instance.
        /// </summary>
        public DBValidator(DBController c) {
            Controller = c;
        }

        /**
         * Scripts for creating the tables when none are found. For every
         * table, the scripts are tried in order until the first one succeeds.
         */
        public static string[] CreateGroupScripts= {
            "CREATE TABLE [@GROUPS]([@GID] INTEGER, [@GNAME] VARCHAR(255), PRIMARY KEY([@GID]))",
            "CREATE TABLE [@GROUPS]([@GID] INTEGER PRIMARY KEY, [@GNAME] VARCHAR(255))",
            "CREATE TABLE [@GROUPS]([@GID] INTEGER PRIMARY KEY, [@GNAME] VARCHAR)"
        };

        /// <summary>
        /// Index 1 in CreateTables. The first variants declare a foreign key into the groups table,
        /// so the groups table must exist first. The later variants drop the key or the column
        /// lengths, for databases that reject those forms.
        /// </summary>
        public static string[] CreateEntryScripts = {
            "CREATE TABLE [@PCATALOG]([@PID] INTEGER, [@TARGET] VARCHAR(255), [@GROUPID] INTEGER, [@DTYPE] VARCHAR(32), [@DTYPEVERSION] VARCHAR(12), [@VERSION] INTEGER, PRIMARY KEY ([@PID]), FOREIGN KEY ([@GROUPID]) REFERENCES [@GROUPS]([@GID]))",
            "CREATE TABLE [@PCATALOG]([@PID] INTEGER PRIMARY KEY, [@TARGET] VARCHAR(255), [@GROUPID] INTEGER REFERENCES [@GROUPS]([@GID]), [@DTYPE] VARCHAR(32), [@DTYPEVERSION] VARCHAR(12), [@VERSION] INTEGER)",
            "CREATE TABLE [@PCATALOG]([@PID] INTEGER PRIMARY KEY, [@TARGET] VARCHAR(255), [@GROUPID] INTEGER, [@DTYPE] VARCHAR(32), [@DTYPEVERSION] VARCHAR(12), [@VERSION] INTEGER)",
            "CREATE TABLE [@PCATALOG]([@PID] INTEGER, [@TARGET] VARCHAR, [@GROUPID] INTEGER, [@DTYPE] VARCHAR, [@DTYPEVERSION] VARCHAR, [@VERSION] INTEGER, PRIMARY KEY ([@PID]), FOREIGN KEY ([@GROUPID]) REFERENCES [@GROUPS]([@ID]))",
            "CREATE TABLE [@PCATALOG]([@PID] INTEGER PRIMARY KEY, [@TARGET] VARCHAR, [@GROUPID] INTEGER, [@DTYPE] VARCHAR, [@DTYPEVERSION] VARCHAR, [@VERSION] INTEGER)"
        };

        /// <summary>
        /// Index 2 in CreateTables. The second variant leaves out the VARCHAR length.
        /// </summary>
        public static string[] CreatePolicyScripts = {
            "CREATE TABLE [@PDATA]([@DID] INTEGER, [@LINE] INTEGER, [@DATA] VARCHAR(255))",
            "CREATE TABLE [@PDATA]([@DID] INTEGER, [@LINE] INTEGER, [@DATA] VARCHAR)"
        };

        /// <summary>
        /// Index 3 in CreateTables, and therefore the first table dropped by RemoveTables, which
        /// works backwards.
        /// </summary>
        public static string[] CreatePropertyScripts = {
            "CREATE TABLE [@PROPERTIES]([@PNAME] VARCHAR(32), [@VALUE] VARCHAR(255))",
            "CREATE TABLE [@PROPERTIES]([@PNAME] VARCHAR, [@VALUE] VARCHAR)",
        };

        /// <summary>
        /// AddPolicy appends "_" and the thread index to this text and uses it as each test rule's
        /// description, so every multi-threaded test policy is both large and distinct.
        /// </summary>
        internal static string LONG_DESC= "This is a pretty long description for the "+
            " policies and rules that we need to test because we are really "+
            " looking to test the multithread access in this case, so we need "+
            " to send over a pretty long XML document, so we are sure that there "+
            " is some processing happening while other threads are also trying "+
            " to access the storekeeper. If the string was small, processing "+
            " might be short, and parallel processing between threads maybe not "+
            " tested...";

        /// <summary>
        /// Used the same way as LONG_DESC, as the expression of each test rule, with the "_index"
        /// suffix making every policy different.
        /// </summary>
        internal static string LONG_EXPRESSION= "count(//*/aratherprettylong/document/that/never/ends)>0 "+
            "and age(!/theotherguy/thatdoesnt/wanttoblow/its/candles) and random(//mychangingmood)";

        /// <summary>
        /// Prints each log record as "&gt;&gt; Class.method message". Only the part of the source
        /// class name after its last dot is kept. For example, "a.b.DBValidator" becomes
        /// "DBValidator", and a name without a dot stays whole, because LastIndexOf returns -1 and
        /// the substring starts at 0.
        /// </summary>
        public class SimpleConsoleHandlerRem : ConsoleHandler {
            internal JPrintStream Out;
            public SimpleConsoleHandlerRem(JPrintStream @out) {
                this.Out = @out;
            }
            public override void Publish(LogRecord record) {
                String className= record.GetSourceClassName();
                className= className.Substring(className.LastIndexOf('.')+1);
                Out.Println(">> "+Support.ToString(className)+"."+Support.ToString(record.GetSourceMethodName())+
                    " "+Support.ToString(record.GetMessage()));
            }
        }
        /// <summary>
        /// Prints only the message of each record. The SQL test command points it at an in-memory
        /// stream so that log lines can be returned with a failure.
        /// </summary>
        public class SimpleConsoleHandler : ConsoleHandler {
            internal JPrintStream Out;
            public SimpleConsoleHandler(JPrintStream @out) {
                this.Out = @out;
            }
            public override void Publish(LogRecord record) {
                Out.Println(record.GetMessage());
            }
        }
        /// <summary>
        /// Always false here. It is virtual, so a subclass can report that its database creates the
        /// tables itself.
        /// </summary>
        public virtual bool HasAutomaticCreation(SKConfigJDBC config) {
            return false;
        }

        /// <summary>
        /// Adds the exception message and then its full stack trace, which is rendered into a char
        /// array writer so it can be appended as text.
        /// </summary>
        private void AppendException(StringBuilder sb, Exception e) {
            sb.Append("\nException: ").Append(e.Message).Append("\n");
            JCharArrayWriter cwriter = new JCharArrayWriter();
            JPrintWriter writer = new JPrintWriter(cwriter);
            ThrowableSupport.printStackTraceToWriter(e, writer);
            sb.Append(cwriter.ToString());
        }

        /// <summary>
        /// Set only while StartLocalStoreKeeper runs in Initialize. While it is set,
        /// InitializeValues returns early, so the controller values are loaded later by
        /// CompleteInitialize.
        /// </summary>
        internal static bool InitializingDB= false;

        /// <summary>
        /// Skips the base initialization while InitializingDB is set. Otherwise it behaves like the
        /// base method, which CompleteInitialize reaches by calling this method once the flag is
        /// cleared.
        /// </summary>
        public override void InitializeValues(SKConfig cfg) {
            if (InitializingDB)
                return; // the controller values must not be reset while the database is being initialized

            base.InitializeValues(cfg);
        }
        /// <summary>
        /// Shared by all instances and replaced by each constructor. CheckTables, CreateTables,
        /// RemoveTables and CompleteInitialize all act on whichever controller was set last.
        /// </summary>
        internal static DBControllerConfig Controller;
        /// <summary>
        /// Written by Initialize and read by CompleteInitialize, so CompleteInitialize needs a
        /// prior call to Initialize.
        /// </summary>
        internal SKConfig Config;
        /*
         * Builds a configuration from the given connection settings and
         * starts the local storekeeper with it.
         */
        public virtual int Initialize(StringBuilder report, string user, string password, string driver, string url) {
            // Builds the configuration XML as text. It has a root element with the namespace
            // attribute, a controller element, and a base element holding the user, password,
            // driver and URL, and it is closed through the root's start handle.
            XMLCreator config;
            config = new XMLCreator(false);
            XMLCreator.XMLElm topCfgElm;
            topCfgElm= new XMLCreator.XMLElm("ap:policyStoreConfiguration");
            XMLCreator.XMLNamespace nsap;
            nsap = new XMLCreator.XMLNamespace("ap", "http://namespace.brilerix.com/amf");
            topCfgElm.AddAttr(nsap);
            int topCfgElmStart;
            topCfgElmStart= config.BeginElement(topCfgElm);
            // The clean-init controller is chosen only when both conditions hold. Any other
            // driver, including null, names this class in the controller element instead.
            bool useFixedDotNetDB = ObjectUtil.IsDotNet()
                && driver != null && driver.Equals(DOTNET_DRIVER_CLEANINIT);
            if (useFixedDotNetDB) {
                config.WriteElement(SKConfig.CONTROLLER_TAG, "BrileRix.Security.PRP.Storekeeper.DBControllerCleanInit");
            } else {
                config.WriteElement(SKConfig.CONTROLLER_TAG, typeof(DBValidator).FullName);
            }
            config.BeginElement(SKConfig.CFGBASE);
            config.WriteElement(SKConfigJDBC.USER_TAG, user);
            config.WriteElement(SKConfigJDBC.PASSWD_TAG, password);
            config.WriteElement(SKConfigJDBC.DRIVER_TAG, driver);
            config.WriteElement(SKConfigJDBC.URL_TAG, url);
            config.EndElement(topCfgElmStart);

            DocumentInstance el;
            el = null;
            // Parses the generated text. A parse failure returns STATUS_ERROR, and the report then
            // holds the full XML so the offending value can be seen.
            try {
                el= DocumentInstanceFactory.Create(config.ToString(), false);
            }
            catch (Exception e) {
                report.Append("\nfailed to create an XML document for the configuration:\n");
                report.Append(config.ToString());
                AppendException(report, e);
                return STATUS_ERROR;
            }
            // Keeps the parsed configuration for CompleteInitialize before the storekeeper is
            // started with it.
            Config= SKConfig.NewInstance(el.GetDOM().DocumentElement);
            try {
                // Raising the flag around the start makes any InitializeValues call during the
                // start a no-op. The flag is cleared only when the start returns normally.
                InitializingDB= true;
            AccessManagerFactory.StartLocalStoreKeeper(Config);
                InitializingDB= false;
            }
            catch (Exception e) {
                report.Append("\ninitialization failed for the configuration:\n");
                report.Append(config.ToString());
                report.Append("\n\n");
                // A PRPException carries an extra reason string, which goes into the report ahead
                // of the generic message and stack trace.
                if (e is PRPException) {
                    report.Append(((PRPException)e).GetStringReason());
                }
                AppendException(report, e);
                // A failed start is reported as STATUS_DBERROR. Validate and RemoteControl only
                // check for anything other than STATUS_OK.
                return STATUS_DBERROR;
            }
            return STATUS_OK;
        }
        /// <summary>
        /// Second half of initialization, run after the tables exist. It passes the stored Config
        /// to the static Controller's InitializeValues and turns any exception into STATUS_ERROR
        /// with a stack trace in the report.
        /// </summary>
        public virtual int CompleteInitialize(StringBuilder report) {
            try {
                Controller.InitializeValues(Config);
                return STATUS_OK;
            }
            catch (Exception e) {
                AppendException(report, e);
                return STATUS_ERROR;
            }
        }
        /// <summary>
        /// Stops the local storekeeper. Validate calls it at the end of a full run, and
        /// RemoteControl calls it on CLOSE only after a successful INIT_START.
        /// </summary>
        public virtual void Terminate() {
            AccessManagerFactory.StopLocalStoreKeeper();
        }

        /**
         * check if the storekeeper tables already exist in the underlying
         * database. If only some of them are found, it lists which ones.
         */
        public virtual int CheckTables(StringBuilder report) {
            string[] tnames;
            // The expected table names come from the controller, so customized names are checked
            // as configured. With four names and two present the result is STATUS_SOMETABLE, with
            // none present STATUS_NOTABLE, and with all present STATUS_OK.
            tnames= Controller.ListTableNames();
            if (tnames .Length>0) {
                int tfound;
                tfound= 0;
                for (int i= 0; i<tnames.Length; i++) {
                    string tname= (string)tnames[i];
                    if (Controller.DbHasTable(tname))
                        tfound++;
                }
                if (tfound == 0) {
                    report.Append("no policy storekeeper table found");
                    return STATUS_NOTABLE;
                }
                else if (tfound < tnames.Length) {
                    report.Append("Only some of the policystorekeeper tables have ");
                    report.Append("been found. You need to either clean up your ");
                    report.Append("database because it contains a partial storekeeper");
                    report.Append("configuration, or change your database connection ");
                    report.Append("setting and configuration because it references ");
                    report.Append("another database using at least one table that ");
                    report.Append("has the same name:\n");
                    // The second pass asks the database again for each table and labels it found
                    // or missing, so the report names exactly which tables clash.
                    for (int i= 0; i<tnames.Length; i++) {
                        string tname= (string)tnames[i];
                        if (Controller.DbHasTable(tname))
                            report.Append("\nfound table name: "+Support.ToString(tname));
                        else
                            report.Append("\ncouldn't find table name: "+Support.ToString(tname));
                    }
                    return STATUS_SOMETABLE;
                }
                else return STATUS_OK;
            }
            else {
                // An empty name list is treated as a database error rather than as no tables,
                // because there would be nothing to check or create.
                report.Append("the storekeeper controller returned an empty list");
                report.Append("of table names. If the name of the tables have been");
                report.Append("customized, check the new table names configuration.");
                return STATUS_DBERROR;
            }
        }
        /**
         * This function creates the storekeeper tables in the database
         * described by the configuration. It tries to use different scripts,
         * one after each other to figure out which one seems to work. If
         * remote is set, the report only holds the scripts that were used.
         */
        public virtual int CreateTables(StringBuilder report, bool remote) {
            // Collects the outcome of every script attempt. It is appended to the report only when
            // creation fails.
            StringBuilder scriptReport= new StringBuilder();

            string[] tnames;
            tnames= Controller.ListTableNames();
            string[] createSdB= null;
            // Records, for each table index, the script text that worked, so the success report
            // can list exactly what ran.
            string[] usedScripts= new string[tnames.Length];
            // Starts false and becomes true as soon as any table has no working script. A true
            // value sends control to the rollback below.
            bool allOk= false;
            for (int idb= 0; idb<tnames.Length; idb++) {
                report.Append("  Trying to create table "+Support.ToString(tnames[idb])+"...");
                // The table position selects the script set: 0 groups, 1 entries, 2 policy data, 3
                // properties. Because tables are created in index order, groups exist before the
                // entries table that references them. A fifth name throws
                // InvalidOperationException.
                switch (idb) {
                    case 1:
                        createSdB= CreateEntryScripts;
                        break;
                    case 0:
                        createSdB= CreateGroupScripts;
                        break;
                    case 2:
                        createSdB= CreatePolicyScripts;
                        break;
                    case 3:
                        createSdB= CreatePropertyScripts;
                        break;
                    default:
                        throw new InvalidOperationException("Unknown table entry id");
                }

                bool scriptSucceeded= false;
                for (int iscript= 0; iscript<createSdB.Length; iscript++) {
                    string script= null;
                    try {
                        // Each script goes through the controller's ConvertSQLString before it
                        // runs. The script variable is kept so the catch block can report the
                        // converted text.
                        script= Controller.ConvertSQLString(createSdB[iscript]);
                        // Only a true result counts as success, and the break stops further
                        // variants. A false result without an exception moves to the next variant
                        // and adds nothing to scriptReport.
                        if (Controller.DbUpdate(script)) {
                            scriptReport.Append("\nSuccessfully created table ");
                            scriptReport.Append(tnames[idb]);
                            scriptReport.Append(" with the following:\n");
                            scriptReport.Append(script);
                            usedScripts[idb]= script;
                            scriptSucceeded= true;
                            break;
                        }
                    }
                    catch (Exception e) {
                        scriptReport.Append("\nFailed to create the table ");
                        scriptReport.Append(tnames[idb]);
                        scriptReport.Append(" with the following:\n");
                        scriptReport.Append(script);
                        scriptReport.Append("\n with the following exception:\n");
                        AppendException(scriptReport, e);
                    }
                }
                if (scriptSucceeded) {
                    report.Append("succeeded\n");
                }
                else {
                    report.Append("failed!\n");
                    allOk= true;
                }
            }
            if (allOk) {
                // Rollback drops every configured table name. Exceptions are ignored because
                // tables whose creation failed, or that come later in the list, may not exist.
                for (int j= 0; j<tnames.Length; j++) {
                    // if failed, we have to rollback table creation
                    try {
                        Controller.DbUpdate("DROP TABLE "+Support.ToString(tnames[j]));
                    }
                    catch (Exception) {}
                }
                report.Append("Failed to create the storekeeper tables:\n");
                report.Append(scriptReport);
                return STATUS_ERROR;
            }
            report.Append("\n  The tables have been created using:\n\n");
            // For a remote caller the progress lines are removed, so the report holds only the
            // scripts used, one per table, separated by blank lines.
            if (remote)
                StringBufferSupport.Delete(report, 0, report.Length);
            for (int i= 0; i<tnames.Length; i++) {
                report.Append("    ").Append(usedScripts[i]).Append("\n\n");
            }
            return STATUS_OK;
        }
        /*
         * Drops the storekeeper's tables in the data source.
         */
        public virtual int RemoveTables(StringBuilder report) {
            // Set to true when any DROP returns false or throws. The loop still tries the
            // remaining tables.
            bool allOk= false;
            string[] tnames;
            tnames= Controller.ListTableNames();
            // Drops in reverse order, so the entries table, which references groups, goes before
            // the groups table.
            for (int j= tnames.Length-1; j>=0; j--) {
                try {
                    if (!Controller.DbUpdate("DROP TABLE "+Support.ToString(tnames[j]))) {
                        allOk= true;
                    }
                }
                catch (Exception e) {
                    allOk= true;
                    // A null report is allowed. Validate passes null, and then failures show up
                    // only in the returned status.
                    if (report != null)
                        report.Append(e.Message);
                }
            }
            return (allOk)?STATUS_ERROR:STATUS_OK;
        }

        /// <summary>
        /// Shared status check for the tests. A non-OK status appends "test failed:" and the error
        /// info to the report, and the caller returns STATUS_ERROR.
        /// </summary>
        internal virtual bool IsOK(StringBuilder report, PRPStatus status) {
            if (status.GetStatus() != PRPStatus_Constants.OK) {
                report.Append("test failed: ").Append(status.GetErrorInfo());
                return false;
            }
            return true;
        }

        /// <summary>
        /// Builds and stores one test policy keyed by ps. For ps "3" the target is ("ws3", "op",
        /// 1), the rule text ends in "_3", and the rule's namespace map gets the prefix "myns3". It
        /// returns null, with the reason in the report, when the add fails.
        /// </summary>
        private Policy AddPolicy(PRPAccessor wAC, string ps, StringBuilder report) {
            Policy policy= wAC.NewPolicy();
            policy.GetTarget().SetTarget("ws"+Support.ToString(ps), "op", 1);
            policy.GetRuleList()
                .AddRule()
                .SetRule(Support.ToString(LONG_DESC)+"_"+Support.ToString(ps),
                    Support.ToString(LONG_EXPRESSION)+"_"+Support.ToString(ps), 0);
            NamespaceMap map= policy.GetRuleList().GetRule(0)
                .GetExpression().GetNamespaceMap();
            map.Add("ap", "http://namespace.brilerix.com/amf");
            map.Add("myns"+Support.ToString(ps), "http://namespace.cosmos:1999/moonbase/"+Support.ToString(ps));
            PRPStatus ret= wAC.Add(policy);
            if (!IsOK(report, ret))
                return null;
            return policy;
        }
        /// <summary>
        /// Both must stay above zero, because the progress figures divide by MaxLoops and by
        /// MaxLoops*MaxThreads.
        /// </summary>
        public static int MaxLoops= 500;
        public static int MaxThreads= 10;
        /// <summary>
        /// Adds one policy per thread in the active group, with auto-save on so the readers see
        /// them. Each ReaderThread then repeatedly reads its own policy through a separate read
        /// accessor while this thread polls progress. It returns STATUS_ERROR if any add fails, any
        /// reader faults, or progress stalls. The policies are removed afterwards in every case
        /// except a failed add.
        /// </summary>
        public virtual int CompatibilityTestsMT(StringBuilder report, JPrintStream @out, bool remote) {
            AccessManager accessManager = AccessManagerFactory.GetAccessManager();
            Policy[] policies= new Policy[MaxThreads];
            ReaderThread[] readers= new ReaderThread[MaxThreads];
            PRPAccessor wpa= accessManager.GetWriteAccessor();
            wpa.SetAutoSave(true);
            for (int i= 0; i<policies.Length; i++) {
                policies[i]= AddPolicy(wpa, JInteger.ToString(i), report);
                if (policies[i] == null) {
                    return STATUS_ERROR;
                }
            }
            for (int i= 0; i<policies.Length; i++) {
                // Thread ids read like "RT-3/10": a 1-based index and the total. Log uses the id
                // to prefix a fault message in the shared report.
                readers[i]= new ReaderThread("RT-"+(i+1)+"/"+policies.Length,
                                             accessManager.GetReadAccessor(),
                                             policies[i],
                                             report);
                ThreadSupport.newRunnableThread(readers[i]).Start();
            }

            if (@out != null && !remote) {
                @out.Println("\n      Starting "+MaxThreads+
                                " thread(s) for "+MaxLoops+" request(s) each:\n");
            }

            // Stall detection: if the total request count is unchanged for ten consecutive polls,
            // the wait ends. Polls are 2 s apart, or 1 s when remote, so a local stall is declared
            // after about 20 s without progress.
            int sleepTimes= 10;
            int oldComCount= 0;
            int sleepTimesLeft= sleepTimes;
            bool fini;
            do {
                try {
                   Thread.Sleep((remote) ? 1000 : 2000);
                } catch(ThreadInterruptedException) {}
                fini= true;
                int comCount= 0;
                for (int i= 0; i<policies.Length; i++) {
                    if (readers[i].IsDone()) {
                        // A finished thread counts as MaxLoops requests even if it stopped early
                        // on a fault, so the total can reach 100% while faults are reported
                        // separately.
                        comCount+= MaxLoops;
                    } else {
                        comCount+= readers[i].GetCount();
                        fini= false;
                    }
                }
                string progress;
                if (remote) {
                    // Remote progress is one overall percentage per line. With 10 threads of 500
                    // loops and 2500 requests done, 2500*100/5000 gives "50".
                    progress= Support.ToString(JInteger.ToString(comCount*100
                                       /(MaxLoops*MaxThreads)));
                } else {
                    progress= "      ";
                    for (int i= 0; i<policies.Length; i++) {
                        if (!readers[i].IsDone()) {
                            // Local progress lists only unfinished threads. A thread at count 200
                            // of 500 shows as "T3:40%", using integer division.
                            progress+= "T"+(i+1)+":"+readers[i].GetCount()*100/MaxLoops+"% ";
                            fini= false;
                        }
                    }
                }
                if (@out != null) {
                    @out.Println(progress);
                }
                // check if it seems blocked or deadlocked
                if (oldComCount == 0) {
                    // The first poll's count becomes the baseline, and no stall is counted against
                    // it.
                    oldComCount= comCount;
                }
                else if (oldComCount == comCount) {
                    sleepTimesLeft--;
                    if (sleepTimesLeft == 0) {
                        fini= true;
                    }
                }
                else {
                    // Any change in the count resets the stall budget to the full ten polls.
                    oldComCount= comCount;
                    sleepTimesLeft= sleepTimes;
                }
            } while (!fini);
            int ret= STATUS_OK;
            // A zero budget means the loop ended on a stall rather than on every thread being
            // done, which makes the result an error.
            if (sleepTimesLeft == 0) {
                report.Append("\nThe multi-threaded test timed out because ");
                report.Append("one or more threads didn't run to completion.");
                ret= STATUS_ERROR;
            }
            for (int i= 0; i<policies.Length; i++) {
                if (readers[i].HasFaulted())
                    ret= STATUS_ERROR;
                // Cleanup runs for every policy whatever the outcome, through the same write
                // accessor that added it.
                wpa.Remove(policies[i]);
            }
            return ret;
        }
        /// <summary>
        /// Runnable that reads one policy MaxLoops times and compares each result with the Clone
        /// taken at construction. Count, Done and Faulted are plain fields written by the reader
        /// and polled by the testing thread.
        /// </summary>
        internal class ReaderThread : IRunnable {
            internal string Id;
            internal Policy Policy;
            internal Target Target;
            internal PRPAccessor RAC;
            internal bool Faulted= false;
            internal StringBuilder Report;
            internal bool Done= false;
            internal int Count= 0;
            public ReaderThread(string id, PRPAccessor rAC, Policy p, StringBuilder report) {
                this.RAC= rAC;
                this.Id= id;
                // Comparisons use these Clone objects, not the instances held in the caller's
                // array.
                Policy= (Policy)p.Clone();
                Target= (Target)p.GetTarget().Clone();
                this.Report= report;
            }
            public virtual int GetCount() {
                return Count;
            }
            public virtual bool IsDone() {
                return Done;
            }
            public virtual bool HasFaulted() {
                return Faulted;
            }
            /// <summary>
            /// Several readers share one report, so appends are serialized on the report object.
            /// </summary>
            private void Log(string str) {
                lock(Report) {
                    Report.Append("ReaderThread ").Append(Id).Append(" faulted: ").Append(str);
                }
            }
            public virtual void Run() {
                try {
                    // Waits one second before the first request.
                    Thread.Sleep(1000);
                } catch(ThreadInterruptedException) {}
                try {
                    for (int i= 0; i<MaxLoops; i++) {
                        // make a difference with the cache
                        RAC.ClearCache(true);
                        PRPResult ret2= RAC.GetPolicy(Target);
                        // Incremented before the check, so a failing request is still counted in
                        // the progress.
                        Count++;
                        // A read is correct only when the status is OK, exactly one policy comes
                        // back, and it equals the Clone. The first mismatch logs the specific
                        // reason and stops this reader.
                        if (ret2.GetStatus() != PRPStatus_Constants.OK ||
                            ret2.Size() != 1 ||
                            !ret2.GetPolicy().Equals(Policy)) {
                            Faulted= true;
                            if (ret2.GetStatus() != PRPStatus_Constants.OK) {
                                Log("getPolicy failed: "+Support.ToString(ret2.GetErrorInfo()));
                            } else if (ret2.Size()!=1) {
                                Log("getPolicy result has size() = "+ret2.Size());
                            } else {
                                Log("\nExpected policy :\n"+Support.ToString(Policy.ValueOf())+
                                    "\nRetreived policy:\n"+
                                    Support.ToString(((Policy)ret2.GetPolicy()).ValueOf()));
                            }
                            break;
                        }
                    }
                } catch (Exception e) {
                    Faulted= true;
                    JCharArrayWriter cwriter = new JCharArrayWriter();
                    ThrowableSupport.printStackTraceToWriter(e,
                                                             new JPrintWriter(cwriter));
                    Log("Exception: "+e+"\n"+Support.ToString(cwriter.ToString()));
                }
                // Reached after a normal end, a break or a caught exception, so the polling loop
                // sees Done in each of these cases.
                Done= true;
            }
        }
        /// <summary>
        /// Runs a fixed sequence against the storekeeper, and any unexpected outcome returns
        /// STATUS_ERROR with the reason in the report. It reads an unused target and expects 0
        /// results, adds two policies, reads one back and lists both, and creates, activates and
        /// removes groups. It also edits one policy in another group and checks that duplicate
        /// group creation and removal of the active group are refused. Finally it restores the
        /// originally active group and removes the groups it created.
        /// </summary>
        public virtual int CompatibilityTests(StringBuilder report) {
            AccessManager accessManager= AccessManagerFactory.GetAccessManager();
            string groupname= "MYmyMYdefaultGroup";
            string groupname2= "MYmyMYmyAnotherGroup";
            string groupname3= "MYmyMYmyAnotherGroup2";
            PRPAccessor wAC= accessManager.GetWriteAccessor(groupname);
            PRPAccessor rAC= accessManager.GetReadAccessor(groupname);
            wAC.SetAutoSave(true);
            Target target= wAC.NewTarget("WSwsWS", "OPopOP", 1);
            PRPResult ret;
            // The target WSwsWS/OPopOP/1 is never added here, so the lookup must succeed with an
            // empty result.
            ret= rAC.GetPolicy(target);
            if (!IsOK(report, ret))
                return STATUS_ERROR;
            if (ret.Size() != 0) {
                report.Append("should have no elt instead of ").Append(ret.Size());
                return STATUS_ERROR;
            }
            Policy policy= wAC.NewPolicy();
            policy.GetTarget().SetTarget("WSWS", "OPOP", 2);
            Rule rule= policy.GetRuleList().AddRule();
            rule.SetRule("Description", "count(//*)", 0);
            PRPStatus stat= wAC.Add(policy);
            if (!IsOK(report, stat))
                return STATUS_ERROR;

            // Reads back by the target WSWS/OPOP/2 that was just added through the write accessor
            // with auto-save on.
            ret= rAC.GetPolicy(policy.GetTarget());
            if (!IsOK(report, ret))
                return STATUS_ERROR;
            if (ret.Size() != 1) {
                report.Append("should have one elt instead of ").Append(ret.Size());
                return STATUS_ERROR;
            }
            policy= wAC.NewPolicy();
            policy.GetTarget().SetTarget("WSWSWS", "OPOPOP", 2);
            rule= policy.GetRuleList().AddRule();
            rule.SetRule("Description2", "count_again(//*)", 100);
            stat= wAC.Add(policy);
            if (!IsOK(report, stat))
                return STATUS_ERROR;

            // The cache is cleared so the listing reflects both stored policies. The group must
            // then hold exactly these two.
            rAC.ClearCache();
            ret= rAC.ListPolicies();
            if (!IsOK(report, ret))
                return STATUS_ERROR;
            if (ret.Size() != 2) {
                report.Append("should have two elts instead of ").Append(ret.Size());
                return STATUS_ERROR;
            }
            // Remembered so that the originally active group can be restored at the end, before
            // the test groups are removed.
            string oldgroupname= accessManager.GetActiveGroup();
            stat= accessManager.CreateGroup(groupname2);
            if (!IsOK(report, stat))
                return STATUS_ERROR;

            stat= accessManager.SetActiveGroup(groupname2);
            if (!IsOK(report, stat))
                return STATUS_ERROR;

            // The first test group can be removed once another group is active.
            stat= accessManager.RemoveGroup(groupname);
            if (!IsOK(report, stat))
                return STATUS_ERROR;

            // creating an existing group must fail
            stat= accessManager.CreateGroup(groupname2);
            if (stat.GetStatus() == PRPStatus_Constants.OK) {
                report.Append("shouldn't be able to create again the same group name");
                return STATUS_ERROR;
            }

            stat= accessManager.CreateGroup(groupname3);
            if (!IsOK(report, stat))
                return STATUS_ERROR;

            // Exactly three groups must be listed here, so any other group already present in the
            // store makes the test fail.
            ret= accessManager.ListGroups();
            if (!IsOK(report, ret))
                return STATUS_ERROR;
            if (ret.Size() != 3) {
                report.Append("should have three groups instead of ").Append(ret.Size());
                return STATUS_ERROR;
            }
            // The accessor without a group name is used here, after the second test group was made
            // active.
            wAC= accessManager.GetWriteAccessor();
            Policy editPolicy= (Policy)policy.Clone();
            stat= wAC.Add(editPolicy);
            if (!IsOK(report, stat))
                return STATUS_ERROR;

            editPolicy.SetDescription("desc4policy");
            stat= wAC.Update(editPolicy);
            if (!IsOK(report, stat))
                return STATUS_ERROR;

            // Removal by target uses a Clone of the target of the policy added above.
            stat= wAC.Remove((Target)policy.GetTarget().Clone());
            if (!IsOK(report, stat))
                return STATUS_ERROR;

            // removing the active group must fail
            stat= accessManager.RemoveGroup(groupname2);
            if (stat.GetStatus() == PRPStatus_Constants.OK) {
                report.Append("shouldn't be able to remove the active group");
                return STATUS_ERROR;
            }

            // Reactivating the original group is what allows both test groups to be removed next.
            stat= accessManager.SetActiveGroup(oldgroupname);
            if (!IsOK(report, stat))
                return STATUS_ERROR;

            stat= accessManager.RemoveGroup(groupname2);
            if (!IsOK(report, stat))
                return STATUS_ERROR;

            stat= accessManager.RemoveGroup(groupname3);
            if (!IsOK(report, stat))
                return STATUS_ERROR;

            return STATUS_OK;
        }
        /// <summary>
        /// Non-interactive full run: configuration values are echoed, all tests run, no prompts are
        /// shown and no thread progress is printed.
        /// </summary>
        public static bool Validate(string username, string password, string jdbcDriver, string url, JPrintStream @out) {
            return Validate(username, password, jdbcDriver, url, @out, false, false, false);
        }

        /// <summary>
        /// Console driver for the numbered steps: initialize, check or create tables, complete
        /// initialization, then optionally the two test suites and table removal. It returns false
        /// only when a step up to completion fails or the user declines table creation. Test
        /// failures are printed but still return true. interactive turns on prompts, initOnly stops
        /// after step 3, and cmdLine enables multi-threaded progress output.
        /// </summary>
        public static bool Validate(string username, string password, string jdbcDriver, string url, JPrintStream @out, bool interactive, bool initOnly, bool cmdLine) {
            StringBuilder report= new StringBuilder();
            bool createdTables= false;
            DBValidator dn= new DBValidator();
            int ret;
            if (!interactive) {
                @out.Println("   username: "+Support.ToString(username));
                // The password itself is never printed, only "********", or null when no password
                // was given.
                @out.Println("   password: "+Support.ToString(password == null ? null : "********"));
                @out.Println("   driver:   "+Support.ToString(jdbcDriver));
                @out.Println("   url:      "+Support.ToString(url));
            }

            @out.Println("\n1. initializing the policy storekeeper");
            ret= dn.Initialize(report, username, password, jdbcDriver, url);
            if (ret != STATUS_OK) {
                @out.Println("error: failed to initialize the storekeeper:"+report);
                return false;
            }
            @out.Println("   storekeeper database connection initialized");

            @out.Println("\n2. checking for tables");
            ret= dn.CheckTables(report);
            if (ret != STATUS_OK) {
                // Only a complete absence of tables leads to creation. A partial set or a database
                // error is printed and ends the run, so existing tables are never overwritten.
                if (ret == STATUS_NOTABLE) {
                    if (interactive && !IsOkFor("   storekeeper tables not found - should I try to create them?")) {
                        @out.Println("   storekeeper configuration canceled");
                        return false;
                    }
                    // A fresh report keeps the earlier check messages out of the creation output.
                    // The "\n" start gives the printed result a leading blank line.
                    report= new StringBuilder("\n");
                    ret= dn.CreateTables(report, false);
                    if (ret == STATUS_ERROR) {
                        @out.Println("error: couln't find a script to create the tables:\n"+report);
                        return false;
                    }
                    @out.Println(report.ToString());
                    // Remembers that this run created the tables, which is the only case in which
                    // step 5 offers to remove them.
                    createdTables= true;
                }
                else {
                    @out.Println("error: "+Support.ToString(report.ToString()));
                    return false;
                }
            }
            else {
                @out.Println("   storekeeper tables already created");
            }

            @out.Println("\n3. completing initialization");
            if (dn.CompleteInitialize(report) == STATUS_ERROR) {
                @out.Println("   failed to complete initialization "+report);
                return false;
            }
            @out.Println("   storekeeper initialization completed");

            if (!initOnly) {
                @out.Println("\n4a. running SQL compatibility tests");
                if (dn.CompatibilityTests(report) == STATUS_ERROR) {
                    @out.Println("error: compatibility tests failed "+report);
                }
                else {
                    @out.Println("    compatibility tests succeeded");
                }

                @out.Println("\n4b. running multi-threaded compatibility tests");
                // Progress output goes to the stream only when cmdLine is set. The remote flag is
                // false, so progress is shown per thread.
                if (dn.CompatibilityTestsMT(report, (cmdLine)?@out:null, false) == STATUS_ERROR) {
                    @out.Println("error: compatibility tests failed "+report);
                }
                else {
                    @out.Println("    compatibility tests succeeded");
                }

                // The removal prompt appears only in interactive mode and only for tables created
                // in this same run.
                if (interactive && createdTables) {
                    if (IsOkFor("\n5. should we remove the storekeeper tables from the database?")) {
                        if (dn.RemoveTables(null) == STATUS_OK) {
                            @out.Println("   storekeeper tables removed");
                        }
                        else {
                            @out.Println("   couldn't remove storekeeper tables");
                        }
                    }
                    else {
                        @out.Println("   storekeeper tables left in the database");
                    }
                }
            }

            dn.Terminate();
            return true;
        }

        internal static void Out(string s) {
            JSystem.Out.Println(s);
        }
        /// <summary>
        /// Prompts with " (y/n):". Only an answer starting with 'y' or 'Y' counts as yes, so an
        /// empty line is a no.
        /// </summary>
        internal static bool IsOkFor(string str) {
            JSystem.Out.Print(Support.ToString(str)+" (y/n):");
            string s= ReadLine();
            if (s.Length > 0 && (s[0] == 'y' || s[0] == 'Y'))
                return true;
            return false;
        }
        /// <summary>
        /// Returns the raw answer line without trimming, or null when reading from the console
        /// fails.
        /// </summary>
        public static string AskFor(string str) {
            JSystem.Out.Print(Support.ToString(str)+": ");
            string s= ReadLine();
            return s;
        }
        /// <summary>
        /// Reads characters one at a time up to '\n' or end of input and drops every '\r', so
        /// "yes\r\n" becomes "yes". End of input with nothing read gives an empty string.
        /// </summary>
        internal static string ReadLine() {
            try {
                JInputStreamReader inj= new JInputStreamReader(JSystem.In);
                StringBuilder line= new StringBuilder();
                while (true) {
                    int c= inj.Read();
                    if (c == -1 || c == '\n')
                        break;
                    if (c != '\r') {
                        line.Append((char)c);
                    }
                }
                return line.ToString();
            }
            catch (System.IO.IOException) {}
            return null;
        }

        /// <summary>
        /// Remote end of the protocol. It connects to the RemoteController's port, completes the
        /// handshake, then loops: it sends READY, reads one command, runs it and answers with
        /// EOC_OK or EOC_ERR:status. Output lines printed while a command runs reach the controller
        /// before the end marker. Any exception ends the session with a printed stack trace.
        /// </summary>
        public static void RemoteControl(string host, string portnb) {
            Logrem.Log(Level.FINEST, "host: "+Support.ToString(host)+" port: "+Support.ToString(portnb));
            try {
                // The port arrives as a string and is parsed here, so a non-numeric value ends the
                // session through the catch block below.
                int port= JInteger.ParseInt(portnb);
                Logrem.Log(Level.FINER, "connecting");
                JSocket loopback= new JSocket(host, port);
                Logrem.Log(Level.FINEST, "connected");

                JOutputStream out0= loopback.GetOutputStream();
                JPrintStream @out= new JPrintStream(out0);
                JInputStream input = loopback.GetInputStream();
                JBufferedReader bufInput= new JBufferedReader(new JInputStreamReader(input));

                string cmd;
                cmd= SKC_INIT1;
                SendRemoteCommand(out0, cmd);
                cmd= WaitForRemoteCommand(bufInput);
                // Any reply other than INIT2 ends the session without a further message.
                if (!(SKC_INIT2.Equals(cmd))) {
                    return;
                }
                // This EOC_OK completes the handshake. RemoteController.Run waits for it before
                // giving up its lock.
                SendRemoteCommand(out0, SKC_EOC_OK);
                StringBuilder report= new StringBuilder();
                // A single validator instance serves every command of the session, so INIT_START
                // and the later table and test commands share its Config.
                DBValidator dval= new DBValidator();
                string username= null, password= null, driver= null, url= null;
                int status;

                bool initialized= false;
                while (true) {
                    string endOfCommand;
                    endOfCommand= SKC_EOC_OK;
                    // Reset on each pass, so SET commands and unrecognized lines are answered with
                    // EOC_OK.
                    status= STATUS_OK;
                    SendRemoteCommand(out0, SKC_READY);
                    cmd= WaitForRemoteCommand(bufInput);
                    if (SKC_CLOSE.Equals(cmd)) {
                        SendRemoteCommand(out0, SKC_EOC_OK);
                        // The storekeeper is stopped only if INIT_START succeeded during this
                        // session.
                        if (initialized && dval != null)
                            dval.Terminate();
                        break;
                    }
                    else if (SKC_SET_USERNAME.Equals(cmd)) {
                        username= WaitForRemoteCommand(bufInput);
                    }
                    else if (SKC_SET_PASSWORD.Equals(cmd)) {
                        // Read directly instead of through WaitForRemoteCommand, which would log
                        // the received line at FINEST.
                        password= bufInput.ReadLine();
                    }
                    else if (SKC_SET_JDBCDRIVER.Equals(cmd)) {
                        driver= WaitForRemoteCommand(bufInput);
                    }
                    else if (SKC_SET_JDBCURL.Equals(cmd)) {
                        url= WaitForRemoteCommand(bufInput);
                    }
                    else if (SKC_INIT_COMPLETE.Equals(cmd)) {
                        status= dval.CompleteInitialize(report);
                        if (status == STATUS_ERROR) {
                            @out.Println("error: failed to complete initialization "+report);
                        }
                    }
                    else if (SKC_INIT_START.Equals(cmd)) {
                        // Uses whatever SET values arrived before this command. Any value not sent
                        // is passed as null.
                        status= dval.Initialize(report, username, password, driver, url);
                        if (status != STATUS_OK) {
                            @out.Println("error: failed to initialize the storekeeper:"+report);
                        }
                        else
                            initialized= true;
                    }
                    else if (SKC_SCRIPT.Equals(cmd)) {
                        // A new DBValidator also replaces the static Controller. Only the first
                        // variant of each script set is converted and printed, and every script is
                        // preceded by a blank line.
                        DBValidator script= new DBValidator();
                        script.InitializeTableNames(null);
                        @out.Println("\n"+Support.ToString(script.ConvertSQLString(CreateGroupScripts[0])));
                        @out.Println("\n"+Support.ToString(script.ConvertSQLString(CreateEntryScripts[0])));
                        @out.Println("\n"+Support.ToString(script.ConvertSQLString(CreatePolicyScripts[0])));
                        @out.Println("\n"+Support.ToString(script.ConvertSQLString(CreatePropertyScripts[0])));
                    }
                    else if (SKC_CHECKTABLES.Equals(cmd)) {
                        report= new StringBuilder();
                        status= dval.CheckTables(report);
                        // A missing-tables result prints nothing but still sends "_SKC_EOC_ERR:4",
                        // so the controller can tell STATUS_NOTABLE apart from other failures.
                        if (status !=  STATUS_OK && status != STATUS_NOTABLE) {
                                @out.Println(report.ToString());
                        }
                    }
                    else if (SKC_CREATETABLES.Equals(cmd)) {
                        report= new StringBuilder();
                        // With remote set, the printed report holds only the scripts used, or the
                        // failure details if creation failed.
                        status= dval.CreateTables(report, true);
                        @out.Println(report.ToString());
                    }
                    else if (SKC_DROPTABLES.Equals(cmd)) {
                        report= new StringBuilder();
                        status= dval.RemoveTables(report);
                        if (status != STATUS_OK) {
                            @out.Println(report.ToString());
                        }
                    }
                    else if (SKC_SQLTEST.Equals(cmd)) {
                        report= new StringBuilder();
                        // log output is collected so it can be sent along with the result
                        JByteArrayOutputStream jout= new JByteArrayOutputStream();
                        JPrintStream pout= new JPrintStream(jout);
                        ConsoleHandler jh= new SimpleConsoleHandler(pout);
                        jh.SetLevel(Level.ALL);
                        Logger.SetLevel(Level.ALL);
                        Logger.AddHandler(jh);
                        LoggerDB.SetLevel(Level.ALL);
                        LoggerDB.AddHandler(jh);
                        if ((status= dval.CompatibilityTests(report)) == STATUS_ERROR) {
                            @out.Println("error: compatibility tests failed "+
                                            report.ToString()+"\n"+jout.ToString());
                        }
                        Logger.RemoveHandler(jh);
                        LoggerDB.RemoveHandler(jh);
                    }
                    else if (SKC_MTTEST.Equals(cmd)) {
                        // In remote mode the progress goes to the socket as one overall percentage
                        // per line, which the controller forwards to its outputs.
                        status= dval.CompatibilityTestsMT(report, @out, true);
                        if (status == STATUS_ERROR) {
                            @out.Println("error: compatibility tests failed "+report.ToString());
                        }
                    }
                    if (status != STATUS_OK)
                        endOfCommand= SKC_EOC_ERR+":"+status;
                    SendRemoteCommand(out0, endOfCommand);
                }
                out0.Close();
                input.Close();
            }
            catch (Exception e) {
                ThrowableSupport.printStackTraceToConsole(e);
            }
        }
        /// <summary>
        /// Reads one line. A null result means the stream ended, and no command constant matches
        /// it.
        /// </summary>
        private static string WaitForRemoteCommand(JBufferedReader bufInput) {
            Logrem.Log(Level.FINER, "");
            string cmd= bufInput.ReadLine();
            Logrem.Log(Level.FINEST, "recved "+Support.ToString(cmd));
            return cmd;
        }
        /// <summary>
        /// Every protocol line ends with '\n' and is flushed at once, so the peer's ReadLine
        /// returns without waiting for more data.
        /// </summary>
        private static void SendRemoteCommand(JOutputStream @out, string cmd) {
            Logrem.Log(Level.FINER, cmd);
            @out.Write(StringSupport.GetBytes(cmd));
            @out.Write('\n');
            @out.Flush();
            Logrem.Log(Level.FINEST, "sent cmd "+Support.ToString(cmd));
        }

        /// <summary>
        /// Operation codes for SkCommand. They are compared by value, so each must stay distinct.
        /// </summary>
        public static int SKOP_LISTGROUPS= 1;
        public static int SKOP_EXPORT= 2;
        public static int SKOP_IMPORT= 3;
        public static int SKOP_ACTIVATE= 4;
        /// <summary>
        /// Command-line group operations against a remote storekeeper. Listing (without a file),
        /// export and activation first fetch the store's groups, then check that each named group
        /// exists or, when none are named, use all of them. Each branch calls GetAccessManager
        /// again for its own work. It returns false after printing the reason to the error stream.
        /// </summary>
        public static bool SkCommand(string wsdl, WsClientFacade.Login login, int op, string[] groups, string filename) {
            if ((op == SKOP_LISTGROUPS && filename == null) ||
                op == SKOP_EXPORT || op == SKOP_ACTIVATE) {
                AccessManager am= GetAccessManager(wsdl, login);
                if (am == null)
                    return false;

                PRPResult result= am.ListGroups();
                if (result.GetStatus() != PRPStatus_Constants.OK) {
                    string reason= result.GetFaultDetail();
                    JSystem.Err.Println("Failed to get list of groups: "+
                                        Support.ToString(result.GetErrorInfo())+((reason == null)?"":" "+Support.ToString(reason)));
                    return false;
                }

                // Every requested name must be among the store's groups. The first unknown name
                // ends the command.
                if (groups != null && groups.Length > 0) {
                    for (int i= 0; i<groups.Length; i++) {
                        string acname= groups[i];
                        if (!result.Contains(acname)) {
                            JSystem.Err.Println("Group "+Support.ToString(acname)+
                                               " doesn't exist in the storekeeper.");
                            return false;
                        }
                    }
                }
                else {
                    int len= 0;
                    if (groups != null)
                        len= groups.Length;
                    // With no names given, groups becomes every group in the store. For activation
                    // this means the command succeeds only if the store has exactly one group.
                    groups= (string[])result.ToArray(new string[len]);
                }
            }
            if (op == SKOP_LISTGROUPS) {
                string activeGroup= null;
                JArrayList result;
                if (filename != null) {
                    // With a file, the groups shown are the distinct group names found in its
                    // policies, in order of first appearance, and no active group is marked.
                    result= ReadPolicies(filename);
                    if (result == null)
                        return false;

                    JArrayList policyGroups= GetGroups(result);
                    result= policyGroups;

                    JSystem.Out.Println("Groups from the file '"+Support.ToString(filename)+"'\n");
                }
                else {
                    AccessManager am = GetAccessManager(wsdl, login);
                    if (am == null)
                        return false;

                    result= am.ListGroups();
                    // Without a file, the live listing is checked, and the active group is looked
                    // up so it can be marked "(active)".
                    if (((PRPResult)result).GetStatus() != PRPStatus_Constants.OK) {
                        JSystem.Err.Println("Failed to get list of groups: "+
                                            Support.ToString(((PRPResult)result).GetErrorInfo()));
                        return false;
                    }
                    activeGroup= am.GetActiveGroup();
                    JSystem.Out.Println("Policy store groups:\n");
                }
                for (IJIterator iter= result.Iterator(); iter.HasNext(); ) {
                    string policyname= (string)iter.Next();
                    JSystem.Out.Print("\t"+Support.ToString(policyname));
                    if (activeGroup != null && activeGroup.Equals(policyname))
                        JSystem.Out.Print(" (active)");
                    JSystem.Out.Println("");
                }
            }
            else if (op == SKOP_ACTIVATE) {
                // Exactly one group name must remain, whether given explicitly or filled in from a
                // store that holds just one group.
                if (groups != null && groups.Length == 1) {
                    AccessManager am = GetAccessManager(wsdl, login);
                    if (am == null)
                        return false;
                    PRPStatus result= am.SetActiveGroup(groups[0]);
                    if (result.GetStatus() != PRPStatus_Constants.OK) {
                        JSystem.Err.Println("Failed to set the active group");
                        return false;
                    }
                    JSystem.Out.Println("Group "+Support.ToString(groups[0])+" is now active.");
                    return true;
                }
                JSystem.Out.Println("One and only one group name should be specified");
                return false;
            }
            else if (op == SKOP_EXPORT) {
                AccessManager am = GetAccessManager(wsdl, login);
                if (am == null)
                    return false;
                // Policies of all selected groups are gathered into one result and exported
                // together. A group that fails to list aborts before anything is written.
                PRPResult arr= new PRPResult();
                for (int i= 0; i<groups.Length; i++) {
                    string acname= groups[i];
                    if (Debug)
                        JSystem.Out.Println("Getting accessor for group: "+Support.ToString(acname));
                    PRPAccessor pra= am.GetReadAccessor(acname);
                    // The cache is cleared before each listing so the export reflects the stored
                    // policies.
                    pra.ClearCache();
                    PRPResult result= pra.ListPolicies();
                    if (Debug)
                        JSystem.Out.Println("Getting policies: "+Support.ToString(pra)+" "+result.Size());
                    if (result.GetStatus() == PRPStatus_Constants.OK) {
                        arr.AddAll(result);
                    }
                    else {
                        JSystem.Err.Println(result.GetErrorInfo());
                        return false;
                    }
                }
                if (Debug)
                    JSystem.Out.Println("Total policies: "+arr.Size());
                try {
                    JOutputStream os= JSystem.Out;
                    // Without a filename the export goes to standard output, and the completion
                    // message is printed only when a file was written.
                    if (filename != null) {
                        os= new JFileOutputStream(filename);
                    }
                    arr.ExportPolicy(os);
                    if (filename != null)
                        JSystem.Out.Println("Completed export of policies.");
                } catch(System.IO.IOException e) {
                    JSystem.Err.Println(e.Message);
                    return false;
                }
            }
            else if (op == SKOP_IMPORT) {
                try {
                    // Any failure, including a missing WSDL location or a group that already holds
                    // policies, becomes one error line and a false result.
                    ImportPolicies(GetAccessManager(wsdl, login), null, filename, groups);
                    JSystem.Out.Println("Import of policies completed");
                } catch (Exception e) {
                    JSystem.Err.Println(e.Message);
                    return false;
                }
            }
            return true;
        }
        /// <summary>
        /// Loads all policies from a file. A missing file, an unreadable format, a non-OK import
        /// status and a null filename each throw InvalidOperationException with a readable message.
        /// </summary>
        private static JArrayList ReadPolicies(string filename) {
            if (filename != null) {
                JInputStream @in= null;
                try {
                    @in= new JFileInputStream(filename);
                } catch(System.IO.FileNotFoundException) {
                    throw new InvalidOperationException("Couldn't find the file "+Support.ToString(filename));
                }
                PRPResult result= null;
                try {
                    result= PRPResult.ImportPolicy(@in);
                } catch(Exception e) {
                    if (Debug) {
                        ThrowableSupport.printStackTraceToConsole(e);
                    }
                    throw new InvalidOperationException("Failed reading the policies: "+Support.ToString(e.Message));
                }
                if (result.GetStatus() != PRPStatus_Constants.OK) {
                    throw new InvalidOperationException("Failed to read the policies: "+
                                                        Support.ToString(result.GetErrorInfo()));
                }
                return result;
            }
            else {
                throw new InvalidOperationException("A filename needs to be specified");
            }
        }
        /// <summary>
        /// Distinct group names of the given policies, in order of first appearance. Policies in
        /// groups A, B and A give [A, B].
        /// </summary>
        private static JArrayList GetGroups(JArrayList policies) {
            JArrayList groups= new JArrayList();
            for (IJIterator iter= policies.Iterator(); iter.HasNext(); ) {
                Policy policy=(Policy)iter.Next();
                string gname= policy.GetGroupName();
                if (!groups.Contains(gname))
                    groups.Add(gname);
            }
            return groups;
        }
        /// <summary>
        /// Requested groups must all occur among the policies' groups, and otherwise an exception
        /// names the first one missing. A null or empty request selects every group found in the
        /// policies.
        /// </summary>
        private static JArrayList CheckGroupNames(string[] groups, JArrayList policyGroups) {
            JArrayList newgroups= new JArrayList();
            if (groups != null && groups.Length > 0) {
                for (int i= 0; i<groups.Length; i++) {
                    if (!policyGroups.Contains(groups[i])) {
                        throw new InvalidOperationException("Group "+Support.ToString(groups[i])+
                                           "doesn't exist");
                    }
                    newgroups.Add(groups[i]);
                }
            }
            else {
                newgroups= policyGroups;
            }
            return newgroups;
        }
        /// <summary>
        /// Resolves the storekeeper address. A value ending in "wsdl" (which includes a "?wsdl"
        /// query) is read as a WSDL document. The SOAP address of the first port of the first
        /// SOAP-over-HTTP service whose local name matches the fixed management name is used. Any
        /// other value is used as the address directly. Failures throw InvalidOperationException.
        /// </summary>
        public static AccessManager GetAccessManager(string wsdl, WsClientFacade.Login login) {
            string address= null;
            if (wsdl == null) {
                throw new InvalidOperationException("Please specify the location of the storekeeper.");
            }
            else if (wsdl.EndsWith("wsdl")) {
                try {
                    WSDLReader wr= new WSDLReader();
                    wr.Read(new JUrl(wsdl));
                    IJCollection wrServ =
                        wr.GetServices(BindingProtocol.SOAP_HTTP_FILTER);
                    for (IJIterator iter= wrServ.Iterator(); iter.HasNext(); ) {
                        Service service= (Service)iter.Next();
                        // Non-matching services are skipped. The braces after continue run only
                        // for the match, and their break stops the search at the first matching
                        // service.
                        if (!"BrileRixManagement".Equals(service.GetLocalname())) continue;
                        {
                            for (IJIterator iter2= service.GetPorts().Iterator();
                                iter2.HasNext(); ) {
                                Port port= (Port)iter2.Next();
                                SOAPAddress sadd= (SOAPAddress)port.GetAddress();
                                address= sadd.GetLocation();
                                break;
                            }
                            break;
                        }
                    }
                } catch(Exception e) {
                    if (Debug) {
                        ThrowableSupport.printStackTraceToConsole(e);
                    }
                    // Any WSDL reading error is rethrown with only its message. The stack trace is
                    // printed first when Debug is set.
                    throw new InvalidOperationException(e.Message);
                }
            }
            else {
                address= wsdl;
            }
            if (address == null) {
                throw new InvalidOperationException("Address of the storekeeper is null");
            }
            if (Debug) {
                JSystem.Out.Println("Using address: "+Support.ToString(address));
            }
            return AccessManagerFactory.GetAccessManager(address, login);
        }
        /// <summary>
        /// Imports from a stream into the local storekeeper, for all groups found in the stream.
        /// </summary>
        public static void ImportPolicies(JInputStream @in) {
            ImportPolicies(AccessManagerFactory.GetAccessManager(), @in, null, null);
        }
        public static void ImportPolicies(string wsdl, WsClientFacade.Login login, JInputStream @in) {
            ImportPolicies(GetAccessManager(wsdl, login), @in, null, null);
        }
        /// <summary>
        /// Imports policies from a file when a filename is given, otherwise from the stream, into
        /// the target groups. Targets are the requested groups, or every group in the input. Before
        /// anything is written, every target group already in the store must be empty. Each group
        /// is then filled and saved on its own, so a failed Save leaves the groups saved before it
        /// imported.
        /// </summary>
        public static void ImportPolicies(AccessManager am, JInputStream @in, string filename, string[] groups) {
            JArrayList policies= null;
            if (filename != null)
                policies= ReadPolicies(filename);
            else
            {
                policies= null;
                try {
                    policies= PRPResult.ImportPolicy(@in);
                    // This exception is thrown inside the try block, so the catch below wraps it
                    // again, giving "Failed reading the policies: Failed to import ...".
                    if (((PRPResult)policies).GetStatus() != PRPStatus_Constants.OK) {
                        throw new InvalidOperationException("Failed to import "+
                            Support.ToString(((PRPResult)policies).GetErrorInfo()));
                    }
                } catch(Exception e) {
                    if (Debug) {
                        ThrowableSupport.printStackTraceToConsole(e);
                    }
                    throw new InvalidOperationException("Failed reading the policies: "+Support.ToString(e.Message));
                }
            }
            JArrayList policyGroups= GetGroups(policies);
            JArrayList groupnames= CheckGroupNames(groups, policyGroups);
            PRPResult result= am.ListGroups();
            if (result.GetStatus() != PRPStatus_Constants.OK) {
                throw new InvalidOperationException("Failed to get list of groups: "+
                                    Support.ToString(result.GetErrorInfo()));
            }

            // check all existing target groups first, so that nothing is
            // imported when one of them already contains policies
            for (int i= 0; i<result.Size(); i++) {
                // Only target groups that already exist in the store are checked. Groups not yet
                // in the store pass this check.
                if (groupnames.Contains(result.Get(i))) {
                    PRPAccessor rac= am.GetReadAccessor((string)result.Get(i));
                    rac.ClearCache();
                    PRPResult result2= rac.ListPolicies();
                    if (result2.GetStatus() != PRPStatus_Constants.OK) {
                        throw new InvalidOperationException("Failed to read policies "+
                            Support.ToString(result2.GetErrorInfo()));
                    }
                    if (result2.Size() > 0) {
                        throw new InvalidOperationException("Cannot import the specified "+
                          "policies because the group "+
                           Support.ToString(result.Get(i))+" already contains "+
                            "policies.");
                    }
                }
            }

            for (int j= 0; j<groupnames.Size(); j++) {
                string group= (string)groupnames.Get(j);
                if (Debug)
                    JSystem.Out.Println("Getting accessor for group: "+Support.ToString(group));
                // Called before a write accessor is taken for a group that may not exist in the
                // store yet.
                am.CheckGroup(group);
                PRPAccessor ac= am.GetWriteAccessor(group);
                ac.ClearCache(true);
                // Auto-save is off so each group's policies are stored by the single Save below,
                // not one add at a time.
                ac.SetAutoSave(false);
                for (IJIterator iter= policies.Iterator(); iter.HasNext(); ) {
                    Policy policy= (Policy)iter.Next();
                    // Each group gets only the policies whose group name matches it, so one input
                    // stream can fill several groups.
                    if (group.Equals(policy.GetGroupName())) {
                        ac.Add(policy);
                    }
                }
                PRPStatus res= ac.Save();
                if (res.GetStatus() != PRPStatus_Constants.OK) {
                    throw new InvalidOperationException("Failed to import policies of "+
                          "group "+Support.ToString(group)+" for the following reason: "+
                          Support.ToString(res.GetErrorInfo()));
                }
            }
        }

        /// <summary>
        /// Looks up the resource relative to the actual runtime type, so a subclass resolves
        /// resources from its own location. A missing resource throws FileNotFoundException.
        /// </summary>
        public virtual JInputStream GetResourceAsStream(string resource) {
            JUrl u = Resources.GetServicesResource(resource, GetType());
            if (u != null) {
                return u.OpenStream();
            }
            else {
                throw new System.IO.FileNotFoundException("Resource couldn't be found: "+
                                                Support.ToString(resource));
            }
        }
        /// <summary>
        /// Creating the helper instance also makes it the static Controller.
        /// </summary>
        public static JInputStream GetPolicyStoreResource(string resource) {
            return new DBValidator().GetResourceAsStream(resource);
        }
        /// <summary>
        /// Controller end of the socket protocol. GetPortNumber listens on a free port and starts
        /// Run, which accepts one connection and performs the handshake. Each Sk method then waits
        /// for READY, sends its command and reads lines until an end marker. Every method locks
        /// this object, so commands are serialized and wait for the handshake to finish.
        /// </summary>
        public class RemoteController : IRunnable {
            /// <summary>
            /// Output lines received before an end marker go to this print stream, to the output
            /// interface, and to StrBuffer while capturing. Any of these may be null.
            /// </summary>
            private JPrintStream Psout= null;
            private Output OutInterface= null;
            private StringBuilder StrBuffer;
            private JPrintStream PsoutSave;
            private Output OutInterfaceSave;
            private string Captured;
            public RemoteController(JOutputStream @out) {
                SetOutput(@out);
            }
            public RemoteController(Output outInterface) {
                SetOutput(outInterface);
            }
            public virtual void SetOutput(JOutputStream @out) {
                Psout= new JPrintStream(@out);
                Logrem.Log(Level.FINER, "new controller with stream "+Support.ToString(@out));
            }
            public virtual void SetOutput(Output outInterface) {
                this.OutInterface= outInterface;
                Logrem.Log(Level.FINER, "new controller with output interface "+Support.ToString(outInterface));
            }
            /// <summary>
            /// Reads one line and returns true only for an exact match. A closed stream gives
            /// false, and a different line is consumed and lost.
            /// </summary>
            private bool WaitFor(string cmd) {
                Logrem.Log(Level.FINE, "waiting for command "+Support.ToString(cmd));
                string str= Br.ReadLine();
                Logrem.Log(Level.FINER, "recved command "+Support.ToString(str));
                if (str == null)
                    return false;
                return cmd.Equals(str);
            }
            /// <summary>
            /// Forwards every line up to the end marker and returns the command's status.
            /// "_SKC_EOC_OK" gives STATUS_OK, "_SKC_EOC_ERR:5" gives 5 (STATUS_SOMETABLE), and the
            /// error marker without a colon gives STATUS_ERROR.
            /// </summary>
            private int WaitUntilCompleted() {
                Logrem.Log(Level.FINEST, "receiving");
                while (true) {
                    string resp= Br.ReadLine();
                    if (resp.StartsWith(SKC_EOC_ERR)) {
                        int ind= resp.IndexOf(":");
                        if (ind == -1) {
                            Logrem.Log(Level.FINE, "recved STATUS_ERROR");
                            return STATUS_ERROR;
                        }
                        int err= JInteger.ParseInt(resp.Substring(ind+1));
                        Logrem.Log(Level.FINE, "recved STATUS_ERROR: "+err);
                        return err;
                    }
                    if (resp.StartsWith(SKC_EOC_OK)) {
                        break;
                    }
                    if (Psout != null) {
                        Psout.Println(resp);
                    }
                    if (OutInterface != null) {
                        // A forwarded line containing "READY" makes the controller print a
                        // diagnostic stack trace to the console. The line is still passed on.
                        if (resp.IndexOf("READY") != -1) {
                            ThrowableSupport.printStackTraceToConsole(new System.Exception("not READY"));
                        }
                        OutInterface.Received(resp);
                    }
                    if (StrBuffer != null) {
                        StrBuffer.Append(resp).Append("\n");
                    }
                }
                Logrem.Log(Level.FINEST, "completed");
                return STATUS_OK;
            }
            /// <summary>
            /// Same line framing as SendRemoteCommand: the text, then '\n', then a flush.
            /// </summary>
            private void SendCommand(string cmd) {
                Logrem.Log(Level.FINER, cmd);
                SocketOut.Write(StringSupport.GetBytes(cmd));
                SocketOut.Write('\n');
                SocketOut.Flush();
                Logrem.Log(Level.FINER, "sent "+Support.ToString(cmd));
            }
            /// <summary>
            /// The server socket is created by GetPortNumber. The stream and reader fields are set
            /// by Run after accepting a connection, so they exist only after the handshake has
            /// begun.
            /// </summary>
            internal JServerSocket Socket;
            internal JOutputStream SocketOut;
            internal JInputStream SocketIn;
            internal JBufferedReader Br;
            /// <summary>
            /// Must be called first. Port 0 lets the system pick a free port, which is returned so
            /// it can be passed to RemoteControl as the port string. The short sleep gives the new
            /// thread time to enter Run and take the lock before any Sk method can.
            /// </summary>
            public virtual int GetPortNumber() {
                Socket= new JServerSocket(0);
                ThreadSupport.newRunnableThread(this).Start();
                try {
                    Thread.Sleep(100);
                } catch(ThreadInterruptedException) {}
                int port= Socket.GetLocalPort();
                Logrem.Log(Level.FINE, "listening on port "+port);
                return port;
            }
            /// <summary>
            /// Sends username, password, driver and URL in that order, each as its own READY,
            /// command and end-marker exchange. It returns false at the first exchange that doesn't
            /// complete with STATUS_OK.
            /// </summary>
            public virtual bool SkSetParameters(string username, string password, string driver, string url) {
              lock(this) {
                if (WaitFor(SKC_READY)) {
                    SendCommand(SKC_SET_USERNAME);
                    SendCommand(username);
                    if (WaitUntilCompleted() != STATUS_OK)
                        return false;

                    if (WaitFor(SKC_READY)) {
                        SendCommand(SKC_SET_PASSWORD);
                        // The password is written directly rather than through SendCommand, so it
                        // never appears in SendCommand's log lines.
                        SocketOut.Write(StringSupport.GetBytes(password));
                        SocketOut.Write('\n');
                        SocketOut.Flush();
                        if (WaitUntilCompleted() != STATUS_OK)
                            return false;

                        if (WaitFor(SKC_READY)) {
                            SendCommand(SKC_SET_JDBCDRIVER);
                            SendCommand(driver);
                            if (WaitUntilCompleted() != STATUS_OK)
                                return false;

                            if (WaitFor(SKC_READY)) {
                                SendCommand(SKC_SET_JDBCURL);
                                SendCommand(url);
                                return WaitUntilCompleted() == STATUS_OK;
                            }
                        }
                    }
                }
                return false;
              }
            }
            /// <summary>
            /// Asks the remote side to run Initialize with the parameters sent earlier.
            /// </summary>
            public virtual bool SkInitStart() {
              lock(this) {
                if (WaitFor(SKC_READY)) {
                    SendCommand(SKC_INIT_START);
                    return WaitUntilCompleted() == STATUS_OK;
                }
                return false;
              }
            }

            /// <summary>
            /// Asks the remote side to run CompleteInitialize. It is meant to follow SkInitStart
            /// and table creation.
            /// </summary>
            public virtual bool SkInitComplete() {
              lock(this) {
                if (WaitFor(SKC_READY)) {
                    SendCommand(SKC_INIT_COMPLETE);
                    return WaitUntilCompleted() == STATUS_OK;
                }
                return false;
              }
            }

            /// <summary>
            /// Must be called in pairs. true saves and detaches both outputs and starts a buffer.
            /// false restores the outputs and keeps the buffered text in Captured.
            /// </summary>
            private void Capture(bool trigger) {
                if (trigger) {
                    PsoutSave= Psout;
                    OutInterfaceSave= OutInterface;
                    Psout= null;
                    OutInterface= null;
                    Captured= null;
                    StrBuffer= new StringBuilder();
                } else {
                    Psout= PsoutSave;
                    OutInterface= OutInterfaceSave;
                    Captured= StrBuffer.ToString();
                    StrBuffer= null;
                }
            }
            /// <summary>
            /// Returns the creation scripts printed by the remote side. Every script arrives as a
            /// blank line followed by the script line, so each adds "\n" plus the script plus "\n".
            /// The command's status is ignored, and null means READY never came.
            /// </summary>
            public virtual string SkScript() {
              lock(this) {
                if (WaitFor(SKC_READY)) {
                    Capture(true);
                    SendCommand(SKC_SCRIPT);
                    WaitUntilCompleted();
                    Capture(false);
                    return Captured;
                }
                return null;
              }
            }
            /// <summary>
            /// Returns the numeric status instead of a bool, so callers can tell STATUS_OK (3),
            /// STATUS_NOTABLE (4) and STATUS_SOMETABLE (5) apart.
            /// </summary>
            public virtual int SkCheckTables() {
              lock(this) {
                if (WaitFor(SKC_READY)) {
                    SendCommand(SKC_CHECKTABLES);
                    return WaitUntilCompleted();
                }
                return STATUS_INVALID_CMD_RCVED;
              }
            }
            public virtual bool SkCreateTables() {
              lock(this) {
                if (WaitFor(SKC_READY)) {
                    SendCommand(SKC_CREATETABLES);
                    return WaitUntilCompleted() == STATUS_OK;
                }
                return false;
              }
            }
            /// <summary>
            /// Drops the tables on the remote side, which reports failure as EOC_ERR and therefore
            /// false here.
            /// </summary>
            public virtual bool SkDropTables() {
              lock(this) {
                if (WaitFor(SKC_READY)) {
                    SendCommand(SKC_DROPTABLES);
                    return WaitUntilCompleted() == STATUS_OK;
                }
                return false;
              }
            }
            /// <summary>
            /// Runs the single-threaded SQL tests remotely. On failure the remote side sends the
            /// report and the captured log lines before the end marker.
            /// </summary>
            public virtual bool SkSqlTests() {
              lock(this) {
                if (WaitFor(SKC_READY)) {
                    SendCommand(SKC_SQLTEST);
                    return WaitUntilCompleted() == STATUS_OK;
                }
                return false;
              }
            }
            /// <summary>
            /// Runs the multi-threaded tests remotely. The overall percentage lines are forwarded
            /// to the outputs while they arrive.
            /// </summary>
            public virtual bool SkSqlMTTests() {
              lock(this) {
                if (WaitFor(SKC_READY)) {
                    SendCommand(SKC_MTTEST);
                    return WaitUntilCompleted() == STATUS_OK;
                }
                return false;
              }
            }
            /// <summary>
            /// Sends CLOSE and waits for its reply. The controller closes its streams even when the
            /// READY prompt or the reply is missing, and only a proper reply makes the result true.
            /// </summary>
            public virtual bool SkClose() {
              lock(this) {
                bool res= false;
                if (WaitFor(SKC_READY)) {
                    SendCommand(SKC_CLOSE);
                    // wait for a good answer - not really important
                    res= WaitFor(SKC_EOC_OK);
                }
                SocketOut.Close();
                SocketIn.Close();
                return res;
              }
            }
            /// <summary>
            /// Holds the lock on this object from accept through the handshake, so Sk methods
            /// called meanwhile block until the connection is ready. On a wrong handshake line it
            /// logs the problem and returns.
            /// </summary>
            public virtual void Run() {
              lock(this) {
                try {
                    JSocket socket= Socket.Accept();
                    Logrem.Log(Level.FINER, "accepted connection");
                    SocketIn= socket.GetInputStream();
                    SocketOut= socket.GetOutputStream();
                    Br = new JBufferedReader(new JInputStreamReader(SocketIn));
                    bool cmdOk= WaitFor(SKC_INIT1);
                    if (!cmdOk) {
                        Logrem.Log(Level.SEVERE, "received wrong cmd - 1");
                        return;
                    }
                    SendCommand(SKC_INIT2);
                    cmdOk= WaitFor(SKC_EOC_OK);
                    if (!cmdOk) {
                        Logrem.Log(Level.SEVERE, "received wrong cmd - 2");
                        return;
                    }
                } catch(System.IO.IOException t) {
                    Logrem.Log(Level.SEVERE, "failed accepting remote connection", t);
                }
              }
            }
            /// <summary>
            /// Receives each output line forwarded by WaitUntilCompleted, one call per line,
            /// without the end marker.
            /// </summary>
            public interface Output {
                void Received(string str);
            }
        }
    }
}
