/*
 * Base class for subscription actions. It binds the request element, written with the ap prefix in
 * the amf namespace, and keeps the owning module. A static constructor builds one shared rule set
 * that maps httpEndpoint under subscriber to the HttpEndpoint class, for subclasses to add to
 * their own rules.
 */
namespace BrileRix.AgentNS.Subscribe {
  using System;
  using BrileRix.AgentNS.ActionNS;
  using BrileRix.Xmlaccess.Digester;
  using BrileRix.Xmlaccess.Xml;
  using XMLCreator=BrileRix.Xmlaccess.Xml.XMLCreator;

public class SubscriptionAction : MessageHandlerAction {

  private const String PKG_NAME = "com.brilerix.agent.subscribe";
  private static readonly String CLS_NAME = PKG_NAME + ".SubscriptionAction";

  /** members */
  protected internal SubscriptionModule Module;
  
  /**
   * Constructor - called by implementations of MessageHandlerFactory, and by DigesterConfigurable 
   * during the parsing of the configuration.
   */
  public SubscriptionAction(SubscriptionModule module, String requestName) :
      base(CLS_NAME, "http://namespace.brilerix.com/amf", Element(requestName)) {
    this.Module = module;  
  }

  public virtual SubscriptionModule GetModule() {
    return Module;
  }

  /// <summary>
  /// For "listSubscriptions" this yields an ap:listSubscriptions element that declares the ap
  /// prefix for the amf namespace.
  /// </summary>
  private static XMLCreator.XMLElm Element(String name) {
    XMLCreator.XMLElm elm = new XMLCreator.XMLElm("ap" + ":" + name);
    elm.AddAttr(new XMLCreator.XMLNamespace("ap", "http://namespace.brilerix.com/amf"));
    return elm;
  }
  

  /// <summary>
  /// The assembly-qualified name lets the digester load Domain by name alone.
  /// </summary>
  protected internal static String DOMAIN_CLASSNAME = typeof(Domain).AssemblyQualifiedName;

  /** Rule Sets for parsing declarative subscription files */
  internal static RuleSet SubscriberRules;
  /// <summary>
  /// Runs once before the type is first used, so GetSubscriberRules never returns an unbuilt set.
  /// </summary>
  static SubscriptionAction() {
    SubscriberRules = new RuleSet();

    SubscriberRules.PushNamespaceURI("http://namespace.brilerix.com/amf");
    SubscriberRules.AddRule("subscriber", "httpEndpoint", BrileRix.AgentNS.Subscribe.Subscribers.HttpEndpoint.GetClassName());
    SubscriberRules.PopNamespaceURI();
  }

  /// <summary>
  /// Returns the shared instance itself, not a copy.
  /// </summary>
  public static RuleSet GetSubscriberRules() {
    return SubscriberRules;
  }
}

}
