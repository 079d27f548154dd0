/*
 * Binds a configured call to one method of a monitored instrument and performs it when the action
 * is notified. The constructor runs Configure once. Configure reads the instrument name, the
 * method name, the parameter XPath expressions and any index expressions from the action's XML. It
 * then looks up the instrument through the document manager and reports errors for a missing
 * instrument or method, a wrong argument count or a bad index setup. Notify later locks the
 * instrument, evaluates the index expressions to pick one instance of an indexed instrument,
 * evaluates the parameters and invokes the method on that instance. Reference actions skip
 * configuration and delegate to the action they resolve to.
 */
using System;
using System.Xml;
using System.Xml.Xsl;
using BrileRix.Framework.Lang;
using BrileRix.Framework.Util;
using BrileRix.Instruments;
using BrileRix.Logging;
using BrileRix.Xmlaccess;
using BrileRix.Xmlaccess.Utils;
using BrileRix.AgentNS;
using BrileRix.Xmlaccess.Intrinsics;
using BrileRix.DOM;
using BrileRix.Xmlaccess.Xml;
using BrileRix.Util.Semaphore;
using BrileRix.Util.Text;
using Action = BrileRix.AgentNS.Action;

namespace BrileRix.Monitoring
{
    public class InstrumentAction : Action
    {
        /// <summary>
        /// Resets the fields that Configure fills, so a reference action, which never runs
        /// Configure, holds null for them.
        /// </summary>
        private void _AP_Init() {
            M_exprs = null;
            M_qname = null;
            M_indices = null;
            M_docManager = null;
        }

        // Constructor
        public InstrumentAction(AgentConfig conf, XmlElement root, DocumentInstanceManager docManager) : base(conf, root) {
            _AP_Init();
            // Only a definition is configured here; a reference takes its behaviour from the
            // action it resolves to, which is why GetSynopsis delegates for references.
            if (!IsAnyReference()) {
                Configure(conf, root, docManager);
            }
        }

        public override string GetSynopsis() {
            if (IsAnyReference()) {
                return Resolve().GetSynopsis();
            }
            return "updateInstrument " + M_qname.ToString();
        }

        public virtual Instrument GetInstrument() {
            return M_instrument;
        }

