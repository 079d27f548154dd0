/*
 * Carries out trace-logger control commands and reports each outcome in a SOAP response. Notify
 * takes the traceLogger element from a message body, and Configure takes each traceLogger element
 * from configuration; both pass it to ReadLoggerDocument. ReadLoggerDocument walks the element's
 * direct children in document order and sends logger, handler, getLoggers, getHandlers and
 * removeHandler to their Process methods. Those methods all append to one shared SOAPCreator and
 * change logger state through Logger and LogManager. Most bad input becomes an error element in
 * the response instead of an exception, so one failing command does not stop the commands after
 * it.
 */
using System;
using System.Xml;
using BrileRix.DOM;
using BrileRix.Logging;
using BrileRix.Util;
using BrileRix.Wsutility.Trace;
using BrileRix.Xmlaccess;
using BrileRix.Xmlaccess.Soap;
using BrileRix.Xmlaccess.Xml;
using BrileRix.Instruments;
using BrileRix.Framework;
using BrileRix.Framework.Lang;
using BrileRix.Framework.Util;

namespace BrileRix.AgentNS.BackplaneNS
{
    /// <summary>
    /// An Action that answers one control message per Notify call; every other member is static, so
    /// Configure can run the same commands without an instance.
    /// </summary>
    class InternalLoggerAction : Action
    {
        internal InternalLoggerAction() : base("com.brilerix.Internal Log Message Handler") {}

        /// <summary>
        /// Serves both as the local name of the command element in the message body and as the
        /// synopsis text.
        /// </summary>
        public const string TRACE_LOGGER = "traceLogger";

        /// <summary>
        /// Matches traceLogger elements at any depth below the node given to Configure, not only
        /// its direct children.
        /// </summary>
        private const string TRC_LGR_XPATH = ".//ap:traceLogger";

        /// <summary>
        /// Every command and sub-element must be in this namespace; children in any other namespace
        /// fall through the name checks and are silently ignored.
        /// </summary>
        private const string CONTROL_URI = "http://namespace.brilerix.com/amf";

        internal static Logger TopLogger = Logger.GetLogger("java.util.logging.Logger");

        /// <summary>
        /// Prefix filter used by ProcessGetLoggers; for example "com.brilerix.agent" is listed
        /// while "org.example" is left out.
        /// </summary>
        internal static String AP_PACKAGE = "com.brilerix";  //for GetLoggers and other functions,
														  //only preserve/return those w/ this root package

        public override string GetSynopsis()
        {
            return TRACE_LOGGER;
        }

        /// <summary>
        /// Throws when the body or its traceLogger child is missing; otherwise stores the parsed
        /// response under "response" and stops the phase.
        /// </summary>
        public override Action.Result Notify(Context ctx)
        {
            XmlNode node = ctx.GetMessageBody();
            if (node == null)
                throw new SystemException("InternalLoggerAction passed null msg");
            XmlNode c = XMLUtil.GetChild(node, CONTROL_URI, TRACE_LOGGER);
            if (c == null)
                throw new SystemException("InternalLoggerAction passed wrong msg");
            // The commands take effect here, before parsing, so a later parse failure still leaves
            // every logger and handler change in place.
            String res = ReadLoggerDocument(c);
            try
            {
                // The response string is parsed back into a document so that it can be stored in
                // the context like any other message.
                DocumentInstance resResponse = DocumentInstanceFactory.Create(res, false);
                ctx.Add("response", resResponse);
            }
            catch (System.Threading.ThreadAbortException tae)
            {
                Exception tae2 = (Exception) tae;
                // The cast does not create a new object, so the comparison is always true and the
                // bare throw rethrows the abort with its original stack.
                if (tae == tae2)
                    throw;
                throw tae2; // weird, but no other way to avoid spurious warning.
            }
            catch (Exception e)
            {
                Exception e2 = new SystemException("InternalLoggerAction can't parse response : " + Support.ToString(res));
                // e2 is newly created and can never equal e, so e2 is always thrown; it carries
                // the response text but not the original exception.
                if (e == e2)
                    throw;
                throw e2;
            }
            // STOP_PHASE ends the current phase after the response is stored.
            return Result.STOP_PHASE;
        }

