/*
 * Removes a subscriber's subscriptions from the sources named per domain in a SOAP request, and
 * reports for each source whether a record was removed. Parsing, the trailing-element check and
 * the Fault() fallback run in the same order as in the subscribe handlers, and the response has
 * the same domain, name and sourceList layout. An unknown domain is not an error here: its sources
 * simply report unchanged.
 */
using System.Xml;
using BrileRix.Xmlaccess.Xml;
using BrileRix.Xmlaccess.Soap;
using BrileRix.AgentNS.ActionNS;

namespace BrileRix.AgentNS.Subscribe.Handlers {
    using DOM = BrileRix.Xmlaccess.Xml.DOM;
    internal class UnsubscribeHandler : Handler {
        private const string DOM_LIST = "domainList";
        private const string DOM_LIST_DESC = "subscription domain list";

        private Subscriber Subscriber;
        private Domain[] Domains;

        /// <summary>Creates new UnsubscribeHandler. Not an actor.</summary>
        internal UnsubscribeHandler(Context ctx, MessageHandlerAction parent) : base(ctx, parent) {}

        /// <summary>Attempts to get the unsubscribe operation and its information remove active subscription records with the agent, and finished its execution.</summary>
        /// <param name="argList">Arguments from the request, that is, subscription information to remove.</param>
        public override Action.Result Notify(XmlNode argList) {
            // First child node should be a <subscriber> element
            XmlNode arg = DOM.GetFirstChildElement(argList, BrileRix.Xmlaccess.Xml.Namespace.AP);
            // Arguments are read in fixed order: the subscriber first, then the domain list from
            // the following element.
            Subscriber = GetSubscriberArg(argList, arg);

            // Second child node should be a <domainList> element
            arg = DOM.GetNextElement(arg, BrileRix.Xmlaccess.Xml.Namespace.AP);
            Domains = GetDomainListArg(argList, arg);

            // Without both arguments nothing is removed and the request ends in Fault().
            if (Subscriber != null && Domains != null) {
                // Check for trailing garbage
                arg = DOM.GetNextElement(arg, BrileRix.Xmlaccess.Xml.Namespace.AP);
                // Extra elements after the domain list are rejected before any subscription is
                // touched, so a malformed request changes nothing.
                if (!Digester.IsTrailingGarbage(argList, arg, null, "unsubscribe message")) {
                    if (!Digester.HasErrors()) {
                        // Update all subscriptions
                        SOAPCreator xc = new SOAPCreator();
                        xc.SoapHeader();
                        xc.BeginElement(Namespace.AP_PREFIX + ":" + "unsubscribeResponse");
                        xc.AddAttr(new XMLCreator.XMLNamespace(Namespace.AP_PREFIX, Namespace.AP));
                        XMLUtil.AddSenderInformation(Ctx.GetConfig(), xc, null);

                        xc.BeginElement(Namespace.AP_PREFIX + ":" + DOM_LIST);
                        // Domains are handled in request order, and each emits one domain element
                        // holding its name and per-source results.
                        for (int domIndex = 0, domains = Domains.Length; domIndex < domains; ++domIndex) {
                            var dom = Domains[domIndex];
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
                                // This defaults to false, so a missing publisher yields unchanged,
                                // the same status as a source the subscriber never had.
                                bool edit = false;
                                if (pub != null) {
                                    // This is true only when a record was actually removed;
                                    // removing twice gives changed, then unchanged. An exception
                                    // here is not caught, so it leaves Notify with the removals
                                    // for earlier sources already applied.
                                    edit = pub.RemoveSubscriber(Subscriber, dom.Sources[srcIndex]);
                                }
                                xc.AddAttr("status", edit ? "changed" : "unchanged");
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
