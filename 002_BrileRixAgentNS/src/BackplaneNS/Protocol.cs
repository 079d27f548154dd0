using BrileRix.Util.Text;
using BrileRix.Wsutility.Wsdl;
using XmlNode=System.Xml.XmlNode;
using Exception=System.Exception;
using System;
using System.Xml;
using BrileRix.Framework;
using BrileRix.Framework.Util;
using BrileRix.Logging;
using BrileRix.Wsutility;
using BrileRix.Xmlaccess.Digester;
using BrileRix.Xmlaccess.Utils;

namespace BrileRix.AgentNS.BackplaneNS
{
    /// <summary> An abstract base class for processing abstract WSDL.
    /// <p>
    /// A Protocol keeps track of binding and port and is responsible for construction of PortPair's
    /// (may construct composites).  It is also resposible for processing operation's and hosting them
    /// as either Operation's or OperationPairs (used for split-phase)
    /// 
    /// </summary>
public abstract class Protocol
{
  #region Fields

  /// <summary>
  /// Values returned by GetResponsePhase to tell an output, a fault and an error response apart.
  /// </summary>
  public const int RESP_OUTPUT = 1;
  public const int RESP_FAULT = 2;
  public const int RESP_ERROR = 3;

  internal static readonly string CLASS_NAME = "com.brilerix.agent.backplane"
                                               + ".Protocol";
  internal static readonly Logger Logger = Logger.GetLogger(CLASS_NAME);
  private static readonly TextManager TxtMgr = Package.Errors;
  /// <summary>
  /// Shared by every subclass and filled only through AddProtocol. Registration order decides which
  /// protocol FindProtocol picks when several match the same binding.
  /// </summary>
  private static JArrayList Protocols = new JArrayList();

  #endregion

  #region Constructor

  public Protocol()
  {
  }

  #endregion

  #region Static methods
  /// <summary>Finds the first registered protocol that matches the binding.</summary>
  public static Protocol FindProtocol(Binding binding)
  {
    // Linear scan in registration order, so an earlier, broader protocol hides any later one that
    // also matches. Returns null when none matches or nothing is registered, and callers must
    // handle that.
    for (int i = 0; i < Protocols.Size(); i++)
    {
      Protocol protocol = (Protocol)Protocols.Get(i);
      if (protocol.Matches(binding)) return protocol;
    }
    return null;
  }


  /// <summary>Registers a protocol. <br/>
  /// This method must be invoked by subclasses to register protocols.
  /// Protocols are asked to determine whether they handle a particular Binding,
  /// and this method accomplishes that. Null protocols are ignored.
  /// </summary>
  protected internal static void AddProtocol(Protocol protocol)
  {
    // Duplicates are not filtered, so registering the same protocol twice adds a second entry.
    // Because the list is static and not synchronized, registration is expected to finish before
    // lookups run concurrently.
    if (protocol != null) Protocols.Add(protocol);
  }

  #endregion

  #region Abstract Methods

  /// <summary> Creates a new ProtocolGroup which functions as a context for a
  /// multi-phase dialog.
  /// </summary>
  public abstract ProtocolGroup NewGroup(string runtimeURL);

  #region Getters

  /// <summary>Returns the name for this protocol.</summary>
  public abstract string GetName();

  /// <summary>
  /// Checks whether the binding's extension points to an extension instance of this
  /// class. Used for processing expansions.
  /// </summary>
  public abstract bool Matches(Binding b);

  /// <summary>Finds and returns the service's runtime URL for an operation.  A
  /// runtime URL can be different from the value of wsdl:service's location attribute.
  /// Our ProtocolGroup implementations uses the runtime URL when expanding PortPair
  /// (or OperationPair) objects newly added to the group.
  /// </summary>
  public abstract string GetRuntimeURL(UserWebService ws, OperationExtension opExt);

  /// <summary>
  /// Returns the key by which incoming requests for this operation are routed to it on this
  /// protocol.
  /// </summary>
  public abstract string GetDispatchKey(UserWebService ws, OperationExtension opExt);

  /// <summary> Computes a phase of a document to <b>invoke</b> an operation, and returns
  /// the phase.
  /// <p>
  /// E.g. a short document that contains nothing but the current time serialized appropriately
  /// for the current protocol (HTTP or SOAP). A SOAPLightweight "is" its own phase.
  /// <p>
  /// This method is called on behalf of Transaction.response() method.
  /// </summary>
  /// <param name="ctx">The Context on which the method will be invoked.
  /// </param>
  public abstract int GetResponsePhase(Context ctx);

  #endregion 
  #region WSDL processing

  /// <summary> Returns whether the binding childelement is the correct
  /// extension type; Used for processing expansions.
  /// </summary>
  public abstract bool CheckBinding(Digester conf, string wsName, XmlElement elm, Binding binding);

  #region Operation

  /// <summary>
  /// Checks whether an operation is an rpc.
  /// </summary>
  public abstract bool OpIsRpc(OperationExtension opExt);

  /// <summary>Returns the namespace of the operation for a runtime</summary>
  public abstract string OpGetRuntimeNS(OperationExtension opExt);

  /// <summary>Returns the input part's at partNum for operation oa.
  /// For HTTP this can also be an output.</summary>
  public abstract Part OpGetInputBodyPart(OperationExtension opExt, int partNum);

  /// <summary>Returns the size of the input parts list for  operation oa. For HTTP
  /// this can also be the size of the output list.</summary>
  public abstract int OpGetBodyPartsSize(OperationExtension opExt);

  /// <summary>
  /// Returns SOAPAction for a SOAP operation, and null for all others.
  /// </summary>
  public abstract string OpGetSOAPAction(OperationExtension opExt);

  /// <summary>
  /// Returns whether the input body is encoded.
  /// </summary>
  public abstract bool OpIsInputBodyEncoded(OperationExtension opExt);

  /// <summary>
  /// Returns the attribute of the first part of the first element
  /// of the port operation's input body (soap:body).
  /// </summary>
  public abstract string OpGetFirstPartRTName(OperationExtension opExt);

  #endregion 
  #region Address

  /// <summary>Finds the service location of an address extension
  /// according to the extension type.</summary>
  public abstract string AddrGetLocation(AddressExtension addrExt);

  /// <summary>
  /// Certain bindings may require processing of their own addresses, so that
  /// we can preserve the attributes (headers). The runtime URL is just the
  /// URL - no options.
  /// </summary>
  public abstract string OpGetLocation(string location, OperationExtension opExt);

  #endregion 
  #endregion 
  #endregion
}
}