        /// <summary>
        /// Applies configured logger settings. Each traceLogger element builds a response the same
        /// way Notify does, but the response is thrown away, so any error elements are never seen.
        /// </summary>
        public static void Configure(AgentConfig conf, XmlNode doc)
        {
            NodeIterator it = XMLUtil.GetNodeIterator(doc, TRC_LGR_XPATH);
            // A null iterator means nothing matched, and no command runs.
            if (it != null)
                for (XmlNode n; (n = it.NextNode()) != null; )
                    ReadLoggerDocument(n);
        }

        /// <summary>
        /// Wraps all command output in one traceLoggerResponse element inside a SOAP envelope and
        /// returns the whole envelope as text. Commands run in document order, so a getHandlers
        /// placed after a handler command already sees the new handler.
        /// </summary>
        public static String ReadLoggerDocument(XmlNode n)
        {
            SOAPCreator resp = new SOAPCreator();
            resp.SoapHeader();
            resp.BeginElement("traceLoggerResponse", CONTROL_URI);
            for (XmlNode node = n.FirstChild; node != null; node = node.NextSibling)
            {
                if (Namespace.IsNodeNamed(node, CONTROL_URI, "logger"))
                {
                    ProcessLogger(node, resp);
                }
                else if (Namespace.IsNodeNamed(node, CONTROL_URI, "handler"))
                {
                    ProcessHandler(node, resp);
                }
                else if (Namespace.IsNodeNamed(node, CONTROL_URI, "getLoggers"))
                {
                    ProcessGetLoggers(node, resp);
                }
                else if (Namespace.IsNodeNamed(node, CONTROL_URI, "getHandlers"))
                {
                    ProcessGetHandlers(node, resp);
                }
                else if (Namespace.IsNodeNamed(node, CONTROL_URI, "removeHandler"))
                {
                    ProcessRemoveHandler(node, resp);
                }
            }
            resp.EndElement();
            resp.SoapTrailer();
            return resp.ToString();
        }

        /// <summary>
        /// Sets a logger's level and then adjusts the handlers nested under it. When name or level
        /// appears more than once, the last occurrence wins because the loop overwrites the
        /// variable.
        /// </summary>
        internal static void ProcessLogger(XmlNode node, SOAPCreator resp)
        {
            string name=null, level=null;
            for (XmlNode n = node.FirstChild; n != null; n = n.NextSibling)
            {
                if (Namespace.IsNodeNamed(n, CONTROL_URI, "name"))
                {
                    name = GetText(n);
                }
                else if (Namespace.IsNodeNamed(n, CONTROL_URI, "level"))
                {
                    level = GetText(n);
                }
            }

            // The level is set only when both name and level are present; a name alone still
            // reaches the nested-handler step below.
            if (name!=null && level!=null)
            {
                Logger l = Logger.GetLogger(name);

                Level newlev = null;
                // The literal text "null" leaves newlev as null, so SetLevel receives null instead
                // of a parsed level.
                if (!level.Equals("null"))
                {
                    try
                    {
                        newlev = Level.Parse(level);
                    }
                    catch (ArgumentException)  //illegal Level name
                    {
                        // For an unknown name such as "LOUD", the logger is set to SEVERE and
                        // badLogLevel LOUD is written, and loggerLevelSet below still echoes
                        // "LOUD", not SEVERE.
                        newlev = Level.SEVERE;
                        ParseLevelError(resp, level);
                    }
                }

                l.SetLevel(newlev);
                // The escapes are curly braces, so the message has placeholders {0} and {1} for
                // the logger's name and its new level.
                l.Log(Level.INFO, "Changed level of logger \u007b0\u007d to \u007b1\u007d.",
                    l.GetName(), l.GetLevel());
                resp.BeginElement("loggerLevelSet");
                resp.BeginElement("name");
                resp.WriteText(name);
                resp.EndElement();
                resp.BeginElement("level");
                resp.WriteText(level);
                resp.EndElement();
                resp.EndElement();
            }

            // Nested handler elements are processed whenever a name exists, even if the level step
            // was skipped.
            if (name != null)
            {
                Logger l = Logger.GetLogger(name);
                ProcessLoggerHandlers(l, node, resp);
            }
            else
            {
                // Only a missing name is reported; a missing level with a present name produces no
                // error element.
                resp.BeginElement("badLoggerElement");
                resp.WriteText("No name given");
                resp.EndElement();
            }
        }

