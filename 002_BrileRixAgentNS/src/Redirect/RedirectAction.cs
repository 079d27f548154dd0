/*
 * Forwards the agent's request document to a web service as a SOAP message over HTTP, with
 * optional XSLT applied to the outgoing and incoming documents. Configure reads the redirect
 * element: destination, stylesheets, attachments, and a log element that is kept for later.
 * Compile has to run after Configure, because it turns the saved log element into a LogAction.
 * Notify then builds and sends the message and stores the response, or a fault built from a failed
 * call, as "response" in the context. After that it checks the response for a fault and dispatches
 * the log action.
 */
using System;
using System.Runtime.CompilerServices;
using System.Text;
using System.IO;
using System.Xml;
using System.Xml.Xsl;
using BrileRix.AgentNS.Log;
using BrileRix.AgentNS.Transform;
using BrileRix.Framework;
using BrileRix.Framework.Lang;
using BrileRix.Instruments;
using BrileRix.Logging;
using BrileRix.Util;
using BrileRix.Util.Text;
using BrileRix.Xmlaccess;
using BrileRix.Xmlaccess.Digester;
using BrileRix.Xmlaccess.Utils;
using BrileRix.Xmlaccess.Xml;
using BrileRix.Wsutility.Wsclient;
using BrileRix.Wsutility.WsClientFacade;
using System.Web;
using BrileRix.Wsutility.Wsdl;


namespace BrileRix.AgentNS.Redirect {
    using DOM = BrileRix.Xmlaccess.Xml.DOM;
    //HTTP SOAP redirect wih optional input and output transformations.

    public class RedirectAction : SendingActionBase {
        //logging
        private static readonly string CLASS_NAME = "com.brilerix.agent.redirect" + ".RedirectAction";
        private static Logger Logger = Logger.GetLogger(CLASS_NAME);
        private static TextManager Errors = Package.Errors;

        //Template to be used for input transformation. Maps from agent's general
        //request and response documents to the client's.
        private XSLTTemplates InTransform;

        //Template to be used for output transformation. Maps from client's requests
        //and responses to agent's general documents.
        private XSLTTemplates OutTransform;

        //xml node for log action.  used for deferred or delayed log action compilation
        private XmlNode LogActionNode;

        //log action to be dispatched after sending message to web service
        private LogAction LogAction;

        //attachments
        protected internal AttachmentControl AttachmentControl;

        //Create configured redirect.
        public RedirectAction (AgentConfig newConf, XmlNode root): base(newConf, root) {
            // The double negation returns early when IsAnyReference() is true, so a referencing
            // redirect never runs Configure and keeps null transforms and attachment control;
            // GetSynopsis then resolves to the referenced action instead.
            if (!(! (IsAnyReference ()))) return;
            Configure (newConf, root);
        }

        //subclass constructor. Subclass must configure.
        protected internal RedirectAction (AgentConfig newConf, String name, bool alwaysRun): base (newConf, name, alwaysRun) {}

        public override String GetSynopsis () {
            // A reference reports the synopsis of the action it resolves to, not of this
            // instance's unset target.
            if (IsAnyReference ()) return Resolve().GetSynopsis();
            return "redirect to " + Support.ToString (M_target.GetSynopsis ());
        }

