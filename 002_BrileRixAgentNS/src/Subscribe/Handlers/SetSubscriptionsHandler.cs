/*
 * Replaces a subscriber's subscriptions, domain by domain, with the sources named in a SOAP
 * request, and answers with a status for each source. Notify reads the subscriber and the domain
 * list in order and rejects trailing elements. If any step fails or the Digester has reported
 * errors, it returns Fault(). For each domain it first clears the subscriber's existing
 * subscriptions with that domain's publisher and then re-adds the listed sources, so sources left
 * out of the request are dropped.
 */
using System.Xml;
using BrileRix.Xmlaccess.Xml;
using BrileRix.Xmlaccess.Soap;
using BrileRix.AgentNS.ActionNS;

namespace BrileRix.AgentNS.Subscribe.Handlers {
    using DOM = BrileRix.Xmlaccess.Xml.DOM;
    internal class SetSubscriptionsHandler : Handler {
        private const string DOM_LIST = "domainList";
        private const string DOM_LIST_DESC = "subscription domain list";

        /// <summary>
        /// Holds the subscriber parsed for the current request, which is used for every domain in
        /// the response loop.
        /// </summary>
        private Subscriber Subscriber;
        private Domain[] Domains;

        /// <summary>Creates new SetSubscriptionsHandler. Not an actor.</summary>
        internal SetSubscriptionsHandler(Context ctx, MessageHandlerAction parent) : base(ctx, parent) {}

        /// <summary>Attempts to get the set subscriptions operation and its information set active subscription records with the agent, and finished its execution.</summary>
        /// <param name="argList">Arguments from the request, that is, subscription information to set.</param>
        public override Action.Result Notify(XmlNode argList) {
            // First child node should be a <subscriber> element
            XmlNode arg = DOM.GetFirstChildElement(argList, BrileRix.Xmlaccess.Xml.Namespace.AP);
            // Arguments are positional: the domain list is read from the element after the
            // subscriber, so reordering these reads would misparse the request.
            Subscriber = GetSubscriberArg(argList, arg);

            // Second child node should be a <domainList> element
            arg = DOM.GetNextElement(arg, BrileRix.Xmlaccess.Xml.Namespace.AP);
            Domains = GetDomainListArg(argList, arg);

            // A null from either parser means that argument was missing or invalid, and the
            // request then ends in Fault() with nothing changed.
            if (Subscriber != null && Domains != null) {
                // Check for trailing garbage
                arg = DOM.GetNextElement(arg, BrileRix.Xmlaccess.Xml.Namespace.AP);
                // Any element after the domain list makes the request a fault instead of a partial
                // update.
                if (!Digester.IsTrailingGarbage(argList, arg, null, "subscribe message")) {
                    if (!Digester.HasErrors()) {
                        // Write response
                        SOAPCreator xc = new SOAPCreator();
                        xc.SoapHeader();
                        xc.BeginElement(Namespace.AP_PREFIX + ":" + "setSubscriptionsResponse");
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
                                // Passing null as the source removes the subscriber from the whole
                                // domain, which makes this a replacement rather than an addition.
                                // This happens once per domain, before any source is added.
                                if (pub != null) // drop all existing subscriptions in this domain
                                    pub.RemoveSubscriber(Subscriber, null);

                                for (int srcIndex = 0, sources = dom.Sources.Length; srcIndex < sources; ++srcIndex) {
                                    xc.WriteQNameElement(Namespace.AP_PREFIX + ":" + "source", null, dom.Sources[srcIndex]);
                                    xc.BeginElement(Namespace.AP_PREFIX + ":" + "result");
                                    if (pub != null) {
                                        try {
                                            // Per-source failures are caught so the remaining
                                            // sources still run. For example, with sources A and B
                                            // where adding B throws, A reports status OK and B
                                            // reports error with the exception message as text.
                                            pub.AddSubscriber(Subscriber, dom.Sources[srcIndex]);
                                            xc.AddAttr("status", "OK");
                                        } catch (System.Exception ex) {
                                            xc.AddAttr("status", "error");
                                            xc.WriteText(ex.Message);
                                        }
                                    } else {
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
