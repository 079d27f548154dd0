/*
 * Sets up the subscribe action with the same parsing rules as setSubscriptions: subscriber rules,
 * plus domain and source list entries, all in the amf namespace.
 */
namespace BrileRix.AgentNS.Subscribe.Handlers {
	using Action = BrileRix.AgentNS.Action;
	using BrileRix.AgentNS.ActionNS;
	using BrileRix.Xmlaccess.Digester;

	public class SubscribeAction : SubscriptionAction,
		MessageHandlerFactory {
		public virtual MessageHandler NewInstance(Context ctx,
			MessageHandlerAction parent) {

			return new SubscribeHandler(ctx, parent);
		}

		public SubscribeAction(SubscriptionModule parent) : base
			(parent, "subscribe") {
			
			// Being its own factory, the action creates a new SubscribeHandler for each message.
			SetFactory(this);

			Rules.PushNamespaceURI("http://namespace.brilerix.com/amf");

			Rules.AddRules(SubscriptionAction.GetSubscriberRules());
			
			Rules.AddRule("domainList", "domain", SubscriptionAction.
				DOMAIN_CLASSNAME);
			Rules.AddRule("sourceList", "source", new QNameFactory(
				"subscription source"));

			Rules.PopNamespaceURI();
		}
	}
}
