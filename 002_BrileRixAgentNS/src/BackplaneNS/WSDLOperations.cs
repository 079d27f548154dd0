/*
 * Implements two SOAP message handlers, registered under "getServicesFromWSDL" and
 * "getWebServiceWSDL" by RegisterMessageHandlers. Each Notify reads the message body with a
 * StandardDigester, checks the wrapper element and its children in the amf namespace, builds a new
 * SOAP envelope, stores it in the context under "response", and returns Result.STOP_PHASE. The
 * first handler loads a WSDL from a URL, or from a local path when the URL is malformed, and
 * describes its services, ports, operations and namespaces; its failures become error elements
 * inside the response. The second finds a configured web service by QName and returns its WSDL
 * text and, if asked, its includes. It tries the persistent WSDL collection under the backplane's
 * configuration lock first, then rereads the target WSDL, and reports problems as SOAP faults.
 */
namespace BrileRix.AgentNS.BackplaneNS {
    using System;
    using Action = BrileRix.AgentNS.Action;
    using System.IO;
    using System.Xml;

    using BrileRix.AgentNS.Storage;
    using BrileRix.DOM;
    using BrileRix.Framework;
    using BrileRix.Framework.IO;
    using BrileRix.Framework.Lang;
    using BrileRix.Framework.Net;
    using BrileRix.Framework.Text;
    using BrileRix.Framework.Util;
    using BrileRix.Logging;
    using BrileRix.Protocol;
    using BrileRix.Util.Text;
    using BrileRix.Wsutility.Wsdl;
    using BrileRix.Xmlaccess;
    using BrileRix.Xmlaccess.Digester;
    using BrileRix.Xmlaccess.Soap;
    using BrileRix.Xmlaccess.Xml;

    class WSDLOperations {

        /// <summary>
        /// Shared text lookup; only GetWebServiceWSDLAction uses it, for the unnamed-configuration
        /// label and the webservice-not-found fault text.
        /// </summary>
        internal static readonly TextManager M_txtMgr = Package.Errors; 

        /** 
         * Message handler for the getServicesFromWSDL message
         */
        internal class GetServicesFromWSDLAction : Action {
            /** 
             * Constructor
             */
            internal GetServicesFromWSDLAction():base("com.brilerix.GetServicesFromWSDL Action") {
                // let baseclass do it
            }
            /**
             * Return manual description of this action
             */
            public override String GetSynopsis() {
                // Matches the message name this handler is registered under in
                // RegisterMessageHandlers.
                return "getServicesFromWSDL";
            }

