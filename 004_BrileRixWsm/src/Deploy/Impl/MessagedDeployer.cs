/*
 * Builds SOAP request messages for a remote exception manager server, sends them through a web
 * service client, and turns the replies into model objects. Each request-building operation
 * follows the same sequence. InitMessage opens the envelope and an operation element carrying the
 * namespace declarations, the caller then adds attributes or serialized XML, CompleteMessage
 * closes the element and the envelope, and SendMessage posts the text and turns a SOAP fault into
 * a DeploymentException. Replies are read by descending first-child elements from the root to the
 * payload container and walking its sibling elements. The methods that embed model fragments share
 * a single pretty printer and replace its document on each call.
 */
using BrileRix.DataStore.Broker.Query;
using BrileRix.DOM;
using BrileRix.Framework;
using BrileRix.Framework.Lang;
using BrileRix.Framework.Util;
using BrileRix.Logging;
using BrileRix.Metadata;
using BrileRix.Metadata.Impl;
using BrileRix.Wsm.Model;
using BrileRix.Wsutility.Wsdl;
using BrileRix.Wsutility.WsClientFacade;
using BrileRix.Xmlaccess;
using BrileRix.Xmlaccess.Soap;
using BrileRix.Xmlaccess.Xml;
using System;
using System.Xml;
using System.Xml.Xsl;

namespace BrileRix.Wsm.Deploy.Impl {
using DOM = BrileRix.Xmlaccess.Xml.DOM;

public class MessagedDeployer : DeployOps {
      
    /// <summary>
    /// Deployer.Initialize runs before any field is set. The printer is told to omit the XML
    /// declaration because its output is written raw inside the SOAP body, where a declaration
    /// would not be well-formed XML.
    /// </summary>
    public MessagedDeployer (WebServiceClient wsClient) {
        Deployer.Initialize();
        MWsClient = wsClient;
        MSvcFactory = new ExceptionManagerWebServiceFactory();
        MDpp = new DocumentPrettyPrinter();
        MDpp.SetXMLDeclaration(false);
    }
    public virtual ApplicationDef Deploy(ApplicationDef application,
                                           ExceptionManager model) {
        // The application is serialized into a fragment of a fresh document, and only the first
        // element of that fragment is printed and embedded. Any further top-level nodes in the
        // fragment would be dropped.
        SOAPCreator sc = InitMessage(GROUP_DEPLOY_OP);

        XmlDocument d = DocumentInstanceFactory.NewDocument();
        XmlDocumentFragment f = d.CreateDocumentFragment();
        application.PopulateDocument(d, f);

        MDpp.SetDocument(DOM.GetFirstChildElement(f));

        sc.WriteRaw(MDpp.ToString());

        CompleteMessage(sc);

        DocumentInstance di = SendMessage(sc.ToString());

        // The reply is read as root, then its first child element, then that element's first
        // child. Under that, the child element named "application" in the exm namespace holds the
        // deployed definition as the server returned it.
        XmlElement groupElem =
            DOM.GetChildElement(DOM.GetFirstChildElement(DOM.GetFirstChildElement(di.GetDOM().DocumentElement)), 
                                "urn:com.brilerix.exm", "application");
        if (groupElem == null) {
            throw new DeploymentException(
                "badly formatted response returned from the ExM server");
        }
        // The returned definition is parsed from the server reply, not the argument, so it
        // reflects what the server actually stored.
        return GrokGroupDef(di, groupElem, model);
    }
    /// <summary>
    /// The element name is the operation prefixed with "ap", so "deployGroup" becomes
    /// "ap:deployGroup". Both prefixes are declared on this element, so attributes and criterion
    /// XML written later can use "exm" without declaring it again.
    /// </summary>
    private SOAPCreator InitMessage(string operation) {
        SOAPCreator soap = new SOAPCreator();
        soap.SoapHeader();
        soap.BeginElement("ap" + ":" + Support.ToString(operation));
        soap.AddNamespaceAttr("ap", "http://namespace.brilerix.com/amf");
        soap.AddNamespaceAttr("exm", "urn:com.brilerix.exm");
        return soap;
    }
    /// <summary>
    /// Call this once, after all attributes and content. It closes the operation element opened by
    /// InitMessage and then the envelope, so calling it early would leave later content outside the
    /// operation.
    /// </summary>
    private void CompleteMessage(SOAPCreator soap) {
        soap.EndElement();
        soap.SoapTrailer();
    }
    /// <summary>
    /// Each call opens a new HTTP session, so no session state carries from one operation to the
    /// next. The whole reply is returned unless it is a fault.
    /// </summary>
    private DocumentInstance SendMessage(String msg) {
        Session session = new HTTPSession();
        DocumentInstance res = MWsClient.Call(session, msg);
        SOAPFaultGrok soapFault = SOAPFaultGrok.CreateIfFault(res.GetDOM().DocumentElement);
        if (soapFault != null) {
            // The fault string is the fallback message. It is used when the reply has no
            // ap:exceptionString element or when the XPath lookup fails.
            string exceptionString = soapFault.GetString();
            string stackTrace = "";
            try {
                XPathExpression xpe = XPathExpressionFactory.Create("//ap:exceptionString", 
                    ExceptionManager.GetExmNamespaceMap());
                XmlElement esElem = (XmlElement)(object)res.Evaluate(xpe).AsNodeSet().NextNode();
                if (esElem != null) {
                    exceptionString = 
                        DOM.GetTrimmedText(esElem);                
                }
                XPathExpression xpe2 = XPathExpressionFactory.Create("//ap:stackTrace", 
                    ExceptionManager.GetExmNamespaceMap());
                XmlElement stElem = 
                    (XmlElement)(object)res.Evaluate(xpe2).AsNodeSet().NextNode();
                if (stElem != null) {
                    stackTrace = DOM.GetTrimmedText(stElem);
                    // The server stack trace only reaches the log at FINER level and is never put
                    // into the thrown exception.
                    SLogger.Log(Level.FINER, stackTrace);
                }
            }catch (XsltException) {}
            // Any fault ends the operation, whatever the lookups above found.
            throw new DeploymentException(exceptionString);
        }
        return res;
    }