        internal static void ParseLevelError(SOAPCreator resp, string levelStr)
        {
            resp.BeginElement("badLogLevel");
            resp.WriteText(levelStr);
            resp.EndElement();
        }

        /// <summary>
        /// Only direct handler children of the logger element are considered; each is handled
        /// independently.
        /// </summary>
        internal static void ProcessLoggerHandlers(Logger logger, XmlNode n,
            SOAPCreator resp)
        {
            for (XmlNode node = n.FirstChild; node != null; node = node.NextSibling)
                if (Namespace.IsNodeNamed(node, CONTROL_URI, "handler"))
                    ProcessLoggerHandler(logger, node, resp);
        }

        /// <summary>
        /// Changes the level of a handler already attached to the logger; it never creates one. The
        /// handler is matched by the full class name that its handlerType maps to, and the level
        /// defaults to ALL when absent or unparseable.
        /// </summary>
        internal static void ProcessLoggerHandler(Logger logger, XmlNode n,
            SOAPCreator resp)
        {
            string handlerType = null;
            Level level = Level.ALL;
            // Any exception other than a thread abort while reading the children is written as
            // badLoggerHandler with its stack trace, and the method returns without touching
            // handlers.
            try
            {
                for (XmlNode cc = n.FirstChild; cc != null; cc = cc.NextSibling)
                {
                    if (Namespace.IsNodeNamed(cc, CONTROL_URI, "handlerType"))
                        handlerType = GetText(cc);
                    else if (Namespace.IsNodeNamed(cc, CONTROL_URI, "level"))
                    {
                        try
                        {
                            level = Level.Parse(GetText(cc));
                        }
                        catch (ArgumentException)
                        {
                            ParseLevelError(resp, GetText(cc));
                            level = Level.ALL;
                        }
                    }
                }
            }
            catch (System.Threading.ThreadAbortException tae)
            {
                Exception tae2 = (Exception) tae;
                if (tae == tae2)
                    throw;
                throw tae2;
            }
            catch (Exception e)
            {
                resp.BeginElement("badLoggerHandler");
                resp.WriteText(e.ToString());
                resp.WriteText("\n");
                resp.WriteText(StackTrace.GetStackTrace(e));
                resp.EndElement();
                return;
            }

            if (handlerType == null)
            {
                resp.BeginElement("badLoggerHandler");
                resp.WriteText("handlerType must be given in handler subelement");
                resp.EndElement();
            }
            else
            {
                // An unmapped type name gives null, which is reported and ends this handler
                // element.
                Type hClass = TraceClient.GetClassForHandlerType(handlerType);
                if (hClass == null)
                {
                    resp.BeginElement("badLoggerHandler");
                    resp.WriteText("Unknown handler type " + Support.ToString(handlerType));
                    resp.EndElement();
                    return;
                }
                String logHandlerClassName = hClass.FullName;

                Handler hh = null;
    
                // Only the first handler of the matching class is changed; a second handler of the
                // same class on this logger keeps its level.
                Handler[] h = logger.GetHandlers();
                for (int i = 0; h != null && i < h.Length; i++)
                {
                    string l = h[i].GetType().FullName;
                    if (l.Equals(logHandlerClassName))
                    {
                        hh = h[i];
                        break;
                    }
                }

                // The logger has no handler of that class, so handlerNotFound names the requested
                // type.
                if (hh == null)
                {
                    resp.BeginElement("handlerNotFound");
                    resp.WriteText(handlerType);
                    resp.EndElement();
                }
                else
                {
                    hh.SetLevel(level);

                    resp.BeginElement("handlerLevelSet");
                    resp.BeginElement("name");
                    resp.WriteText(logger.GetName());
                    resp.EndElement();
                    resp.BeginElement("handlerType");
                    resp.WriteText(handlerType);
                    resp.EndElement();
                    resp.BeginElement("level");
                    resp.WriteText(level.ToString());
                    resp.EndElement();
                    resp.EndElement();
                }
            }
        }

