/*
 * Holds the in-memory definition of one monitored application. It keeps lists of operation
 * contexts, correlation sets, detection conditions, timers, global context properties, SQL
 * statements, HTTP messages and exception templates, plus one optional EveryContext shared by all
 * operations. PopulateDocument writes this state as an exm:application element, and
 * ParseApplication with its Load helpers builds a new instance from such an element, so Clone
 * copies an instance by running the two back to back. The lookup, delete and validation methods
 * scan those lists linearly in insertion order. MeetsCriteria matches the application against
 * query criteria, and FindOrCreateProperty builds XPath properties from dotted operation paths.
 */
using System;
using BrileRix.Xmlaccess;
using BrileRix.Wsm.Model;
using System.Xml.Xsl;
using System.Xml;
using BrileRix.Framework.Lang;
using BrileRix.Framework.Util;
using BrileRix.DataStore.Broker.Query;
using BrileRix.Metadata;
using BrileRix.DOM;
using BrileRix.XmlSchema.Vmap;
using BrileRix.Metadata.Impl;
using BrileRix.Logging;


using BrileRix.Framework;
using BrileRix.System_Mappings.Xml_Mappings;
using XmlDocument = System.Xml.XmlDocument;
using XmlElement = System.Xml.XmlElement;
using XmlNode = System.Xml.XmlNode;
namespace BrileRix.Wsm.Model
{
    using Xml = BrileRix.Xmlaccess.Xml;
    /// <summary>*****************************************************************
    /// 
    /// <p> Class ApplicationDef</p>
    /// <p> This class represents groups of web services that are to be monitored,
    /// along with definitions of which conditions to watch for.</p>
    /// 
    /// *****************************************************************
    /// </summary>
    
    [System.Serializable]
    public class ApplicationDef : OmObjectImpl, Validatable
    {
        /// <summary>
        /// ParseApplication uses this as the correlated message log time when the messageLogTimeout
        /// attribute is absent. A value that is present but non-positive or unparsable does not
        /// fall back to it; that case is only logged.
        /// </summary>
        public const int DEFAULT_CORR_MSGLOG_TIME = 30;

        /// <summary>
        /// Application time to live in minutes, since GetAppTimeoutMsec multiplies it by 60 * 1000.
        /// A value of 0 means unset, and PopulateHeader writes timeToLive only when the value is
        /// positive.
        /// </summary>
        private int AppTimeout;

        /// <summary>
        /// Correlated message log time. It is written as messageLogTimeout only when positive, and
        /// ParseApplication sets it to DEFAULT_CORR_MSGLOG_TIME when that attribute is missing.
        /// </summary>
        private int AppMsgLogTime;

        /// <summary>
        /// Serves both as the XML attribute name for the deploy time and as the property name
        /// Compare recognizes in query criteria. Renaming it therefore changes the file format and
        /// also which criteria match.
        /// </summary>
        public const System.String LAST_DEPLOY_PROP = "lastDeployTime";

        /// <summary>
        /// The static constructor joins this with GROUPDEF_PATH to form CONTEXT_PATH,
        /// "group.contexts", the prefix of both criterion paths Compare handles.
        /// </summary>
        public const System.String CONTEXTS_PROP = "contexts";

        public const System.String GROUPDEF_PATH = "group";

        /// <summary>
        /// Appended to CONTEXT_PATH to give "group.contexts.operationName", the criterion path that
        /// Compare matches against each context's operation full name.
        /// </summary>
        public const System.String CXT_OPNAME_OP = "operationName";

        /// <summary>
        /// Appended to CONTEXT_PATH to give "group.contexts.serviceName", the criterion path that
        /// Compare matches against each context's web service id.
        /// </summary>
        public const System.String CXT_SVCNAME_OP = "serviceName";

        /// <summary>
        /// Assigned in the static constructor rather than inline. The static constructor runs
        /// before any instance or static parse method can log through it.
        /// </summary>
        private static readonly Logger Lgr;

        /// <summary>
        /// Null until a deploy time is set. GetIsDeployed tests exactly this null, while
        /// GetLastDeployTime and PopulateHeader turn null into "" or an omitted attribute.
        /// </summary>
        private System.String LastDeployTime;

        /// <summary>
        /// SetHasChanged stamps this with the current time rounded down to whole seconds.
        /// ParseApplication restores it from the lastChangedTime attribute through the private
        /// setter.
        /// </summary>
        private System.String LastChangedTime;

        private System.String MDescription;

        /// <summary>
        /// Written as the exceptionsURL attribute only when non-null. ParseApplication passes the
        /// attribute, or null when it is absent, straight back to SetExceptionsURL.
        /// </summary>
        private System.String ExceptionsURL;

        /// <summary>
        /// Written as invisible="true" only when set. ParseApplication treats anything other than
        /// the exact string "true" as false, so an omitted attribute round-trips as false.
        /// </summary>
        private bool MIsInvisible;

        /// <summary>
        /// Flag for unsaved changes. SetHasChanged sets it, and SetLastDeployTime clears it, so
        /// recording a deploy marks the definition as in sync. The flag itself is not serialized;
        /// only LastChangedTime survives a save.
        /// </summary>
        private bool HasChanged;

        /// <summary>
        /// <P>The context that defines the exceptions that apply to all operations.</P>
        /// </summary>
        private EveryContext EveryContext;

        /// <summary>
        /// <P>Context definitions, one per managed operation</P>
        /// </summary>
        protected internal JArrayList Contexts;

        /// <summary>
        /// <P>Confirmation conditions for this application</P>
        /// </summary>
        protected internal JArrayList ConfirmConditions;

        /// <summary>
        /// <P>Timer expressions</P>
        /// </summary>
        protected internal JArrayList Timers;

        /// <summary>
        /// <P>All of the context properties used in this application definition.</P>
        /// </summary>
        protected internal JArrayList ContextProperties;

        /// <summary>
        /// <P>CorrelationSet Definitions, one per correlation set.</P>
        /// </summary>
        protected internal JArrayList CorrelationSets;

        /// <summary>
        /// <P>Sql Statements defined for this application.</P>
        /// </summary>
        private JArrayList SqlStatements;

        /// <summary>
        /// <P>Http Messages defined for this application.</P>
        /// </summary>
        private JArrayList HttpMessages;

        /// <summary>
        /// <P>Exception Templates for this application.</P>
        /// </summary>
        private JArrayList ExceptionTemplates;

        /// <summary>
        /// <P>String indicating what properties are to be put into wsmStats.</P>
        /// </summary>
        protected internal System.String PropertiesForTable;

        /// <summary>
        /// PopulateHeader always writes this as disabled="true" or "false", unlike the optional
        /// attributes around it, so a saved file always states it explicitly.
        /// </summary>
        private bool MIsDisabled;

        /// <summary>
        /// Only values above zero count as a real id. GetPermanentName, PopulateHeader and Validate
        /// all treat 0 or less as having no id.
        /// </summary>
        private int MIdNumber;

        /// <summary>
        /// Written as the version attribute only when positive. ParseApplication sets 1 when the
        /// attribute is missing.
        /// </summary>
        private int MVersionNumber;

        /// <summary>
        /// GetFullName returns this, and the fault template name is derived from it. Renaming the
        /// application therefore changes the template name that GetFaultCondition looks up.
        /// </summary>
        private System.String MName;

        /// <summary>
        /// <P>The default constructor. Initializes the vectors used to store all of the metadata definitions.</P>
        /// </summary>
        public ApplicationDef()
        {
            AppTimeout = 0;
            // EveryContext starts null. AddFaultCondition creates it on demand, and
            // PopulateContexts skips it while it is null.
            EveryContext = null;
            // Every list is created here and never reassigned in this class. The Populate, Find
            // and Validate methods therefore call Size and Iterator on these lists without null
            // checks.
            Contexts = new JArrayList();
            CorrelationSets = new JArrayList();
            ConfirmConditions = new JArrayList();
            Timers = new JArrayList();
            ContextProperties = new JArrayList();
            ExceptionTemplates = new JArrayList();
            SqlStatements = new JArrayList();
            HttpMessages = new JArrayList();
            // A new definition starts with no pending change. With LastDeployTime left null, it
            // also counts as not deployed.
            HasChanged = false;
        }
        
        /// <summary>
        /// Chains the default constructor, so the lists are initialized as for any other instance.
        /// </summary>
        public ApplicationDef(System.String name, System.String description) : this()
        {
            MName = name;
            MDescription = description;
        }
        
        
        public virtual bool IsDisabled()
        {
            return this.MIsDisabled;
        }
        
        public virtual void SetDisabled(bool value)
        {
            this.MIsDisabled = value;
        }
        
        public virtual int GetIdNumber()
        {
            return this.MIdNumber;
        }
        
        public virtual void SetIdNumber(int value)
        {
            this.MIdNumber = value;
        }
        
        public virtual int GetVersionNumber()
        {
            return this.MVersionNumber;
        }
        
        public virtual void SetVersionNumber(int value)
        {
            this.MVersionNumber = value;
        }
        
        public virtual System.String GetPermanentName()
        {
            // Builds the permanent name from the id. For example, id 42 gives "CG42", while an id
            // of 0 or less, which includes a definition never given an id, gives "CG_NOID".
            if (this.MIdNumber > 0)
            {
                return "CG" + System.Convert.ToString(JInteger.ToString(this.MIdNumber));
            }
            else
                return "CG_NOID";
        }
        
        /// <summary>
        /// <P>The URL  parameter to build an incident report from an exception.</P>
        /// </summary>
        public virtual System.String GetExceptionsURL()
        {
            return this.ExceptionsURL;
        }
        
        public virtual void SetExceptionsURL(System.String exceptionsURL)
        {
            this.ExceptionsURL = exceptionsURL;
        }
        
        /// <summary>
        /// <P>The context that defines the exceptions that apply to all operations.</P>
        /// </summary>
        public virtual EveryContext GetEveryContext()
        {
            return this.EveryContext;
        }
        
        public virtual void SetEveryContext(EveryContext everyContext)
        {
            this.EveryContext = everyContext;
        }

        public virtual System.String GetLastDeployTime()
        {
            // Callers receive "" rather than null for a definition that has never been deployed.
            // Use GetIsDeployed to tell that case apart from a stored empty string.
            if (LastDeployTime == null)
            {
                return "";
            }
            else
            {
                return LastDeployTime;
            }
        }
        
        
        public virtual void SetLastDeployTime(System.String lastDeployTime)
        {
            LastDeployTime = lastDeployTime;
            // Setting a deploy time, even a null one, clears the change flag. ParseApplication
            // calls this, so a freshly parsed definition reports no change.
            HasChanged = false;
        }
        
        public virtual bool GetIsDeployed()
        {
            // Counts as deployed whenever a deploy time string is present, whatever its contents,
            // including an empty string.
            return LastDeployTime != null;
        }
        
        public virtual bool GetHasChanged()
        {
            return HasChanged;
        }
        