            /** 
             * Get a response document with the current status
             * @param ctx message context in which this action is run
             */
            public override Result Notify(Context ctx ) {
                // The body is cast to XmlElement, so a non-element body throws at the cast; a null
                // body gets its own SystemException below.
                XmlElement msg = (XmlElement) ctx.GetMessageBody();
                if(msg == null) {
                    throw new System.SystemException("getServicesFromWSDL passed null msg");
                }
                // The digester records missing or misnamed children as errors instead of throwing;
                // HasErrors later decides between an error element and reading the WSDL.
                BrileRix.Xmlaccess.Digester.Digester digester = new StandardDigester();
                String wsdlURL = null;
                String user = null;
                String password = null;
                XmlElement child;

                // body
                BrileRix.Xmlaccess.Xml.DOM.GetAttr(msg, null, "version");   // version check not yet used
                child = BrileRix.Xmlaccess.Xml.DOM.GetFirstChildElement(msg);

                // The first child must be the getServicesFromWSDL wrapper; unlike the fields
                // inside it, a mismatch here throws instead of producing an error response.
                if (!digester.CheckRequiredChildElement(msg, child, "http://namespace.brilerix.com/amf",
                    "getServicesFromWSDL", "getServicesFromWSDL request"))
                {
                    throw new System.SystemException("getServicesFromWSDL passed wrong msg");
                }
                // From here msg is the wrapper, so the later checks report children relative to
                // it.
                msg = child;
                // childern of msg
                child = BrileRix.Xmlaccess.Xml.DOM.GetFirstChildElement(msg);
                // wsdl must be the first child of the wrapper; if it is missing, wsdlURL stays
                // null and the recorded error stops the read later.
                if (digester.CheckRequiredChildElement(msg, child, "http://namespace.brilerix.com/amf",
                    "wsdl", "wsdl url"))
                {
                    wsdlURL = BrileRix.Xmlaccess.Xml.DOM.GetText(child);
                }

                child = BrileRix.Xmlaccess.Xml.DOM.GetNextElement(child);
                // A second element is optional; credentials are read only when it exists and
                // passes the username check.
                if (child != null && digester.CheckRequiredChildElement(msg, child, "http://namespace.brilerix.com/amf",
                    "username", "user name"))
                {

                    user = BrileRix.Xmlaccess.Xml.DOM.GetText(child);
                    child = BrileRix.Xmlaccess.Xml.DOM.GetNextElement(child);
                    // password is expected right after username; if that check fails, user is
                    // still set and password stays null, and GetReader then builds credentials
                    // with a null password.
                    if (digester.CheckRequiredChildElement(msg, child, "http://namespace.brilerix.com/amf",
                        "password", "pass word"))
                    {
                        password = BrileRix.Xmlaccess.Xml.DOM.GetText(child);
                    }
                }

                // create response
                XmlDocument respDoc = DocumentInstanceFactory.NewDocument();
                // The response nests Envelope, Body and ap:getServicesFromWSDLResponse, and
                // declares the ap prefix on that last element.
                XmlElement respRootElm = SOAP.CreateEnvelope(respDoc);
                XmlElement respTopElm = SOAP.CreateBody(respRootElm);
                respTopElm = BrileRix.Xmlaccess.Xml.DOM.CreateChildElement(respTopElm, "http://namespace.brilerix.com/amf",
                    "ap", "getServicesFromWSDLResponse");
                BrileRix.Xmlaccess.Xml.DOM.AddNamespaceAttr(respTopElm, "ap", "http://namespace.brilerix.com/amf");

                // validate
                if (digester.HasErrors()) {
                    XmlElement errorElm = BrileRix.Xmlaccess.Xml.DOM.CreateChildElement(respTopElm, "http://namespace.brilerix.com/amf",
                        "ap", "error");

                    BrileRix.Xmlaccess.Xml.DOM.SetText(respDoc, errorElm, digester.GetErrorList().ToString());
                    // mission abort!
                } else 
                {
                    // read WSDL
                    WSDLReader wsdlReader = GetReader(respTopElm, wsdlURL, user, password);
                    // GetReader returns null only after writing its own error element, so
                    // BuildResponse runs only when the read succeeded.
                    if (wsdlReader != null)
                    {
                        BuildResponse(respTopElm, wsdlReader);
                    }
                }

                DocumentInstance respDocInst;
                respDocInst = DocumentInstanceFactory.Create(respDoc, false);
                // The response document goes back to the caller through the context under the key
                // "response", not through the return value.
                ctx.Add("response", respDocInst);

                return  Result.STOP_PHASE; // response, skip lookup and response create that has been done.
            }

