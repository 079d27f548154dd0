/*
 * Records each message of an operation in a message history log bundle, storing the raw bytes with
 * a property map of metadata. Configure reads the handler's XML settings (name, table count, sync
 * delay, directory and expiration limits) and registers the handler with the log facility's
 * history manager. Activate must run afterwards to open or inherit the bundle, and until it does
 * Log writes nothing. Log runs once per phase: input stores a RequestInfo in the context slot, and
 * output or fault reads it back to add request details, the request ID and the elapsed time to the
 * response entry. Unless strict order is set, a request is held in memory and written just before
 * its reply.
 */
using System;
using System.Text;
using System.Xml;
using BrileRix.Framework.IO;
using BrileRix.Framework.Lang;
using BrileRix.Framework.Servlet;
using BrileRix.Framework.Util;
using BrileRix.Logging;
using BrileRix.Protocol.Mime;
using BrileRix.Util.Logging;
using BrileRix.Wsutility.Messaging.Messages;
using BrileRix.Wsutility.Messaging.Transports.Http;
using BrileRix.Wsutility.Messaging.Transports.Http.Servlet;
using BrileRix.Xmlaccess.Digester;
using BrileRix.Xmlaccess.Utils;
using BrileRix.Xmlaccess.Xml;
using BrileRix.AgentNS.BackplaneNS;
using BrileRix.AgentNS.BackplaneNS.Intrinsics;
using LogRecord = BrileRix.AgentNS.BackplaneNS.Intrinsics.LogRecord;

namespace BrileRix.AgentNS.Log.Traffic {

/// <summary>
/// Serves as a log handler, fed through Log, and as a configurable agent component, set up through
/// Configure; Activate and FlushHistory manage the underlying bundle.
/// </summary>
public class MessageHistoryHandler : LogHandler, AgentConfigurable {

    //The package name for this class.
    private const String PACKAGE_NAME = "com.brilerix.agent.log.traffic";

    //
    //Static fields
    //
    //The fully qualified name of this class.
    private static readonly String CLASS_NAME = PACKAGE_NAME + "." + CLASS_LOCAL;

    //The logging object for this class.
    private static Logger Logger = Logger.GetLogger(CLASS_NAME);    
    
    //
    //Constants
    //

    //"Local" name of this class (not qualified by package.).
    //We need this in a string constant so we can define CLASS_NAME.
    private const String CLASS_LOCAL = "MessageHistoryHandler";    

    /// <summary>
    /// Names of the two context info documents that Log queries; each path below starts with the
    /// matching root element.
    /// </summary>
    private const String OPINFO_DOC   = "operationInformation";
    private const String USERINFO_DOC = "userInformation";
    private static readonly QName OPINFO_ROOT =
        new QName("http://namespace.brilerix.com/amf", OPINFO_DOC);
    private static readonly QName USERINFO_ROOT =
        new QName("http://namespace.brilerix.com/amf", USERINFO_DOC);

    /// <summary>
    /// Each array is an element path into a context document, from the root element down to the
    /// child whose text ContextDocInfo.GetInfo returns.
    /// </summary>
    private static readonly QName[] PHASE = {
        OPINFO_ROOT,
        new QName("http://namespace.brilerix.com/amf", "phase")
    };
    private static readonly QName[] START = {
        OPINFO_ROOT,
        new QName("http://namespace.brilerix.com/amf", "startTimeMS")
    };
    private static readonly QName[] REQUEST_SIZE = {
        OPINFO_ROOT,
        new QName("http://namespace.brilerix.com/amf", "requestSize")
    };
    private static readonly QName[] RESPONSE_SIZE = {
        OPINFO_ROOT,
        new QName("http://namespace.brilerix.com/amf", "responseSize")
    };
    private static readonly QName[] REQUEST_HAS_ATTACHMENTS = {
        OPINFO_ROOT,
        new QName("http://namespace.brilerix.com/amf", "requestHasAttachments")
    };
    private static readonly QName[] RESPONSE_HAS_ATTACHMENTS = {
        OPINFO_ROOT,
        new QName("http://namespace.brilerix.com/amf", "responseHasAttachments")
    };
    private static readonly QName[] USER = {
        USERINFO_ROOT,
        new QName("http://namespace.brilerix.com/amf", "userIdentity")
    };
    private static readonly QName[] CLIENT_ADDRESS = {
        USERINFO_ROOT,
        new QName("http://namespace.brilerix.com/amf", "clientAddress")
    };
    /// <summary>
    /// Path into a SOAP fault response down to the faultcode element, which is unqualified, hence
    /// its null namespace.
    /// </summary>
    private static QName[] FAULT_CODE = {
        new QName("http://schemas.xmlsoap.org/soap/envelope/", "Envelope"),
        new QName("http://schemas.xmlsoap.org/soap/envelope/", "Body"),
        new QName("http://schemas.xmlsoap.org/soap/envelope/", "Fault"),
        new QName((String)null, "faultcode")
    };    

