/*
 * Parses subscriber-action request arguments and answers a list-subscriptions request with a SOAP
 * message. The abstract Handler has the shared helpers. They read a subscriber block and a domain
 * list through the Digester, report problems there and return null on failure, and look up each
 * domain's publisher in the parent action's subscription module. ListSubscriptionsHandler.Notify
 * reads the argument elements in a fixed order: subscriber, then domain list, then nothing more.
 * For each domain it writes the name and the sources that subscriber is subscribed to. Any parse
 * error, unknown domain or extra element produces a fault instead of a response.
 */
namespace BrileRix.AgentNS.Subscribe.Handlers
{
    using Action = BrileRix.AgentNS.Action;

    using BrileRix.Framework.Util;
    using BrileRix.Xmlaccess.Digester;
    using BrileRix.Xmlaccess.Soap;
    using BrileRix.Xmlaccess.Utils;
    using BrileRix.Xmlaccess.Xml;

    using System.Xml;

    /// <summary>
    /// Handlers for subscriber actions.
    /// </summary>
    internal abstract class Handler
        : BrileRix.AgentNS.ActionNS.MessageHandlerBase
    {
        #region Private constants

        /// <summary>
        /// Element names and human-readable descriptions passed to Digester.IsRequiredNode when
        /// checking for required argument elements.
        /// </summary>
        private const string SUBS = "subscriber",
            SUBS_DESC = "subscriber endpoint",

            DOM_LIST = "domainList",
            DOM_LIST_DESC = "subscription domain list";

        #endregion

        #region Private fields

        /// <summary>
        /// Empty domain list.
        /// </summary>
        private static readonly Domain[] ArrayType = { };

        #endregion


        #region Protected internal instance constructors

        /// <summary>
        /// Initializes the action handler.
        /// </summary>
        /// <param name="ctx">Current context.</param>
        /// <param name="parent">Subscription action handled by this object.</param>
        protected internal Handler(Context ctx, 
            BrileRix.AgentNS.ActionNS.MessageHandlerAction parent
            ) : base(ctx, parent)
        {
        }

        #endregion
        #region Protected internal instance methods

        /// <summary>
        /// The cast assumes the parent action is a SubscriptionAction; any other
        /// MessageHandlerAction parent throws InvalidCastException here.
        /// </summary>
        protected internal virtual SubscriptionModule GetModule()
        {
            return ((SubscriptionAction)(this.Parent)).GetModule();
        }

        /// <summary>
        /// Returns null in three cases: the subscriber element is absent, it has no endpoint child,
        /// or the endpoint has a null name. The last two report an error through the Digester.
        /// </summary>
        protected internal virtual Subscriber GetSubscriberArg(XmlNode argList,
            XmlNode arg)
        {
            Subscriber retval = null;
            if (Digester.IsRequiredNode(argList, arg, SUBS, SUBS_DESC))
            {
                // The endpoint is the first child element of the subscriber block, and whatever it
                // digests to is cast to Subscriber.
                retval = (Subscriber)Digester.Digest(
                    DOM.GetFirstChildElement(arg, (string)null));

                if (retval == null)
                {
                    Digester.ReportError(ErrorList.ERROR, arg, null,
                        "Missing subscriber endpoint in subscriber block");
                }
                else
                // name check
                if (retval.GetName() == null)
                {
                    Digester.ReportError(ErrorList.ERROR, arg, null,
                        "Invalid subscriber");
                    // Cleared so callers treat a nameless subscriber the same as a missing one.
                    retval = null;
                }
            }

            return retval;
        }

        protected internal virtual Publisher GetPublisherFor(Domain d)
        {
            // A null publisher means the module knows no domain with this URI. The error is
            // reported against the domain's own source node.
            Publisher retval = this.GetModule().GetPublisher(d.DomainURI);
            if (null == retval)
            {
                Digester.ReportError(ErrorList.ERROR, d.SourceNode, null,
                    "The publishing domain ''{0}'' doesn''t exist", d.DomainURI);
            }
            return retval;
        }

        /// <summary>
        /// Treats the domain list as required.
        /// </summary>
        protected internal virtual Domain[] GetDomainListArg(XmlNode argList,
            XmlNode arg)
        {
            return this.GetDomainListArg(argList, arg, true);
        }

        /// <summary>
        /// Gets a subscription list element.
        /// </summary>
        /// <param name="argList">Argument element list.</param>
        /// <param name="arg">Subscription list element.</param>
        /// <param name="required">Indicates if the element is required.</param>
        /// <returns>An array with parsed data.</returns>
        protected internal virtual Domain[] GetDomainListArg(XmlNode argList,
            XmlNode arg, bool required)
        {
            // When required is false the presence check is skipped and arg is digested as given.
            if (required && false == Digester.IsRequiredNode(argList, arg, DOM_LIST, DOM_LIST_DESC))
                return null;
            
            // Digests every child of arg in the amf namespace. The cast below assumes each
            // digested child is a Domain.
            IJList digested = Digester.DigestChildrenOf(arg, 
                "http://namespace.brilerix.com/amf");

            return (Domain[])digested.ToArray(ArrayType);
        }

        #endregion
    }