    /// <summary>
    /// The id is sent as the applicationId attribute. Apart from the fault check, the reply is
    /// ignored.
    /// </summary>
    public virtual void Undeploy(int appId) {
        SOAPCreator soap = InitMessage(GROUP_UNDEPLOY_OP);
        soap.AddAttr("applicationId", JInteger.ToString(appId));
        CompleteMessage(soap);
        SendMessage(soap.ToString());
    }
    /// <summary>
    /// The agent is identified to the server only by its full name.
    /// </summary>
    public virtual void RemoveAgentFromDeployed(AgentDef agent) {
        SOAPCreator soap = InitMessage(AGENT_UNDEPLOY_OP);
        soap.AddAttr("name", agent.GetFullName());
        CompleteMessage(soap);
        SendMessage(soap.ToString());
    }
    /// <summary>
    /// The reply is read in the same way as in Deploy. The groupId attribute is what sets this
    /// request apart from ResetAllFromDeployed, which sends the same operation with no attribute.
    /// </summary>
    public virtual ApplicationDef ResetFromDeployed(
                                       int idNumber,
                                       ExceptionManager model) {
        SOAPCreator soap = InitMessage(RESET_OP);
        soap.AddAttr("groupId", JInteger.ToString(idNumber));
        CompleteMessage(soap);

        DocumentInstance di = SendMessage(soap.ToString());
        XmlElement groupElem =
            DOM.GetChildElement(DOM.GetFirstChildElement(DOM.GetFirstChildElement(di.GetDOM().DocumentElement)), 
                                "urn:com.brilerix.exm", "application");
        if (groupElem == null) {
            throw new DeploymentException(
                "badly formatted response returned from the ExM server");
        }
        return GrokGroupDef(di, groupElem, model);
    }