        /// <summary>
        /// Creates a new handler, sets its level and attaches it to each listed logger. Children
        /// are read in order: handlerType must come before init, and init builds the handler
        /// through a string-argument constructor; without init, the no-arg constructor is used.
        /// </summary>
        internal static void ProcessHandler(XmlNode node, SOAPCreator resp)
        {
            string handlerType = null;
            Level level = Level.ALL;
            Handler h = null;
            
            for (XmlNode n = node.FirstChild; n != null; n = n.NextSibling)
            {
                if (Namespace.IsNodeNamed(n, CONTROL_URI, "handlerType"))
                    handlerType = GetText(n);
                else if (Namespace.IsNodeNamed(n, CONTROL_URI, "level"))
                {
                    try
                    {
                        level = Level.Parse(GetText(n));
                    }
                    catch (Exception) 
                    {
                        // This catch takes any exception, unlike the ArgumentException catches
                        // elsewhere, and it still falls back to ALL.
                        ParseLevelError(resp, GetText(n));
                        level = Level.ALL;
                    }
                }
                else if (Namespace.IsNodeNamed(n, CONTROL_URI, "init"))
                {
                    // An init seen before handlerType ends the whole command with an error, even
                    // if handlerType follows later.
                    if (handlerType == null)
                    {
                        HandlerCreationError(resp, "handlerType must be given before init in handler element");
                        return;
                    }
                    try
                    {
                        Type hClass = TraceClient.GetClassForHandlerType(handlerType);
                        if (hClass == null)
                            throw new Exception("Unknown handler type " + Support.ToString(handlerType));
                        // Each init element constructs a new handler, and only the last one is
                        // kept in h.
                        h = ProcessHandlerInit(n, hClass, resp);
                    }
                    catch (Exception e)
                    {
                        HandlerCreationError(resp, Support.ToString(e.ToString()) + "\n"
                                             + Support.ToString(StackTrace.GetStackTrace(e)));
                        return;
                    }
                }
            }

            // h is still null only when no init element appeared, so the handler is built from its
            // no-arg constructor.
            if (h == null)
            {
                if (handlerType == null)
                {
                    HandlerCreationError(resp, "handlerType must be given in handler element");
                    return;
                }
                try
                {
                    Type hClass = TraceClient.GetClassForHandlerType(handlerType);
                    if (hClass == null)
                        throw new Exception("Unknown handler type " + Support.ToString(handlerType));
                    h = (Handler)JClassLoader.NewInstance(hClass); // no-arg constructor 
                }
                catch (Exception e)
                {
                    HandlerCreationError(resp, Support.ToString(e.ToString()) + "\n"
                                         + Support.ToString(StackTrace.GetStackTrace(e)));
                    return;
                }
            }
            
            h.SetLevel(level);

            // Only file handlers report a hash code; ProcessRemoveHandler later matches this
            // value. HandlerCreated omits the element when the value is 0.
            int hh = 0;
            if (h is TraceClient.JavaLogFileHandler)
                hh = h.GetHashCode();
            HandlerCreated(resp, handlerType, level.ToString(), hh);

            // A second pass over the children lets the loggers element appear before or after
            // init; the same handler instance is added to every named logger.
            for (XmlNode n = node.FirstChild; n != null; n = n.NextSibling)
            {
                if (Namespace.IsNodeNamed(n, CONTROL_URI, "loggers"))
                {
                    for (XmlNode cc = n.FirstChild; cc != null; cc = cc.NextSibling)
                    {
                        if (Namespace.IsNodeNamed(cc, CONTROL_URI, "name"))
                        {
                            Logger l = Logger.GetLogger(GetText(cc));
                            l.AddHandler(h);
                            resp.BeginElement("handlerAdded");
                            resp.BeginElement("logger");
                            resp.WriteText(GetText(cc));
                            resp.EndElement();
                            resp.BeginElement("handler");
                            resp.WriteText(handlerType);
                            resp.EndElement();
                            resp.EndElement();
                        }
                    }
                }
            }
        }
        
