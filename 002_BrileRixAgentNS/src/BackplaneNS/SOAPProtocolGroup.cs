/*
 * Routes SOAP 1.1 requests to configured operations, and writes SOAP faults when no operation
 * matches. AddOperation registers each operation with the base group and also indexes it by its
 * quoted SOAPAction in a map that is created lazily. GetOperationFor walks Envelope, then Body,
 * then the first element in the body. It tries the base lookup on that wrapper element first, and
 * only then the SOAPAction map. AddFaultTo walks the same path to choose which fault to write. The
 * map is filled only by AddOperation, so the SOAPAction fallback finds only operations added
 * before the request.
 */
using System;
using BrileRix.Logging;
using System.Xml;
using BrileRix.Wsutility.Wsdl;
using BrileRix.Wsutility.Messaging.Messages;
using BrileRix.Xmlaccess.Xml;
using BrileRix.DOM;

using HashMap = BrileRix.Framework.Util.JHashMap;
using MessageConversionException = BrileRix.Wsutility.Messaging.MessageConversionException;
using SoapUtil = BrileRix.Xmlaccess.Soap.SOAP;
using XmlUtil = BrileRix.Xmlaccess.Xml.DOM;
using DocumentInstance = BrileRix.Xmlaccess.DocumentInstance;

using ErrorMsg = BrileRix.Util.Text.TextManager;
using Support = BrileRix.Framework.Support;

namespace BrileRix.AgentNS.BackplaneNS
{
    public class SOAPProtocolGroup : WSDLProtocolGroup
    {
        private static readonly string CLASS_NAME = "com.brilerix.agent.backplane" + ".SOAPProtocolGroup";
        private static readonly Logger Logger = Logger.GetLogger(CLASS_NAME);
        private static readonly ErrorMsg TxtMgr = Package.Errors;

        /// <summary>
        /// Keys are SOAPAction values wrapped in double quotes. Each value is an OpTreeNode holding
        /// every operation that shares that action. The map stays null until an operation with a
        /// non-empty action is added.
        /// </summary>
        private HashMap SoapActions;

        internal SOAPProtocolGroup(Protocol protocol, String runtimeURL) : base(protocol, runtimeURL) { }

        protected internal override GroupLevel GetLevel()
        {
            return GroupLevel.SOAP_LEVEL;
        }

        public override Operation AddOperation(AgentConfig conf, Protocol protocol, UserWebService ws, OperationExtension opExt, Operation op) {
            Operation retOp = base.AddOperation(conf, protocol, ws, opExt, op);

            // The cast assumes the extension is a SOAPOperation; any other extension type makes
            // the cast throw.
            SOAPOperation soapOpExt = (SOAPOperation) opExt;
            string soapAction = soapOpExt.GetSOAPAction();
            if (soapAction != null && soapAction.Length>0) {
                // Wraps the action in quotes, so urn:getQuote is stored under "urn:getQuote"
                // including the quote characters. At lookup time the request's SOAPAction is used
                // as the key unchanged, so it matches only if it also carries the quotes.
                soapAction = "\"" + Support.ToString(soapAction) + "\"";
                if (SoapActions == null) {
                    SoapActions = new HashMap();
                }
                // A second operation with the same action is added to the existing node, not put
                // in place of the first.
                OperationTable.OpTreeNode node = (OperationTable.OpTreeNode) SoapActions.Get(soapAction);
                if (node == null) {
                    node = new OperationTable.OpTreeNode(protocol, op, soapOpExt);
                    SoapActions.Put(soapAction, node);
                } else {
                    node.AddOperation(protocol, op, soapOpExt);
                }
            }

            // Returns the base group's result, not the op argument.
            return retOp;
        }

        public override Operation GetOperationFor(AgentConfigStandard curConfig, AgentMessageProcessor processor, RequestMessage req, bool log)
        {
            DocumentInstance doc = GetDocument(req);
            // Without a parseable document there is nothing to match, so the request is not
            // claimed by this group.
            if (doc == null) {
                return null;
            }

            XmlElement root = doc.GetDOM().DocumentElement;
            // Only the SOAP 1.1 envelope namespace matches here; a SOAP 1.2 envelope returns null
            // and is reported later by AddFaultTo.
            if (!XmlUtil.IsNodeNamed(root, "http://schemas.xmlsoap.org/soap/envelope/", "Envelope")) {
                return null;
            }

            XmlElement soapBody = null;

            // Finds the first element child named soap:Body. Text, comments and a soap:Header
            // before it are skipped.
            XmlNode tmpChild = root.FirstChild;
            while (tmpChild != null) {
                if (NodeSupport.GetNodeType(tmpChild) == NodeSupport.ELEMENT_NODE && XmlUtil.IsNodeNamed(tmpChild, "http://schemas.xmlsoap.org/soap/envelope/", "Body")) {
                    soapBody = (XmlElement) tmpChild;
                    break;
                }
                tmpChild = tmpChild.NextSibling;
            }
            if (soapBody == null) {
                return null;
            }

            XmlElement opWrapper = null;

            // The first element inside Body is taken as the operation wrapper; any later sibling
            // elements are not used for matching.
            tmpChild = soapBody.FirstChild;
            while (tmpChild != null) {
                if (NodeSupport.GetNodeType(tmpChild) == NodeSupport.ELEMENT_NODE) {
                    opWrapper = (XmlElement) tmpChild;
                    break;
                }
                tmpChild = tmpChild.NextSibling;
            }
            if (opWrapper == null) {
                return null;
            }

            Operation op = null;

            string soapAction = req.GetSoapAction();

            // match on wrapper only
            if (log) {
                Logger.Log(Level.FINEST, "Looking for operation: node=\"{0}\", soapAction=\"{1}\".", opWrapper.Name, soapAction);
            }
            // First pass: the base lookup on the wrapper element, with the SOAPAction passed
            // along.
            op = GetOperationFor(curConfig, opWrapper, soapAction, req, log);
            if (op != null) {
                return op;
            }

            // match using soap action
            if (SoapActions != null) {
                // The fallback runs only when some registered operation declared an action and the
                // request sends a non-empty one.
                if (soapAction != null && soapAction.Length > 0) {

                    OperationTable.OpTreeNode node = (OperationTable.OpTreeNode) SoapActions.Get(soapAction);
                    if (node != null && (op = node.GetOperationFor(opWrapper, soapAction, true, log)) != null) {
                        if (log) {
                            Logger.Log(Level.FINER, "Found operation \"{0}\" for node \"{1}\" using soapAction", op.GetFullACFName(), opWrapper.Name);
                        }
                        return op;
                    }
                }
            }

            // log
            if (log) {
                // Reached when neither the wrapper match nor the SOAPAction match found an
                // operation.
                Logger.Log(Level.FINER, "Did not find operation for node \"{0}\" in webService(s) \"{1}\"", opWrapper.Name, GetWebServiceNames());
            }

            return null;
        }