            private WSDLReader GetReader(XmlElement respTopElm, String wsdlURL, String username,
                String password)
            {

                // create data objects
                WSDLReader reader = new WSDLReader();
                UserPasswordCredentials cred = null;
                // Credentials are attached only when a user name was given; the password may still
                // be null.
                if (username != null) {
                    cred = new BasicUserPassword(username, password);
                    reader.SetCredentials(cred);
                }
                try {
                    // A read can fail either by exception or by leaving errors in the reader; both
                    // paths append an error element and return null.
                    reader.Read(new JUrl(wsdlURL));

                    if (reader.HasErrors()) {
                        XmlElement err = BrileRix.Xmlaccess.Xml.DOM.CreateChildElement(respTopElm, "http://namespace.brilerix.com/amf",
                            "ap", "error");
                        BrileRix.Xmlaccess.Xml.DOM.SetText(err, reader.GetErrors().ToString());
                        reader = null;
                    }
                } catch (UriFormatException) {
                    // check for a local file
                    String str = "Malformed URL : " + Support.ToString(wsdlURL);
                    reader = null;
                    // str keeps the generic "Malformed URL" text when the local read throws
                    // IOException; a WSDLFileException replaces it with that exception's text.
                    try {
                        reader = new WSDLReader();
                        reader.Read(wsdlURL);
                    } catch (IOException) {
                        reader = null;
                    } catch (WSDLReader.WSDLFileException wwe) {
                        str = wwe.ToString();
                        reader = null;
                    }
                    // An error element is added only if the local read failed; a successful local
                    // read returns the reader without checking HasErrors.
                    if (reader == null) {
                        XmlElement err = BrileRix.Xmlaccess.Xml.DOM.CreateChildElement(respTopElm, "http://namespace.brilerix.com/amf",
                            "ap", "error");
                        BrileRix.Xmlaccess.Xml.DOM.SetText(err, str);
                    }
                } catch (WSDLReader.WSDLAuthException e) {
                    // Authentication failures are reported under the element name
                    // authenticationError rather than error.
                    XmlElement err = BrileRix.Xmlaccess.Xml.DOM.CreateChildElement(respTopElm, "http://namespace.brilerix.com/amf",
                        "ap", "authenticationError");
                    BrileRix.Xmlaccess.Xml.DOM.SetText(err, e.ToString());
                    reader = null;
                } catch (Exception throwable) {
                    // Any other exception from the read is reported as an error element holding
                    // its ToString text; this catch comes last so the specific handlers above take
                    // precedence.
                    XmlElement err = BrileRix.Xmlaccess.Xml.DOM.CreateChildElement(respTopElm, "http://namespace.brilerix.com/amf",
                        "ap", "error");
                    BrileRix.Xmlaccess.Xml.DOM.SetText(err, throwable.ToString());
                    reader = null;
                }
                return reader;
            }

            private void BuildResponse(XmlElement respTopElm, WSDLReader reader) {

                // respTopElm is rebound to the new wsdlInformation element, so both the services
                // list and the namespaces list are created under it.
                respTopElm = BrileRix.Xmlaccess.Xml.DOM.CreateChildElement(respTopElm, "http://namespace.brilerix.com/amf","ap", "wsdlInformation");
                XmlElement services = BrileRix.Xmlaccess.Xml.DOM.CreateChildElement(respTopElm, "http://namespace.brilerix.com/amf","ap", "services");
                // Services are added in the order the reader's iterator yields them, each through
                // AddService.
                IJIterator iter = reader.GetServices().Iterator();
                while (iter.HasNext()) {
                    Service svc = (Service) iter.Next();
                    AddService(services, svc);
                }
                // The services variable is reused to hold the namespaces container that
                // AddNamespaces fills.
                services = BrileRix.Xmlaccess.Xml.DOM.CreateChildElement(respTopElm, "http://namespace.brilerix.com/amf",
                    "ap", "namespaces");
                AddNamespaces(services, reader);

            }