        /// <summary>
        /// Returns a processing fault when an index expression or the method call throws, or when a
        /// parameter expression throws an XsltException. A null or unusable index value, a missing
        /// instance of a non-dynamic instrument, or an instance in a skipped state ends in
        /// CONTINUE_PHASE; in the first two cases an error status is set on the context first.
        /// </summary>
        public override BrileRix.AgentNS.Action.Result Notify(BrileRix.AgentNS.Context ctx) {
            // The FINE check is made once and reused, including as the guard for the FINEST
            // message below.
            bool isFine = M_logger.IsLoggable(Level.FINE);
            // inst starts as the declared instrument and is replaced by a specific instance only
            // when index expressions were configured.
            Instrument inst = M_instrument;

            // presume success
            bool success = true;

            // Records whether the locks were actually taken, so the finally block releases them
            // only in that case, including after the early returns inside the try.
            bool threadAcquired = false;
            // Keep the instrument locked during the update.
            IJList Locks = M_instrument.GetLock();
            try {
                // A null or empty lock list means nothing is acquired and the update proceeds
                // without locking.
                if (Locks != null && Locks.Size() > 0) {
                    // acquire the lock
                    threadAcquired = MutexManager.Acquire_multiple(Locks);
                }

                // An indexed instrument without index expressions, which Configure allows for
                // methods flagged index-optional, receives the call on the declared instrument
                // itself.
                if (M_instrument.IsAnIndexedInstrument() && M_indices != null){
                    // Indexed Instrument. Get specific instance based on index values.
                    String[] names = M_instrument.GetIndices().GetIndexNames();
                    // A fresh InstrumentIndices for each call keeps this notification's values out
                    // of the shared M_indices, which holds only the expressions.
                    InstrumentIndices indices = new InstrumentIndices(M_instrument.GetIndices());

                    // Walks the instrument's own index names and looks up the expression stored
                    // under each name. For indices host and port, the two expressions might
                    // evaluate to alpha and 8080, and both values are stored before the instance
                    // lookup.
                    for (int i = 0; i < names.Length; i++) {
                        XPathExpression xPath = M_indices.GetIndexXPathExp(names[i]);
                        // Evaluate the expression to string value.
                        String indexValue;
                        try {
                            indexValue = ctx.Evaluate(xPath, null).AsString();
                        }
                        catch (Exception ex) {
                            String message = Errors.GetText("ex-eval-index", xPath, names[i], inst.GetName(), ex.ToString());
                            M_logger.Log(Level.SEVERE, message);
                            return ctx.SetProcessingFault(this, "Server.UnexpectedError", ex, message, null);
                        }
                        // A null string is treated as a client error: the loop stops and the else
                        // branch below returns without calling the method.
                        if (indexValue == null) {
                            String message = Errors.GetText("ex-eval-index", xPath, names[i], inst.GetName());
                            ctx.SetErrorStatus(this, "Client.InvalidAction", null, message, null);
                            success = false;
                            break;
                        }

                        try {
                            indices.SetIndexValue(names[i], indexValue);
                        } catch (Exception ex) {
                            String message = Errors.GetText("ex-set-index-value", indexValue, names[i], inst.GetName(), ex.ToString());
                            M_logger.Log(Level.SEVERE, message);
                            ctx.SetErrorStatus(this, "Client.InvalidAction", ex, message, null);
                            success = false;
                            break;
                        }
                    }

                    if (success) {
                        if (M_instrument.IsDynamic()) {
                            // Find the specific instance that has been updated;
                            // create it if necessary.
                            inst = M_instrument.FindInstrument(indices);
                            if (isFine) {
                                M_logger.Log(Level.FINEST, Errors.GetText("working-on-inst", M_instrument.GetName(), indices.GetCombinedIndexValues()));
                            }
                        }else{
                            // Find the specific instance that has been updated;
                            // but don't create it.
                            inst = M_instrument.FindInstrument(indices, false);
                            // Without a matching instance nothing is updated; the error status is
                            // set and the phase continues.
                            if (inst == null) {
                                String message = Errors.GetText("skip-update", M_instrument.GetName(), indices.GetPrintableIndexNameValue());
                                M_logger.Log(Level.SEVERE, message);
                                ctx.SetErrorStatus(this, "Client.InvalidAction", null, message, null);
                                success = false;
                                return Action.Result.CONTINUE_PHASE;
                            }
                        }
                    }else{
                        return Action.Result.CONTINUE_PHASE;
                    }
                }

                // An inactive (deleted) instrument or one in error (unrecognised) is left
                // untouched; the call is skipped without any error.
                switch (inst.GetStateCode()){
                case Instrument.STATE_NONEXISTENT:
                case Instrument.STATE_UR:
                    if (M_logger.IsLoggable(Level.FINER)) {
                        M_logger.Log(Level.FINER, Errors.GetText("skip-method", M_method.GetName(), M_instrument.GetName(), M_instrument.GetState()));
                    }
                    return Action.Result.CONTINUE_PHASE;
                }

                // Parameters are evaluated again against each context, in the order of the
                // methodParameter elements. Configure reported an error if this count differs from
                // the method's argument count.
                XPathObject[] parameters = new XPathObject[M_numParams];

                success = true;
                for (int i = 0; i < M_numParams; i++) {
                    // Evaluate the params
                    try {
                        // Only XsltException is caught here; any other exception from evaluation
                        // reaches the outer catch.
                        parameters[i] = ctx.Evaluate(M_exprs[i], null);
                    } catch(XsltException xl){
                        String message = Errors.GetText("ex-eval-parameter", M_exprs[i].ToString(), M_method.GetName(), inst.GetName(), xl.ToString());
                        M_logger.Log(Level.SEVERE, message);
                        return ctx.SetProcessingFault(this, "Server.UnexpectedException", xl, message, null);
                    }
                }

                if(success) {
                    // Evaluate the method call
                    try {
                        if (isFine) {
                            M_logger.Log(Level.FINE, Errors.GetText("call-method", M_method.GetName(), inst.GetName()));
                        }
                        // The method runs on the resolved instance, which is not necessarily
                        // M_instrument, while the locks are still held.
                        M_method.Invoke(inst, parameters);
                    } catch (Exception ex) {
                        String message = Errors.GetText("ex-call-method", M_method.GetName(), inst.GetName(), ex.ToString());
                        M_logger.Log(Level.SEVERE, message);
                        return ctx.SetProcessingFault(this, "Client.InvalidAction", ex, message, null);
                    }
                }
            }
            catch (Exception ex) {
                // Any exception not handled above is printed to the console and rethrown as a new
                // SystemException carrying only its message; the finally block still releases the
                // locks.
                Exception e = ex;
                ThrowableSupport.printStackTraceToConsole(ex);
                Exception fault = new SystemException(ex.Message);
                if (fault == e)
                {
                    throw;
                }
                throw fault;
            }
            finally
            {
                if (threadAcquired)
                {
                    MutexManager.Release_multiple(Locks);
                }
            }

            return Action.Result.CONTINUE_PHASE;
        }