    /// <summary>
    /// Keys of the property map stored with each log entry; each carries the ap: prefix.
    /// </summary>
    internal const String PROP_CLIENT_ADDRESS   = "ap:clientAddress";
    internal const String PROP_ENCODING         = "ap:encoding";
    internal const String PROP_ELAPSED_TIME     = "ap:elapsedTime";
    internal const String PROP_FAULT_CODE       = "ap:faultCode";
    internal const String PROP_IS_FAULT         = "ap:isFault";
    internal const String PROP_MESSAGE_ID       = "ap:messageID";
    internal const String PROP_MESSAGE_TIME     = "ap:messageTime";
    internal const String PROP_OPERATION        = "ap:operation";
    internal const String PROP_REQUEST_HAS_ATTACHMENTS 
                                                = "ap:requestHasAttachments";
    internal const String PROP_REQUEST_ID       = "ap:requestID";
    internal const String PROP_REQUEST_SIZE     = "ap:requestSize";
    internal const String PROP_RESPONSE_HAS_ATTACHMENTS
                                                = "ap:responseHasAttachments";
    internal const String PROP_RESPONSE_SIZE    = "ap:responseSize";
    internal const String PROP_TIME_RECEIVED    = "ap:timeReceived";
    internal const String PROP_USER_NAME        = "ap:userName";

    /// <summary>
    /// The unprefixed names are public, while the prefixed keys built from them stay private;
    /// soapAction, for example, becomes the key ap:soapAction.
    /// </summary>
    public const String NAME_PROP_SOAP_ACTION       = "soapAction";
    private static readonly String PROP_SOAP_ACTION 
                                       = "ap:" + NAME_PROP_SOAP_ACTION;
    public const String NAME_PROP_REQUEST_CONTENT_TYPE  
                                                    = "requestContentType";
    private static readonly String PROP_REQUEST_CONTENT_TYPE
                                       = "ap:" + NAME_PROP_REQUEST_CONTENT_TYPE;
    public const String NAME_PROP_RESPONSE_CONTENT_TYPE = "responseContentType";
    private static readonly String PROP_RESPONSE_CONTENT_TYPE
                                       = "ap:" + NAME_PROP_RESPONSE_CONTENT_TYPE;
    public const String NAME_PROP_PROTOCOL              = "protocol";
    private static readonly String PROP_PROTOCOL
                                       = "ap:" + NAME_PROP_PROTOCOL;
    public const String NAME_PROP_METHOD                = "method";
    private static readonly String PROP_METHOD
        = "ap:" + NAME_PROP_METHOD;
    
    public const String NAME_PROP_RESPONSE_STATUS       = "responseStatus";
    private static readonly String PROP_RESPONSE_STATUS
                                       = "ap:" + NAME_PROP_RESPONSE_STATUS;

    //
    //request types
    //

    //The request type representing an unknown message.
    internal const int UNKNOWN     = -1;
    //The request type representing a one way request.
    internal const int ONE_WAY     = 0;
    //The request type representing a normal request.
    internal const int REQUEST     = 1;
    //The request type representing a response.
    internal const int RESPONSE    = 2;
    //The request type representing a fault.
    internal const int FAULT       = 3;



    //
    //Inner classes
    //
    internal class RequestInfo {
        internal RequestInfo() {}

        /// <summary>
        /// Per-exchange state created at input and kept in the context's request slot. RequestId is
        /// set once the request has been written, and RequestData is set only while the request is
        /// held back for later writing.
        /// </summary>
        internal LogEntryId RequestId;
        internal LogData    RequestData;
        internal String     RequestSize;
        internal String     RequestHasAttachments;
        internal String     ClientAddress;
        internal IJMap      Properties;
    }

    /// <summary>
    /// A message captured for deferred logging: its request type, raw bytes and property map,
    /// passed unchanged to the bundle's Log.
    /// </summary>
    internal class LogData {
        internal int   Type;
        internal byte[] Bytes;
        internal IJMap  Properties;

