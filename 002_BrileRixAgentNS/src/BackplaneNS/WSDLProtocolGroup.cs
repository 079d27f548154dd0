/*
 * Maps incoming request messages to configured operations and builds a SOAP fault when none
 * matches. Operations go into a single operation tree, created when the first one is added, and
 * the group's web services are registered as operations arrive. Lookup takes the root element of
 * the request document as the operation node and searches the tree for it. When lookup fails, the
 * fault path names the group's web services, the unmatched element and its namespace, and then
 * asks the tree to attach its reasons for the mismatch.
 */
using System.Xml;
using BrileRix.Framework;
using BrileRix.Framework.Util;
using BrileRix.DOM;
using BrileRix.Util;
using BrileRix.Util.Text;
using BrileRix.Logging;
using BrileRix.Protocol;
using BrileRix.Xmlaccess;
using BrileRix.Xmlaccess.Soap;
using BrileRix.Wsutility;
using BrileRix.Wsutility.Wsdl;
using BrileRix.Wsutility.Messaging;
using BrileRix.Wsutility.Messaging.Messages;

namespace BrileRix.AgentNS.BackplaneNS
{
 public abstract class WSDLProtocolGroup : ProtocolGroup
 {

  //--------------------------- NON INNER CLASS CODE -----------------------------------------------------

  private static readonly string CLASS_NAME = "com.brilerix.agent.backplane" + ".WSDLProtocolGroup";
  private static readonly Logger Logger = Logger.GetLogger(CLASS_NAME);

  private static readonly TextManager TxtMgr = Package.Errors;

  //--------------------------- INSTANCE DATA ------------------------------------------------------------

  protected internal OperationTable.OpTreeNode Tree;

  //--------------------------- CONSTRUCTOR --------------------------------------------------------------

  internal WSDLProtocolGroup(Protocol protocol, string runtimeURL) : base(protocol, runtimeURL)
  {
  }

  //--------------------------- INSTANCE METHODS ---------------------------------------------------------

  // return null if the op was added. otherwise, return the already existing op
  public override Operation AddOperation(AgentConfig conf, Protocol protocol, UserWebService ws, OperationExtension opExt, Operation op)
  {
   // Holds the existing tree node when the new operation duplicates one; stays null when the
   // operation was stored.
   OperationTable.OpTreeNode dup_op = null;
   // The web service is registered before the duplicate check, so it is recorded even when its
   // operation is rejected.
   AddWebService(ws);
   // The first operation becomes the root node, so it can never be reported as a duplicate.
   if (Tree == null)
    Tree = new OperationTable.OpTreeNode(protocol, op, opExt);
   else
    dup_op = Tree.AddOperation(protocol, op, opExt);
   if (dup_op == null) return null;
   Logger.Log(Level.FINEST, "Found duplicate for " + Support.ToString(op.GetACFName()) +
              " " + Support.ToString(dup_op.M_op));
   return dup_op.M_op;
  }
  
  public override void AddOpsToSet(IJSet s)
  {
   if (Tree != null) Tree.AddOpsToSet(s);
  }

  /// <summary>
  /// Returns null when no document can be read, including when a MessageException is thrown.
  /// </summary>
  protected internal virtual DocumentInstance GetDocument(RequestMessage req)
  {
   try
   {
    DocumentInstance content;
    // A multipart request is matched on its first part only; a missing part list or first part
    // gives null.
    if (req.IsMultiPart())
    {
     MessagePartList plist = req.GetPartList();
     if (plist == null) return null;
     MessagePart part = plist.GetPart(0);
     if (part == null) return null;
     content = part.GetMessageContent().GetDocumentContent();
    }
    else
    {
     content = req.GetMessageContent().GetDocumentContent();
    }
    return content;
   }
   catch (BrileRix.Wsutility.Messaging.MessageException)
   {
    return null;
   }
  }
  