        public virtual void SetHasChanged(bool changed)
        {
            //  The lastChangedTime is defined so that if we restart, and forget that we have a
            // change, we at least have some indicator that it changed. If we store the change time
            // as the same as the last deploy time, we can't separate changes that have already been
            // saved from changes that have not.
            long current = JSystem.CurrentTimeMillis();
            // Truncates to whole seconds. For example, a clock reading ending in 12345 ms becomes
            // one ending in 12000 ms, so the stored change time has no millisecond part.
            current -= current % 1000;
            // The change time is stamped whether changed is true or false, so clearing the flag
            // through this method also refreshes LastChangedTime.
            LastChangedTime = TimestampMgr.GetFormattedCreateTime(current);
            HasChanged = changed;
        }
        
        public virtual System.String GetLastChangedTime()
        {
            if (LastChangedTime == null)
            {
                return "";
            }
            else
            {
                return LastChangedTime;
            }
        }
        
        /// <summary>
        /// Private because only ParseApplication restores a stored change time. Every other path
        /// goes through SetHasChanged, which stamps the current time instead.
        /// </summary>
        private void  SetLastChangedTime(System.String value)
        {
            LastChangedTime = value;
        }

        public virtual int GetAppTimeout()
        {
            return AppTimeout;
        }

        public virtual int GetAppTimeoutMsec()
        {
            // Converts minutes to milliseconds. For example, a time to live of 5 gives 5 * 60 *
            // 1000 = 300000.
            return AppTimeout * 60 * 1000;
        }

        public virtual void SetAppTimeout(int appTimeout)
        {
            AppTimeout = appTimeout;
        }

        public virtual void SetTimeToLive(System.String timeToLive)
        {
            // A null string leaves AppTimeout untouched, and so does a string that fails to parse,
            // which is only logged. For example, "15" sets 15, while "15m" keeps the previous
            // value.
            if (timeToLive != null)
            {
                try
                {
                    AppTimeout = JInteger.ParseInt(timeToLive);
                }
                catch (System.FormatException)
                {
                    Lgr.Severe("Application " + (MName as object) + " given a bad time to live value: " + (timeToLive as object));
                }
            }
        }

        public virtual int GetCorrMsgLogTime()
        {
            return AppMsgLogTime;
        }

        public virtual void SetCorrMsgLogTime(int appMsgLogTime)
        {
            AppMsgLogTime = appMsgLogTime;
        }

        /// <summary>
        /// <P>Accessors for the context definition for this application.</P>
        /// </summary>
        public virtual JArrayList GetContexts()
        {
            return Contexts;
        }

        /// <summary>
        /// <P>Is a condition for all of the faults that don't match other triggers used?</P>
        /// </summary>
        public virtual bool IsFaultConditionEnabled()
        {
            // Looks up the template named after the application plus "_Fault", for example
            // "Orders_Fault". The result is true only when that template exists, has a trigger
            // condition, and that condition is not disabled.
            System.String faultName = GetFullName() + "_Fault";
            ExceptionTemplate et = GetExceptionTemplate(faultName);
            if (et != null)
            {
                TriggerRuleDef condition = et.GetTriggerCondition();
                if (condition != null)
                {
                    return !condition.IsDisabled();
                }
            }
            return false;
        }

        /// <summary>
        /// <P>The context that sees all faults of all operations.</P>
        /// </summary>
        public virtual bool HasFaultCondition()
        {
            // Unlike IsFaultConditionEnabled, only the presence of the template counts here, not
            // whether its trigger is disabled or present at all.
            System.String faultName = GetFullName() + "_Fault";
            ExceptionTemplate et = GetExceptionTemplate(faultName);
            if (et != null)
            {
                return true;
            }
            return false;
        }
        
        
        public virtual ExceptionTemplate GetFaultCondition()
        {
            // Returns null until AddFaultCondition has run for the current name. Renaming the
            // application changes the name looked up, so an earlier fault template is no longer
            // found.
            System.String faultName = GetFullName() + "_Fault";
            return GetExceptionTemplate(faultName);
        }
        
        
        public virtual ExceptionTemplate AddFaultCondition()
        {
            ExceptionTemplate excTemplate;
            TriggerRuleDef condition;
            // The fault trigger lives on the application-wide EveryContext. That context is
            // created here on first use and stored back with SetEveryContext below.
            EveryContext everyContext = GetEveryContext();
            if (everyContext == null)
            {
                everyContext = new EveryContext(this);
            }
            System.String condName = GetFullName() + "_Fault";
            // The condition and the template share one name, for example "Orders_Fault", and the
            // rule expression is "fault.exists".
            condition = new TriggerRuleDef(condName, "fault." + "exists", everyContext, "fault", condName);
            // Runs before the add so that, on every call, the triggers stored under this name are
            // cleared before the new condition goes in.
            everyContext.DeleteTriggersForExceptionTemplate(condName);
            everyContext.AddTriggerCondition(condition);
            SetEveryContext(everyContext);
            excTemplate = GetExceptionTemplate(condName);
            // An existing template with this name is reused. A new template takes the
            // application's id number and an empty third argument, and is appended to
            // ExceptionTemplates.
            if (excTemplate == null)
            {
                excTemplate = new ExceptionTemplate(GetIdNumber(), condName, "");
                excTemplate.AddTriggerCondition(condition);
                AddExceptionHandler(excTemplate);
            }
            // A reused template that has no trigger gets the new condition. One that already has a
            // trigger keeps its own, and the new condition goes only to EveryContext.
            if (excTemplate.GetTriggerCondition() == null)
            {
                excTemplate.AddTriggerCondition(condition);
            }
            // The template is marked invisible on every call, including when it was reused.
            // FindMonitoringExc selects on this flag.
            excTemplate.SetIsInvisibleToUser(true);
            return excTemplate;
        }
        
        /// <summary>
        /// <P>This method logs all of the information in the ApplicationDef using the logger.</P>
        /// </summary>
        /// <param name="indent">Used to indent output during logging</param>
        public virtual void  Dump(System.String indent)
        {
            // Only the header, confirmation conditions and timers are logged. Contexts,
            // properties, correlation sets and templates do not appear in the dump.
            Lgr.Info(indent + "Application '" + MName + "' Id:" + MIdNumber + " Version:" + MVersionNumber + " Description:" + MDescription);
            Lgr.Info(indent + "Exception Conditions");
            // Child definitions are dumped two spaces deeper than the section headings, so nested
            // calls can keep indenting from there.
            System.String subIndent = indent + "  ";
            
            int i = 0;
            int cTo = ConfirmConditions.Size();
            while (i < cTo)
            {
                DetectionRuleDef cdef = (DetectionRuleDef) ConfirmConditions.Get(i);
                cdef.Dump(subIndent);
                i++;
            }
            
            Lgr.Info(indent + "Timers");
            i = 0;
            cTo = Timers.Size();
            while (i < cTo)
            {
                TimerPropertyDef tdef = (TimerPropertyDef) Timers.Get(i);
                tdef.Dump(subIndent);
                i++;
            }
        }
        
        /// <summary>
        /// Populate the document with the additional information that goes into the
        /// agent config file.
        /// </summary>
        /// <param name="doc"></param>
        /// <param name="parent"></param>
        /// <param name="agent"></param>
        /// <returns></returns>
        public virtual XmlElement PopulateDocument(XmlDocument doc, XmlElement parent, AgentDef agent)
        {
            // With an agent, a reduced document is written: the header, the correlation sets, only
            // the contexts managed by that agent, and the global properties. Timers, conditions,
            // SQL statements, HTTP messages and templates are left out. A null agent falls through
            // to the full overload.
            if (agent != null)
            {
                // Populate the application definition and the available snmp traps from the agent
                System.String namespaceVal = "urn:com.brilerix.exm";
                XmlElement excMgrElement = PopulateHeader(doc, parent, "exm", namespaceVal);
                PopulateCorrSets(doc, excMgrElement, namespaceVal);
                // Passing the agent makes PopulateContexts filter contexts by WSDL URL. It also
                // merges EveryContext into each included context instead of writing EveryContext
                // as an entry of its own.
                PopulateContexts(doc, excMgrElement, namespaceVal, agent);
                PopulateGlobalProps(doc, excMgrElement, namespaceVal);
                return excMgrElement;
            }
            else
            {
                return PopulateDocument(doc, parent);
            }
        }
        
        /// <summary>
        /// Populate the document with all of the information that goes into defining an application.
        /// </summary>
        /// <param name="doc"></param>
        /// <param name="parent"></param>
        /// <returns></returns>
        public virtual XmlElement PopulateDocument(XmlDocument doc, XmlNode parent)
        {
            System.String namespaceVal = "urn:com.brilerix.exm";
            // The sections are written in this order under the application element.
            // ParseApplication finds each one by XPath, so reading does not depend on the order
            // written here.
            XmlElement excMgrElement = PopulateHeader(doc, parent, "exm", namespaceVal);
            PopulateConfirmations(doc, excMgrElement, namespaceVal);
            PopulateTimers(doc, excMgrElement, namespaceVal);
            PopulateCorrSets(doc, excMgrElement, namespaceVal);
            PopulateContexts(doc, excMgrElement, namespaceVal, null);
            PopulateGlobalProps(doc, excMgrElement, namespaceVal);
            // SQL statements and HTTP messages are written after the global properties that refer
            // to them. Only the loader needs them first, and ParseApplication handles that by
            // loading them before the properties.
            PopulateSqlStatements(doc, excMgrElement, namespaceVal);
            PopulateHttpMessages(doc, excMgrElement, namespaceVal);
            PopulateTemplates(doc, excMgrElement, namespaceVal);
            return excMgrElement;
        }
        
        
        /// <summary>
        /// <P>Populate the exception templates.</P>
        /// </summary>
        /// <param name="doc"></param>
        /// <param name="excMgrElement"></param>
        /// <param name="namespaceVal"></param>
        private void  PopulateTemplates(XmlDocument doc, XmlElement excMgrElement, System.String namespaceVal)
        {
            // Like the other section writers, this writes nothing, not even its wrapper element,
            // when its list is empty. An application whose lists are all empty produces only the
            // header element.
            if (ExceptionTemplates.Size() > 0)
            {
                //  Create a template header
                XmlElement hdrE = doc.createElementNS(namespaceVal, "exception-templates");
                // The newline text node before each section only puts each element on its own
                // line. ParseApplication locates elements by XPath, so these text nodes do not
                // affect reading.
                excMgrElement.appendChild(doc.CreateTextNode("\n"));
                excMgrElement.appendChild(hdrE);
                int i = 0;
                int cTo = ExceptionTemplates.Size();
                while (i < cTo)
                {
                    ExceptionTemplate edef = (ExceptionTemplate) ExceptionTemplates.Get(i);
                    // Each template writes its own content under the exception-templates wrapper.
                    // LoadExcTemplates reads back the exm:template children of that wrapper.
                    edef.PopulateDocument(doc, hdrE);
                    i++;
                }
            }
        }
        