        /// <summary>
        /// Returns true when a fault was written into soapBody. Returns false when this group
        /// leaves the message to others, which happens only for a missing document or a non-SOAP
        /// root while onlyGroup is false.
        /// </summary>
        public override bool AddFaultTo(AgentConfigStandard config, XmlElement soapBody, RequestMessage req, bool onlyGroup)
        {
            // find non-soap stuff
            DocumentInstance doc = null;
            try
            {
                doc = req.GetMessageContent().GetDocumentContent();
            }
            catch (MessageConversionException)
            {
                // A content conversion failure is treated the same as having no document.
                doc = null;
            }

            if (doc == null) {
                if (onlyGroup)
                {
                    SoapUtil.CreateFault(soapBody, "Server.UnknownOperation", "No <soap:Envelope> found in message.", null, null);
                    return true;
                }
                return false;
            }

            XmlElement root = doc.GetDOM().DocumentElement;
            if (!XmlUtil.IsNodeNamed(root, "http://schemas.xmlsoap.org/soap/envelope/", "Envelope"))
            {
                // A SOAP 1.2 envelope always gets VersionMismatch, whatever onlyGroup says.
                if (XmlUtil.IsNodeNamed(root, "http://www.w3.org/2003/05/soap-envelope", "Envelope"))
                {
                    SoapUtil.CreateFault(soapBody, "VersionMismatch",
                        TxtMgr.GetFormatted("soap12-envelope", "http://www.w3.org/2003/05/soap-envelope", "http://schemas.xmlsoap.org/soap/envelope/"), null, null);
                    return true;
                }

                if (onlyGroup)
                {
                    string nNS = NodeSupport.GetNamespaceURI(root);
                    string nName = root.LocalName;
                    // Without a local name, the qualified name is used and the namespace is
                    // reported as empty.
                    if (nName == null)
                    {
                        nName = root.Name;
                        nNS = "(EMPTY NAMESPACE)";
                    }

                    // An element named Envelope in a foreign namespace is a version problem; any
                    // other root element means the message is not SOAP at all.
                    if (nName.Equals("Envelope"))
                    {
                        SoapUtil.CreateFault(soapBody, "VersionMismatch",
                            TxtMgr.GetFormatted("envelope-bad-ns", nNS, "http://schemas.xmlsoap.org/soap/envelope/"), null, null);
                    }
                    else
                    {
                        SoapUtil.CreateFault(soapBody, "Server.UnknownOperation", "No <soap:Envelope> found in message.", null, null);
                    }
                    
                    return true;
                }

                return false;
            }

            XmlElement bodyElement = null;

            XmlNode tmpChild = root.FirstChild;
            while (tmpChild != null) {
                if (NodeSupport.GetNodeType(tmpChild) == NodeSupport.ELEMENT_NODE && XmlUtil.IsNodeNamed(tmpChild, "http://schemas.xmlsoap.org/soap/envelope/", "Body"))
                {
                    bodyElement = (XmlElement) tmpChild;
                    break;
                }
                tmpChild = tmpChild.NextSibling;
            }
            // From here on the envelope is known to be SOAP 1.1, so a fault is always written,
            // even when onlyGroup is false.
            if (bodyElement == null) {
                SoapUtil.CreateFault(soapBody, "Server.UnknownOperation", "No <soap:Body> found in message.", null, null);
                return true;
            }

            string soapAction = req.GetSoapAction();
            // The return inside the loop means only the first element child of Body decides the
            // fault.
            for (XmlNode tmpNode = bodyElement.FirstChild; tmpNode != null; tmpNode = tmpNode.NextSibling)
            {
                if (NodeSupport.GetNodeType(tmpNode) == NodeSupport.ELEMENT_NODE)
                {
                    return AddFaultTo(config, soapBody, (XmlElement)tmpNode, soapAction);
                }
            }

            // Reached when Body holds no element child at all, for example only whitespace.
            SoapUtil.CreateFault(soapBody, "Server.UnknownOperation", "Given empty soap message.", null, null);
            return true;
        }
    }
}