        /// <summary>
        /// Writes one handlerCreationError element; ProcessHandler calls it and then returns, so
        /// nothing is attached.
        /// </summary>
        internal static void HandlerCreationError(SOAPCreator resp, string err)
        {
            resp.BeginElement("handlerCreationError");
            resp.WriteText(err);
            resp.EndElement();
        }

        /// <summary>
        /// Writes handlerCreated with the type and level, and a hashCode element only for a
        /// non-zero hash code.
        /// </summary>
        internal static void HandlerCreated(SOAPCreator resp, string handlerType, String level, int hashCode)
        {
            resp.BeginElement("handlerCreated");
            resp.BeginElement("handlerType");
            resp.WriteText(handlerType);
            resp.EndElement();
            resp.BeginElement("level");
            resp.WriteText(level);
            resp.EndElement();
            if (hashCode != 0)
                resp.WriteElement("hashCode", JInteger.ToString(hashCode));
            resp.EndElement();
        }

        internal static void HandlerLevelSet(SOAPCreator resp, string className, Level level)
        {
            resp.BeginElement("handlerLevelSet");
            resp.WriteText(level.ToString());
            resp.EndElement();
        }

        // only constructor containing "string" params supported for now
        internal static Handler ProcessHandlerInit(XmlNode n, Type handlerClass, SOAPCreator resp)
        {
            JArrayList args = new JArrayList();

            for (XmlNode c = n.FirstChild; c != null; c = c.NextSibling)
            {
                if (Namespace.IsNodeNamed(c, CONTROL_URI, "param"))
                {
                    string value=null;
                    for (XmlNode p = c.FirstChild; p != null; p = p.NextSibling)
                    {
                        if (Namespace.IsNodeNamed(p, CONTROL_URI, "value"))
                        {
                            value = GetText(p);
                        }
                    }
                    args.Add(value);
                }
            }
            
            Type[] types = new Type[args.Size()];
            // Every parameter type is string, so a handler is usable here only if it has a
            // constructor whose parameters are all strings.
            Arrays.Fill(types, typeof(string));
            
            // The empty string array gives the result its string[] element type; it is then passed
            // as the argument list to Invoke.
            object[] largs = args.ToArray(new string[0]);
            
            System.Reflection.ConstructorInfo constr = ReflectionSupport.GetConstructor(handlerClass, types);
            return (Handler)constr.Invoke(largs);
        }

        /// <summary>
        /// Lists each registered logger whose name starts with AP_PACKAGE; a logger with no level
        /// of its own is shown with empty level text.
        /// </summary>
        internal static void ProcessGetLoggers(XmlNode node, SOAPCreator resp)
        {
            LogManager lm = LogManager.GetLogManager();
            IJEnumerator loggers = lm.GetLoggerNames();

            resp.BeginElement("loggerList");
            while (loggers.HasMoreElements())
            {
                string name = (string)loggers.NextElement();
                Logger l = lm.GetLogger(name);
                if (l != null && name!=null &&
                    name.StartsWith(AP_PACKAGE))
                {
                    Level level = l.GetLevel();
                    string lvlStr;
                    if (level == null)
                        lvlStr = "";
                    else
                        lvlStr = level.GetName();
                    resp.BeginElement("logger");
                    resp.WriteElement("name", name);
                    resp.WriteElement("level", lvlStr);
                    resp.EndElement();
                }
            }
            resp.EndElement();
        }