        // Implementation
        private void Configure(AgentConfig conf, XmlElement root, DocumentInstanceManager docManager) {
            // Parameter expressions are collected in document order and turned into M_exprs at the
            // end, so argument i of the call comes from the i-th methodParameter element.
            IJList paramExpressionsList = new JArrayList();

            String instName = null;
            String methodName = null;

            // set in-memory document from which instrument object is retrieved.
            M_docManager = docManager;

            // If the attribute is absent, instName stays null and the instrument lookup and
            // validation below are skipped.
            instName = conf.GetRequiredAttr(root, null, "instrumentName", "instrument name");

            // get to the XML methodCall method:
            XmlElement methodNode = (XmlElement) conf.GetRequiredChild(root, NS_AMF, "methodCall", "method call specification");
            // Without a methodCall element the rest of configuration, including M_exprs and
            // M_indices, is left unset and M_numParams stays zero.
            if (methodNode == null)  {
                return;
            }

            methodName = conf.GetRequiredAttr(methodNode, null, "methodName", "instrument method to call");

            // for each parameter specification
            for (XmlNode node = methodNode.FirstChild; node != null; node = node.NextSibling) {
                // eliminate whitespace and other textNodes
                if (node is XmlElement == false) {
                    continue;
                }

                XmlElement parent = (XmlElement) node;
                // Elements handled by the Action base class are skipped, so they are never taken
                // as parameters.
                if (IsBaseChild(parent)) {
                    continue;
                }

                // eliminate elements outside the AMF namespace
                if (NS_AMF.Equals(NodeSupport.GetNamespaceURI(parent)) == false) {
                    continue;
                }

                String parentName = parent.LocalName;
                if (parentName == null) {
                    continue;
                }

                // add paramExpressionsList
                if (parentName.Equals("methodParameter")) {
                    // A methodParameter without an xpath child adds no entry, which lowers
                    // M_numParams.
                    XmlElement xpath = (XmlElement) conf.GetRequiredChild(parent, NS_AMF, "xpath", "XPath expresssion node");

                    if (xpath != null) {
                        paramExpressionsList.Add(conf.ParseXPathExpression(xpath));
                    }
                }
            }

            // Collect the index names and xpath expressions into M_indices
            GetIndexXPathExps(conf, root);

            M_numParams = paramExpressionsList.Size();

            // Validation needs both a document manager and an instrument name. Each failed check
            // reports an error on root, and the checks are nested so a later one runs only when
            // the earlier ones pass.
            if (M_docManager != null && instName != null) {

                // build qname based on current namespace prefix
                M_qname = conf.BuildReferenceQName(instName, root);
                M_instrument = M_docManager.GetInstrument(M_qname);
                if (M_instrument == null) {
                    conf.ReportError(AgentConfig_Constants.ERROR, root, null, "There is no instrument {0}.", instName);
                } else {
                    InstrumentType type = M_instrument.GetInstrumentType();
                    M_method = type.FindMethod(methodName);
                    if (M_method == null) {
                        conf.ReportError(AgentConfig_Constants.ERROR, root, null, Errors, "err-no-method", methodName, type.GetName());
                    } else {
                        // A method flagged as a constructor is rejected as a call target.
                        if (M_method.IsFlagSet(FLAG_CONSTRUCTOR)) {
                            conf.ReportError(AgentConfig_Constants.ERROR, root, null, Errors, "act-cannot-call", methodName);
                        } else {
                            if (M_method.GetNumArgs() != M_numParams) {
                                conf.ReportError(AgentConfig_Constants.ERROR, root, null, Errors, "parameter-mismatch", methodName, new JInteger(M_method.GetNumArgs()));
                            } else {
                                if (M_method.IsFlagSet(FLAG_SETS_IDENTITY)) {
                                    // Only a dynamic instrument can have identity set.
                                    if (!M_instrument.IsAnIndexedInstrument() || !M_instrument.IsDynamic()) {
                                        conf.ReportError(AgentConfig_Constants.ERROR, root, null, Errors, "method-for-dynamic", M_instrument.GetName(), methodName);
                                    }
                                }
                            }
                        }
                    }

                    // index values are given by <indexValue> expression nodes.
                    if (M_instrument.IsAnIndexedInstrument() && M_method != null) {
                        // indices are not found
                        if (M_indices == null) {
                            // Missing index expressions are accepted only for index-optional
                            // methods.
                            if (!M_method.IsFlagSet(FLAG_INDEX_OPTIONAL)) {
                                conf.ReportError(AgentConfig_Constants.ERROR, root, null, Errors, "missing-index-exp", M_instrument.GetName());
                            }
                        } else {
                            // Index expressions given to a method flagged index-not-allowed are
                            // reported, and M_indices keeps the expressions as parsed.
                            if (M_method.IsFlagSet(FLAG_INDEX_NOT_ALLOWED)) {
                                conf.ReportError(AgentConfig_Constants.ERROR, root, null, Errors, "index-not-allowed", methodName, M_instrument.GetName());
                            } else {
                                // The parsed set is replaced by one built on the instrument's own
                                // index definition, which Notify copies for each call.
                                M_indices = VerifyAndSetIndices(conf, root, M_instrument, M_indices);
                            }
                        }
                    }
                }
            }


            // Convert IJList to Xsl expressions
            M_exprs = (XPathExpression[]) paramExpressionsList.ToArray(new XPathExpression[0]);
        }