        public override Action.Result Notify (Context ctx) {
            bool ok;

            //Get web service client. ok is true if client has been correctly configured
            //and can send message to endpoint.
            BrileRix.Wsutility.WsClientFacade.WebServiceClient client = GetWebServiceClientOrFault(ctx, this);
            BrileRix.Wsutility.WsClientFacade.HTTPSession session = GetSessionOrFault(ctx, this);
            // Both the client and the session are needed, and Notify stops with PROCESSING_FAULT
            // before building any message if either is null.
            ok = (client != null && session != null);
            if (!ok)
                return Action.Result.PROCESSING_FAULT;

            //Send message to web service.
            DocumentInstance request = ctx.Get("request");
            bool loggable = Logger.IsLoggable(Level.FINEST);
            DocumentInstance response = null;

            //create web service message from request DOM
            BrileRix.Wsutility.Wsclient.WSMessage requestMessage;
            try {
                // A SOAPBrokerException here becomes a processing fault coded
                // "Server.UnexpectedException", and nothing is sent.
                requestMessage = client.CreateMessage(session);
            }
            catch (BrileRix.Wsutility.WsClientFacade.SOAPBrokerException e) {
                return ctx.SetProcessingFault(this, "Server.UnexpectedException", e,  "Error creating request message for a redirect.");
            }
            // With no input stylesheet the request document is set as the message content
            // directly; if "request" is missing, the content is left as CreateMessage produced it.
            ok = (InTransform != null);
            if (!ok) {
                //no input transform - simply share the DOM
                ok = request  != null;
                if (ok) requestMessage.SetContentDocument(request);
            } else {
                //do input transform
                if (loggable) Logger.Log(Level.FINE, "Message before input transform:\n{0}\n", requestMessage.GetContentString ());
                byte[] bytes = null;

                try {
                    XSLTTransformer xformer = InTransform.NewTransformer ();
                    // The stylesheet runs over the request DOM, and its byte output replaces the
                    // message content as UTF-8. Only XsltException is turned into a processing
                    // fault; other exceptions leave Notify.
                    bytes = ctx.TransformToBytes(xformer, request.GetDOM());
                    requestMessage.SetContentBytes (bytes, "UTF-8");
                }
                catch (XsltException e) {
                    return ctx.SetProcessingFault(this, "Server.UnexpectedException", e, "Error executing input transformation for a redirect.");
                }
            }

            //call service
            bool failed = false;
            try
            {
                if (loggable) Logger.Log(Level.FINE, "Message before redirect to {0}:\n{1}\n", client.GetURI() ,requestMessage.GetContentString ());
                // Request attachments are gathered from the context and put on the message just
                // before the call.
                requestMessage.SetAttachments(this.AttachmentControl.GetRequestAttachments(ctx));
                BrileRix.Wsutility.Wsclient.WSMessage responseMessage = client.Call (session, requestMessage);
                // A null reply is thrown so that the catch below handles it like any other call
                // failure.
                if (responseMessage == null)
                    throw new ActionInputException("Missing response from web service at " + Support.ToString(client.GetURI()));
                response = responseMessage.GetContentDocumentOrFault();
                this.AttachmentControl.SetResponseAttachments(ctx, responseMessage.GetAttachments());
                if (loggable) Logger.Log(Level.FINE, "Response after call to web service:\r\n{0}\r\n", responseMessage.GetContentString());
            }
            catch (Exception e){
                // Any exception in the call block, including failures from reading the response
                // content or storing attachments, is replaced by a fault document coded
                // "Server.MessagingFailure" that names the URI. The flag makes sure this fault
                // skips the output transform.
                failed = true;
                response = ctx.BuildFault(
                    "Server.MessagingFailure",
                    e,
                    "Redirect to web service at {0} failed: {1}",
                    client.GetURI(), e);
            }

            //do output transformation, which is skipped when the call failed so that the fault
            //built above reaches the fault check as it is
            if (OutTransform != null && !failed) {
                byte[] bytes = null;
                try {
                    XSLTTransformer xformer = OutTransform.NewTransformer ();
                    // The output stylesheet runs over the service's response DOM, and the result
                    // is kept as bytes for the re-parse below.
                    bytes = ctx.TransformToBytes(xformer, response.GetDOM());
                    Logger.Log (Level.FINE, "Response after output transformation:\r\n{0}\r\n", StringSupport.CreateString(bytes));
                }
                catch (XsltException e) {
                    return ctx.SetProcessingFault(this, "Server.UnexpectedException", e, "Error executing output transformation for a redirect.");
                }

                //parse transformed result and do a few sanity checks
                try {
                    // The transformed bytes are parsed into a new document that replaces the
                    // service's response. A parse failure is reported as "Client.InvalidDocument".
                    response = DocumentInstanceFactory.Create(bytes, false);
                }
                catch (Exception e) {
                    return ctx.SetProcessingFault(this, "Client.InvalidDocument", e,
                        "Output transformation generated an invalid XML document: {0}", ObjectUtil.ExcToString (e));
                }
            }

            // The response is stored before the fault check, so a fault document, including one
            // built from a failed call, is still available in the context.
            ctx.Add("response", response);

            // If CheckForFault returns false, Notify returns PROCESSING_FAULT and the log action
            // is not dispatched.
            ok = CheckForFault (ctx, response);
            if (!ok)
                return Action.Result.PROCESSING_FAULT;

            //Dispatch log action if there is one
            if (LogAction != null)
                LogAction.Dispatch (ctx);

            // A successful redirect ends the current phase.
            return Action.Result.STOP_PHASE;
        }