    /// <summary>
    /// A null criterion sends the request with no filter element. When the reply has no application
    /// element, the loop does not run and an empty list is returned.
    /// </summary>
    public virtual IJList FetchGroupDefns(Criterion crit,
                                            ExceptionManager model) {
        IJList App1Defs = new JArrayList();
        SOAPCreator soap = InitMessage(GROUPDEF_FETCH_OP);
        if (crit != null) {
            crit.ToXML(soap);
        }
        CompleteMessage(soap);

        DocumentInstance di = SendMessage(soap.ToString());
        XmlElement groupElem = DOM.GetChildElement(DOM.GetFirstChildElement(DOM.GetFirstChildElement(di.GetDOM().DocumentElement)), 
                                                    "urn:com.brilerix.exm", "application");
       
        // Siblings after the first application element are not checked by name here. Each one is
        // parsed as an application definition, in document order.
        while(groupElem != null) {
            ApplicationDef d = GrokGroupDef(di, groupElem, model);
            App1Defs.Add(d);
            groupElem = DOM.GetNextElement(groupElem);
        } //while
        return App1Defs;
    }
    /// <summary>
    /// Only the message of an XsltException is kept when it is rethrown as a DeploymentException.
    /// Other exceptions pass through unchanged.
    /// </summary>
    private ApplicationDef GrokGroupDef(DocumentInstance di,
                                             XmlElement groupElem,
                                             ExceptionManager model) {
        ApplicationDef def = null;
        try {
            def = ApplicationDef.ParseApplication(di, groupElem, model);
        } catch (XsltException e) { throw new DeploymentException(e.Message); }
        return def;
    }
    public virtual ExceptionManager ResetAllFromDeployed() {
        SOAPCreator soap = InitMessage(RESET_OP);
        CompleteMessage(soap);
        DocumentInstance di = SendMessage(soap.ToString());
        // A new model is built from the whole reply document, not from a single element, and the
        // live model passed to the other methods is not touched. Load errors are rethrown as
        // deployment errors carrying the same message.
        ExceptionManager def = new ExceptionManager("ExMUI");
        try {
            def.LoadFromDocument(di);
        } catch (ExceptionManagerLoadError e) {
            throw new DeploymentException(e.Message);
        }
        return def;
    }
    public virtual IJList AddAgentToDeployed(OmAgent agent) {
        SOAPCreator soap = InitMessage(AGENT_DEPLOY_OP);

        XmlDocument d = DocumentInstanceFactory.NewDocument();
        XmlDocumentFragment f = d.CreateDocumentFragment();
        // The agent is serialized with the exm prefix bound to the same namespace that InitMessage
        // declares.
        agent.PopulateDocument(d, f, "exm", "urn:com.brilerix.exm");

        MDpp.SetDocument(DOM.GetFirstChildElement(f));

        soap.WriteRaw(MDpp.ToString());

        CompleteMessage(soap);

        DocumentInstance di = SendMessage(soap.ToString());
        XmlElement re = di.GetDOM().DocumentElement;
        // The container of returned web services is three first-child levels below the root. Every
        // child element of it is treated as a web service.
        XmlElement ex = DOM.GetFirstChildElement(DOM.GetFirstChildElement(DOM.GetFirstChildElement(re)));

        IJList webServices = new JArrayList();
        XmlElement wsElem = DOM.GetFirstChildElement(ex);
        while (wsElem != null) {
            OmWebService ws = null;
            try {
                // Every service built here is bound to the agent that was passed in. GrokSvcs
                // instead looks up the agent for each element.
                ws = MSvcFactory.NewWebServiceInstance(di, wsElem, agent);
            } catch (UriFormatException e) {
                // The first bad entry aborts the whole call, so no partial list is returned.
                throw new DeploymentException(
                    "web service contains malformed url for its wsdl: " + Support.ToString(e.Message));
            }//catch
            if (ws == null) {
                throw new DeploymentException(
                    "badly formatted web service returned from the ExM server");
            }
            webServices.Add(ws);
            wsElem = DOM.GetNextElement(wsElem);
        }//while
        return webServices;
    }
    public virtual IJList RefreshAgents(ExceptionManager model) {
        SOAPCreator soap = InitMessage(AGENT_REFRESH_OP);
        CompleteMessage(soap);
        DocumentInstance di = SendMessage(soap.ToString());
        return GrokSvcs(di, model);
    }