            /**
             * Right wrong way to do things
             * What we want are all active (in scope) namespaces
             * What WSDLReader gives us is all defined namespaces
             * which are much more inclusive
             */
            private void AddNamespaces(XmlElement nsElm, WSDLReader reader) {
                BrileRix.Xmlaccess.DocumentInstance docInstance = reader.GetDocumentInstance(); 
                // If the reader has no document instance, the namespaces element stays empty.
                if(docInstance!=null) {
                    // //namespace::* yields every in-scope namespace node of every element, so the
                    // same prefix and URI pair repeats; the tree set removes repeats through
                    // NSDecl comparison and orders the rest. For example, tns bound to one URI on
                    // ten elements gives one entry, while tns bound to two different URIs gives
                    // two entries ordered by URI.
                    JTreeSet sortedNSList = new JTreeSet();
                    try {
                        BrileRix.Xmlaccess.XPathExpression exp = XPathExpressionFactory.Create("//namespace::*", null);
                        BrileRix.Xmlaccess.Intrinsics.XPathObject xobj = docInstance.Evaluate(exp);
                        NodeIterator itr = xobj.AsNodeSet();
                        XmlNode next = itr.NextNode();
                        while(next!=null) {
                            String prefix = next.LocalName;
                            // The test ignores case and matches any prefix that begins with xml,
                            // such as xmlns or XMLfoo; the default namespace has an empty
                            // LocalName and is kept with prefix "".
                            if(!prefix.ToLower().StartsWith("xml"))
                                // you can't ovverride xml prefix, either 
                                // you get in error or it is ignored 
                                sortedNSList.Add(new NSDecl(prefix, next.Value));
                            next = itr.NextNode();
                        }
                    } catch(System.Xml.Xsl.XsltException) {
                        // no namespaces defined case, XPath complains without saying why
                        return;
                    }
                    // Each sorted entry becomes an ap:namespace element with ap:prefix and
                    // ap:namespaceURI text children.
                    IJIterator i = sortedNSList.Iterator();
                    while(i.HasNext()) {
                        NSDecl decl = (NSDecl) i.Next();
                        XmlElement nsDeclElm = BrileRix.Xmlaccess.Xml.DOM.CreateChildElement(nsElm, "http://namespace.brilerix.com/amf",
                            "ap", "namespace");
                        BrileRix.Xmlaccess.Xml.DOM.CreateChildTextElement(nsDeclElm, "http://namespace.brilerix.com/amf",
                            "ap", "prefix", decl.M_prefix);
                        BrileRix.Xmlaccess.Xml.DOM.CreateChildTextElement(nsDeclElm, "http://namespace.brilerix.com/amf",
                            "ap", "namespaceURI", decl.M_namespace);
                    }
                }
            }
            /// <summary>
            /// Pairs a prefix with a namespace URI and orders the pairs so AddNamespaces can keep
            /// them sorted in a JTreeSet without repeats.
            /// </summary>
            internal class NSDecl : IComparable {
                internal String M_prefix;
                internal String M_namespace;
                internal NSDecl( String prefix, String nspace ) {
                    M_prefix = prefix;
                    M_namespace = nspace;
                }
                public override int GetHashCode() {
                    return base.GetHashCode();
                }
                public override bool Equals(object obj) {
                    // Equality follows CompareTo, so two entries with the same prefix and URI
                    // count as equal.
                    return CompareTo(obj) == 0;
                }
                /// <summary>
                /// Compares by prefix first, with a null prefix placed before any non-null one,
                /// then by URI; obj must be an NSDecl. For example, ("a","urn:z") sorts before
                /// ("b","urn:a"), and ("a","urn:a") sorts before ("a","urn:b").
                /// </summary>
                public virtual int CompareTo( Object obj ) {
                    NSDecl d = (NSDecl)obj;
                    if (M_prefix==null && d.M_prefix!=null )
                        return -1;
                    if (M_prefix!=null && d.M_prefix==null )
                        return 1;
                    int i = M_prefix.CompareTo( d.M_prefix );
                    if ( i != 0 )
                        return i;
                    return M_namespace.CompareTo( d.M_namespace );
                }
            }
            private void AddService(XmlElement services, Service svc) {
                XmlElement service = BrileRix.Xmlaccess.Xml.DOM.CreateChildElement(services, 
                    "http://namespace.brilerix.com/amf","ap", "service");
                // The service name is written as a QName element, not as plain text as port names
                // are.
                BrileRix.Xmlaccess.Xml.DOM.CreateChildQNameElement(service, "http://namespace.brilerix.com/amf",
                    "ap", "name", svc.GetName());
                // service is rebound to the ports container, so each port is appended under
                // ap:ports.
                service = BrileRix.Xmlaccess.Xml.DOM.CreateChildElement(service, "http://namespace.brilerix.com/amf",
                    "ap", "ports");
                IJIterator iter = svc.GetPorts().Iterator();
                while (iter.HasNext()) {
                    Port port = (Port) iter.Next();
                    AddPort(service, port);
                }
            }

