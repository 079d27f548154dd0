/*
 * Builds the SOAP reply to a listSubscriptionSources request, naming each publisher's domain and
 * its source names. The action registers a parsing rule for domain entries and is its own handler
 * factory, so every message gets a new handler. Notify reads an optional domain list. With no list
 * it reports every publisher from the module. With a list it reports only the publishers found,
 * and names each domain that has none in an unknownDomains element ahead of the domainList.
 */
namespace BrileRix.AgentNS.Subscribe.Handlers {
	using System;
	using System.Xml;
	using Action = BrileRix.AgentNS.Action;
	using BrileRix.AgentNS.ActionNS;
	using BrileRix.Xmlaccess.Soap;
	using BrileRix.Xmlaccess.Xml;
	using BrileRix.Xmlaccess.Digester;
	using BrileRix.Framework;
	using BrileRix.Framework.Util;

	public class ListSubscriptionSourcesAction : SubscriptionAction,
		MessageHandlerFactory {

		public virtual MessageHandler NewInstance(Context ctx,
			MessageHandlerAction parent) {
				
			return new ListSubscriptionSourcesHandler(this, ctx, parent);
		}
			
		public ListSubscriptionSourcesAction(SubscriptionModule parent) : base
			(parent, "listSubscriptionSources") {
			
			// With the action as its own factory, NewInstance hands each incoming message a new
			// ListSubscriptionSourcesHandler.
			SetFactory(this);

			// Rules added between this push and the pop below belong to the amf namespace.
			Rules.PushNamespaceURI("http://namespace.brilerix.com/amf");

			Rules.AddRule("domainList", "domain", SubscriptionAction.
				DOMAIN_CLASSNAME);

			Rules.PopNamespaceURI();
		}

		internal class ListSubscriptionSourcesHandler : Handler {
			private ListSubscriptionSourcesAction _AP_this;
			private const string DOM_LIST = "domainList";
			private const string DOM_LIST_DESC = "subscription domain list";
			/// <summary>
			/// Null means the request had no domain list, which later selects every publisher.
			/// </summary>
			private Domain[] Domains;

			internal ListSubscriptionSourcesHandler(ListSubscriptionSourcesAction _AP_this, Context ctx,
				MessageHandlerAction parent) : base(ctx, parent) {
				this._AP_this = _AP_this;
			}

			public override Action.Result Notify(XmlNode argList) {
				// If a domain list was sent, it is the first amf element in the arguments.
				XmlNode domainsNode = DOM.GetFirstChildElement(argList, "http://namespace.brilerix.com/amf");
				if (domainsNode == null) {
					Domains = null;	
				} else {
					Domains = GetDomainListArg(argList, domainsNode, false);
					// Moves past the list so that the trailing check sees whatever element follows
					// it.
					domainsNode = DOM.GetNextElement(domainsNode, "http://namespace.brilerix.com/amf");
				}

				if (Digester.IsTrailingGarbage(argList, domainsNode,
					null, "subscribe message"))
					return Fault();

				// Both fault returns happen before the response is built, so a bad request gets no
				// partial reply.
				if (Digester.HasErrors()) return Fault();

				SOAPCreator creator = new SOAPCreator();
				
				creator.SoapHeader();
				creator.BeginElement("ap" + ":" +
					"listSubscriptionSourcesResponse");
				creator.AddNamespaceAttr("ap", "http://namespace.brilerix.com/amf");
				
				IJSortedSet publishers; 
				if (Domains == null) {
					 publishers = _AP_this.Module.GetSortedPublishers();
				} else {
					publishers = new JTreeSet();
					// Opens the unknownDomains wrapper once, at the first unknown domain, and
					// closes it after the loop. With domains A unknown, B known and C unknown, one
					// wrapper holds A and C, and B's publisher goes to the list.
					bool inBadDomains = false;
					
					for (int i = 0; i < Domains.Length; i++) {
						Publisher pub = GetPublisherFor(Domains[i]);
						if (pub == null) {
							if (!inBadDomains) {
								creator.BeginElement("ap" + ":" +
									"unknownDomains");
								inBadDomains = true;
							}
							creator.BeginElement("ap" + ":" +
								"unknownDomain");
							creator.WriteText(Domains[i].DomainURI);
							creator.EndElement();

						} else {
							// Because publishers is a set, a publisher reached through two listed
							// domains is added only once.
							publishers.Add(pub);
						}
					}
					
					if (inBadDomains) creator.EndElement();
				}

				creator.BeginElement("ap" + ":" + Support.ToString(DOM_LIST));
				for (IJIterator iter = publishers.Iterator(); iter.HasNext(); ) {
					Publisher pub = (Publisher)iter.Next();
					
					creator.BeginElement("ap" + ":" + "domain");
					
					creator.BeginElement("ap" + ":" + "name");
					creator.WriteText(pub.GetDomainName());
					creator.EndElement();

					creator.BeginElement("ap" + ":" + "sourceList");
					// The sources are copied into a JTreeSet and listed in that set's order.
					for (IJIterator sourceIter = new JTreeSet((IJCollection)pub.GetSources())
						.Iterator(); sourceIter.HasNext(); ) {
						Publisher.Source source = (Publisher.Source)sourceIter.Next();
						
						creator.WriteQNameElement("ap" + ":" + "source",
							null, source.GetName());
					}
					
					// Closes sourceList; the next line closes domain, and the call after the loop
					// closes domainList.
					creator.EndElement();

					creator.EndElement();
				}

				creator.EndElement();
				
				creator.SoapTrailer();

				return SendResponse(creator.ToString());
			}
		}
	}
}