        /// <summary>
        /// <P>Populate the http message definitions.</P>
        /// </summary>
        /// <param name="doc"></param>
        /// <param name="excMgrElement"></param>
        /// <param name="namespaceVal"></param>
        private void  PopulateHttpMessages(XmlDocument doc, XmlElement excMgrElement, System.String namespaceVal)
        {
            // LoadHTTPMessages reads back the exm:http-message children of this wrapper. On
            // reading, it drops any message that lacks an id or url attribute.
            if (HttpMessages.Size() > 0)
            {
                //  Create a http messages header
                XmlElement hdrE = doc.createElementNS(namespaceVal, "http-messages");
                excMgrElement.appendChild(doc.CreateTextNode("\n"));
                excMgrElement.appendChild(hdrE);
                int i = 0;
                int cTo = HttpMessages.Size();
                while (i < cTo)
                {
                    HTTPMessageDef ciDef = (HTTPMessageDef) HttpMessages.Get(i);
                    ciDef.PopulateDocument(doc, hdrE);
                    i++;
                }
            }
        }
        
        /// <summary>
        /// <P>Populate the sql statements.  These can be used in context properties.</P>
        /// </summary>
        /// <param name="doc"></param>
        /// <param name="excMgrElement"></param>
        /// <param name="namespaceVal"></param>
        private void  PopulateSqlStatements(XmlDocument doc, XmlElement excMgrElement, System.String namespaceVal)
        {
            // LoadSqlStatements reads back the exm:sql-statement children of this wrapper. On
            // reading, it drops entries that have no id or whose trimmed text is empty.
            if (SqlStatements.Size() > 0)
            {
                //  Create an sql statement header
                XmlElement hdrE = doc.createElementNS(namespaceVal, "sql-statements");
                excMgrElement.appendChild(doc.CreateTextNode("\n"));
                excMgrElement.appendChild(hdrE);
                int i = 0;
                int cTo = SqlStatements.Size();
                while (i < cTo)
                {
                    SQLStatementDef ciDef = (SQLStatementDef) SqlStatements.Get(i);
                    ciDef.PopulateDocument(doc, hdrE);
                    i++;
                }
            }
        }
        
        
        
        /// <summary>
        /// <P>Populate the global context properties.  Part of
        /// the config file generation.</P>
        /// </summary>
        /// <param name="doc"></param>
        /// <param name="excMgrElement"></param>
        /// <param name="namespaceVal"></param>
        private void  PopulateGlobalProps(XmlDocument doc, XmlElement excMgrElement, System.String namespaceVal)
        {
            // Only properties that are not built in are written. Built-in ones are never saved,
            // and so never reach LoadProperties or a Clone copy.
            if (ContextProperties.Size() > 0)
            {
                //  Create a Context Property header
                XmlElement hdrE = doc.createElementNS(namespaceVal, "context-properties");
                excMgrElement.appendChild(doc.CreateTextNode("\n"));
                excMgrElement.appendChild(hdrE);
                int i = 0;
                int cTo = ContextProperties.Size();
                while (i < cTo)
                {
                    ContextPropertyDef cpDef = (ContextPropertyDef) ContextProperties.Get(i);
                    if (cpDef.IsBuiltIn() == false)
                    {
                        // This code supplies the property element and its name attribute, taken
                        // from GetFullName, and the property writes its own content inside.
                        // LoadProperties then expects one sql-statement, http-message or
                        // computed-expression child there.
                        XmlElement pElement = doc.createElementNS(namespaceVal, "property");
                        pElement.setAttribute("name", cpDef.GetFullName());
                        hdrE.appendChild(doc.CreateTextNode("\n"));
                        hdrE.appendChild(pElement);
                        cpDef.PopulateDocument(doc, pElement);
                    }
                    i++;
                }
            }
        }
        
        private XmlElement PopulateContexts(XmlDocument doc, XmlElement excMgrElement, System.String namespaceVal, AgentDef agent)
        {
            // Returns the context-definitions element, or null when there are no contexts. In the
            // empty case EveryContext is not written either, even when it is set.
            XmlElement cntxtElement = null;
            if (Contexts.Size() > 0)
            {
                //  Create a context header
                cntxtElement = doc.createElementNS(namespaceVal, "context-definitions");
                excMgrElement.appendChild(doc.CreateTextNode("\n"));
                excMgrElement.appendChild(cntxtElement);
                //  Create the 'every context' ops
                if (this.EveryContext != null && agent == null)
                {
                    // With no agent, EveryContext is written once as its own entry ahead of the
                    // operation contexts. With an agent, it is instead merged into each included
                    // context in the loop below.
                    this.EveryContext.PopulateDocument(doc, cntxtElement);
                }
                int i = 0;
                int cTo = Contexts.Size();
                while (i < cTo)
                {
                    WSOpContextDef opcDef = (WSOpContextDef) Contexts.Get(i);
                    bool include = true;
                    //  If we're supposed to check agent bindings, check the agent for this one.
                    if (agent != null)
                    {
                        // The agent match compares WSDL URL strings exactly. A context whose
                        // managing agent reports a different URL is left out of this agent's
                        // document.
                        OmAgent opAgent = opcDef.GetManagingAgent();
                        if (agent.GetWsdlUrlString().Equals(opAgent.GetWsdlUrlString()) == false)
                            include = false; //  skip it
                    }
                    if (include)
                    {
                        XmlElement anotherOne = opcDef.PopulateDocument(doc, cntxtElement);
                        if (this.EveryContext != null && agent != null)
                        {
                            // AugmentContextDefns receives the element just written and the
                            // context's one-way flag. The EveryContext content is thus applied per
                            // included context, not written as a separate entry.
                            this.EveryContext.AugmentContextDefns(doc, anotherOne, opcDef.IsOneWay());
                        }
                    }
                    i++;
                }
            }
            return cntxtElement;
        }
        
        public virtual bool HasCorrelations()
        {
            // True when at least one correlation set exists.
            return CorrelationSets != null && CorrelationSets.Size() > 0;
        }

        /// <summary>
        /// <P>Populate the correlation sets</P>
        /// </summary>
        /// <param name="doc"></param>
        /// <param name="excMgrElement"></param>
        /// <param name="namespaceVal"></param>
        /// <returns></returns>
        private XmlElement PopulateCorrSets(XmlDocument doc, XmlElement excMgrElement, System.String namespaceVal)
        {
            XmlElement cntxtElement = null;
            if (CorrelationSets.Size() > 0)
            {
                //  Create a correlation set header
                cntxtElement = doc.createElementNS(namespaceVal, "correlationSets");
                excMgrElement.appendChild(doc.CreateTextNode("\n"));
                excMgrElement.appendChild(cntxtElement);
                int i = 0;
                int cTo = CorrelationSets.Size();
                while (i < cTo)
                {
                    // LoadCSets reads these back as exm:correlationSet children. It skips any set
                    // without a name attribute, and gives properties without a type the type
                    // xsd:string.
                    CorrelationSet cset = (CorrelationSet) CorrelationSets.Get(i);
                    cset.PopulateDocument(doc, cntxtElement);
                    i++;
                }
            }
            return cntxtElement;
        }
        
        
        /// <summary>
        /// <P>Populate the timers</P>
        /// </summary>
        /// <param name="doc"></param>
        /// <param name="excMgrElement"></param>
        /// <param name="namespaceVal"></param>
        /// <returns></returns>
        private XmlElement PopulateTimers(XmlDocument doc, XmlElement excMgrElement, System.String namespaceVal)
        {
            XmlElement cntxtElement = null;
            if (Timers.Size() > 0)
            {
                //  Create a condition header
                cntxtElement = doc.createElementNS(namespaceVal, "timers");
                excMgrElement.appendChild(doc.CreateTextNode("\n"));
                excMgrElement.appendChild(cntxtElement);
                int i = 0;
                int cTo = Timers.Size();
                while (i < cTo)
                {
                    // LoadTimers reads back the exm:timer children. A timeout it cannot parse
                    // becomes 1 in whatever units the timer names.
                    TimerPropertyDef tmdef = (TimerPropertyDef) Timers.Get(i);
                    tmdef.PopulateDocument(doc, cntxtElement);
                    i++;
                }
            }
            return cntxtElement;
        }
        
        
        /// <summary>
        /// <P>Populate the exception conditions.</P>
        /// </summary>
        /// <param name="doc"></param>
        /// <param name="excMgrElement"></param>
        /// <param name="namespaceVal"></param>
        /// <returns></returns>
        private XmlElement PopulateConfirmations(XmlDocument doc, XmlElement excMgrElement, System.String namespaceVal)
        {
            XmlElement cntxtElement = null;
            if (ConfirmConditions.Size() > 0)
            {
                //  Create a condition header
                cntxtElement = doc.createElementNS(namespaceVal, "exception-conditions");
                excMgrElement.appendChild(doc.CreateTextNode("\n"));
                excMgrElement.appendChild(cntxtElement);
                int i = 0;
                int cTo = ConfirmConditions.Size();
                while (i < cTo)
                {
                    DetectionRuleDef cdef = (DetectionRuleDef) ConfirmConditions.Get(i);
                    // Generated conditions are skipped, so they are neither saved nor part of a
                    // Clone copy. Only conditions added some other way survive a round trip.
                    if (cdef.IsGenerated() == false)
                    {
                        cdef.PopulateDocument(doc, cntxtElement);
                    }
                    i++;
                }
            }
            return cntxtElement;
        }
        
        /// <summary>
        /// <P>Populate the header attributes.</P>
        /// </summary>
        /// <param name="doc"></param>
        /// <param name="parent"></param>
        /// <param name="prefix"></param>
        /// <param name="namespaceVal"></param>
        /// <returns></returns>
        private XmlElement PopulateHeader(XmlDocument doc, XmlNode parent, System.String prefix, System.String namespaceVal)
        {
            // The element takes the prefixed name exm:application in the given namespace. The
            // namespace is declared both as the default xmlns and, through AddNamespaceAttr, for
            // the exm prefix.
            XmlElement excMgrElement = doc.createElementNS(namespaceVal, prefix + ":application");
            excMgrElement.setAttribute("xmlns", namespaceVal);
            Xml.DOM.AddNamespaceAttr(excMgrElement, prefix, namespaceVal);
            // Optional attributes are written only when set: null strings and non-positive numbers
            // are omitted. ParseApplication applies its own defaults for missing attributes, for
            // example version 1 and message log time 30.
            if (MName != null)
            {
                excMgrElement.setAttribute("name", MName);
            }
            if (MDescription != null)
            {
                excMgrElement.setAttribute("description", MDescription);
            }
            if (LastDeployTime != null)
            {
                excMgrElement.setAttribute(LAST_DEPLOY_PROP, LastDeployTime);
            }
            if (LastChangedTime != null)
            {
                excMgrElement.setAttribute("lastChangedTime", LastChangedTime);
            }
            if (PropertiesForTable != null)
            {
                excMgrElement.setAttribute("propertiesForTable", PropertiesForTable);
            }
            if (MIsInvisible)
            {
                excMgrElement.setAttribute("invisible", "true");
            }
            if (AppTimeout > 0)
            {
                // AppTimeout is saved as timeToLive and read back through SetTimeToLive. The
                // attribute name differs from the field name, so ParseApplication must use the
                // same string.
                excMgrElement.setAttribute("timeToLive", JInteger.ToString(AppTimeout));
            }
            
            if (AppMsgLogTime > 0)
            {
                excMgrElement.setAttribute("messageLogTimeout", JInteger.ToString(AppMsgLogTime));
            }
            if (ExceptionsURL != null)
            {
                excMgrElement.setAttribute("exceptionsURL", StringSupport.ValueOf(ExceptionsURL));
            }
            // Unlike the optional attributes, disabled is written unconditionally, as the literal
            // string "true" or "false".
            excMgrElement.setAttribute("disabled", MIsDisabled ? "true" : "false");
            if (MIdNumber > 0)
            {
                excMgrElement.setAttribute("idNumber", JInteger.ToString(MIdNumber));
            }
            if (MVersionNumber > 0)
            {
                excMgrElement.setAttribute("version", JInteger.ToString(MVersionNumber));
            }
            // The header is appended to parent after a newline text node. Clone depends on this,
            // because it finds the header as the first child element of its fragment.
            parent.appendChild(doc.CreateTextNode("\n"));
            parent.appendChild(excMgrElement);
            return excMgrElement;
        }
       
        
        /// <summary>
        /// <P>Add a correlation set to this application definition.</P>
        /// </summary>
        /// <param name="cSet"></param>
        public virtual void  AddCorrelationSet(CorrelationSet cSet)
        {
            // None of the Add methods checks for duplicates. FindCorrelationSet and the other Find
            // methods return the first matching entry.
            CorrelationSets.Add(cSet);
        }