        internal LogData(int type,byte[] bytes,IJMap properties) {
            Type = type;
            Bytes = bytes;
            Properties = properties;
        }
    }

    //
    //Instance data
    //

    //The name for this handler.
    private QName  Name;

    //Whether or not a request is logged before its reply arrives.
    private bool   StrictOrder;

    /// <summary>
    /// Opened or inherited by Activate. It is null until then or if opening failed, and Log does
    /// nothing while it is null.
    /// </summary>
    private LogBundle  Bundle;
    /// <summary>
    /// These stay 0 and -1 when the config omits numTables or maxSyncDelayMillis; both go straight
    /// to the bundle factory.
    /// </summary>
    private int        NumTables;
    private long       MaxSyncDelay = -1;
    /// <summary>
    /// Null means Activate builds a default location under the container log directory.
    /// </summary>
    private JFile      LogDirectory;
    /// <summary>
    /// Null if the required expiration element is missing.
    /// </summary>
    private LoggingLimits Limits;

    private StandardBackplane Backplane;

    public MessageHistoryHandler() {}

    public MessageHistoryHandler(AgentConfig conf, XmlNode root) {
        Configure(conf, root);
    }

    #region AgentConfigurable Members

    /// <summary>
    /// Each bad setting is reported through conf.ReportError and counted, and parsing goes on with
    /// the remaining elements. The handler registers with the history manager at the end even when
    /// errors were counted.
    /// </summary>
    public virtual void Configure(AgentConfig conf, System.Xml.XmlNode root) {
        Backplane = (StandardBackplane) conf.GetBackplane();

        int numConfigErrors = 0;
        // Only the exact attribute value true enables strict order; a missing attribute, which
        // reads as an empty string, or a value such as True leaves it off.
        StrictOrder = ((XmlElement) root).GetAttribute("strictOrder").Equals("true");


        XmlElement nameElem = (XmlElement) conf.GetRequiredChild(root, "http://namespace.brilerix.com/amf", "name", "handler name");

        if (nameElem == null) numConfigErrors++;
        else {
            String name = XMLUtils.GetNodeString(nameElem);
            try {
                // Any exception while building the QName is reported as an invalid name and leaves
                // Name unset.
                Name = new QName(name, nameElem);
            } catch (Exception e) {
                numConfigErrors++;
                conf.ReportError(ErrorList.ERROR, nameElem, e, "Invalid name for MessageHistoryHandler", null);
            }
        }

        XmlElement numTablesElem = (XmlElement) XMLUtil.GetChild(root,"http://namespace.brilerix.com/amf","numTables");
        if (numTablesElem != null) {
            try {
                NumTables = JInteger.ParseInt(XMLUtils.GetNodeString(numTablesElem));
            } catch (Exception e) {
                numConfigErrors++;
                conf.ReportError(ErrorList.ERROR, numTablesElem, null, "Invalid number of tables for MessageHistoryHandler {0}", new Object[] {Name});
            }
        }

        XmlElement maxSyncDelayElem = (XmlElement) XMLUtil.GetChild(root, "http://namespace.brilerix.com/amf", "maxSyncDelayMillis");
        if (maxSyncDelayElem != null) {
            try {
                MaxSyncDelay = JLong.ParseLong(XMLUtils.GetNodeString(maxSyncDelayElem));
            } catch (Exception e) {
                numConfigErrors++;
                conf.ReportError(ErrorList.ERROR, maxSyncDelayElem, null, "Invalid maximum sync delay for MessageHistoryHandler {0}", new Object[] {Name});
            }
        }

        XmlElement dirElem = (XmlElement) XMLUtil.GetChild(root,"http://namespace.brilerix.com/amf","logDirectory");
        if (dirElem != null) {
            try {
                LogDirectory = new JFile(XMLUtils.GetNodeString(dirElem));
            } catch (Exception e) {
                numConfigErrors++;
                conf.ReportError(ErrorList.ERROR, dirElem, null, "Invalid directory name for MessageHistoryHandler {0}", new Object[] {Name});
            }
        }

        XmlElement expElem = (XmlElement) conf.GetRequiredChild(root, "http://namespace.brilerix.com/amf", "expiration", "expiration settings");
        if (expElem == null) numConfigErrors++;
        else {
            // Each limit stays 0 when its element is absent.
            int maxMessages = 0;
            int maxBytes = 0;
            int maxTime = 0;
            
            XmlElement messagesElem = (XmlElement) XMLUtil.GetChild(expElem,"http://namespace.brilerix.com/amf","messages");
            if (messagesElem != null) {
                try {
                    maxMessages = JInteger.ParseInt(XMLUtils.GetNodeString(messagesElem));
                } catch (Exception e) {
                    numConfigErrors++;
                    conf.ReportError(ErrorList.ERROR, messagesElem, null, "Invalid message limit for MessageHistoryHandler {0}", new Object[] {Name});
                }
            }

            XmlElement bytesElem = (XmlElement) XMLUtil.GetChild(expElem,"http://namespace.brilerix.com/amf","bytes");
            if (bytesElem != null) {
                bool badFormat = false;
                try {
                    String bytesString = XMLUtils.GetNodeString(bytesElem);
                    int length = bytesString.Length;
                    // The last character is a unit suffix and the rest is the number: 5K gives 5,
                    // 20M gives 20000 and 2G gives 2000000.
                    int multiplier = 1;;
                    char c = bytesString[length-1];
                    switch (c) {
                        case 'g':
                        case 'G': multiplier = 1000000; break;
                        case 'k':
                        case 'K': multiplier = 1; break;
                        case 'm':
                        case 'M': multiplier = 1000; break;
                        // An unknown suffix marks the value as bad, but the parse below still runs
                        // on the rest of the string, so maxBytes can hold a number while an error
                        // is reported.
                        default:  badFormat = true; break;
                    }
                    maxBytes = multiplier * JInteger.ParseInt(StringSupport.Substring(bytesString,0,length-1));
                } catch (Exception e) {
                    // An empty string fails when its last character is read, and a non-numeric
                    // number fails to parse; both end here as a bad format.
                    badFormat = true;
                }

                if (badFormat) {
                    numConfigErrors++;
                    conf.ReportError(ErrorList.ERROR, bytesElem, null, "Invalid size limit for MessageHistoryHandler {0}", new Object[] {Name});
                }
            }
            XmlElement timeElem = (XmlElement) XMLUtil.GetChild(expElem,"http://namespace.brilerix.com/amf","time");
            if (timeElem != null) {
                bool badFormat = false;
                try {
                    String timeString = XMLUtils.GetNodeString(timeElem);
                    int length = timeString.Length;
                    int multiplier = 1;;
                    // The limit is counted in hours: 12h gives 12, 2d gives 48 and 3w gives 504.
                    char c = timeString[length-1];
                    switch (c) {
                        case 'H': case 'h': multiplier = 1; break;
                        case 'D': case 'd': multiplier = 24; break;
                        case 'W': case 'w': multiplier = 168; break;
                        default:  badFormat = true; break;
                    }
                    maxTime = multiplier * JInteger.ParseInt(StringSupport.Substring(timeString,0,length-1));
                } catch (Exception e) {
                    badFormat = true;
                }

                if (badFormat) {
                    numConfigErrors++;
                    conf.ReportError(ErrorList.ERROR, timeElem, null, "Invalid time limit for MessageHistoryHandler {0}", new Object[] {Name});
                }
            }
            // Built even when some limits failed; a failed limit keeps 0 unless its number still
            // parsed.
            Limits = new LoggingLimits(maxMessages,maxBytes,maxTime);
        }

        // Registers under Name, which is still null if the name element was missing or invalid.
        LogFacility facility = (LogFacility) Backplane.GetFacility("com.brilerix.log");
        MessageHistoryManager manager = facility.GetMessageHistoryManager();
        manager.AddNewHandler(Name, this);
    }

