/*
 * Builds model objects for agents, persistence stores, web services and their operations from XML
 * elements of a DocumentInstance. Each method reads the identifying attributes from the element,
 * constructs the matching definition, and then calls its Init with the element so the object fills
 * in the rest itself. Operation creation expects a service built by NewWebServiceInstance, because
 * it casts the passed OmWebService to both WebServiceImpl and WebServiceDef.
 */
namespace BrileRix.Wsm.Model {
    using System;
    using System.Xml;
    using BrileRix.Metadata;
    using BrileRix.Metadata.Impl;
    using BrileRix.Xmlaccess;
    using BrileRix.Xmlaccess.Xml;
    public class ExceptionManagerWebServiceFactory : WebServiceFactory {
        public virtual OmAgent NewAgentInstance(DocumentInstance di, XmlElement agentElem) {
            String agentName = DOM.GetAttr(agentElem, null, "name");
            AgentDef agent = null;
            // An agent whose name attribute equals NotifierDef.NOTIFIER_NAME gets the NotifierDef
            // subtype, and any other name gets a plain AgentDef. agentName is dereferenced here,
            // so a null from GetAttr would throw.
            if (agentName.Equals(NotifierDef.NOTIFIER_NAME)) {
                agent = new NotifierDef();
            }
            else {
                agent = new AgentDef();
            }
            agent.Init(agentElem);
            return agent;
        }
        public virtual OmPersistence NewPersistentStore(DocumentInstance di, XmlElement persElem) {
            String name = DOM.GetAttr(persElem, null, "name");
            PersistenceImpl persistence = new PersistenceImpl(name);
            persistence.Init(di, persElem);
            return persistence;
        }
        public virtual OmWebService NewWebServiceInstance(DocumentInstance di, XmlElement wsElem, OmAgent agent) {
            WebServiceDef _ws = new WebServiceDef(DOM.GetAttr(wsElem, null, "name"), DOM.GetAttr(wsElem, null, "port"), DOM.GetAttr(wsElem, null, "wsdl"), DOM.GetAttr(wsElem, null, "service"));
            _ws.Init(di, wsElem, agent);
            return _ws;
        }
        public virtual OmOperation NewWebServiceOperationInstance(OmWebService ws, DocumentInstance di, XmlElement opElem) {
            WebServiceOperationDef _op = new WebServiceOperationDef(DOM.GetAttr(opElem, null, "name"), (WebServiceImpl)ws);
            _op.Init(di, opElem, (WebServiceDef)ws);
            return _op;
        }
    }
}