        /// <summary>
        /// Add an sql statement definition to this app.
        /// </summary>
        /// <param name="sqlDef">sql statement definition</param>
        /// 
        public virtual void  AddSQLStatement(SQLStatementDef sqlDef)
        {
            SqlStatements.Add(sqlDef);
        }

        /// <summary>
        /// <P>Add a global context property.</P>
        /// </summary>
        /// <param name="cpDef"></param>
        public virtual void AddContextPropertyDef(ContextPropertyDef cpDef)
        {
            // Adds to the global list only. Properties that belong to a single operation live in
            // that context and are reached through the second pass of FindContextProperty.
            ContextProperties.Add(cpDef);
        }

        /// <summary>
        /// Add an http message definition to this app.
        /// </summary>
        /// <param name="msgDef">the http message definition</param>
        /// 
        public virtual void AddHTTPMessage(HTTPMessageDef msgDef)
        {
            HttpMessages.Add(msgDef);
        }
        
        /// <summary>
        /// <P>Add a handler for a specific exception that this app responds to.</P>
        /// </summary>
        /// <param name="ehDef"></param>
        public virtual void  AddExceptionHandler(ExceptionTemplate ehDef)
        {
            // AddFaultCondition also adds here, so the generated fault template sits among the
            // user templates and is serialized with them.
            ExceptionTemplates.Add(ehDef);
        }

        /// <summary>
        /// <P>Add a condition definition to this application.</P>
        /// </summary>
        /// <param name="ecDef"></param>
        public virtual void  AddConfirmationCondition(DetectionRuleDef ecDef)
        {
            ConfirmConditions.Add(ecDef);
        }
        
        /// <summary>
        /// <P>Add a timer expression definition to this application.</P>
        /// </summary>
        /// <param name="tmDef"></param>
        public virtual void  AddTimer(TimerPropertyDef tmDef)
        {
            Timers.Add(tmDef);
        }
        
        /// <summary>
        /// <P>Return the confirmation conditions associated with this application.</P>
        /// </summary>
        public virtual JArrayList GetConfirmationConditions()
        {
            // Returns the live list, not a copy, so changes made through it change this definition
            // directly.
            return ConfirmConditions;
        }

        /// <summary>
        /// <P>Return the meta data for a specific rule</P>
        /// </summary>
        /// <param name="ruleName"></param>
        /// <returns></returns>
        public virtual DetectionRuleDef GetConfirmationCondition(System.String ruleName)
        {
            DetectionRuleDef ret = null;
            IJIterator iter = ConfirmConditions.Iterator();
            while (iter.HasNext())
            {
                DetectionRuleDef next = (DetectionRuleDef) iter.Next();
                // Matches on the rule's full name, ignoring case. FindConfirmationCondition
                // instead matches the exception template name exactly.
                if (StringSupport.EqualsIgnoreCase(next.GetFullName(), ruleName))
                {
                    ret = next;
                    break;
                }
            }
            return ret;
        }
        
        /// <summary>
        /// <P>Return the timer expressions associated with this application.</P>
        /// </summary>
        /// <returns></returns>
        public virtual JArrayList GetTimerDefs()
        {
            return Timers;
        }
        
        /// <summary>
        /// <P>Return the agents that we're operating with.</P>
        /// </summary>
        public virtual IJSet GetAgents()
        {
            // A hash set is used so that contexts sharing one managing agent contribute it only
            // once, as decided by the agent's equality.
            JHashSet set = new JHashSet();
            IJIterator iter = Contexts.Iterator();
            while (iter.HasNext())
            {
                WSOpContextDef next = (WSOpContextDef) iter.Next();
                OmAgent agent = next.GetManagingAgent();
                set.Add(agent);
            }
            return set;
        }
        
        /// <summary>
        /// <P>Return the number of correlation sets.</P>
        /// </summary>
        public virtual int GetNumCorrelationSets()
        {
            return CorrelationSets.Size();
        }
        
        /// <summary>
        /// <P>Clear and remove all correlation sets.</P>
        /// </summary>
        public virtual void  ClearCorrelationSets()
        {
            CorrelationSets.Clear();
        }
        
        /// <summary>
        /// <P>Return the index of a correlation set.</P>
        /// </summary>
        public virtual int GetIndexOf(CorrelationSet cset)
        {
            return CorrelationSets.IndexOf(cset);
        }

        /// <summary>
        /// Returns the correlation set associated with the index passed in.  If the
        /// index is out of bounds an exception will be thrown.
        /// </summary>
        /// <param name="index">an integer to index the correlation sets, do not use AtDef here!</param>
        /// <returns>the correlation set</returns>
        public virtual CorrelationSet GetCorrelationSet(int index)
        {
            // Unlike GetContextDefinition, there is no bounds check here; an out-of-range index
            // goes straight to the list.
            return (CorrelationSet) CorrelationSets.Get(index);
        }
        
        /// <summary>
        /// <P>Returns the correlation set with the specified name, or null if no
        /// such row could be found.</P>
        /// </summary>
        public virtual CorrelationSet FindCorrelationSet(System.String csName)
        {
            int i = 0;
            int cTo = CorrelationSets.Size();
            while (i < cTo)
            {
                CorrelationSet def = (CorrelationSet) CorrelationSets.Get(i);
                // Exact, case-sensitive name match. When several sets share a name, the first one
                // added wins.
                if (def.GetName().Equals(csName) == true)
                {
                    return def;
                }
                i++;
            }
            return null;
        }

        /// <summary>
        /// Find the SQL statement with the given id.
        /// </summary>
        /// <param name="ref">the statement identifier</param>
        /// <returns>the statement</returns>
        public virtual SQLStatementDef FindSQLStatement(System.String @ref)
        {
            int i = 0;
            int cTo = SqlStatements.Size();
            while (i < cTo)
            {
                SQLStatementDef def = (SQLStatementDef) SqlStatements.Get(i);
                // SQL statements are matched by id, the same value LoadProperties takes from a
                // sql-statement element's ref attribute.
                if (def.GetId().Equals(@ref) == true)
                {
                    return def;
                }
                i++;
            }
            return null;
        }

        /// <summary>
        /// Find the HTTP message with the given id.
        /// </summary>
        /// <param name="ref">the message identifier</param>
        /// <returns>the message</returns>
        public virtual HTTPMessageDef FindHTTPMessage(System.String @ref)
        {
            int i = 0;
            int cTo = HttpMessages.Size();
            while (i < cTo)
            {
                HTTPMessageDef def = (HTTPMessageDef) HttpMessages.Get(i);
                // HTTP messages are matched by id, the same value LoadProperties takes from an
                // http-message element's ref attribute.
                if (def.GetId().Equals(@ref) == true)
                {
                    return def;
                }
                i++;
            }
            return null;
        }
        
        /// <summary>
        /// <P>Find an exception handler with the specified name.</P>
        /// </summary>
        public virtual ExceptionTemplate FindExceptionHandler(System.String ehName)
        {
            // Find the right one
            int i = 0;
            int cTo = ExceptionTemplates.Size();
            while (i < cTo)
            {
                ExceptionTemplate def = (ExceptionTemplate) ExceptionTemplates.Get(i);
                // Exact full-name match. DeleteExceptionTemplate uses this to decide whether
                // anything needs removing.
                if (def.GetFullName().Equals(ehName) == true)
                {
                    return def;
                }
                i++;
            }
            return null;
        }
        
        /// <summary>
        /// <P>Find a confirmation condition with the specified name.</P>
        /// </summary>
        public virtual DetectionRuleDef FindConfirmationCondition(System.String excTemplateName)
        {
            int i = 0;
            int cTo = ConfirmConditions.Size();
            while (i < cTo)
            {
                DetectionRuleDef def = (DetectionRuleDef) ConfirmConditions.Get(i);
                // Whatever the parameter name, this matches a condition by the exception template
                // it names. It therefore finds the condition that triggers a given template.
                if (def.GetExcTemplName().Equals(excTemplateName) == true)
                {
                    return def;
                }
                i++;
            }
            return null;
        }
        
        /// <summary>
        /// <P>Find a context property with the specified name.</P>
        /// </summary>
        /// <param name="cpName"></param>
        /// <returns></returns>
        public virtual ContextPropertyDef FindContextProperty(System.String cpName)
        {
            // Find the right one
            int i = 0;
            int cTo = ContextProperties.Size();
            while (i < cTo)
            {
                ContextPropertyDef def = (ContextPropertyDef) ContextProperties.Get(i);
                // Global properties are checked before per-operation ones, so a global property
                // hides an operation property with the same full name. cpName must not be null,
                // because Equals is called on it.
                if (cpName.Equals(def.GetFullName()) == true)
                {
                    return def;
                }
                i++;
            }
            // Find a context prop from an operation the right one
            IJIterator ch = Contexts.Iterator();
            while (ch.HasNext())
            {
                WSOpContextDef opDef = (WSOpContextDef) ch.Next();
                // Each context's FindProperty is asked in list order, and the first non-null
                // answer is returned. If none answers, the result is null.
                ContextPropertyDef def = (ContextPropertyDef) opDef.FindProperty(cpName);
                if (def != null)
                {
                    return def;
                }
            }
            return null;
        }

        /// <summary>
        /// <P>Gets the permanent name of this Application Definition</P>
        /// </summary>
        /// <returns>name of this Application Definition</returns>
        public override System.String GetFullName()
        {
            // Returns the plain name, which stays null until SetName runs. The fault template name
            // is built from this value.
            return MName;
        }
        
        /// <summary>
        /// <P>Gets the integer id number of this Application Definition as a string.</P>
        /// </summary>
        /// <returns>string integer version of this Application Definition's id number</returns>
        public override System.String GetId()
        {
            // Returns the id as a string: for example, 7 gives "7", and an id that was never set
            // gives "0".
            return JInteger.ToString(MIdNumber);
        }
        
        /// <summary>
        /// <P>Sets the name of this Application Definition</P>
        /// </summary>
        public virtual void  SetName(System.String value)
        {
            MName = value;
        }