    #endregion

    public virtual QName GetHandlerQName() { return Name; }

    public override String GetHandlerName() { return Name.ToString(); }

    public virtual LogBundle GetLogBundle() { return Bundle; }

    /// <summary>
    /// Builds one property map per call and either writes the message at once or, for a request
    /// without strict order, parks it in the slot's RequestInfo for the response call to write.
    /// </summary>
    public override void Log(Context ctx, Action action, LogRecord what) {
        // Don't do anything until we've been configured so we know about existing logs
        if (Bundle == null) return;

        IJMap properties = new JHashMap();

        // The phase picks the branch. A phase other than input, output or fault, or a document
        // other than the expected request or response, ends the call with nothing logged.
        String phase = ContextDocInfo.GetInfo(ctx, OPINFO_DOC, PHASE);

        OpInfo opInfo = ctx.GetOpInfo();
        int requestType;
        bool logResponseInfo = false;
        RequestInfo ri = null;

        if ("input".Equals(phase)) {
            if (!"request".Equals(what.GetSourceDocumentName())) return;

            // Stored in the slot before anything is logged, so the later response call on the same
            // context can find it.
            ri = new RequestInfo();
            ctx.PutSlot(MessageHistoryManager.RequestSlot,ri);

            requestType = opInfo.IsOneWay() ? ONE_WAY : REQUEST;

            String start = ContextDocInfo.GetInfo(ctx, OPINFO_DOC, START);
            if (start != null) properties.Put(PROP_MESSAGE_TIME,start);

            String requestSize = ContextDocInfo.GetInfo(ctx,OPINFO_DOC,REQUEST_SIZE);
            if (requestSize != null) {
                ri.RequestSize = requestSize;
                properties.Put(PROP_REQUEST_SIZE, requestSize);
            }

            String requestAttachments = ContextDocInfo.GetInfo(ctx,OPINFO_DOC,REQUEST_HAS_ATTACHMENTS);
            if (requestAttachments != null) {
                ri.RequestHasAttachments = requestAttachments;
                properties.Put(PROP_REQUEST_HAS_ATTACHMENTS, requestAttachments);
            }            

            String client = ContextDocInfo.GetInfo(ctx, USERINFO_DOC, CLIENT_ADDRESS);
            if (client != null) {
                ri.ClientAddress = client;
                properties.Put(PROP_CLIENT_ADDRESS, client);
            }

            //Add HTTP headers
            GetRequestAdditionalProperties(ctx, properties);

            // Keeping the whole map lets the response copy the HTTP details gathered here.
            ri.Properties = properties;          
        } else if ("output".Equals(phase)) {
            if (!"response".Equals(what.GetSourceDocumentName())) return;

            requestType = RESPONSE;
            logResponseInfo = true;
            // An empty string, rather than false, marks a normal response.
            properties.Put(PROP_IS_FAULT, "");

            //Add HTTP response status and content type
            GetResponseAdditionalProperties(ctx, properties);
        } else if ("fault".Equals(phase)) {
            if (!"response".Equals(what.GetSourceDocumentName())) return;

            requestType = FAULT;
            logResponseInfo = true;
            properties.Put(PROP_IS_FAULT, "true");

            // Read from the response document itself, by following FAULT_CODE down to faultcode.
            String faultCode = ContextDocInfo.GetInfo(ctx, "response", FAULT_CODE);
            if (faultCode != null) {
                properties.Put(PROP_FAULT_CODE, faultCode);
            }
            //Add HTTP response status and content type
            GetResponseAdditionalProperties(ctx, properties);
        }
        else return;
            
        //
        //Common properties for all types
        //

        properties.Put(PROP_OPERATION, opInfo.GetOperationName());

        // The user name is added for every message type whenever it is present.
        String user = ContextDocInfo.GetInfo(ctx, USERINFO_DOC, USER);
        if (user != null) {
            properties.Put(PROP_USER_NAME, user);
        }

        if (logResponseInfo) {
            String responseSize = ContextDocInfo.GetInfo(ctx,OPINFO_DOC,RESPONSE_SIZE);
            if (responseSize != null) {
                properties.Put(PROP_RESPONSE_SIZE, responseSize);
            }
                         
            
            String responseAttachments = ContextDocInfo.GetInfo(ctx,OPINFO_DOC,RESPONSE_HAS_ATTACHMENTS);
            if (responseAttachments != null) {
                properties.Put(PROP_RESPONSE_HAS_ATTACHMENTS, responseAttachments);
            }

            // The RequestInfo is the one stored in this context's slot during the input phase; a
            // history that logs no input gets an empty one, and its reply has no request ID.
            ri = (RequestInfo)ctx.GetSlot(MessageHistoryManager.RequestSlot);
            if (ri == null) ri = new RequestInfo();
            LogData requestData = ri.RequestData;
            LogEntryId requestId;
            long requestTime;
            // A held request is written now, just before its reply, and its start time is read
            // back from the properties captured at input. Otherwise the request was logged earlier
            // and its log time serves as the start, or, with no request logged, the operation's.
            if (requestData != null) {
                try {
                    // Written with the properties captured at input, so the request entry carries
                    // its own message time and not the response's.
                    requestId = Bundle.Log(requestData.Type,requestData.Bytes,requestData.Properties);
                    String requestTimeString = (String)requestData.Properties.Get(PROP_MESSAGE_TIME);
                    // The start time captured at input is the reference point for the elapsed
                    // time.
                    requestTime = JLong.ParseLong(requestTimeString);

                } catch(System.IO.IOException io) {
                    // A failed write surfaces as an ActionException that wraps the I/O error.
                    Exception se = io;
                    
                    ActionException result = new ActionException("Error logging message", se);
                    if (result == se) throw;
                    throw result;
                }
            } else {
                requestId = ri.RequestId;
                requestTime = (requestId != null) ? requestId.GetLogTime() : JLong.ParseLong(ContextDocInfo.GetInfo(ctx, OPINFO_DOC, START));
            }


            if (requestId != null) {
                properties.Put(PROP_REQUEST_ID, requestId.ToString());
            }
            
            // The response entry is stamped with the current time, and the elapsed time is that
            // time minus requestTime: a request at 1000 ms and a response at 1250 ms give 250.
            long responseTime = JSystem.CurrentTimeMillis();
            
            properties.Put(PROP_MESSAGE_TIME, JLong.ToString(responseTime));
            properties.Put(PROP_ELAPSED_TIME, JLong.ToString(responseTime-requestTime));
            // Request-side details saved at input are copied onto the response entry.
            if (ri.RequestSize != null) properties.Put(PROP_REQUEST_SIZE, ri.RequestSize);
            if (ri.RequestHasAttachments != null) properties.Put(PROP_REQUEST_HAS_ATTACHMENTS, ri.RequestHasAttachments);
            if (ri.ClientAddress != null) properties.Put(PROP_CLIENT_ADDRESS, ri.ClientAddress);
            if (ri.Properties != null) {
                // Any of these that comes back null is written as (?), so all four request HTTP
                // keys appear on the response whenever input properties exist.
                SetProperty(properties, PROP_SOAP_ACTION, (String)ri.Properties.Get(PROP_SOAP_ACTION));
                SetProperty(properties, PROP_REQUEST_CONTENT_TYPE, (String)ri.Properties.Get(PROP_REQUEST_CONTENT_TYPE));
                SetProperty(properties, PROP_PROTOCOL, (String)ri.Properties.Get(PROP_PROTOCOL));
                SetProperty(properties, PROP_METHOD, (String)ri.Properties.Get(PROP_METHOD));
            }
        }

        // Added for every type, after whichever branch ran.
        properties.Put(PROP_ENCODING, what.GetPrimaryEncoding());

        // Without strict order a normal request is only held, and the response call writes it.
        // One-way requests, responses and faults are written at once. With strict order the
        // request is written now and its ID is kept for the response.
        if (requestType == REQUEST && !StrictOrder) {
            ri.RequestData = new LogData(requestType,what.GetMessageBytes(),properties);
        } else {
            try {
                LogEntryId requestId = Bundle.Log(requestType,what.GetMessageBytes(),properties);
                // Only requests record their ID, which the response then stores under the request
                // ID key and uses for its start time.
                if (requestType == REQUEST) ri.RequestId = requestId;
            }  catch(System.IO.IOException io) {
                Exception se = io;
                
                ActionException result = new ActionException("Error logging message", se);
                if (result == se) throw;
                throw result;
            }
        }        
    }