            private void AddPort(XmlElement portsElm, Port port) {
                XmlElement portElm;
                Binding binding = port.GetBinding();

                portElm = BrileRix.Xmlaccess.Xml.DOM.CreateChildElement(portsElm, "http://namespace.brilerix.com/amf",
                    "ap", "port");
                BrileRix.Xmlaccess.Xml.DOM.CreateChildTextElement(portElm, "http://namespace.brilerix.com/amf",
                    "ap", "name", port.GetName());
                
                // When no Protocol is found for the binding, the port is marked unsupported with
                // application protocol UNKNOWN; otherwise it is marked management and given the
                // protocol's name.
                Protocol prot = Protocol.FindProtocol(binding);
				String sup; // supported
                String pprot;
                if(prot==null) {
					sup = "unsupported";
                    pprot = "UNKNOWN";
                } else {
					sup = "management";
                    pprot = prot.GetName();
                }
                BrileRix.Xmlaccess.Xml.DOM.CreateChildTextElement(portElm, "http://namespace.brilerix.com/amf",
                    "ap", "supports", sup);
                BrileRix.Xmlaccess.Xml.DOM.CreateChildTextElement(portElm, "http://namespace.brilerix.com/amf",
                    "ap", "applicationProtocol", pprot);
                BrileRix.Xmlaccess.Xml.DOM.CreateChildTextElement(portElm, "http://namespace.brilerix.com/amf",
                    "ap", "transportProtocol", binding.GetTransportProtocolName());

                // portElm is rebound to the operations container, and one child is added per
                // binding operation in iterator order.
                portElm = BrileRix.Xmlaccess.Xml.DOM.CreateChildElement(portElm, "http://namespace.brilerix.com/amf",
                    "ap", "operations");
                IJIterator iter = binding.GetOperations().Iterator();
                while (iter.HasNext()) {
                    OperationExtension op = (OperationExtension) iter.Next();
                    AddOperation(portElm, op);
                }
            }

            private void AddOperation(XmlElement opsElm, OperationExtension opExt) {
                XmlElement op = BrileRix.Xmlaccess.Xml.DOM.CreateChildElement(opsElm, "http://namespace.brilerix.com/amf",
                    "ap", "operation");
                BrileRix.System_Mappings.Xml_Mappings.XmlElement.setAttribute(op, "name", opExt.GetOperation().GetName());
                // The type attribute comes from AbstractOperation.getType applied to whether the
                // operation is one-way.
                BrileRix.System_Mappings.Xml_Mappings.XmlElement.setAttribute(op, "type", AbstractOperation.getType(opExt.IsOneWay()));
            }
        }


        /**
         * Message handler for the getWebServiceWSDL message
         */
        internal class GetWebServiceWSDLAction : Action{
            /** 
             * Constructor name 
             */
            internal GetWebServiceWSDLAction() :base("com.brilerix.GetWebServiceWSDL Action") {
                // let baseclass do it
            }

            /**
             * Return manual description of this action
             */
            public override String GetSynopsis() {
                // Matches the message name this handler is registered under in
                // RegisterMessageHandlers.
                return "getWebServiceWSDL";
            }