    /// <summary>
    /// Used by both refresh operations. The agent for each service comes from the element's
    /// agentRef attribute and is resolved through the supplied model, so the model must already
    /// hold the agents named in the reply.
    /// </summary>
    private IJList GrokSvcs(DocumentInstance di, ExceptionManager model) {
        XmlElement re = di.GetDOM().DocumentElement;
        XmlElement ex = DOM.GetFirstChildElement(DOM.GetFirstChildElement(DOM.GetFirstChildElement(re)));

        IJList webServices = new JArrayList();
        XmlElement wsElem = DOM.GetFirstChildElement(ex);
        while (wsElem != null) {
            string agentName = DOM.GetAttr(wsElem, null, "agentRef");
            AgentDef agent = model.GetAgent(agentName);
            OmWebService ws = null;
            try {
                ws = MSvcFactory.NewWebServiceInstance(di, wsElem, agent);
            } catch (UriFormatException e) {
                throw new DeploymentException(
                    "web service contains malformed url for its wsdl: " + Support.ToString(e.Message));
            }//catch
            if (ws == null) {
                throw new DeploymentException(
                    "badly formatted web service returned from the ExM server");
            }
            webServices.Add(ws);
            wsElem = DOM.GetNextElement(wsElem);
        }//while
        return webServices;
    }
    /// <summary>
    /// This sends the same operation as RefreshAgents, with an added agent attribute naming a
    /// single agent.
    /// </summary>
    public virtual IJList RefreshAgent(string agentName, ExceptionManager model) {
        SOAPCreator soap = InitMessage(AGENT_REFRESH_OP);
        soap.AddAttr("agent", agentName);
        CompleteMessage(soap);
        DocumentInstance di = SendMessage(soap.ToString());
        return GrokSvcs(di, model);
    }
    public virtual void RenameAgent(string oldName, string newName) {
        SOAPCreator soap = InitMessage(AGENT_EDIT_OP);
        soap.AddAttr("oldName", oldName);
        soap.AddAttr("newName", newName);
        CompleteMessage(soap);
        SendMessage(soap.ToString());
    }
    public virtual IJList FetchExceptions() {
        // Delegates with queryType -1, skip 0, resultSize -1 and no criterion.
        return FetchExceptions(-1,0,-1,null);
    }
    public virtual IJList FetchExceptions(int qType,
    int skip,
    int resultSize,
    Criterion crit) {
     SOAPCreator soap = InitMessage(EXC_FETCH_OP);
     // The three numeric attributes are written before the criterion XML, which is added as child
     // content. FetchGroups builds its request in the same order.
     soap.AddAttr("queryType", JInteger.ToString(qType));
     soap.AddAttr("skip", JInteger.ToString(skip));
     soap.AddAttr("resultSize", JInteger.ToString(resultSize));
     if (crit != null) {
         crit.ToXML(soap);
     }
     CompleteMessage(soap);
     DocumentInstance di = SendMessage(soap.ToString());
     return GrokExceptions(di);
    }

    public virtual IJList FetchGroups(int queryType,
                                        int skip,
                                        int resultSize, Criterion crit) {
        SOAPCreator soap = InitMessage(GROUP_FETCH_OP);
        soap.AddAttr("queryType", JInteger.ToString(queryType));
        soap.AddAttr("skip", JInteger.ToString(skip));
        soap.AddAttr("resultSize", JInteger.ToString(resultSize));
        if (crit != null) {
            crit.ToXML(soap);
        }
        CompleteMessage(soap);
        DocumentInstance di = SendMessage(soap.ToString());
        return GrokGroups(di);
    }
    private IJList GrokGroups(DocumentInstance di) {
        // Group instances sit only two first-child levels below the root, one level shallower than
        // the web service and stats replies.
        XmlElement coElem = DOM.GetFirstChildElement(DOM.GetFirstChildElement(di.GetDOM().DocumentElement));
        IJList instances = new JArrayList();
        XmlElement giElem = DOM.GetFirstChildElement(coElem);
        while (giElem != null) {
            // A null result from the parser means the element could not be read, and it fails the
            // whole fetch.
            GroupInstanceImpl gi = GroupInstanceImpl.ParseGroupInstance(giElem);
            if (gi == null) {
                throw new DeploymentException(
                    "badly formatted correlation group returned from the ExM Server");
            }
            instances.Add(gi);
            giElem = DOM.GetNextElement(giElem);
        }
        return instances;
    }

