/*
 * Answers a listSubscriptionDomains request with a SOAP response that lists the module's publisher
 * URNs in sorted order, each inside a domain/name pair. The action registers itself as its own
 * handler factory. NewInstance then creates one handler per request, and that handler reaches the
 * module through the action it holds.
 */
namespace BrileRix.AgentNS.Subscribe.Handlers {
  using System;
  using Action = BrileRix.AgentNS.Action;
  using System.Xml;
  using BrileRix.AgentNS.ActionNS;
  using BrileRix.AgentNS.Subscribe.Handlers;
  using BrileRix.Framework.Util;
  using BrileRix.Xmlaccess.Soap;
  using BrileRix.Xmlaccess.Xml;

public class ListSubscriptionDomainsAction : SubscriptionAction, MessageHandlerFactory {

  /** The constructor. */
  public ListSubscriptionDomainsAction(SubscriptionModule parent) : 
      base(parent, "listSubscriptionDomains") {
    // Registering itself as factory means NewInstance is what creates handlers for this request.
    SetFactory(this);
  }

  /** Return an instance of this action. */
  public virtual MessageHandler NewInstance(
      Context ctx, MessageHandlerAction parent) {
    return new ListSubscriptionDomainsHandler(this, ctx, parent);
  }

  internal class ListSubscriptionDomainsHandler : Handler { 

  private const String DOM_LIST = "domainList";
  private const String DOM_LIST_DESC = "subscription domain list";

  /// <summary>
  /// Kept so Notify can reach the owning action's Module.
  /// </summary>
  private ListSubscriptionDomainsAction outer;

  internal ListSubscriptionDomainsHandler(ListSubscriptionDomainsAction outer, Context ctx, MessageHandlerAction parent) : 
      base(ctx, parent) {
    this.outer = outer;
  }

  public override Action.Result Notify(XmlNode argList) {
    SOAPCreator soap = new SOAPCreator();
    soap.SoapHeader();
    // The ap prefix is bound to the amf namespace on this response element, so nested ap: elements
    // resolve.
    soap.BeginElement("ap" + ":" + "listSubscriptionDomainsResponse");
    soap.AddNamespaceAttr("ap", "http://namespace.brilerix.com/amf");
    soap.BeginElement("ap" + ":" + DOM_LIST);
    
    JArrayList domainList = new JArrayList(outer.Module.GetPublisherURNs());
    // Sorting fixes the order of the output, for example URNs b then a are written as a then b.
    JCollections.Sort(domainList);

    for (int i = 0; i < domainList.Size(); i++) {
      // The cast requires every publisher URN to be a String.
      String domain = (String)domainList.Get(i);
      
      soap.BeginElement("ap" + ":" + "domain");
      soap.BeginElement("ap" + ":" + "name");
      soap.WriteText(domain);
      soap.EndElement();
      soap.EndElement();
    }
    soap.SoapTrailer();
    return SendResponse(soap.ToString());
  }
}
}
}