            /** 
             * Get a response document with the current status
             * @param ctx message context in which this action is run
             */
            public override Result Notify(Context ctx) {
                XmlElement msg = (XmlElement) ctx.GetMessageBody();
                if(msg == null) {
                    throw new System.SystemException("getWebServiceWSDL passed null msg");
                }
                BrileRix.Xmlaccess.Digester.Digester digester = new StandardDigester();
                QName wsQName = null;
                bool imports = false;
                // Holds a namespace resolution error, so that it can become its own fault instead
                // of escaping from Notify.
                BrileRix.Xmlaccess.Xml.QName.UnknownNamespaceException qnameEx = null;

                // body
                BrileRix.Xmlaccess.Xml.DOM.GetAttr(msg, null, "version"); // not yet used
                XmlElement child = BrileRix.Xmlaccess.Xml.DOM.GetFirstChildElement(msg);
                if (!digester.CheckRequiredChildElement(msg, child, "http://namespace.brilerix.com/amf",
                    "getWebServiceWSDL", "getWebServiceWSDL request"))
                {
                    // As in the other handler, a missing or wrong wrapper throws instead of
                    // producing a fault response.
                    throw new System.SystemException("getWebServiceWSDL passed wrong msg");
                }
                msg = child;
                // children of msg
                child = BrileRix.Xmlaccess.Xml.DOM.GetFirstChildElement(msg);
                if (digester.CheckRequiredChildElement(msg, child, "http://namespace.brilerix.com/amf",
                    "webServiceName", "web service name"))
                {

                    try {
                        // The text is parsed as a QName and resolved against the namespaces in
                        // scope at child; an unknown prefix is stored in qnameEx.
                        wsQName = new QName(BrileRix.Xmlaccess.Xml.DOM.GetText(child), child);
                    } catch (BrileRix.Xmlaccess.Xml.QName.UnknownNamespaceException une) {
                        qnameEx = une;
                    }
                }

                child = BrileRix.Xmlaccess.Xml.DOM.GetNextElement(child);
                // returnImports is optional; imports stays false when the element is missing or
                // its text gives no boolean.
                if (child != null && digester.CheckRequiredChildElement(msg, child, "http://namespace.brilerix.com/amf",
                    "returnImports", "return imports"))
                {

                    JBoolean JImports = digester.GetRequiredTextAsBoolean(child, "return imports");
                    if (JImports != null) {
                        imports = JImports.BooleanValue();
                    }
                }

                XmlDocument respDoc = DocumentInstanceFactory.NewDocument();
                XmlElement respRootElm = SOAP.CreateEnvelope(respDoc);
                XmlElement body = SOAP.CreateBody(respRootElm);
                // Faults are checked in order: a namespace error wins even if the digester also
                // has errors, then any digester error gives a generic Client fault, and only
                // otherwise is the service looked up.
                if (qnameEx != null) {
                    SOAP.CreateFaultFromThrowable(body, "Client", 
                        "Invalid namespace for web service name", null, qnameEx);
                } else if (digester.HasErrors()) {
                    SOAP.CreateFault(body, "Client", "Invalid getWebServiceWSDL request", null, null);
                } else {
                    AgentConfig cfg = ctx.GetConfig();
                    WebService ws = cfg.GetWebService(wsQName);
                    if(ws == null) {
                        String ns = wsQName.GetNamespace();
                        // A service QName without a namespace is shown in the fault with the
                        // localized unnamed-configuration text.
                        if(ns == null) {
                            ns = M_txtMgr.GetText("unnamed-configuration");
                        }
                        SOAP.CreateFault(body, "Client", M_txtMgr.GetFormatted("webservice-not-found",
                            wsQName.GetLocalname() 
                            , ns),
                            null, null);
                    } else
                    {
                        BuildResponse(ctx, body, ws, imports);
                    }
                }
                        
                DocumentInstance respDocInst;
                respDocInst = DocumentInstanceFactory.Create(respDoc, false);
                ctx.Add("response", respDocInst);

                return Result.STOP_PHASE; // response has been built here
            }

            internal virtual void BuildResponse(Context ctx, XmlElement body, WebService theWS, 
                bool doImports) 
            {
                // Only a UserWebService is served; any other kind of web service gets a
                // Server.IllegalState fault.
                if (!(theWS is UserWebService)) {
                    SOAP.CreateFault(body, "Server.IllegalState",
                        "The web service "+BrileRix.Framework.Support.ToString(theWS.GetQName())+" is not a user web service.",
                        null, null);
                } else 
                {
                    UserWebService ws = (UserWebService) theWS;
                    // The persistent store is tried first; a null result, whether from a missing
                    // collection, a missing file or a failure while copying, falls back to reading
                    // the WSDL directly.
                    XmlElement pMessage = UsePersistentStore( ctx, ws, body, doImports );
                    if (pMessage != null) 
                    {
                        // UsePersistentStore builds its element detached in the body's document,
                        // so it must be attached here, while ReadDirectly attaches its own
                        // elements.
                        BrileRix.System_Mappings.Xml_Mappings.XmlNode.appendChild(body, pMessage);
                    } else 
                    {
                        ReadDirectly(ctx, ws, body, doImports);
                    }
                }
            }