  // return null if not found
  public override Operation GetOperationFor(AgentConfigStandard curConfig, AgentMessageProcessor processor,
                 RequestMessage req, bool log)
  {
   DocumentInstance content = GetDocument(req);
   XmlElement opNode = null;
   // With no document or DOM, opNode stays null and the lookup still runs with it.
   if (content != null && content.GetDOM() != null)
   {
    opNode = content.GetDOM().DocumentElement;
   }
   // A request carries no SOAP action into the lookup, so matching here uses the element alone.
   return GetOperationFor(curConfig, opNode, null, req, log);
  }
  
  public virtual Operation GetOperationFor(AgentConfigStandard curConfig, XmlElement opNode,
                 string soapAction, RequestMessage req, bool log)
  {
   Operation op = null;
   
   // With no tree, the search is skipped and control falls through to the not-found log and a null
   // result.
   if (Tree == null)
   {
    if (log)
     Logger.Log(Level.FINER, "No operation tree for web-service(s) \"{0}\" at URL \"{1}\".",
    	    GetWebServiceNames(), req.GetRequestPath());
   }
   else if ((op = Tree.GetOperationFor(opNode, soapAction, false, log)) != null)
   {
    if (log)
    {
     string opNodeNameS = "(none)";
     if (opNode != null) opNodeNameS = opNode.Name;
     Logger.Log(Level.FINER, "Found operation \"{0}\" for node \"{1}\" using tree", op.GetFullACFName(), opNodeNameS);
    }
    return op;
   }
   if (log)
   {
    string opNodeNameS = "(none)";
    if (opNode != null) opNodeNameS = opNode.Name;
    Logger.Log(Level.FINER, "Did not find operation for node \"{0}\" in webService(s) \"{1}\"",
    	    opNodeNameS, GetWebServiceNames());
   }
   return null;
  }
  
  public override bool AddFaultTo(AgentConfigStandard config, XmlElement body, RequestMessage req, bool onlyGroup)
  {
   DocumentInstance content = null;
   try
   {
    // Reads the whole message content directly rather than through GetDocument, so multipart
    // requests are not split here.
    content = req.GetMessageContent().GetDocumentContent();
   }
   catch (MessageConversionException)
   {
    return false;
   }
   // A null document or DOM from the content gives false, as a conversion failure does.
   if (content == null || content.GetDOM() == null) return false;
   return AddFaultTo(config, body, content.GetDOM().DocumentElement, null);
  }
  
  /// <summary>
  /// opNode must be non-null, since its Name is read to build the fault text.
  /// </summary>
  public virtual bool AddFaultTo(AgentConfigStandard config, XmlElement body, XmlElement opNode, string soapAction)
  {
   // The text is empty unless the node has a namespace. For example, prefix p and namespace urn:x
   // give (xmlns:p="urn:x"), and no prefix gives (xmlns="urn:x").
   string prefixns = "";
   string nsURI = NodeSupport.GetNamespaceURI(opNode);
   if (nsURI != null && nsURI.Length > 0)
   {
    if (NodeSupport.GetPrefix(opNode) == null)
     prefixns = "(xmlns=\"" + Support.ToString(nsURI) + "\")";
    else
     prefixns = "(xmlns:" + Support.ToString(NodeSupport.GetPrefix(opNode)) + "=\"" + Support.ToString(nsURI) + "\")";
   }
   XmlElement fault;
   // The fault message key depends on whether this group serves more than one web service.
   if (HasMultipleWebServices())
    fault = SOAP.CreateFault(body, "Server.UnknownOperation",
     TxtMgr.GetFormatted("unknown-operation-multiplews", GetWebServiceNames(), opNode.Name, prefixns), null, null);
   else 
    fault = SOAP.CreateFault(body, "Server.UnknownOperation",
     TxtMgr.GetFormatted("unknown-operation", GetWebServiceNames(), opNode.Name, prefixns), null, null);
   // Mismatch reasons are attached only when a tree exists, but true is returned either way.
   if (Tree != null)
    Tree.AddNomatchReason(fault, this.Protocol, opNode, soapAction);
   return true;
  }
 }
}