        // Verify if the indices originally parsed from conf file match up with instrument's indices.
        // If true, create an InstrumentIndices based on them, so actual value can be set in Notify().
        private InstrumentIndices VerifyAndSetIndices(AgentConfig conf, XmlElement root, Instrument inst, InstrumentIndices curIndices) {
            // Only the instrument's expected names are copied. With expected names host and port
            // and configured names port and zone, host is reported missing, port's expression is
            // copied, and zone is dropped without an error.
            String [] expectNames = inst.GetIndices().GetIndexNames();
            String[] actualNames = curIndices.GetIndexNames();
            InstrumentIndices newInsts = new InstrumentIndices(inst.GetIndices());

            for (int i = 0; i < expectNames.Length; i++) {
                bool hasAnIndex = false;
                String expectName = expectNames[i];
                for (int j = 0; j < actualNames.Length; j++) {
                    if (expectName.Equals(actualNames[j])) {
                        hasAnIndex = true;
                        break;
                    }
                }
                // Index not found.
                if (!hasAnIndex) {
                    conf.ReportError(AgentConfig_Constants.ERROR, root, null, Errors, "missing-index", expectName, inst.GetName());
                } else {
                    newInsts.SetIndexXPath(expectName, curIndices.GetIndexXPathExp(expectName));
                }
            }

            return newInsts;
        }


        // Get the index names and xpath expressions
        private void GetIndexXPathExps(AgentConfig config, XmlElement root) {
            // GetElementsByTagName searches all descendants of root in the AMF namespace, not only
            // its direct children, and returns them in document order.
            XmlNodeList xpaths = root.GetElementsByTagName("indexValue", NS_AMF);

            if (xpaths.Count > 0) {
                // The two lists are filled together, and only when both a name and an xpath child
                // exist, so entry i of one pairs with entry i of the other.
                IJList indexNameList = new JArrayList();
                IJList indexXPathExpProc = new JArrayList();

                for (int i = 0; i < xpaths.Count; i++) {
                    XmlElement xpath = (XmlElement) xpaths.Item(i);
                    String indexName = config.GetRequiredAttr(xpath, null, "name", "index name");
                    if (indexName == null) {
                        // An error is reported, continue.
                        continue;
                    }

                    XmlElement exp = (XmlElement) config.GetRequiredChild(xpath, NS_AMF, "xpath", "XPath expresssion node");
                    if (exp != null) {
                        indexNameList.Add(indexName);
                        indexXPathExpProc.Add(config.ParseXPathExpression(exp));
                    }
                }

                // If no indexValue element was usable, M_indices stays null, which Configure
                // treats as having no index expressions.
                if (!indexNameList.IsEmpty()){
                    M_indices = new InstrumentIndices((String[]) indexNameList.ToArray(new String[0]));
                    for (int i = 0; i < indexXPathExpProc.Size(); i++) {
                        XPathExpression expProc = (XPathExpression) indexXPathExpProc.Get(i);
                        M_indices.SetIndexXPath((String) indexNameList.Get(i), expProc);
                    }
                }
            }
        }

        private const String NS_AMF = "http://namespace.brilerix.com/amf";
        /// <summary>
        /// Single-bit values, tested one at a time against a method's flags through IsFlagSet.
        /// </summary>
        private const int FLAG_CONSTRUCTOR = 1;
        private const int FLAG_INDEX_OPTIONAL = 2;
        private const int FLAG_INDEX_NOT_ALLOWED = 4;
        private const int FLAG_SETS_IDENTITY = 8;

        private static readonly String CLASS_NAME;
        private static Logger M_logger;
        private static TextManager Errors;
        private Instrument M_instrument;
        private InstrumentMethod M_method;
        /// <summary>
        /// Count of parameter expressions, equal to the length of M_exprs once Configure has
        /// finished.
        /// </summary>
        private int M_numParams;
        private XPathExpression[] M_exprs;
        private QName M_qname;
        private InstrumentIndices M_indices;
        private DocumentInstanceManager M_docManager;

        /// <summary>
        /// The logger is looked up once for the type under a fixed dotted class name, and Errors
        /// supplies the message texts keyed by identifiers such as ex-eval-index.
        /// </summary>
        static InstrumentAction() {
            CLASS_NAME = "com.brilerix.agent.monitoring" + ".InstrumentAction";
            M_logger = Logger.GetLogger(CLASS_NAME);
            Errors = Package.Errors;
        }
    }
}