            internal virtual XmlElement UsePersistentStore( Context ctx, UserWebService ws,
                XmlElement parent, bool doImports ) 
            {
                //computes the message from the persistent files stored by the PersistentWSDLCollection
                AgentConfigStandard cf = (AgentConfigStandard) ctx.GetConfig();
                Backplane bp = cf.GetBackplane();
                // Under the lock the configuration is fetched again from the backplane instead of
                // using the one from ctx.
                lock (bp.GetConfigurationLock()) {
                    cf = (AgentConfigStandard) bp.GetConfig();
                    // Returning null in either case makes BuildResponse fall back to ReadDirectly.
                    if (cf.M_wsdlCollection == null)
                        return null;
                    // The stored top-level file is looked up by the service's target WSDL URI.
                    PersistentFile rw = cf.M_wsdlCollection.GetTopLevelFile(ws.GetTargetWSDL());
                    if (rw == null)
                        return null;
                    XmlDocument respDoc = parent.OwnerDocument;
                    // Created with CreateElement, not as a child, so on failure nothing partial
                    // has been added to the body.
                    XmlElement response = BrileRix.Xmlaccess.Xml.DOM.CreateElement(respDoc,
                        "http://namespace.brilerix.com/amf", "ap", "getWebServiceWSDLResponse");
                    BrileRix.Xmlaccess.Xml.DOM.AddNamespaceAttr(response, "ap", "http://namespace.brilerix.com/amf");

                    XmlElement wsdlCollectionElm = BrileRix.Xmlaccess.Xml.DOM.CreateChildElement(response,
                        "http://namespace.brilerix.com/amf", "ap", "wsdlCollection");
                    try {
                        XmlElement wsdlElm = BrileRix.Xmlaccess.Xml.DOM.CreateChildElement(wsdlCollectionElm,
                            "http://namespace.brilerix.com/amf", "ap", "wsdl");
                        BrileRix.System_Mappings.Xml_Mappings.XmlElement.setAttribute(wsdlElm, "url", rw.GetUri());
                        AddCData(rw, wsdlElm);
                        XmlElement filesElm = BrileRix.Xmlaccess.Xml.DOM.CreateChildElement
                            (wsdlCollectionElm, "http://namespace.brilerix.com/amf", "ap", "files");
                        // The files element is always present and stays empty unless imports were
                        // requested.
                        if (doImports) {
                            IJIterator itr = rw.GetIncludes().Iterator();
                            while (itr.HasNext()) {
                                PersistentFile include = (PersistentFile) itr.Next();
                                XmlElement includeElm = BrileRix.Xmlaccess.Xml.DOM.CreateChildElement(filesElm,
                                    "http://namespace.brilerix.com/amf", "ap", "file");
                                BrileRix.System_Mappings.Xml_Mappings.XmlElement.setAttribute(includeElm, "url", include.GetUri());
                                AddCData(include, includeElm);
                            }
                        }
                        return response;
                    } catch (Exception) {
                        // Any failure while copying file contents drops the partial response and
                        // makes the caller fall back to ReadDirectly.
                        return null;
                    }
                }
            }

            internal virtual void AddCData(PersistentFile f, XmlElement e) {
                // Reads the file as UTF-8 in chunks of up to 4096 characters and calls SetCDATA
                // once per chunk; a 10000-character file can give chunks of 4096, 4096 and 1808.
                // An exception here propagates to the catch in UsePersistentStore.
                char[] cl = new char[4096];
                JInputStreamReader r = new JInputStreamReader(f.GetInputStream(), "UTF-8");
                int i;
                while ((i = r.Read(cl)) != -1) {
                    BrileRix.Xmlaccess.Xml.DOM.SetCDATA(e, StringSupport.CreateString(cl, 0, i));
                }
                r.Close();
            }

