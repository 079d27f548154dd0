/*
 * Adds subscriptions for a subscriber to the sources named per domain in a SOAP request, and
 * reports for each source whether anything changed. Notify parses the subscriber and domain list
 * by position. Trailing elements or earlier Digester errors lead to Fault(); otherwise it builds
 * and sends a response whose structure mirrors the request. Existing subscriptions are left in
 * place; unlike the replace operation, nothing is removed first.
 */
using System.Xml;
using BrileRix.Xmlaccess.Xml;
using BrileRix.Xmlaccess.Soap;
using BrileRix.AgentNS.ActionNS;

namespace BrileRix.AgentNS.Subscribe.Handlers {
    using DOM = BrileRix.Xmlaccess.Xml.DOM;
    internal class SubscribeHandler : Handler {
        private const string DOM_LIST = "domainList";
        private const string DOM_LIST_DESC = "subscription domain list";

        private Subscriber Subscriber;
        private Domain[] Domains;

        /// <summary>Creates new SubscribeHandler. Not an actor.</summary>
        internal SubscribeHandler(Context ctx, MessageHandlerAction parent) : base(ctx, parent) {}

        /// <summary>Attempts to get the subscribe operation and its information set active subscription records with the agent, and finished its execution.</summary>
        /// <param name="argList">Arguments from the request, that is, subscription information to add.</param>
        public override Action.Result Notify(XmlNode argList) {
            // First child node should be a <subscriber> element
            XmlNode arg = DOM.GetFirstChildElement(argList, BrileRix.Xmlaccess.Xml.Namespace.AP);
            // The subscriber must be the first AP-namespace element of the argument list, and the
            // domain list is then read from the element right after it.
            Subscriber = GetSubscriberArg(argList, arg);

            // Second child node should be the domain URIs that we subscribe to
            arg = DOM.GetNextElement(arg, BrileRix.Xmlaccess.Xml.Namespace.AP);
            Domains = GetDomainListArg(argList, arg);

            // Both arguments must have parsed; a null from either parser leads straight to Fault()
            // with no subscription changed.
            if (Subscriber != null && Domains != null) {
                // Check for trailing garbage
                arg = DOM.GetNextElement(arg, BrileRix.Xmlaccess.Xml.Namespace.AP);
                // Any element after the domain list makes the whole request a fault.
                if (!Digester.IsTrailingGarbage(argList, arg, null, "subscribe message")) {
                    if (!Digester.HasErrors()) {
                        // Update all subscriptions
                        SOAPCreator xc = new SOAPCreator();
                        xc.SoapHeader();
                        xc.BeginElement(Namespace.AP_PREFIX + ":" + "subscribeResponse");
                        xc.AddAttr(new XMLCreator.XMLNamespace(Namespace.AP_PREFIX, Namespace.AP));
                        XMLUtil.AddSenderInformation(Ctx.GetConfig(), xc, null);

                        xc.BeginElement(Namespace.AP_PREFIX + ":" + DOM_LIST);
                        for (int domIndex = 0, domains = Domains.Length; domIndex < domains; ++domIndex) {
                            Domain dom = Domains[domIndex];
                            // For this domain, do all sources
                            Publisher pub = GetPublisherFor(dom);
                            xc.BeginElement(Namespace.AP_PREFIX + ":" + "domain");
                            xc.BeginElement(Namespace.AP_PREFIX + ":" + "name");
                            xc.WriteText(dom.DomainURI);
                            xc.EndElement(); // </ap:name>

                            xc.BeginElement(Namespace.AP_PREFIX + ":" + "sourceList");
                                for (int srcIndex = 0, sources = dom.Sources.Length; srcIndex < sources; ++srcIndex) {
                                    xc.WriteQNameElement(Namespace.AP_PREFIX + ":" + "source", null, dom.Sources[srcIndex]);
                                    xc.BeginElement(Namespace.AP_PREFIX + ":" + "result");
                                    if (pub != null) {
                                        try {
                                            // The return value tells whether a new record was
                                            // made: subscribing twice to the same source gives
                                            // changed the first time and unchanged the second.
                                            bool addedNew = pub.AddSubscriber(Subscriber, dom.Sources[srcIndex]);
                                            xc.AddAttr("status", addedNew ? "changed" : "unchanged");
                                        } catch (System.Exception ex) {
                                            xc.AddAttr("status", "error");
                                            xc.WriteText(ex.Message);
                                        }
                                    } else {
                                        // Each source of an unknown domain still gets its own
                                        // result, so the reply lists every requested source.
                                        xc.AddAttr("status", "error");
                                        xc.WriteText("No such domain");
                                    }
                                    xc.EndElement(); // result
                                }
                            xc.EndElement(); // sourceList
                            xc.EndElement(); // domain
                        }
                        xc.EndElement(); // domainList
                        xc.SoapTrailer();

                        return SendResponse(xc.ToString());
                    }
                }
            }
            return Fault();
        }
    }
}
