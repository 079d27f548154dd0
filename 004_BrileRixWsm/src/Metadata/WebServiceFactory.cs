using System.Xml;
using BrileRix.Xmlaccess;

namespace BrileRix.Metadata
{
    /// <summary>
    /// Builds the agents, persistent store, web services and operations of a model from the
    /// elements of its configuration document.
    /// </summary>
    public interface WebServiceFactory
    {
        OmAgent NewAgentInstance(DocumentInstance di, XmlElement agentElem);

        OmPersistence NewPersistentStore(DocumentInstance di, XmlElement persElem);

        OmWebService NewWebServiceInstance(DocumentInstance di, XmlElement wsElem, OmAgent agent);

        OmOperation NewWebServiceOperationInstance(OmWebService ws, DocumentInstance di, XmlElement opElem);
    }
}