        /// <summary>
        /// <P>Gets the Description of this Application Definition.</P>
        /// </summary>
        /// <returns>this Application Definition's description</returns>
        public virtual System.String GetDescription()
        {
            return MDescription;
        }
        
        /// <summary>
        /// <P>Sets the Descriptino of this Application Definition.</P>
        /// </summary>
        public virtual void  SetDescription(System.String value)
        {
            MDescription = value;
        }
        
        /// <summary>
        /// <P>Add a context to this ApplicationDef object.</P>
        /// </summary>
        /// <param name="cdf">WSOpContextDef object to add.</param>
        public virtual void  AddContext(WSOpContextDef cdf)
        {
            Contexts.Add(cdf);
        }
        
        /// <summary>
        /// <P>Returns the object at index index.</P>
        /// </summary>
        public virtual WSOpContextDef GetContextDefinition(int index)
        {
            // Out-of-range indexes, including negative ones, give null rather than an exception.
            if (index >= 0 && index < Contexts.Size())
            {
                return (WSOpContextDef) Contexts.Get(index);
            }
            else
                return null;
        }

        public virtual void  Initialize(JArrayList wsodfList)
        {
            int i = 0;
            // Appends one new operation context per WebServiceOperationDef in the given list, in
            // order, and does not clear the existing contexts. Calling it twice with the same list
            // adds a second context for each operation.
            int cTo = wsodfList.Size();
            while (i < cTo)
            {
                WebServiceOperationDef wsodf = (WebServiceOperationDef) wsodfList.Get(i);
                WSOpContextDef wsocd = new WSOpContextDef(this, wsodf);
                Contexts.Add(wsocd);
                i++;
            }
        }
        
        /// <summary>
        /// <P>Returns the data specific to this Web Service Operation and this Application Definition.  Including
        /// correlations, and rule triggers</P>
        /// </summary>
        /// <param name="wsId">the web service id of the Web Service to look for</param>
        /// <param name="opName">the operation name of the operation.</param>
        /// <returns>WebServiceOperationData object for this service and operation.</returns>
        public virtual WSOpContextDef GetWebServiceOperationData(System.String wsId, System.String opName)
        {
            WSOpContextDef wsocd = null;
            // A null service id or operation name returns null without scanning. Otherwise the
            // first context matching both values exactly is returned.
            if (wsId != null && opName != null)
            {
                int i = 0;
                int cTo = Contexts.Size();
                while (i < cTo)
                {
                    WSOpContextDef tWsocd = (WSOpContextDef) Contexts.Get(i);
                    if (tWsocd.GetWebServiceId().Equals(wsId) && tWsocd.GetOperationName().Equals(opName))
                    {
                        wsocd = tWsocd;
                        break;
                    }
                    i++;
                }
            }
            return wsocd;
        }
        
        /// <summary>
        /// <P>Deletes the triggers and correlations associated with a specified Web Service
        /// and Operation.</P>
        /// </summary>
        public virtual void  DeleteOperation(System.String wsId, System.String opName)
        {
            if (wsId != null && opName != null)
            {
                int i = 0;
                int cTo = Contexts.Size();
                while (i < cTo)
                {
                    WSOpContextDef wsocd = (WSOpContextDef) Contexts.Get(i);
                    if (wsocd.GetWebServiceId().Equals(wsId) && wsocd.GetOperationName().Equals(opName))
                    {
                        // Only the first matching context is removed. The break also stops the
                        // loop from reading past the end, since the list is now one shorter while
                        // cTo keeps the old size.
                        Contexts.Remove(i);
                        break;
                    }
                    i++;
                }
            }
        }
        
        
        /// <summary>
        /// <P>Delete an exception template from the application and from
        /// the context triggers that reference it.</P>
        /// </summary>
        /// <param name="excName"></param>
        public virtual void DeleteExceptionTemplate(System.String excName)
        {
            ExceptionTemplate template = FindExceptionHandler(excName);
            // When no template has this exact full name, nothing happens, not even trigger cleanup
            // in the contexts.
            if (template != null)
            {
                IJIterator iter = GetContexts().Iterator();
                while (iter.HasNext())
                {
                    WSOpContextDef wsocd = (WSOpContextDef) iter.Next();
                    // Trigger references in every operation context are deleted before the
                    // template itself is removed. EveryContext is not visited here.
                    wsocd.DeleteTriggersForExceptionTemplate(excName);
                }
                ExceptionTemplates.Remove(template);
            }
        }
        
        /// <summary>
        /// <P>Delete a confirmation condition from the application.</P>
        /// </summary>
        public virtual void  DeleteConfirmationCondition(System.String excTemplateName)
        {
            int i = 0;
            int cTo = ConfirmConditions.Size();
            while (i < cTo)
            {
                DetectionRuleDef def = (DetectionRuleDef) ConfirmConditions.Get(i);
                if (def.GetExcTemplName().Equals(excTemplateName) == true)
                {
                    // Removes only the first condition for this template name; the break follows
                    // the index removal.
                    ConfirmConditions.Remove(i);
                    break;
                }
                i++;
            }
        }
        
        /// <summary>
        /// <P>Delete a context property from the application.</P>
        /// </summary>
        /// <param name="propertyName"></param>
        public virtual void  DeleteContextProperty(System.String propertyName)
        {
            // The property is found through FindContextProperty, which also searches operation
            // contexts; the removal is made from the global ContextProperties list.
            ContextPropertyDef prop = FindContextProperty(propertyName);
            if (prop != null)
            {
                ContextProperties.Remove(prop);
            }
        }
        
        /// <summary>
        /// <P>Returns a list of exception templates associated with this application.</P>
        /// </summary>
        /// <returns></returns>
        public virtual IJList GetExceptionTemplates()
        {
            return ExceptionTemplates;
        }
        
        /// <summary>
        /// <p>Find the exception template, given the name.  Return null if not found.</p>
        /// </summary>
        /// <param name="templateName"></param>
        /// <returns></returns>
        public virtual ExceptionTemplate GetExceptionTemplate(System.String templateName)
        {
            // Name matching is done by OmUtil.GetNamedMetadata. GetFaultCondition and
            // AddFaultCondition rely on this lookup for the "_Fault" template.
            return (ExceptionTemplate) OmUtil.GetNamedMetadata(templateName, ExceptionTemplates);
        }

        /// <summary>
        /// Returns the operations for the app defn.
        /// </summary>
        /// <returns>a list of operatrions</returns>
        public virtual IJList GetOperations()
        {
            // A new list is built on each call, holding one WebServiceOperationDef per context in
            // context order. Callers can change it without touching this definition.
            JArrayList opList = new JArrayList();
            int i = 0, cTo = Contexts.Size();
            while (i < cTo)
            {
                WSOpContextDef ctxt = (WSOpContextDef) Contexts.Get(i);
                opList.Add(ctxt.GetWebServiceOperationDef());
                i++;
            }
            return opList;
        }

        /// <summary>
        /// <P>Cleanup a correlation property that is no longer in use.</P>
        /// </summary>
        /// <param name="xpcpd"></param>
        public virtual void RemoveCorrelationProperty(XPathContextPropertyDef xpcpd)
        {
            // The context is taken from the property itself, and the correlation map at index 0 of
            // that context is removed.
            WSOpContextDef wsocd = xpcpd.GetWsocDef();
            wsocd.RemoveCorrelationMap(0);
        }
        
        /// <summary>
        /// <P>Validate this app definition, spurning errors up to the app resource.</P>
        /// </summary>
        public virtual void  Validate(ExceptionManager model, IJCollection errors)
        {
            // Problems are collected as strings in errors and nothing is thrown, so one call
            // reports every problem. The id must be above 0, while a version of 0 passes and only
            // a negative one is reported.
            if (MName == null || MName.Length == 0)
            {
                errors.Add("Application definition has a null or empty name");
            }
            if (MIdNumber <= 0)
            {
                errors.Add("Application definition has an invalid Id Number (" + MIdNumber + ")");
            }
            if (MVersionNumber < 0)
            {
                errors.Add("Application definition has an invalid Version Number (" + MVersionNumber + ")");
            }
            // validate the contexts
            IJIterator iter = Contexts.Iterator();
            // Children validate with this definition passed in, in this order: contexts,
            // properties, correlation sets, conditions, templates, timers. Their messages appear
            // in errors grouped in that order, and EveryContext is not validated here.
            while (iter.HasNext())
            {
                WSOpContextDef ctxt = (WSOpContextDef) iter.Next();
                ctxt.Validate(model, this, errors);
            }
            ContextPropertyDef cpd;
            iter = ContextProperties.Iterator();
            while (iter.HasNext())
            {
                cpd = (ContextPropertyDef) iter.Next();
                cpd.Validate(model, this, errors);
            }
            CorrelationSet cs;
            iter = CorrelationSets.Iterator();
            while (iter.HasNext())
            {
                cs = (CorrelationSet) iter.Next();
                cs.Validate(model, this, errors);
            }
            iter = ConfirmConditions.Iterator();
            while (iter.HasNext())
            {
                DetectionRuleDef ed;
                ed = (DetectionRuleDef) iter.Next();
                ed.Validate(model, this, errors);
            }
            ExceptionTemplate ed1;
            iter = ExceptionTemplates.Iterator();
            while (iter.HasNext())
            {
                ed1 = (ExceptionTemplate) iter.Next();
                ed1.Validate(model, this, errors);
            }
            TimerPropertyDef td;
            iter = Timers.Iterator();
            while (iter.HasNext())
            {
                td = (TimerPropertyDef) iter.Next();
                td.Validate(model, this, errors);
            }
        }

