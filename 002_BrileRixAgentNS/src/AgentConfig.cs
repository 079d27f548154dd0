/*
 * Agent configuration contract, extending Digester and RuleKeeper. Configuration code uses it to
 * register and look up actions, facility and module extension configs, global and managed context
 * documents, web services and named XPath expressions, mostly keyed by QName or string name. It
 * also parses XPath expressions and destinations from elements, builds qualified names for
 * definitions and references, and reports partial configuration errors. PutConfiguration and
 * GetConfiguration exchange whole configurations as XML. AddPriorGetContextDocumentCallback
 * accepts a PrepareContextDocumentCallBack, which is handed a Context to prepare.
 */
using System;
using System.Xml;
using BrileRix.AgentNS.ActionNS;
using BrileRix.AgentNS.Ref;
using BrileRix.AgentNS.Storage;
using BrileRix.DOM;
using BrileRix.Framework;
using BrileRix.Framework.Util;
using BrileRix.Util.Text;
using BrileRix.Util;
using BrileRix.Xmlaccess;
using BrileRix.Xmlaccess.Digester;
using BrileRix.Xmlaccess.Utils;
using BrileRix.Xmlaccess.Xml;
using BrileRix.Xmlaccess.XPath;
using BrileRix.Logging;
using BrileRix.Wsutility.Wsdl;
using BrileRix.Xmlaccess.Intrinsics;
using BrileRix.Wsutility.WsClientFacade;

namespace BrileRix.AgentNS
{
    public interface AgentConfig :
        Digester,
        RuleKeeper
    {
        long GetVersion();

        FormatNumber GetFormatNumber();

        long GetSerialNumber();

        void RegisterAction (Action action);

        Boolean ActionExists (QName name);

        void GetActions(String @namespace, IJCollection confActions);

        Action GetAction (QName name);

        void SetActionComplete();

        void AddFacilityConfig (ExtensionConfig ec);

        void AddModuleConfig (ExtensionConfig ec);

        ExtensionConfig GetFacilityConfig (String name);

        ExtensionConfig GetModuleConfig (String name);

        Backplane GetBackplane();

        AgentConfig GetActiveConfiguration();

        void AddGlobalContextDocument (QName name, DocumentInstance doc);

        DocumentInstance FindGlobalDocument (QName docName);

        void AddManagedContextDocument (QName name, ContextDocumentBuilder builder);

        ContextDocumentBuilder FindManagedDocument (QName builderName);

        /// <summary>
        /// msgID selects a message from txtMgr and the trailing params fill it in; atNode ties the
        /// report to a configuration node, and rootCause carries any underlying exception.
        /// </summary>
        void ReportPartialConfigError (ErrorList.Severity severity,
                                       XmlNode atNode,
                                       Exception rootCause,
                                       TextManager txtMgr,
                                       String msgID, params object[] @params);

        String PutConfiguration (Backplane bp, XmlNode n,
                                 String msg, Boolean ignoreVersion);
        String GetConfiguration (XmlNode request);

        void BuildContext (Context ctx, Boolean log);

        void RegisterMessageHandler (String operationName, Action action);

        String GetManagementURL();

        XPathDestination ParseXPathDestination (XmlElement elm, Boolean referenceOK);

        XPathDestination ParseXPathDestination (XmlElement elm);

        XPathExpression ParseXPathExpression (XmlElement elm, Boolean referenceOK);

        XPathExpression ParseXPathExpression (XmlElement elm);

        /// <summary>
        /// mustBeNCName flags whether localName must be an XML NCName, that is, a name with no
        /// colon.
        /// </summary>
        QName BuildDefinitionQName (String localName);

        QName BuildDefinitionQName (String localName, Boolean mustBeNCName);

        QName BuildReferenceQName (String qnameValue, XmlElement context);

        String GetCurrentNS();

        String GetUniquePrefix(String ns);

        String GetCurrentNSName();

        FormatNumber GetCurrentFormatNumber();

        void AddPriorGetContextDocumentCallback (PrepareContextDocumentCallBack callback);

        Boolean IsConfigurationNode (XmlNode node);

        /// <summary>
        /// The overloads take the path as text or as a compiled XPathExpression, and may take an
        /// explicit NamespaceResolver.
        /// </summary>
        NodeIterator GetNodeIterator (XmlNode node, String xpathExpr);
		NodeIterator GetNodeIterator (XmlNode node, String xpathExpr, NamespaceResolver resolver);

        NodeIterator GetNodeIterator (XmlNode node, XPathExpression xpathExpr);
		NodeIterator GetNodeIterator (XmlNode node, XPathExpression xpathExpr, NamespaceResolver resolver);

        WebService GetWebService (QName webServiceName);

        IJCollection GetAllWebServices();

        void AddTargetWebService (QName service);

        Boolean IsTargetWebService (QName service);

        void AddGlobalConfDocument (GlobalDocument doc, XmlNode n);

        IJIterator GetGlobalConfDocuments();

        void AddNamedXPathExpression (NamedXPathExpression expr, XmlNode n);

        /// <summary>
        /// XPathDestinationRef and XPathExpressionRef call this when they resolve. A null result
        /// makes them report invalid-xpath-ref and mark themselves invalid.
        /// </summary>
        NamedXPathExpression GetNamedXPathExpression (QName name);

        IJIterator GetNamedXPathExpressionRefs();

        void CheckObjectName (XmlNode m_node, String objectType, QName objName);

        /// <summary>
        /// Name-keyed store of arbitrary objects, paired with PutConfigurationObject.
        /// </summary>
        Object GetConfigurationObject (String name);
        void PutConfigurationObject (String name, Object obj);
    }

    public interface PrepareContextDocumentCallBack
    {
        void PrepareContext (Context ctx);
    }
}