    private IJList GrokExceptions(DocumentInstance di) {
            // Same layout as GrokGroups: the container is two levels below the root, and each of
            // its child elements is one exception instance.
            XmlElement eiElem = DOM.GetFirstChildElement(DOM.GetFirstChildElement(di.GetDOM().DocumentElement));
            IJList instances = new JArrayList();
            XmlElement ex = DOM.GetFirstChildElement(eiElem);
            while (ex != null) {
                ExcInstanceImpl excInstance = ExcInstanceImpl.ParseExcInstance(ex);
                if (excInstance == null) {
                    throw new DeploymentException(
                        "badly formatted exception returned from the ExM Server");
                }
                instances.Add(excInstance);
                ex = DOM.GetNextElement(ex);
            }
            return instances;
        }
    public virtual ExcInstance FetchExcInstance(long id) {
        // Filters with an equality criterion on "id". For example, id 42 sends the criterion id =
        // "42" with no paging limits.
        IJList fourchambers = FetchExceptions(-1, 0, -1,
                                              new EQCriterion("id", JLong.ToString(id)));
        if (fourchambers.Size() > 1) {
            throw new DeploymentException(
                "Fetch exception instance returned multiple exceptions");
        }
        // No match gives null rather than an exception, and exactly one match is cast to
        // ExcInstance.
        return (fourchambers.Size() == 1)
             ? (ExcInstance)fourchambers.Get(0) : null;
    }

    public virtual GroupInstance FetchGroup(long id) {
        // Same pattern as FetchExcInstance. More than one match throws, none gives null, and one
        // is returned.
        IJList instances = FetchGroups(-1, 0, -1, new EQCriterion("id", JLong.ToString(id)));
        if (instances.Size() > 1) {
            throw new DeploymentException(
                           "Fetch group instance returned multiple groups");
        }
        return (instances.Size() == 1) ? (GroupInstance)instances.Get(0) : null;
    }

    public virtual void RemoveGroup(long groupInstanceID) {
        // A single removal is a criterion removal restricted to one id.
        RemoveGroups(new EQCriterion("id", JLong.ToString(groupInstanceID)));
    }

    public virtual void RemoveGroups(Criterion crit) {
        SOAPCreator soap = InitMessage(GROUP_REMOVE_OP);
        if (crit != null) {
            crit.ToXML(soap);
        }
        CompleteMessage(soap);
        SendMessage(soap.ToString());
    }


    public virtual IJList FetchActionLists() {
        // res stays null only when the XPath call throws, and that exception is rethrown. Every
        // normal return is therefore a list, possibly empty.
        IJList res = null;
        SOAPCreator soap = InitMessage(FETCH_ACTIONLISTS_OP);
        CompleteMessage(soap);

        DocumentInstance di = SendMessage(soap.ToString());
        try {
            // Searches the whole reply for exm:actionList elements, wherever they are, and keeps
            // each one's trimmed text in document order.
            XPathExpression xpe = XPathExpressionFactory.Create("//exm:actionList", 
                                                   ExceptionManager.GetExmNamespaceMap());
            NodeIterator nlIter = di.Evaluate(xpe).AsNodeSet();
            res = new JArrayList();
            XmlElement alElem = (XmlElement)(object)nlIter.NextNode();
            while (alElem != null) {
                string actionList = DOM.GetTrimmedText(alElem);
                res.Add(actionList);
                alElem = (XmlElement)(object)nlIter.NextNode();
            }
        }catch(XsltException e) {throw new DeploymentException(e.Message);}
        return res;
    }

    public virtual WSDLReader FetchWSDL(WebServiceDef wsDef) {
        XmlElement wscElem = null;
        SOAPCreator soap = InitMessage(FETCH_WSDL_OP);
        soap.AddAttr("webServiceId", wsDef.GetId());
        CompleteMessage(soap);

        DocumentInstance di = SendMessage(soap.ToString());

        try {
           XPathExpression xpe = XPathExpressionFactory.Create("//ap:wsdlCollection", 
                                                  ExceptionManager.GetExmNamespaceMap());
            // Only the first ap:wsdlCollection in the reply is used.
            wscElem = (XmlElement)(object)di.Evaluate(xpe).AsNodeSet().NextNode();
        } catch (XsltException e) {
            throw new DeploymentException(e.Message);
        }//catch
        WSDLReader reader = new WSDLReader();
        try {
            // Schema preloading and non-strict mode must be set before ReadCollection. The label
            // passed with the collection includes the service's full name so that reader messages
            // identify it.
            reader.SetPreloadSchema(true);
            reader.SetStrict(false);
            reader.ReadCollection(wscElem, "getWebServiceWSDL for " + 
                Support.ToString(wsDef.GetFullName()));
        } catch (WSDLReader.WSDLFileException e) {
            throw new DeploymentException(e.Message);
        }
        
        return reader;
    }