        /// <summary>
        /// Does this app have a confirmation for the exception template
        /// of this name.
        /// </summary>
        /// <param name="templateName"></param>
        public virtual bool HasConfirmation(System.String templateName)
        {
            IJIterator iter = ConfirmConditions.Iterator();
            while (iter.HasNext())
            {
                DetectionRuleDef cd = (DetectionRuleDef) iter.Next();
                // Exact match on the template name each condition refers to, so this equals
                // FindConfirmationCondition(templateName) != null.
                if (cd.GetExcTemplName().Equals(templateName) == true)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Return an iterator over all to the app's properties.
        /// </summary>
        /// <returns></returns>
        public virtual IJIterator PropertiesIterator()
        {
            JArrayList props = new JArrayList();
            // Starts with the global properties, then hands the same list to each context's
            // GetProperties, whose return value is not used. The iterator runs over this fresh
            // list rather than over any field.
            props.AddAll(ContextProperties);
            IJIterator iter = Contexts.Iterator();
            while (iter.HasNext())
            {
                WSOpContextDef ctxt = (WSOpContextDef) iter.Next();
                ctxt.GetProperties(props);
            }
            return props.Iterator();
        }

        /// <summary>
        /// Return the context properties
        /// </summary>
        /// <returns></returns>
        public virtual IJList GetContextProperties()
        {
            return ContextProperties;
        }

        /// <summary>
        /// Return the properties to appear in the table.
        /// </summary>
        /// <returns></returns>
        public virtual System.String GetPropertiesForTable()
        {
            if (PropertiesForTable == null)
            {
                // Lazily replaces null with "". After this call, PopulateHeader writes
                // propertiesForTable="" where it would otherwise have left the attribute out.
                PropertiesForTable = "";
            }
            return PropertiesForTable;
        }

        /// <summary>
        /// Get all of the properties that are available, including context properties, outputs,
        /// and inputs.
        /// </summary>
        /// <returns></returns>
        public virtual IJList GetCombinedProperties()
        {
            JArrayList combined = new JArrayList();
            // Combines the global properties with, for each context, the GetProperties results for
            // codes 33, 34 and 36. The combined list is then sorted by JCollections.Sort using the
            // elements' own ordering.
            combined.AddAll(GetContextProperties());
            IJIterator ctxIter = GetContexts().Iterator();
            while (ctxIter.HasNext())
            {
                WSOpContextDef ctx = (WSOpContextDef) ctxIter.Next();
                combined.AddAll(ctx.GetProperties(33));
                combined.AddAll(ctx.GetProperties(34));
                combined.AddAll(ctx.GetProperties(36));
            }
            JCollections.Sort(combined);
            return combined;
        }

        /// <summary>
        /// Set the properties for the table.
        /// </summary>
        /// <param name="selected"></param>
        public virtual void SetPropertiesForTable(System.String selected)
        {
            PropertiesForTable = selected;
        }

        public virtual bool IsInvisible()
        {
            return MIsInvisible;
        }

        public virtual void SetInvisible(bool invisible)
        {
            MIsInvisible = invisible;
        }

        /// <summary>
        /// Write this to a document, and read it back in.
        /// </summary>
        /// <returns></returns>
        public virtual ApplicationDef Clone(ExceptionManager model)
        {
            // Copies the definition by writing it to XML and parsing it back. The copy holds only
            // what PopulateDocument writes and ParseApplication reads.
            XmlDocument doc = Xmlaccess.DocumentInstanceFactory.NewDocument();
            // A fragment serves as parent so the application element does not become the document
            // element; the fragment is never attached to doc.
            XmlDocumentFragment parent = doc.CreateDocumentFragment();

            PopulateDocument(doc, parent);

            DocumentInstance di = Xmlaccess.DocumentInstanceFactory.Create(doc, false);
            ApplicationDef newMe = null;
            try
            {
                // GetFirstChildElement skips the newline text node that PopulateHeader puts first.
                // On an XsltException the error is logged and null is returned, so callers must
                // handle a null copy.
                newMe = ParseApplication(di, Xml.DOM.GetFirstChildElement(parent), model);
            }
            catch (XsltException e)
            {
                Lgr.Severe("poorly formatted application definition xml? " + StringSupport.ValueOf(e.Message));
            }
            return newMe;
        }

        public static ApplicationDef ParseApplication(DocumentInstance di, XmlElement appElement, ExceptionManager model)
        {
            // parse the application information
            System.String name = Xml.DOM.GetAttr(appElement, null, "name");
            System.String description = Xml.DOM.GetAttr(appElement, null, "description");
            System.String lDeployTime = Xml.DOM.GetAttr(appElement, null, LAST_DEPLOY_PROP);
            System.String lChangedTime = Xml.DOM.GetAttr(appElement, null, "lastChangedTime");
            System.String propertiesForTable = Xml.DOM.GetAttr(appElement, null, "propertiesForTable");
            System.String excTimeout = Xml.DOM.GetAttr(appElement, null, "timeToLive");
            System.String msgLogTimeout = Xml.DOM.GetAttr(appElement, null, "messageLogTimeout");
            System.String exceptionsURL = Xml.DOM.GetAttr(appElement, null, "exceptionsURL");
            System.String isDisabled = Xml.DOM.GetAttr(appElement, null, "disabled");
            System.String idNumber = Xml.DOM.GetAttr(appElement, null, "idNumber");
            System.String versNumber = Xml.DOM.GetAttr(appElement, null, "version");
            System.String invisible = Xml.DOM.GetAttr(appElement, null, "invisible");
            // The instance comes from the model's factory, so any subclass chosen there is the one
            // filled in.
            ApplicationDef appDef = model.GetModelFactory().NewAppInstance();
            appDef.SetName(name);
            appDef.SetDescription(description);
            // Also clears HasChanged, so the parsed definition starts with no pending change.
            appDef.SetLastDeployTime(lDeployTime);
            appDef.SetLastChangedTime(lChangedTime);
            appDef.SetPropertiesForTable(propertiesForTable);
            appDef.SetTimeToLive(excTimeout);
            appDef.SetExceptionsURL(exceptionsURL);
            // Only the exact lowercase string "true" counts; "TRUE" or "1" read as false for both
            // flags.
            appDef.SetInvisible(invisible != null && invisible.Equals("true"));
            appDef.SetDisabled(isDisabled != null && isDisabled.Equals("true"));
            int num;
            // A missing id is only logged. The id keeps whatever value the factory instance had,
            // and Validate reports it if that value is 0 or less.
            if (idNumber == null)
            {
                Lgr.Severe("Application '" + name + "' has no Id Number");
            }
            else
            {
                try
                {
                    num = JInteger.ParseInt(idNumber);
                    if (num > 0)
                    {
                        appDef.SetIdNumber(num);
                    }
                    else
                    {
                        Lgr.Severe("Application Id Number ('" + num + "') is illegal");
                    }
                }
                catch (System.FormatException)
                {
                    Lgr.Severe("Application Id Number ('" + StringSupport.ValueOf(idNumber) + "') is illegal");
                }
            }
            if (versNumber == null)
            {
                // Version defaults to 1 when the attribute is absent. A present value of 0 or
                // less, or a non-numeric one such as "v2", is logged and not applied.
                appDef.SetVersionNumber(1);
            }
            else
            {
                try
                {
                    num = JInteger.ParseInt(versNumber);
                    if (num > 0)
                    {
                        appDef.SetVersionNumber(num);
                    }
                    else
                    {
                        Lgr.Severe("Application Version Number ('" + num + "') is illegal");
                    }
                }
                catch (System.FormatException)
                {
                    Lgr.Severe("Application Version Number ('" + StringSupport.ValueOf(versNumber) + "') is illegal");
                }
            }
            if (msgLogTimeout == null)
            {
                // Same pattern as the version, except that the default for a missing attribute is
                // DEFAULT_CORR_MSGLOG_TIME, 30.
                appDef.SetCorrMsgLogTime(DEFAULT_CORR_MSGLOG_TIME);
            }
            else
            {
                try
                {
                    num = JInteger.ParseInt(msgLogTimeout);
                    if (num > 0)
                    {
                        appDef.SetCorrMsgLogTime(num);
                    }
                    else
                    {
                        Lgr.Severe("Application correlated message log timeout value (" + num + ") is illegal");
                    }
                }
                catch (System.FormatException)
                {
                    Lgr.Severe("Application's correlated message log timeout incorrectly formatted: " + (msgLogTimeout as object));
                }
            }
            Lgr.Finer("App Name=" + (appDef.GetFullName() as object) + " IdNumber=" + appDef.GetIdNumber() + " VersionNumber=" + appDef.GetVersionNumber());

            // Timers, templates, conditions, correlation sets and then contexts are loaded first.
            // Only the contexts also receive the model.
            LoadTimers(di, appElement, appDef);
            LoadExcTemplates(di, appElement, appDef);
            LoadConditions(di, appElement, appDef);
            LoadCSets(di, appElement, appDef);
            LoadContextDefns(di, appElement, appDef, model);
            // SQL statements and HTTP messages are loaded before the properties that refer to them.
            LoadSqlStatements(di, appElement, appDef);
            LoadHTTPMessages(di, appElement, appDef);
            // LoadProperties resolves sql-statement and http-message refs through FindSQLStatement
            // and FindHTTPMessage. A ref that finds nothing is logged and the property is skipped.
            LoadProperties(di, appElement, appDef);
            return appDef;
        }

        // Deserialize the SQL statements from XML 
        private static void LoadSqlStatements(DocumentInstance di, XmlElement appElement, ApplicationDef appDef)
        {
            Lgr.Finer(" SQL Statements");
            // Paths are relative to the application element, and the exm prefix is resolved
            // through ExceptionManager.SNsm.
            XPathExpression xpath = XPathExpressionFactory.Create("exm:sql-statements/exm:sql-statement", ExceptionManager.SNsm);
            NodeIterator iter = di.Evaluate(xpath, appElement).AsNodeSet();
            XmlElement p = (XmlElement) iter.NextNode();
            while (p != null)
            {
                System.String id = Xml.DOM.GetAttr(p, null, "id");
                // An entry needs an id attribute and non-empty trimmed text; entries without them
                // are skipped with no log message. Duplicate ids are all added, and
                // FindSQLStatement returns the first.
                if (id != null)
                {
                    System.String s = Xml.DOM.GetTrimmedText(p);
                    if (s != null && s.Length > 0)
                    {
                        SQLStatementDef sqlDef = new SQLStatementDef();
                        Lgr.Finer("  ID=" + (id as object) + " statement=" + (s as object));
                        sqlDef.SetId(id);
                        sqlDef.SetStatement(s);
                        appDef.AddSQLStatement(sqlDef);
                    }
                }
                p = (XmlElement) iter.NextNode();
            }
        }

        // Deserialize the HTTP messages from XML 
        private static void LoadHTTPMessages(DocumentInstance di, XmlElement appElement, ApplicationDef appDef)
        {
            Lgr.Finer(" HTTP Messages");
            XPathExpression xpath = XPathExpressionFactory.Create("exm:http-messages/exm:http-message", ExceptionManager.SNsm);
            XPathExpression xpathBodyExpr = XPathExpressionFactory.Create("exm:body", ExceptionManager.SNsm);
            NodeIterator iter = di.Evaluate(xpath, appElement).AsNodeSet();
            XmlElement p = (XmlElement) iter.NextNode();
            while (p != null)
            {
                System.String id = Xml.DOM.GetAttr(p, null, "id");
                System.String targetURL = Xml.DOM.GetAttr(p, null, "url");
                // Both id and url are required. The body is optional: it comes from the first
                // exm:body child and stays null when there is none.
                if (id != null && targetURL != null)
                {
                    System.String body = null;
                    XmlElement bodyElem = (XmlElement) di.Evaluate(xpathBodyExpr, p).AsNodeSet().NextNode();
                    if (bodyElem != null)
                    {
                        body = Xml.DOM.GetTrimmedText(bodyElem);
                    }
                    HTTPMessageDef msgDef = new HTTPMessageDef();
                    Lgr.Finer("  ID=" + (id as object) + " url=" + (targetURL as object));
                    msgDef.SetId(id);
                    msgDef.SetUrl(targetURL);
                    msgDef.SetBody(body);
                    appDef.AddHTTPMessage(msgDef);
                }
                p = (XmlElement) iter.NextNode();
            }
        }

        // Deserialize the timers from XML 
        private static void LoadTimers(DocumentInstance di, XmlElement appElement, ApplicationDef appDef)
        {
            Lgr.Finer(" Timers");
            XPathExpression xpath = XPathExpressionFactory.Create("exm:timers/exm:timer", ExceptionManager.SNsm);
            XPathExpression xpathTimerExpr = XPathExpressionFactory.Create("exm:expression", ExceptionManager.SNsm);
            NodeIterator iter = di.Evaluate(xpath, appElement).AsNodeSet();
            for (XmlElement p = (XmlElement) iter.NextNode(); p != null; p = (XmlElement) iter.NextNode())
            {
                // Every timer element becomes a TimerPropertyDef; no attribute is required for it
                // to be added.
                System.String name = Xml.DOM.GetAttr(p, null, "name");
                System.String desc = Xml.DOM.GetAttr(p, null, "description");
                System.String timeout = Xml.DOM.GetAttr(p, null, "timeout");
                System.String timeoutUnits = Xml.DOM.GetAttr(p, null, "timeout-units");
                XmlElement arow = (XmlElement) di.Evaluate(xpathTimerExpr, p).AsNodeSet().NextNode();
                System.String timerExpr = Xml.DOM.GetTrimmedText(arow);
                TimerPropertyDef tmDef = new TimerPropertyDef(name);
                // The duration falls back to 1 when the timeout attribute cannot be parsed. For
                // example, timeout "ten" keeps 1 in the units that were named.
                long to = 1;
                try
                {
                    to = JLong.ParseLong(timeout);
                }
                catch (System.FormatException nfe)
                {
                    Lgr.Severe("badly formatted exception time out value: " + nfe.Message);
                }
                Lgr.Finer("  Expression='" + (timerExpr as object) + "'");
                // GetUnitsByName turns the units name into a code, which SetDuration receives
                // together with the number.
                int unitsInt = TimerPropertyDef.GetUnitsByName(timeoutUnits);
                tmDef.SetDescription(desc);
                tmDef.SetDuration(to, unitsInt);
                tmDef.SetExpression(timerExpr);
                appDef.AddTimer(tmDef);
            }
        }

        private static void LoadCSets(DocumentInstance di, XmlElement appElement, ApplicationDef appDef)
        {
            Lgr.Finer(" CorrelationSets Properties");
            XPathExpression xpath = XPathExpressionFactory.Create("exm:correlationSets/exm:correlationSet", ExceptionManager.SNsm);
            XPathExpression xp = XPathExpressionFactory.Create("exm:property", ExceptionManager.SNsm);
            NodeIterator iter = di.Evaluate(xpath, appElement).AsNodeSet();
            for (XmlElement p = (XmlElement) iter.NextNode(); p != null; p = (XmlElement) iter.NextNode())
            {
                System.String name = Xml.DOM.GetAttr(p, null, "name");
                // A set without a name is skipped together with all of its properties.
                if (name != null)
                {
                    CorrelationSet csDef = new CorrelationSet();
                    csDef.SetName(name);
                    // The set is added to appDef before its properties are read, and those
                    // properties are then added to the same object.
                    appDef.AddCorrelationSet(csDef);
                    NodeIterator propIter = di.Evaluate(xp, p).AsNodeSet();
                    for (XmlElement p2 = (XmlElement) propIter.NextNode(); p2 != null; p2 = (XmlElement) propIter.NextNode())
                    {
                        System.String propName = Xml.DOM.GetAttr(p2, null, "name");
                        System.String type = Xml.DOM.GetAttr(p2, null, "type");
                        if (propName != null)
                        {
                            if (type == null)
                            {
                                // A missing type defaults to "xsd:string". For example, a property
                                // named orderId with no type is added as orderId of type
                                // xsd:string.
                                type = "xsd:string";
                            }
                            csDef.AddCorrelationProperty(propName, type);
                        }
                    }
                }
            }
        }
        
        
        /// <summary>
        /// <P>Deserialize the exception conditions from XML</P>
        /// </summary>
        /// <param name="di"></param>
        /// <param name="appElement"></param>
        /// <param name="appDef"></param>
        private static void LoadConditions(DocumentInstance di, XmlElement appElement, ApplicationDef appDef)
        {
            Lgr.Finer(" Exception Conditions");
            XPathExpression xpath = XPathExpressionFactory.Create("exm:exception-conditions/exm:condition", ExceptionManager.SNsm);
            NodeIterator iter = di.Evaluate(xpath, appElement).AsNodeSet();
            // condIndex counts every condition element from 0 in document order and is passed to
            // ParseCondition. The final argument is null.
            int condIndex = 0;
            for (XmlElement p = (XmlElement) iter.NextNode(); p != null; p = (XmlElement) iter.NextNode())
            {
                DetectionRuleDef condDef = DetectionRuleDef.ParseCondition(p, di, condIndex++, null);
                appDef.AddConfirmationCondition(condDef);
            }
        }
        
        /// <summary>
        /// <P>Deserialize the exception templates from XML</P>
        /// </summary>
        /// <param name="di"></param>
        /// <param name="appElement"></param>
        /// <param name="appDef"></param>
        private static void LoadExcTemplates(DocumentInstance di, XmlElement appElement, ApplicationDef appDef)
        {
            Lgr.Finer(" Exception Templates");
            XPathExpression xpath = XPathExpressionFactory.Create("exm:exception-templates/exm:template", ExceptionManager.SNsm);
            NodeIterator iter = di.Evaluate(xpath, appElement).AsNodeSet();
            for (XmlElement p = (XmlElement) iter.NextNode(); p != null; p = (XmlElement) iter.NextNode())
            {
                // Each template element is passed whole to the ExceptionTemplate constructor,
                // which reads its content.
                ExceptionTemplate tmplDef = new ExceptionTemplate(p);
                appDef.AddExceptionHandler(tmplDef);
            }
        }
        
        /// <summary>
        /// <P>Deserialize the context properties</P>
        /// </summary>
        /// <param name="di"></param>
        /// <param name="appElement"></param>
        /// <param name="appDef"></param>
        private static void LoadProperties(DocumentInstance di, XmlElement appElement, ApplicationDef appDef)
        {
            Lgr.Finer(" Context Properties");
            XPathExpression xpath = XPathExpressionFactory.Create("exm:context-properties/exm:property", ExceptionManager.SNsm);
            // xpath1 picks the first child that is one of the three supported property kinds. A
            // property with none of them is logged at Finer and skipped.
            XPathExpression xpath1 = XPathExpressionFactory.Create("*[self::exm:sql-statement or self::exm:http-message or self::exm:computed-expression]", ExceptionManager.SNsm);
            XPathExpression xpath2 = XPathExpressionFactory.Create("exm:xpath-expression", ExceptionManager.SNsm);
            XPathExpression xpath3 = XPathExpressionFactory.Create("exm:namespace", ExceptionManager.SNsm);
            NodeIterator iter = di.Evaluate(xpath, appElement).AsNodeSet();
            for (XmlElement prop = (XmlElement) iter.NextNode(); prop != null; prop = (XmlElement) iter.NextNode())
            {
                System.String name = Xml.DOM.GetAttr(prop, null, "name");
                if (name != null)
                {
                    XmlElement arow = (XmlElement) di.Evaluate(xpath1, prop).AsNodeSet().NextNode();
                    if (arow == null)
                    {
                        Lgr.Finer("   Property " + (name as object) + ": Not Found");
                    }
                    else
                    {
                        // Dispatch is on the element's Name, which is compared with the unprefixed
                        // strings below.
                        System.String func = arow.Name;
                        if (func.Equals("sql-statement"))
                        {
                            System.String refName = Xml.DOM.GetAttr(arow, null, "ref");
                            if (refName != null)
                            {
                                SQLStatementDef sdef = appDef.FindSQLStatement(refName);
                                if (sdef == null)
                                {
                                    // An unresolved SQL ref only logs and drops the property.
                                    Lgr.Finer("   Property " + (name as object) + ": SQL Statement " + (refName as object) + " has not been defined");
                                }
                                else
                                {
                                    SQLContextPropertyDef SCPDef = new SQLContextPropertyDef(name, sdef);
                                    appDef.AddContextPropertyDef(SCPDef);
                                }
                            }
                        }
                        else if (func.Equals("http-message"))
                        {
                            System.String refName = Xml.DOM.GetAttr(arow, null, "ref");
                            if (refName != null)
                            {
                                HTTPMessageDef msg = appDef.FindHTTPMessage(refName);
                                if (msg == null)
                                {
                                    Lgr.Finer("   Property " + (name as object) + ": HTTP Message " + (refName as object) + " has not been defined");
                                }
                                else
                                {
                                    // An HTTP property also needs an exm:xpath-expression child,
                                    // whose expression attribute becomes the XPath. Without that
                                    // child nothing is added, although the message was found.
                                    XmlElement xpathElem = (XmlElement) di.Evaluate(xpath2, arow).AsNodeSet().NextNode();
                                    if (xpathElem != null)
                                    {
                                        System.String expr = Xml.DOM.GetAttr(xpathElem, null, "expression");
                                        HTTPContextPropertyDef HTTPDef = new HTTPContextPropertyDef(name, msg);
                                        HTTPDef.SetXPath(expr);
                                        NodeIterator nsIter = di.Evaluate(xpath3, xpathElem).AsNodeSet();
                                        // The map stays null unless some namespace child has both
                                        // a prefix and a uri. Children missing either one are
                                        // skipped.
                                        NamespaceMap nsMap = null;
                                        for (XmlElement nsDecl = (XmlElement) nsIter.NextNode(); nsDecl != null; nsDecl = (XmlElement) nsIter.NextNode())
                                        {
                                            System.String prefix = Xml.DOM.GetAttr(nsDecl, null, "prefix");
                                            System.String uri = Xml.DOM.GetAttr(nsDecl, null, "uri");
                                            if (prefix != null && uri != null)
                                            {
                                                if (nsMap == null)
                                                {
                                                    nsMap = new NamespaceMap();
                                                }
                                                nsMap.Add(prefix, uri);
                                            }
                                        }
                                        HTTPDef.SetNamespaceMap(nsMap);
                                        appDef.AddContextPropertyDef(HTTPDef);
                                    }
                                }
                            }
                        }
                        else if (func.Equals("computed-expression"))
                        {
                            System.String expr = Xml.DOM.GetTrimmedText(arow);
                            System.String ecmascript = Xml.DOM.GetAttr(arow, null, "ecmascript");
                            System.String simple = Xml.DOM.GetAttr(arow, null, "simple");
                            // The trimmed element text becomes the expression. The ecmascript and
                            // simple flags are switched on only for the exact string "true".
                            ComputedContextPropertyDef compDef = new ComputedContextPropertyDef(name, expr);
                            appDef.AddContextPropertyDef(compDef);
                            if (ecmascript != null && ecmascript.Equals("true"))
                            {
                                compDef.SetECMAScript(true);
                            }
                            if (simple != null && simple.Equals("true"))
                            {
                                compDef.SetIsSimple(true);
                            }
                        }
                    }
                }
            }
        }
        
        /// <summary>
        /// <P>Deserialize the context definitions from XML</P>
        /// </summary>
        /// <param name="di"></param>
        /// <param name="appElement"></param>
        /// <param name="appDef"></param>
        /// <param name="model"></param>
        private static void LoadContextDefns(DocumentInstance di, XmlElement appElement, ApplicationDef appDef, ExceptionManager model)
        {
            Lgr.Finer(" Context Definitions");
            XPathExpression xpath = XPathExpressionFactory.Create("exm:context-definitions/exm:context-definition", ExceptionManager.SNsm);
            NodeIterator iter = di.Evaluate(xpath, appElement).AsNodeSet();
            for (XmlElement p = (XmlElement) iter.NextNode(); p != null; p = (XmlElement) iter.NextNode())
            {
                // ParseContext receives appDef and the model; any result it returns is not used
                // here.
                ContextDef.ParseContext(di, p, model, appDef);
            }
        }

        /// <summary>
        /// Find the fault monitoring condition for virtual operation.
        /// </summary>
        /// <param name="forVirtualOperation">true of virtual operation.</param>
        /// <returns>the exc template representing the condition.</returns>
        public virtual ExceptionTemplate FindMonitoringExc(bool forVirtualOperation)
        {
            IJIterator it = GetExceptionTemplates().Iterator();
            ExceptionTemplate excTemplate = null;
            while (it.HasNext())
            {
                excTemplate = (ExceptionTemplate) it.Next();
                // Returns the first template that is invisible to the user, has
                // PRIORITY_MONITORING, and whose IsProcessCompletion equals the flag. For example,
                // passing true skips monitoring templates that are not process completions.
                if ((excTemplate.IsInvisibleToUser() &&
                    excTemplate.GetPriority() == ExceptionTemplate.PRIORITY_MONITORING) &&
                    forVirtualOperation == excTemplate.IsProcessCompletion())
                {
                    return excTemplate;
                }
            }
            return null;
        }

        // The general form is <Service>.<Operation>.<Phase>.<SOAP-Path>, i.e. 
        // StockQuoteService.GetQuote.Input.http://schemas.xmlsoap.org/soap/envelope/.Body.GetQuote.symbol
        // If name is a SOAP path, you must pass in a forceCreateName

        public virtual ContextPropertyDef FindOrCreateProperty(System.String name, bool bInDeclareDependencies)
        {
            // A null forceCreateName means an existing property with this name is returned before
            // creation is attempted.
            return FindOrCreateProperty(name, bInDeclareDependencies, null);
        }

        public virtual ContextPropertyDef FindOrCreateProperty(System.String name, bool declDependencies, System.String forceCreateName)
        {
            ContextPropertyDef propDef = null;
            // A non-null forceCreateName skips the lookup entirely. A new property is then built
            // under that name, while name still supplies the service, operation, phase and path.
            if (forceCreateName == null)
            {
                Lgr.Fine("Check for existence of property " + name);
                propDef = FindContextProperty(name);
            }
            if (propDef == null)
            {
                JStringTokenizer tokenizer = new JStringTokenizer(name, ".");
                int numTokens = tokenizer.CountTokens();
                Lgr.Fine("--Property does not exist; create it");
                // Fewer than four dot-separated tokens cannot hold a service, operation, phase and
                // at least one path step, so nothing is created. For example,
                // "Quotes.GetQuote.request.GetQuote.symbol" gives service Quotes, operation
                // GetQuote, phase request, and the path GetQuote then symbol.
                if (numTokens > 3)
                {
                    JArrayList path = new JArrayList();
                    System.String service = tokenizer.NextToken();
                    System.String operation = tokenizer.NextToken();
                    System.String phase = tokenizer.NextToken();
                    Lgr.Fine("--Service=" + (service as object) + " Operation=" + (operation as object) + " Phase=" + (phase as object));
                    while (tokenizer.HasMoreTokens())
                    {
                        path.Add(tokenizer.NextToken());
                    }
                    // The service token is compared with each context's web service id, and the
                    // operation token with its operation name.
                    WSOpContextDef wsocd = GetWebServiceOperationData(service, operation);
                    if (wsocd != null)
                    {
                        WebServiceOperationDef wsod = wsocd.GetWebServiceOperationDef();
                        if (wsod != null)
                        {
                            VNode root = null;
                            System.String vnodeName = null;
                            int direction = 0;
                            // The phase must be exactly "request", "response" or "fault". For
                            // fault only the first fault definition, index 0, is used, and the
                            // codes 17, 18 and 20 are passed to PutProperty unchanged.
                            if (phase.Equals("request"))
                            {
                                root = wsod.GetRequest();
                                vnodeName = "request";
                                direction = 17;
                            }
                            else if (phase.Equals("response"))
                            {
                                root = wsod.GetResponse();
                                vnodeName = "response";
                                direction = 18;
                            }
                            else if (phase.Equals("fault"))
                            {
                                root = wsod.GetFault(0);
                                vnodeName = "fault";
                                direction = 20;
                            }
                            if (root != null)
                            {
                                // Two GetFirstChild steps move down from the phase root to the
                                // element where the path starts.
                                root = root.GetFirstChild().GetFirstChild(); // the body element;
                                int i = 0;
                                int cTo = path.Size();
                                // Create an xpath token from the part path -- very inefficient,
                                // but shouldn't happen that often.
                                while (i < cTo)
                                {
                                    // Each path token selects a child by name. A missing step
                                    // leaves root null and ends the walk, which leads to the
                                    // warning below. In the example, the walk goes to GetQuote and
                                    // then symbol.
                                    System.String anItem = (System.String) path.Get(i);
                                    root = root.GetChildByName(anItem);
                                    if (root == null)
                                    {
                                        break;
                                    }
                                    i++;
                                }
                                if (root != null)
                                {
                                    NamespaceMap ns = root.GetNamespaceMap();
                                    // The XPath comes from the final node's GetXPath with an empty
                                    // argument. The node's namespace map is attached so that the
                                    // prefixes in the expression can be resolved.
                                    propDef = new XPathContextPropertyDef(forceCreateName == null ? name : forceCreateName, wsocd, root.GetXPath(""), vnodeName);
                                    ((XPathContextPropertyDef) propDef).SetNamespaceMap(ns);
                                    // The new property is stored on its operation context under
                                    // the direction code chosen above. Dependencies are declared
                                    // only when the caller asks for it.
                                    wsocd.PutProperty((XPathContextPropertyDef) propDef, direction);
                                    Lgr.Finer("--Property Generated " + name);
                                    if (declDependencies)
                                    {
                                        propDef.DeclareDependencies(this);
                                    }
                                }
                                else
                                {
                                    Lgr.Warning("--XML not Found");
                                }
                            }
                            else
                            {
                                Lgr.Warning("--No Sample VNODE Tree");
                            }
                        }
                    }
                }
            }
            if (propDef != null)
            {
                Lgr.Fine("Property " + name + " exists");
            }
            else
            {
                Lgr.Fine("Property " + name + " does not exist and could not be created");
            }
            return propDef;
        }

        //  Helper for IsOperationClause
        public virtual bool MeetsCriteria(Criterion crit)
        {
            // AND and OR recurse into both sides with short-circuiting, so the right side is
            // skipped once the left side decides. Comparison operators pass the property and value
            // to Compare, and any other operator gives false.
            switch (crit.GetOp())
            {
                case Criterion.AND:
                    return MeetsCriteria((Criterion) crit.GetLeft()) && MeetsCriteria((Criterion) crit.GetRight());
                
                case Criterion.OR:
                    return MeetsCriteria((Criterion) crit.GetLeft()) || MeetsCriteria((Criterion) crit.GetRight());
                
                case Criterion.LT:
                case Criterion.GT:
                case Criterion.EQ:
                case Criterion.LE:
                case Criterion.GE:
                {
                    DataValue value = (DataValue) crit.GetRight();
                    DataProperty dp = (DataProperty) crit.GetLeft();
                    return Compare(crit.GetOp(), dp, value);
                }
            }
            return false;
        }

        private bool Compare(int op, DataProperty dp, DataValue dv)
        {
            if (dp.GetName().Equals(LAST_DEPLOY_PROP))
            {
                // The criterion value is parsed as a long, and the stored deploy string is
                // converted with TimestampMgr.ConvertToSystemTime. This application's time is the
                // left operand, so GT with an app time of 2000 and a value of 1000 is true.
                long lastDeploy = JLong.ParseLong(dv.GetValue());
                long lastDeployApp = TimestampMgr.ConvertToSystemTime(this.LastDeployTime);
                switch (op)
                {
                    case Criterion.GT:
                        return lastDeployApp > lastDeploy;

                    case Criterion.GE:
                        return lastDeployApp >= lastDeploy;

                    case Criterion.EQ:
                        return lastDeployApp == lastDeploy;

                    case Criterion.LT:
                        return lastDeployApp < lastDeploy;

                    case Criterion.LE:
                        return lastDeployApp <= lastDeploy;

                    default: // just continue
                        break;
                }
            }
            else if (PathEquals(dp.GetNames(), CONTEXT_PATH + '.' + CXT_SVCNAME_OP))
            {
                // Only equality is supported, and a match against any one context is enough. The
                // application meets serviceName EQ X when one of its operations belongs to the web
                // service with id X.
                if (op != Criterion.EQ)
                    return false;
                System.String value = dv.GetValue();
                int i = 0;
                int cTo = this.Contexts.Size();
                while (i < cTo)
                {
                    WSOpContextDef wsocdf = (WSOpContextDef) this.Contexts.Get(i);
                    if (wsocdf.Wsodf.GetWebService().GetId().Equals(value))
                        return true; // we compared them ok
                    i++;
                }
            }
            else if (PathEquals(dp.GetNames(), CONTEXT_PATH + '.' + CXT_OPNAME_OP))
            {
                // Only equality is supported. The value is compared exactly with each context
                // operation's full name, and the first match returns true.
                if (op != Criterion.EQ)
                    return false;
                System.String value = dv.GetValue();
                int i = 0;
                int cTo = this.Contexts.Size();
                while (i < cTo)
                {
                    WSOpContextDef wsocdf = (WSOpContextDef) this.Contexts.Get(i);
                    if (wsocdf.Wsodf.GetFullName().Equals(value))
                        return true; // we compared them ok
                    i++;
                }
            }
            // Unrecognized properties, deploy-time comparisons with an unsupported operator, and
            // scans that find no match all end here as false.
            return false;
        }

        private bool PathEquals(IJList names1, System.String path)
        {
            // The path is split by DataProperty.GetNames. The two lists are equal when they have
            // the same length and the same names in the same order, compared case-sensitively.
            IJList names2 = DataProperty.GetNames(path);
            if (names1.Size() != names2.Size())
            {
                return false;
            }
            IJIterator iter1 = names1.Iterator();
            IJIterator iter2 = names2.Iterator();
            while (iter1.HasNext())
            {
                System.String n1 = (System.String) iter1.Next();
                System.String n2 = (System.String) iter2.Next();
                if (n1.Equals(n2) == false)
                {
                    return false;
                }
            }
            return true;
        }

        static ApplicationDef()
        {
            // The static constructor also builds CONTEXT_PATH, "group.contexts". Compare appends
            // the service and operation suffixes to it on each call.
            Lgr = Logger.GetLogger("com.brilerix.wsm.model.ApplicationDef");
            CONTEXT_PATH = GROUPDEF_PATH + '.' + CONTEXTS_PROP;
        }

        /// <summary>
        /// Has no initializer, so its value comes only from the static constructor, which runs
        /// before any static member is used.
        /// </summary>
        public static readonly System.String CONTEXT_PATH;
    }
}
