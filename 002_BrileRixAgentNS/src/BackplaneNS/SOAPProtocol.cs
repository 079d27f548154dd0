/*
 * Registers one SOAP protocol handler with the Protocol registry when the class is first used. It
 * answers protocol questions for web services whose binding is SOAP over a registered transport
 * URI. Matches decides whether a binding belongs to this protocol, the Op and Addr methods read
 * WSDL details by casting the given extensions to SOAPOperation or SOAPAddress, and
 * GetResponsePhase sorts a returned envelope into output, fault or error. The transport list is
 * static state shared by all callers, and AddSupportedTransport can extend it.
 */
using BrileRix.Framework.Util;
using BrileRix.Logging;
using BrileRix.Wsutility;
using BrileRix.Wsutility.Wsdl;
using BrileRix.Xmlaccess;
using BrileRix.Xmlaccess.Digester;
using System;
using System.Xml;

namespace BrileRix.AgentNS.BackplaneNS
{
	public class SOAPProtocol:Protocol
	{
        /* DON'T REMOVE REFERENCED BY SUBCLASSES */
        internal const string NAME = "SOAP";

        /* DON'T REMOVE REFERENCED BY SUBCLASSES */
        internal static readonly string CLASS_NAME = "com.brilerix.agent.backplane" + ".SOAPProtocol";
        /* DON'T REMOVE REFERENCED BY SUBCLASSES */
        internal static readonly Logger Logger = Logger.GetLogger(CLASS_NAME);
        /// <summary>
        /// Transport URIs that Matches accepts. Duplicates are kept, which does no harm because
        /// Matches stops at the first equal entry.
        /// </summary>
        private static readonly JArrayList Transports;
        private static readonly SOAPProtocol Instance;

        /// <summary>
        /// The order matters: the list must exist before the default SOAP-over-HTTP transport is
        /// added, and the instance is created last because its constructor registers it with
        /// Protocol.
        /// </summary>
        static SOAPProtocol()
        {
            Transports = new JArrayList();
            AddSupportedTransport("http://schemas.xmlsoap.org/soap/http");
            Instance = new SOAPProtocol();
        }

        /// <summary>
        /// Matches reads the list on every call, so a transport added here affects every later
        /// Matches call.
        /// </summary>
        public static void AddSupportedTransport(string transportURI)
        {
            Transports.Add(transportURI);
        }

        /// <summary>
        /// Each construction registers the new object with Protocol, and the static constructor
        /// does this once.
        /// </summary>
        private SOAPProtocol()
        {
            Protocol.AddProtocol(this);
        }

        /* DON'T REMOVE REFERENCED BY SUBCLASSES */
        internal static SOAPProtocol GetInstance() { return Instance; }


        public override string GetName() {return NAME;}


        /// <summary>
        /// Each call creates a new group tied to this protocol and the given runtime URL, with no
        /// caching here.
        /// </summary>
        public override ProtocolGroup NewGroup(string runtimeURL)
        {
            return new SOAPProtocolGroup(this, runtimeURL);
        }

        /// <summary>
        /// The runtime URL comes from the web service alone, and the operation extension is not
        /// consulted.
        /// </summary>
        public override string GetRuntimeURL(UserWebService ws, OperationExtension opExt)
        {
            return ws.GetRuntimeURL();
        }
        /// <summary>
        /// Like the runtime URL, the dispatch key depends only on the web service.
        /// </summary>
        public override string GetDispatchKey(UserWebService ws, OperationExtension opExt)
        {
            return ws.GetDispatchKey();
        }

        /// <summary>
        /// Every Op method casts opExt to SOAPOperation, so passing any other extension type throws
        /// InvalidCastException.
        /// </summary>
        public override bool OpIsRpc(OperationExtension opExt)
        {
            SOAPOperation so = (SOAPOperation)opExt;
            return so.GetStyle() == SOAPBinding.Style.RPC;
        }
        public override string OpGetRuntimeNS(OperationExtension opExt)
        {
            SOAPOperation so = (SOAPOperation)opExt;
            string ns = so.GetRuntimeNS();
            // An empty namespace is reported as null, so callers only need a null check.
            if((ns == null)||(ns.Length == 0))
                ns = null;
            return ns;
        }
        public override Part OpGetInputBodyPart(OperationExtension opExt, int partNum)
        {
            SOAPOperation so = (SOAPOperation)opExt;
            return so.GetInputBodyPart(partNum);
        }
        public override int OpGetBodyPartsSize(OperationExtension opExt)
        {
            SOAPOperation so = (SOAPOperation)opExt;
            return so.GetBodyPartsSize();
        }