    public virtual void UpdateException(ExcInstance exc) {
        SOAPCreator soap = InitMessage(EXC_UPDATE_OP);
        // The exception instance writes its own XML into the operation element.
        exc.ToXML(soap);
        CompleteMessage(soap);
        SendMessage(soap.ToString());
    }
    public virtual void RemoveExcInstance(long excId) {
        RemoveExceptions(new EQCriterion("id", JLong.ToString(excId)));
    }
    public virtual void RemoveExceptions(Criterion criterion) {
        SOAPCreator soap = InitMessage(EXC_REMOVE_OP);
        if (criterion != null) {
            criterion.ToXML(soap);
        }
        CompleteMessage(soap);
        SendMessage(soap.ToString());
    }
    public virtual void SetStore(OmPersistence persistence) {
        SOAPCreator soap = InitMessage(SET_STORE_OP);

        XmlDocument d = DocumentInstanceFactory.NewDocument();
        XmlDocumentFragment f = d.CreateDocumentFragment();
        // Serialized and embedded in the same way as agents in AddAgentToDeployed, and sent
        // through the shared printer.
        persistence.PopulateDocument(d, f, "exm", "urn:com.brilerix.exm");

        MDpp.SetDocument(DOM.GetFirstChildElement(f));

        soap.WriteRaw(MDpp.ToString());

        CompleteMessage(soap);
        SendMessage(soap.ToString());
    }
    public virtual Stats FetchStats(Stats stats) {
        // The argument's results are cleared before its query is serialized. The returned stats
        // come from parsing the reply, three first-child levels below the root.
        stats.ClearResults();
        SOAPCreator soap = InitMessage(STATS_FETCH_OP);
        stats.ToXML(soap);
        CompleteMessage(soap);
        DocumentInstance di = SendMessage(soap.ToString());
        return StatsImpl.ParseStats(DOM.GetFirstChildElement(DOM.GetFirstChildElement(
                                    DOM.GetFirstChildElement(di.GetDOM().DocumentElement))));
    }

    public virtual void CloseException(long id) {
    }

    //command ids that server and client understand.
    public const string GROUP_DEPLOY_OP = "deployGroup";
    public const string GROUP_UNDEPLOY_OP = "undeployGroup";
    public const string GROUPDEF_FETCH_OP = "fetchGroupDefns";
    public const string GROUP_FETCH_OP = "fetchGroups";
    public const string GROUP_REMOVE_OP = "removeGroups";
    public const string RESET_OP = "reset";
    public const string EXC_FETCH_OP = "fetchExceptions";
    public const string EXC_UPDATE_OP = "updateException";
    public const string EXC_REMOVE_OP = "removeExceptions";
    public const string AGENT_DEPLOY_OP = "deployAgent";
    public const string AGENT_UNDEPLOY_OP = "undeployAgent";
    public const string AGENT_EDIT_OP = "editAgent";
    public const string AGENT_REFRESH_OP = "refreshAgents";
    public const string FETCH_ACTIONLISTS_OP = "fetchActionLists";
    public const string FETCH_WSDL_OP = "fetchWSDL";
    public const string SET_STORE_OP = "setPersistentStore";
    public const string STATS_FETCH_OP = "fetchStats";

    /// <summary>
    /// Shared by Deploy, AddAgentToDeployed and SetStore. Each of them sets the document just
    /// before calling ToString, so the printer holds whatever was serialized last.
    /// </summary>
    internal DocumentPrettyPrinter MDpp;
    /// <summary>
    /// Every request is sent through this client in SendMessage.
    /// </summary>
    internal WebServiceClient MWsClient;
    /// <summary>
    /// Builds web service objects from reply elements for AddAgentToDeployed and GrokSvcs.
    /// </summary>
    internal WebServiceFactory MSvcFactory;

    /// <summary>
    /// In this class, the logger only records fault stack traces.
    /// </summary>
    private static Logger SLogger = Logger.GetLogger("com.brilerix.wsm.deploy.impl.MessagedDeployer");
}
}
