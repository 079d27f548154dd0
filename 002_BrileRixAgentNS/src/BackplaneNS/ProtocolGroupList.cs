/*
 * Keeps a singly linked list of ProtocolGroup objects ordered by their CompareTo, plus a map of
 * web services keyed by name. FindOrAddGroup handles every registration. It records a service the
 * first time its name appears and clears the all-disabled flag when a management-enabled service
 * arrives. It then returns the group whose UsesProtocol matches, or creates one with
 * protocol.NewGroup and splices it into sorted position. Operation lookup, fault reporting and
 * enumeration all walk the list from FirstGroup, so an earlier group wins whenever more than one
 * could answer.
 */
using BrileRix.DOM;
using BrileRix.Framework.Lang;
using BrileRix.Framework.Util;
using BrileRix.Logging;
using BrileRix.Util.Text;
using BrileRix.Wsutility.Messaging;
using BrileRix.Wsutility.Messaging.Messages;
using BrileRix.Xmlaccess.Soap;
using BrileRix.Xmlaccess.Xml;

namespace BrileRix.AgentNS.BackplaneNS {

// CR31296 somewhat changed, to group operations by protocol
/*
 * Container for a group of operations that share the same URI
 * prefix. This has the effect of grouping together, for example,
 * all operations with the URI "http://webservices.macromedia.com/echo".
 */
public class ProtocolGroupList: OperationTable.WebServiceCollection
{

internal static new readonly string CLASS_NAME
        = "com.brilerix.agent.backplane" + ".ProtocolGroupList";
internal static readonly Logger Logger = Logger.GetLogger(CLASS_NAME);

private static readonly TextManager TxtMgr = Package.Errors;

private string RuntimeURL;
/// <summary>
/// Head of the list, kept in ascending CompareTo order; it stays null until the first service or
/// operation is registered.
/// </summary>
private ProtocolGroup FirstGroup;
/// <summary>
/// Keyed by ws.GetName(). A later service with an already-seen name is not stored, so the first one
/// registered under that name is kept.
/// </summary>
private JTreeMap WebServices = new JTreeMap();
private bool AllWSDisabled;



/** @param runtimeURL The URL of the machine+port upon which our
 * operations are accessed. This is used only for error and logging
 * purposes.
 */
internal ProtocolGroupList(string runtimeURL)
{
    RuntimeURL = runtimeURL;
    // Starts true so an empty list reports all-disabled. Only FindOrAddGroup changes it, setting
    // it to false once, and nothing sets it back.
    AllWSDisabled = true;
}

/**
 * Returns true iff all of our operations are disabled. If there
 * are no operations, this will return true.
 */
public virtual bool AllDisabled()  {
    return AllWSDisabled;
}

public virtual void AddWebService(
            AgentConfig conf, Protocol protocol,
            UserWebService ws)
{
    FindOrAddGroup(conf, protocol, ws);
}

public virtual Operation AddOperation(
        AgentConfig conf, Protocol protocol, UserWebService ws,
        BrileRix.Wsutility.Wsdl.OperationExtension opExt,
        Operation op)
{
    ProtocolGroup group = FindOrAddGroup(conf, protocol, ws);
    Logger.Log(Level.FINE, "Add operation {0} to protocol group {1}",
            new object[] { op.GetFullACFName(), group.ToString() } );
    return group.AddOperation(conf, protocol, ws, opExt, op);
}

/**
 * See if there is already a group for this protocol. If not, create one.
 */
private ProtocolGroup FindOrAddGroup(
        AgentConfig conf, Protocol protocol, UserWebService ws)
{
    BrileRix.Util.Assert.UnusedArg(conf);

    ProtocolGroup curGroup = FirstGroup;

    // A duplicate name skips storage and the enabled check, but the code still goes on to find or
    // create a group for the protocol.
    if (WebServices.Get(ws.GetName()) == null) {
            // This is a new web service.
        Logger.Log(Level.FINE, "Add web service {0} to protocol group {1}",
                new object[] { ws.GetName(), RuntimeURL } );
        WebServices.Put(ws.GetName(), ws);
        if (ws.IsManagementEnabled()) {
            AllWSDisabled = false;
        }
    }

    // Find a group that has that protocol in it.
    while (curGroup != null) {
        if (curGroup.UsesProtocol(protocol)) {
            break;
        }
        curGroup = curGroup.Next;
    }

    if (curGroup == null) {
        curGroup = protocol.NewGroup(RuntimeURL);
        Logger.Log(Level.FINE, "Add protocol {0} to new protocol group {1}",
            new object[] { curGroup.ToString(), RuntimeURL } );
        // Insertion keeps ascending order. Example: with A→C and a new B, B is not less than A,
        // the loop stops at C because B<C, and prev A links to B, giving A→B→C. A group that
        // compares equal goes after the existing equal ones, because only a strictly smaller
        // result stops the scan.
        if (FirstGroup == null) {
           FirstGroup = curGroup;
        } else if (curGroup.CompareTo(FirstGroup) < 0) {
            curGroup.Next = FirstGroup;
            FirstGroup = curGroup;
        } else {
           ProtocolGroup prev = FirstGroup;
           ProtocolGroup next = FirstGroup.Next;
           while (next != null) {
               if (curGroup.CompareTo(next) < 0) {
                  break;
               }
               prev = next;
               next = next.Next;
           }
           prev.Next = curGroup;
           curGroup.Next = next;
        }
    }

    return curGroup;
}


public virtual Operation GetOperationFor(
        AgentConfigStandard curConfig, AgentMessageProcessor processor,
        RequestMessage req, bool log)
{
    Operation op = null;

    ProtocolGroup curGroup = FirstGroup;

    while (curGroup != null) {
        // The first group in list order that returns a non-null operation decides the answer; null
        // means no group claimed the request.
        if ((op = curGroup.GetOperationFor(curConfig, processor, req, log))
                        != null) {
            return op;
        }
        curGroup = curGroup.Next;
    }

    return null;
}

public virtual void AddFaultTo(
        AgentConfigStandard curConfig, System.Xml.XmlElement body,
        RequestMessage req)
{
    ProtocolGroup curGroup = FirstGroup;

    bool onlyOneGroup = true;

    while (curGroup != null) {
        onlyOneGroup = onlyOneGroup && (curGroup.Next == null);
        // A group that returns true has written its own fault into body, and nothing further is
        // added.
        if (curGroup.AddFaultTo(curConfig, body, req, onlyOneGroup)) {
            return;
        }
        onlyOneGroup = false;
        curGroup = curGroup.Next;
    }

// Unknown operation -- report
    BrileRix.Xmlaccess.DocumentInstance instance = null;
    // When the content cannot be converted to a document, instance stays null and the fault names
    // the media type instead of the wrapper element.
    try {
        instance = req.GetMessageContent().GetDocumentContent();
    } catch (MessageConversionException) {
        instance = null;
    }

    if (instance != null) {
        System.Xml.XmlElement wrapper = instance.GetDOM().DocumentElement;
        string ln = wrapper.LocalName;
        string uri = NodeSupport.GetNamespaceURI(wrapper);

        // Falls back to the qualified name when there is no local name, and uses an empty URI
        // instead of null, so the formatted message always has three usable arguments.
        if (ln == null) {
            ln = wrapper.Name;
        }
        if (uri == null) {
            uri = "";
        }
        SOAP.CreateFault(body,
                "Server.UnknownOperation",
                TxtMgr.GetFormatted("unknown-wrapper",
                        new object[] { ln, uri, req.GetRequestUri() }), 
                null, null);
    } else {
        BrileRix.Protocol.Mime.MimeType m =
                req.GetMediaType ();
        SOAP.CreateFault(body,
                "Server.UnknownOperation",
                TxtMgr.GetFormatted("unknown-media-type",
                        new object[] { req.GetRequestUri(), m }),
                null, null);
    }
}

/// <summary>
/// Builds a fresh sorted set on each call from every group's operations, so changing the result
/// does not change the groups.
/// </summary>
public virtual IJCollection GetOperations() {
    IJSet v = new JTreeSet();
    AddOpsToSet(v);
    return v;
}

public virtual void AddOpsToSet(IJSet s) {
    for (ProtocolGroup curGroup = FirstGroup;
            curGroup != null; curGroup = curGroup.Next)
    {
        curGroup.AddOpsToSet(s);
    }
}

public virtual string GetWebServiceNames() {

    ProtocolGroup curGroup = FirstGroup;

    // A single group supplies its own names directly. With no groups, an empty list goes to
    // BuildWebServiceNames.
    if (curGroup != null && curGroup.Next == null) {
        return curGroup.GetWebServiceNames();
    }

    JArrayList l = new JArrayList();
    while (curGroup!= null) {
        curGroup.AddWebServiceNames(l);
        curGroup = curGroup.Next;
    }

    return ProtocolGroup.BuildWebServiceNames(l);
}

/// <summary>
/// Returns the internal map itself rather than a copy, so changes made through it affect this list.
/// </summary>
public virtual IJMap GetWebServices() {
    return WebServices;
}

/// <summary>
/// Counts distinct web service names, not groups or operations.
/// </summary>
public virtual int Size() {
    return WebServices.Size();
}


public virtual UserWebService Get(string name) {
    return (UserWebService) WebServices.Get(name);
}

public virtual UserWebService GetFirst() {
    // The first service in key order of the name map.
    return (UserWebService) WebServices.Get(WebServices.FirstKey());
}

/** Get a comma-separated list of the names of the web services */
public virtual string GetNames() {
    return GetWebServiceNames();
}

}
}