            internal virtual void ReadDirectly( Context ctx, UserWebService ws, XmlElement body,
                bool doImports ) 
            {
                // The service's own reader serves only as an existence check and as the source of
                // credentials; a new reader with include and schema collection turned on reads the
                // target WSDL again.
                WSDLReader reader = ws.M_wsdlReader;
                if (reader == null) {
                    SOAP.CreateFault(body, "Server.IllegalState", 
                        "The web service "+BrileRix.Framework.Support.ToString(ws.GetQName())+" does not have a reader.",
                        null, null);
                } else 
                {
                    XmlElement response = BrileRix.Xmlaccess.Xml.DOM.CreateChildElement(body,
                        "http://namespace.brilerix.com/amf", "ap", "getWebServiceWSDLResponse");
                    BrileRix.Xmlaccess.Xml.DOM.AddNamespaceAttr(response, "ap", "http://namespace.brilerix.com/amf");

                    XmlElement wsdlCollectionElm = BrileRix.Xmlaccess.Xml.DOM.CreateChildElement(response,
                        "http://namespace.brilerix.com/amf", "ap", "wsdlCollection");
                    WSDLReader imp = new WSDLReader();
                    imp.SetCredentials(reader.GetCredentials());
                    imp.SetCollectIncludes(true);
                    imp.SetCollectSchema(true);
                    String type = ""; // default in a catch to aid in debugging
                    try {
                        imp.Read(new JUrl(ws.GetTargetWSDL()));
                        DocumentInstance doc = imp.GetDocumentInstance();
                        // With no document, the partly built response is removed, so the body
                        // holds only the fault.
                        if (doc == null) {
                            BrileRix.System_Mappings.Xml_Mappings.XmlNode.removeChild(body, response);
                            SOAP.CreateFault(body, "Server.IllegalState",
                                "The web service "+BrileRix.Framework.Support.ToString(ws.GetQName())+" does not have a WSDL document.",
                                null, null);
                            return;
                        }

                        // The identity transform turns the parsed main WSDL into text for its
                        // CDATA section.
                        XSLTTransformer t= XSLTFactory.NewIdentityTransformer();
                        // type names the part being processed, first the main WSDL and then each
                        // include URI, so the fault text can say where processing stopped.
                        type = "main wsdl";
                        XmlElement wsdlElm = BrileRix.Xmlaccess.Xml.DOM.CreateChildElement(wsdlCollectionElm,
                            "http://namespace.brilerix.com/amf", "ap", "wsdl");
                        BrileRix.System_Mappings.Xml_Mappings.XmlElement.setAttribute(wsdlElm, "url", ws.GetTargetWSDL());
                        BrileRix.Xmlaccess.Xml.DOM.SetCDATA(wsdlElm, doc.TransformToString(t));
                        XmlElement filesElm = BrileRix.Xmlaccess.Xml.DOM.CreateChildElement
                            (wsdlCollectionElm, "http://namespace.brilerix.com/amf", "ap", "files");
                        if (doImports) {
                            IJIterator itr = imp.GetIncludes().Iterator();
                            while (itr.HasNext()) {
                                WSDLInclude include = (WSDLInclude) itr.Next();
                                String str = include.GetString();
                                type = include.GetAbsoluteUri();
                                // Includes with no string content are skipped, although type has
                                // already been set to their URI.
                                if (str == null) {
                                    continue;
                                }
                                XmlElement includeElm = BrileRix.Xmlaccess.Xml.DOM.CreateChildElement(filesElm,
                                    "http://namespace.brilerix.com/amf", "ap", "file");
                                BrileRix.System_Mappings.Xml_Mappings.XmlElement.setAttribute(includeElm, "url", include.GetAbsoluteUri());
                                BrileRix.Xmlaccess.Xml.DOM.SetCDATA(includeElm, str);
                            }
                        }
                    } catch (Exception throwable) {
                        // The partial response is removed so that the body carries only the fault
                        // and no half-built result.
                        BrileRix.System_Mappings.Xml_Mappings.XmlNode.removeChild(body, response);
                        SOAP.CreateFaultFromThrowable(body, "Server.UnexpectedException",
                            "Error processing "+BrileRix.Framework.Support.ToString(type)+
                            " for web service "+BrileRix.Framework.Support.ToString(ws.GetQName()),
                            null, throwable );
                    }
                }
            }
        }
        internal static void RegisterMessageHandlers(MessagingSystem ms) {
            // Each message name is bound to a single handler instance that serves every message
            // with that name.
            ms.RegisterMessageHandler("getServicesFromWSDL", new GetServicesFromWSDLAction(),true);
            ms.RegisterMessageHandler("getWebServiceWSDL", new GetWebServiceWSDLAction(),true);
        }
    } 
}
