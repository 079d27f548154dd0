/*
 * Base for actions that each handle one kind of request message. It keeps the request's namespace
 * and local name, by default derives a matching response element, and registers itself with a
 * messaging system under that local name. When notified, it takes the first element of the
 * context's message body in its namespace, checks that this element is the expected request, and
 * hands it to a handler that its factory creates for that context. Subclasses contribute rules
 * through the shared RuleSet.
 */
using System;
using System.Xml;
using BrileRix.Framework.Util;
using BrileRix.Xmlaccess.Digester;
using static BrileRix.Xmlaccess.Xml.XMLCreator;

namespace BrileRix.AgentNS.ActionNS {
    public abstract class MessageHandlerAction : Action {
        private const string PKG_NAME = "com.brilerix.agent";
        private static readonly string CLS_NAME = PKG_NAME + ".MessageHandlerAction";
        private string NamespaceURI;
        private string RequestName;
        private XMLElm Request;
        private XMLElm Response;
        private MessageHandlerFactory Factory;
        protected internal RuleSet Rules = new RuleSet();
        protected internal MessageHandlerAction(string name, string namespaceURI, XMLElm request)
             : 
            this(name, namespaceURI, request, ResponseElement(request), (MessageHandlerFactory) null) {
        }
    
        protected internal MessageHandlerAction(string name, string namespaceURI,
                           XMLElm request, MessageHandlerFactory factory)
             : 
            this(name, namespaceURI, request, ResponseElement(request), factory) {
        }

        protected internal MessageHandlerAction(string name, string namespaceURI,
                           XMLElm request, XMLElm response,
                           MessageHandlerFactory factory) : base(name) 
        {
            this.NamespaceURI = namespaceURI;
            // Only the local part is kept, because Notify and RegisterWith match messages by this
            // local name together with the separate NamespaceURI.
            this.RequestName = BrileRix.Xmlaccess.Xml.Namespace.GetLocalPart(request.GetName());
            this.Request  = request;
            this.Response = response;
            this.Factory = factory;
        }

        /// <summary>
        /// Appends "Response" to the request's name, so a request named getStatus yields
        /// getStatusResponse, and adds each of the request's attributes to the new element.
        /// </summary>
        protected internal static XMLElm ResponseElement(XMLElm request) {
            XMLElm response = new XMLElm((request.GetName()).ToString() + "Response");
        
            // append the same attributes.  These are generally authentication
            // attributes and the like
            IJIterator attrIt = request.GetAttrIterator();
            while (attrIt.HasNext()) {
                response.AddAttr( (XMLAttr) attrIt.Next());
            }
            return response;
        }


        public override string GetSynopsis() {
          return GetType().FullName;
        }

        public override Result Notify(Context ctx) {

           XmlNode body = ctx.GetMessageBody();

            if (body == null) {
                throw new System.InvalidOperationException("message body wasn't in the context for " + GetName());
            }

            // Only the first child element in this namespace is examined; if it is some other
            // request, Notify throws instead of returning a fault result.
            XmlNode msgNode = BrileRix.Xmlaccess.Xml.DOM.GetFirstChildElement(body, NamespaceURI);
            if (msgNode == null ||
                !BrileRix.Xmlaccess.Xml.DOM.IsNodeNamed(msgNode, NamespaceURI,
                                                          RequestName)) {
                throw new System.InvalidOperationException("received a message for which " +
                                            GetName() + " wasn't a handler");
            }

            // Factory is null after the constructor without a factory unless SetFactory is called,
            // so it must be set before the first Notify.
            MessageHandler mh = Factory.NewInstance(ctx, this);

            return (mh.Notify(msgNode));
        }

        public virtual XMLElm GetRequest() {
            return Request;
        }

        public virtual XMLElm GetResponse() {
            return Response;
        }

        public virtual RuleKeeper GetRules() {
            return Rules;
        }

        protected internal virtual void SetFactory(MessageHandlerFactory factory) {
            this.Factory = factory;
        }

        /**
         * Registers a MessageHandlerAction with a MessagingSystem.
         *
         * @param ms the appropriate {@link MessagingSystem}
         */
        public virtual void RegisterWith(MessagingSystem ms) {
          ms.RegisterMessageHandler(RequestName, this);
        }
    }
}