        public override void Compile (AgentConfig conf) {
            // The base compile runs first; the log element is then resolved into an action through
            // ReadAction.
            base.Compile (conf);
            if (LogActionNode != null) {
                Action a = ReadAction (conf, LogActionNode);
                if (a != null) {
                    // A referenced action of any other type stops compilation with
                    // InvalidOperationException. A null result leaves LogAction null, so nothing
                    // is logged.
                    if (! (a is LogAction))
                        throw new System.InvalidOperationException ("action " + Support.ToString (a.GetName()) + " is not a log action");
                    LogAction = (LogAction) a;
                }
                // The node is cleared after use, so a later Compile call does not read it again.
                LogActionNode = null;
            }
        }

        //configure action from root node
        protected internal virtual void Configure (AgentConfig conf, XmlNode root)
        {
            // current parse position
            XmlElement node = (XmlElement)root;

            // return if not the correct node type.
            bool check = DOM.IsNodeNamed((XmlNode)node, "http://namespace.brilerix.com/amf", "redirect");
            // A wrong root element is reported as a configuration error, and Configure returns
            // with the transforms, log node and attachment control all left unset.
            if (!check)
            {
                conf.ReportError(AgentConfig_Constants.ERROR, root, null, Errors.GetString("invalid-config-tag-2"), node.Name, "ap:redirect");
                return;
            }

            XmlNode targetNode = DOM.GetChild(node, "http://namespace.brilerix.com/amf", "target");
            XmlNode uriNode = DOM.GetChild(node, "http://namespace.brilerix.com/amf", "uri");
            XmlNode soapActionNode = DOM.GetChild(node, "http://namespace.brilerix.com/amf", "soapAction");
            // All three optional children go to the destination setup together, and any of them
            // may be null.
            ConfigureDestination(conf, root, targetNode, uriNode, soapActionNode);

            // get transformation information
            XmlNode inputNode = DOM.GetChild(node, "http://namespace.brilerix.com/amf", "inputTransformation");
            // The element name "inputTransformation" takes precedence; "inputTransform" is read
            // only when it is absent. Output uses the same rule below.
            check = (inputNode == null);
            if (check)
            {
                inputNode = DOM.GetChild(node, "http://namespace.brilerix.com/amf", "inputTransform");
            }

            XmlNode outputNode = DOM.GetChild(node, "http://namespace.brilerix.com/amf", "outputTransformation");
            check = (outputNode == null);
            if (check)
            {
                outputNode = DOM.GetChild(node, "http://namespace.brilerix.com/amf", "outputTransform");
            }

            XmlNode childnode = DOM.GetChild(node, "http://namespace.brilerix.com/amf", "attachments");
            XmlNode logNode = DOM.GetChild(node, "http://namespace.brilerix.com/amf", "log");

            //parse transformations
            InTransform = NewTemplates (conf, inputNode);
            // Each template is null when its element is absent or its stylesheet fails, and Notify
            // then skips that direction's transform.
            OutTransform = NewTemplates (conf, outputNode);

            //save log action for compile
            LogActionNode = logNode;

            //create attachment control from its element
            this.AttachmentControl = new AttachmentControl(conf, childnode);

            // The check avoids building the destination and authentication descriptions when FINE
            // logging is off.
            if (Logger.IsLoggable(Level.FINE))
                Logger.Log(Level.FINE, "New redirect created: destination({0}), authnDef({1}), input({2}), output({3})",
                    WebServiceTarget.DescribeDestination(M_target), WebServiceTarget.DescribeAuthnDef (M_target),
                    InTransform == null ? "no" : "yes", OutTransform == null ? "no" : "yes");
        }

        /**
         * Construct XSLT template from given node.
         */
        private XSLTTemplates NewTemplates (AgentConfig conf, XmlNode node) {
            // An absent transform element means no transformation, and it is not an error.
            if (node == null) return null;
            XmlNode xslNode = conf.GetRequiredChild (node, "http://namespace.brilerix.com/amf", "xslt", "stylesheet type");
            // A null from GetRequiredChild, meaning the element has no xslt child, also yields no
            // template.
            if (xslNode == null) return null;
            try {
                return TransformFacility.ParseXSLTTransformation(xslNode);
            }
            catch (XsltException e) {
                // A stylesheet parse error is recorded as a configuration error with its message,
                // and null is returned so that configuration can continue.
                conf.ReportError (AgentConfig_Constants.ERROR, xslNode, null, Errors.GetString("invalid-xslt-1"), e.Message);
            }
            return null;
        }

        /// <summary>
        /// Every redirect answers true here and in DoMayPivot, whatever its configuration.
        /// </summary>
        protected internal override bool DoWillPivot () {
            return true;
        }

        protected internal override bool DoMayPivot () {
            return true;
        }
    }
}