        public override string OpGetSOAPAction(OperationExtension opExt)
        {
            SOAPOperation so = (SOAPOperation)opExt;
            return so.GetSOAPAction();
        }
        public override bool OpIsInputBodyEncoded(OperationExtension opExt)
        {
            SOAPOperation so = (SOAPOperation)opExt;
            return so.GetInputBodyUse() == SOAPBody.Use.ENCODED;
        }
        /// <summary>
        /// For RPC style the name is the runtime namespace, a colon and the operation's base name.
        /// Namespace urn:quotes and operation getQuote give urn:quotes:getQuote, and a null
        /// namespace gives a leading colon only. For document style the first input body part's
        /// element is preferred over its type, and an empty string is returned when neither exists.
        /// </summary>
        public override string OpGetFirstPartRTName(OperationExtension opExt)
        {
            SOAPOperation so = (SOAPOperation)opExt;
            if( so.GetStyle() == SOAPBinding.Style.RPC)
                return so.GetRuntimeNS() + ":" + so.GetOperation().GetBaseName();

            Part part = so.GetInputBodyPart(0);
            if( part != null)
            {
                if( part.GetElement() != null)
                    return part.GetElement().ToString();
                if( part.getType() != null)
                    return part.getType().ToString();
            }
            return "";
        }

        public override string AddrGetLocation(AddressExtension addrExt)
        {
            SOAPAddress soapAddr = (SOAPAddress)addrExt;
            return soapAddr.GetLocation();
        }

        /// <summary>
        /// The location is returned unchanged, and the operation has no effect on the address.
        /// </summary>
        public override string OpGetLocation(string location, OperationExtension opExt)
        {
            return location;
        }


        /// <summary>
        /// Only the first Body element under the Envelope is examined. A missing response, a root
        /// outside the SOAP 1.1 envelope namespace, or no Body gives RESP_ERROR. Any Fault child in
        /// that Body gives RESP_FAULT, and otherwise the result is RESP_OUTPUT, which includes an
        /// empty Body.
        /// </summary>
        public override int GetResponsePhase(Context ctx)
        {
            DocumentInstance doc = ctx.Get("response");
            if (doc == null)
            {
                return RESP_ERROR;
            }
            XmlElement root = doc.GetDOM().DocumentElement;
            if (!BrileRix.Xmlaccess.Xml.Namespace.IsNodeNamed(root, "http://schemas.xmlsoap.org/soap/envelope/", "Envelope"))
            {
                return RESP_ERROR;
            }
            XmlElement body = null;
            // Non-element children such as whitespace text are skipped before the name test.
            for (XmlNode child = root.FirstChild;
                child != null; child = child.NextSibling)
                if (BrileRix.DOM.NodeSupport.GetNodeType(child)
                    == (int)XmlNodeType.Element
                    && BrileRix.Xmlaccess.Xml.Namespace.IsNodeNamed(child, "http://schemas.xmlsoap.org/soap/envelope/", "Body"))
                {
                    body = (XmlElement)child;
                    break;
                }
			
            if (body == null)
                return RESP_ERROR;
            for (XmlNode child = body.FirstChild;
                child != null; child = child.NextSibling)
                if (BrileRix.Xmlaccess.Xml.Namespace.IsNodeNamed(child, "http://schemas.xmlsoap.org/soap/envelope/", "Fault"))
                {
                    return RESP_FAULT;
                }
            return RESP_OUTPUT;
        }

        /// <summary>
        /// A binding matches only when its extension is a SOAPBinding whose transport string equals
        /// a registered URI exactly, case included. A null transport never matches.
        /// </summary>
        public override bool Matches(Binding binding)
        {
            BindingExtension ext = binding.GetExtension();
            if (ext is SOAPBinding)
            {
                SOAPBinding sbinding = (SOAPBinding)ext;
                String trans = sbinding.GetTransport();
                for (int i = 0; i < Transports.Size(); i++)
                {
                    String uri = (String) Transports.Get(i);
                    if (uri.Equals(trans))
                    {
                        return true;
                    }
                }
            }
            return false;
        }



        /// <summary>
        /// Every binding is accepted here without looking at the configuration or the element.
        /// </summary>
        public override bool CheckBinding(Digester conf, string wsName,
            XmlElement elm, Binding binding)
        {
            return true;
        }
	}
}
