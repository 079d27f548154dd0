/*
 * Configures the listSubscriptions action: it registers itself as handler factory and adds
 * digester rules in the amf namespace. These cover subscriber elements and domain elements under
 * domainList, which become Domain objects.
 */
namespace BrileRix.AgentNS.Subscribe.Handlers {
  using BrileRix.AgentNS.ActionNS;
  using BrileRix.AgentNS.Subscribe.Handlers;
  using BrileRix.Xmlaccess.Digester;

public class ListSubscriptionsAction : SubscriptionAction, MessageHandlerFactory {
  /** The constructor. */
  public ListSubscriptionsAction(SubscriptionModule parent) : 
      base(parent, "listSubscriptions") {
    SetFactory(this);
    
    RuleSet rules = Rules;
    
    // Push and pop bracket both additions, so they take the amf namespace and the rule set's
    // namespace is restored afterwards.
    rules.PushNamespaceURI ("http://namespace.brilerix.com/amf");
    
    rules.AddRules(SubscriptionAction.GetSubscriberRules());
    
    rules.AddRule("domainList", "domain", DOMAIN_CLASSNAME);
    
    rules.PopNamespaceURI();
  }
   
  /** Return an instance of this action. */
  public virtual MessageHandler NewInstance(
      Context ctx, MessageHandlerAction parent) {
    return new ListSubscriptionsHandler(ctx, parent);
  }


}
}