    //////////////////////////////////////////////////////////
    //
    //Begin of MessageHistoryManager trusted methods
    //
    //////////////////////////////////////////////////////////
    internal virtual void Activate(MessageHistoryHandler oldHandler) {
        // When the previous handler has an open bundle, it is taken over instead of a new one
        // being created, and this handler's own directory, table and limit settings are not
        // applied.
        if (oldHandler != null && oldHandler.Bundle != null) {
            Bundle = oldHandler.Bundle;
            return;
        }

        try {
            String dir;
            String subdir;

            // A configured directory is used as is. Otherwise the log goes under the container log
            // directory, in brilerix/MessageHistory/<local name of the handler>.
            if (LogDirectory != null) {
                dir = LogDirectory.GetPath();
                subdir = null;
            } else {
                dir = Backplane.GetContainer().GetLogDirectory();;
                StringBuilder subdirBuf = new StringBuilder();
                BrileRix.System_Mappings.StringBuilder.append(subdirBuf, "brilerix");
                BrileRix.System_Mappings.StringBuilder.append(subdirBuf, JFile.Separator);
                BrileRix.System_Mappings.StringBuilder.append(subdirBuf, "MessageHistory");
                BrileRix.System_Mappings.StringBuilder.append(subdirBuf, JFile.Separator);
                BrileRix.System_Mappings.StringBuilder.append(subdirBuf, Name.GetLocalname());
                subdir = subdirBuf.ToString();
            }

            // The identifier is the full handler name; the identity properties and all the policy
            // arguments are passed as null.
            Bundle = LogBundleFactory.Create(Name.ToString() /* identifier */,
                                             dir,
                                             subdir,
                                             Limits,
                                             NumTables,
                                             MaxSyncDelay,
                                             (IJMap)null /* identityProperties */,
                                             (FilePropertyPolicy)null /* filePropertyPolicy */,
                                             (RotatePolicy)null /* rotatePolicy */,
                                             (ObsoletePolicy)null /* obsoletePolicy */);
        } catch(Exception e) {
            // A failure is only logged. Bundle stays null, so Log ignores messages and
            // FlushHistory does nothing.
            Logger.Log(Level.SEVERE, "The Message History Handlder " + Name + " could not be initialized.", e);
        }
    }