        /// <summary>
        /// Describes the handlers of one existing logger; an unknown or missing name gives an empty
        /// handlerList. The hashCode is written in the same string form that ProcessRemoveHandler
        /// compares against.
        /// </summary>
        internal static void ProcessGetHandlers(XmlNode node, SOAPCreator resp)
        {
            string name = null;
            for (XmlNode n = node.FirstChild; n != null; n = n.NextSibling)
            {
                if (Namespace.IsNodeNamed(n, CONTROL_URI, "name"))
                    name = GetText(n);
            }
            resp.BeginElement("handlerList");
            if (name!=null)
            {
                // Only names already registered with the LogManager are passed on to
                // Logger.GetLogger.
                name = CheckLoggerName(name);
                if (name!=null)
                {
                    Logger l = Logger.GetLogger(name);
                    Handler[] h = l.GetHandlers();
                    for (int i=0; i<h.Length; i++)
                    {
                        Handler x = h[i];
                        resp.BeginElement("handler");
                        resp.WriteElement("handlerType", TraceClient.GetHandlerType(x));
                        resp.WriteElement("hashCode", JInteger.ToString(x.GetHashCode()));
                        resp.WriteElement("level", x.GetLevel().GetName());
                        // File handlers also report their name, count and limit.
                        if (x is TraceClient.JavaLogFileHandler)
                        {
                            TraceClient.JavaLogFileHandler jh = (TraceClient.JavaLogFileHandler)x;
                            resp.WriteElement("name", jh.GetName());
                            resp.WriteElement("count", JInteger.ToString(jh.GetCount()));
                            resp.WriteElement("limit", JInteger.ToString(jh.GetLimit()));
                        }
                        resp.EndElement();
                    }
                }
            }
            resp.EndElement();
        }

        /// <summary>
        /// Closes and detaches the handler whose hash code text equals the given hashCode on the
        /// named logger. The comparison is on exact strings, so "+12345" or "012345" does not match
        /// 12345. The single result element opened in any branch is closed by the EndElement at the
        /// end of the method.
        /// </summary>
        internal static void ProcessRemoveHandler(XmlNode node, SOAPCreator resp)
        {
            string hashCode=null, loggerName=null; 
            for (XmlNode n = node.FirstChild; n != null; n = n.NextSibling)
            {
                if (Namespace.IsNodeNamed(n, CONTROL_URI, "hashCode"))
                {
                    hashCode = GetText(n);
                }
                else if (Namespace.IsNodeNamed(n, CONTROL_URI, "logger"))
                {
                    loggerName = GetText(n);
                }
            }

            if (hashCode!=null && loggerName!=null)
            {
                loggerName = CheckLoggerName(loggerName);
                if (loggerName != null)
                {
                    Logger l = Logger.GetLogger(loggerName);
                    Handler[] h = l.GetHandlers();
                    bool found = false;
                    for (int i = 0; !found && i < h.Length; i++)
                    {
                        Handler hh = h[i];
                        if (hashCode.Equals(JInteger.ToString(hh.GetHashCode())))
                        {
                            // The handler is closed before it is removed, and the loop stops at
                            // the first match.
                            hh.Close();
                            l.RemoveHandler(hh);
                            resp.BeginElement("handlerRemoved");
                            found = true;
                        }
                    }
                    if (!found)
                        resp.BeginElement("handlerNotFound");
                }
                else
                    resp.BeginElement("loggerNotFound");
            }
            resp.EndElement();
        }

        /// <summary>tries to match the enumerated string with any existing logger </summary>
        private static string CheckLoggerName(string name)
        {
            LogManager lm = LogManager.GetLogManager();
            IJEnumerator loggers = lm.GetLoggerNames();

            while (loggers.HasMoreElements())
            {
                string oldName = (string)loggers.NextElement();
                if (oldName != null && oldName.Equals(name))
                    return name;
            }

            return null;
        }

        /// <summary>
        /// Returns the data of the first direct text child and does not trim it, so " FINE "
        /// reaches Level.Parse unchanged. The result is null when the element has no text child.
        /// </summary>
        internal static string GetText(XmlNode n)
        {
            for (XmlNode c = n.FirstChild; c != null; c = c.NextSibling)
                if (NodeSupport.GetNodeType(c) == (short) XmlNodeType.Text)
                    return ((XmlText) c).Data;
            return null;
        }
    }
}