    /// <summary>
    /// List subscriptions request handler. Processes list subscriptions action requests.
    /// </summary>
    internal class ListSubscriptionsHandler
        : Handler
    {
        #region Private constants

        /// <summary>
        /// Same values as the base class constants, which are private there and so redeclared here.
        /// </summary>
        private const string DOM_LIST        = "domainList",
            DOM_LIST_DESC   = "subscription domain list";

        #endregion

        #region Private fields

        /// <summary>
        /// Set by Notify from the request and read later in the same call when building the
        /// response.
        /// </summary>
        private Subscriber Subscriber;
        private Domain[] Domains;

        #endregion

        #region Internal instance constructors

        /// <summary>
        /// Initializes the action handler.
        /// </summary>
        /// <param name="ctx">Current context.</param>
        /// <param name="parent">Subscription action handled by this object.</param>
        internal ListSubscriptionsHandler(Context ctx,
            BrileRix.AgentNS.ActionNS.MessageHandlerAction parent)
            : base(ctx, parent)
        {
        }

        #endregion

        #region Public instance methods

        public override Action.Result Notify(XmlNode argList)
        {
            // Arguments are positional: the first amf element is the subscriber and the next one
            // is the domain list.
            XmlNode arg = DOM.GetFirstChildElement(argList, "http://namespace.brilerix.com/amf");
            this.Subscriber = this.GetSubscriberArg(argList, arg);

            arg = DOM.GetNextElement(arg, "http://namespace.brilerix.com/amf");
            this.Domains = this.GetDomainListArg(argList, arg);
            
            // Both arguments are parsed before this check, so errors in each are reported in one
            // pass.
            if (this.Subscriber == null || this.Domains == null)
                return this.Fault();

            // Any amf element after the domain list makes the request invalid.
            arg = DOM.GetNextElement(arg, "http://namespace.brilerix.com/amf");
            if (Digester.IsTrailingGarbage(argList, arg, null, "subscribe message"))
                return this.Fault();

            // Catches errors the Digester recorded even when both arguments came back non-null.
            if (Digester.HasErrors()) return this.Fault();

            SOAPCreator msg = new SOAPCreator();
            msg.SoapHeader();
            msg.BeginElement("ap" + ':' + "listSubscriptionsResponse");
            msg.AddAttr(new XMLCreator.XMLNamespace("ap", "http://namespace.brilerix.com/amf"));
            XMLUtil.AddSenderInformation(
                this.Ctx.GetConfig(), msg, null
                );

            /*  <ap:listSubscriptionsResponse ...> 
                    <ap:domainList>
                        <ap:domain>
                            <ap:name>a</ap:name> 
                            <ap:sourceList/>
                        </ap:domain>
                        <ap:domain>
                            <ap:name>b</ap:name> 
                            <ap:sourceList/>
                        </ap:domain>
                    </ap:domainList>
                    ...
             */

            msg.BeginElement("ap" + ':' + DOM_LIST);

            // If any domain has no publisher, the whole request faults and the partly built
            // message is dropped. No response lists only some domains.
            for (int i = 0, j = this.Domains.Length; i < j; ++i)
            {
                Domain d = this.Domains[i];
                Publisher p = this.GetPublisherFor( d );
                if (p == null)
                    return this.Fault();
            
                msg.BeginElement("ap" + ':' + "domain");
                msg.BeginElement("ap" + ':' + "name");
                msg.WriteText(d.DomainURI);
                msg.EndElement();

                msg.BeginElement("ap" + ':' + "sourceList");
                // The publisher's subscribed sources for this subscriber go through a JTreeSet
                // before being written. Each is written as an ap:source element holding its QName.
                IJIterator k=new JTreeSet(p.GetSubscribedSources(this.Subscriber)).Iterator();
                while (k.HasNext())
                    msg.WriteQNameElement("ap" + ':' + "source", null, (QName)k.Next());
                msg.EndElement();

                msg.EndElement();
            }
	
            // The trailer completes the SOAP envelope before the text is handed to SendResponse.
            msg.SoapTrailer();
            return this.SendResponse(msg.ToString());
        }

        #endregion
    }
}