    /**
     Syncs the message history log bundle.
    */
    public virtual void  FlushHistory() {
        // Does nothing before Activate has opened a bundle.
        if (Bundle != null)Bundle.Sync();
    }
    //////////////////////////////////////////////////////////
    //
    //End of MessageHistoryManager trusted methods
    //
    //////////////////////////////////////////////////////////

    private void GetRequestAdditionalProperties(Context ctx, IJMap properties) {
        // Adds the method, protocol, content type and SOAPAction header only for requests that
        // arrived as servlet requests; other transports add none of them.
        if (ctx == null) return;

        IJHttpServletRequest servletRequest = GetHttpServletRequest(ctx);
        if (servletRequest != null) {
            SetProperty(properties, PROP_METHOD, servletRequest.GetMethod());
            SetProperty(properties, PROP_PROTOCOL, servletRequest.GetProtocol());
            SetProperty(properties, PROP_REQUEST_CONTENT_TYPE, servletRequest.GetContentType());

            String soapActionHeader = servletRequest.GetHeader("soapaction");
            SetProperty(properties, PROP_SOAP_ACTION, soapActionHeader);
        }
    }

    private void GetResponseAdditionalProperties(Context ctx, IJMap properties) {
        if (ctx == null) return;

        // Adds the status code and content type only for HTTP responses.
        HttpResponseMessage responseMessage = GetResponseMessage(ctx);
        if (responseMessage != null) {
            SetProperty(properties, PROP_RESPONSE_STATUS, "" + responseMessage.GetHttpStatusCode());

            String contentType = responseMessage.GetMessageHeader("Content-Type");
            // When the Content-Type header is missing or empty, the message's media type is used
            // instead; if that is null too, the stored value becomes (?).
            if ((contentType == null) || ("".Equals(contentType))) {
                MimeType mediaType = responseMessage.GetMediaType();
                if (mediaType != null) {
                    contentType = mediaType.ToString();
                }
            }
            SetProperty(properties, PROP_RESPONSE_CONTENT_TYPE, contentType);
        }
    }

    /// <summary>
    /// Returns null when there is no request message or when it is not a servlet request message.
    /// </summary>
    private IJHttpServletRequest GetHttpServletRequest(Context ctx) {
        RequestMessage requestMessage = ctx.GetRequestMessage();
        if (requestMessage != null && requestMessage is ServletRequestMessage) {
            return ((ServletRequestMessage)requestMessage).GetHttpServletRequest();
        } else {
            return null;
        }
    }

    /// <summary>
    /// Returns null when there is no response message or when it is not an HTTP response message.
    /// </summary>
    private HttpResponseMessage GetResponseMessage(Context ctx) {
        ResponseMessage responseMessage = ctx.GetResponseMessage();
        if (responseMessage != null && responseMessage is HttpResponseMessage) {
            return (HttpResponseMessage) responseMessage;
        } else {
            return null;
        }
    }

    /// <summary>
    /// Null values are stored as the marker (?), so each call leaves the key present in the map.
    /// </summary>
    private void SetProperty(IJMap properties, String name, String value) {
        properties.Put(name, (value == null) ? "(?)" : value);
    }   
}
}
