/*
 * Describes a web service in the model. It extends the shared web service type with an agent, an
 * agent configuration namespace, an id, an underlying service name, a managed endpoint and a
 * binding protocol. Init reads these values and each child operation from an XML element.
 * PopulateDocument writes them back as attributes, skipping null values, and writes the id only
 * when it differs from the full name, so reading the element back restores the same id. Validate
 * adds each problem it finds to an error collection instead of throwing, then has each operation
 * validate itself.
 */
using System;
using System.Xml;

using BrileRix.Wsutility.Wsdl;
using BrileRix.Xmlaccess.Xml;
using BrileRix.Framework.Util;
using BrileRix.Xmlaccess;
using BrileRix.Metadata;
using BrileRix.Metadata.Impl;
using XmlMappings = BrileRix.System_Mappings.Xml_Mappings;
using BrileRix.Framework.Lang;

namespace BrileRix.Wsm.Model {
    using DOM = BrileRix.Xmlaccess.Xml.DOM;
    [Serializable]
    public class WebServiceDef : WebServiceImpl , Validatable{
        //
        // private ----------------------------------------------------------------
        //
        private OmAgent     MAgent;
        /// <summary>
        /// Comes from the agentConfigNS attribute. Validate reports an error when it is null or
        /// empty.
        /// </summary>
        private String      MConfigNS;
        /// <summary>
        /// Init sets this to the full name when the id attribute is missing or empty. GetIdNumber
        /// parses whatever text follows the full name.
        /// </summary>
        private String      MId;
        /// <summary>
        /// Comes from the service attribute. Validate requires it to be non-empty.
        /// </summary>
        private String      MUnderlyingSvc;
        /*
         * Hold the managed endpoint of the web service.
         *
         * @since 2.9
         * */
        private String      MManagedEP;
        /*
         * Hold the binding protocol HTTP/HTTPS of the underlying svc.
         *
         * @since 2.9
         * */
        private String      MBindingProtocol;
        
        /// <summary>
        /// The base call passes wsdlUrl before port, which is not the order of this constructor's
        /// parameters. The last base argument is null. The id starts out equal to the name.
        /// </summary>
        public WebServiceDef (String name, String port, String wsdlUrl, String service)
            : base (name, wsdlUrl, port, null) {
            _AP_Init ();
            MId = name;
            MUnderlyingSvc = service;
        }
        
        /// <summary>
        /// Runs the four-argument constructor first, then replaces the name-derived id with the id
        /// passed in.
        /// </summary>
        public WebServiceDef (String name, String id, String port, 
            String wsdlUrl, String service)
            : this (name, port, wsdlUrl, service) {
            MId = id;
        }
        
        /*
         * @return the underlying web service endpoint.
         * */
        public virtual String GetManagedEndpoint () {
            return MManagedEP;
        }

        /*
         * @param managedEP the managedEP to the set
         * */
        public virtual void SetManagedEndpoint (String managedEP) {
            this.MManagedEP = managedEP;
        }

        /*
         * @return the bindingProtocol either HTTPS/HTTP
         * */
        public virtual String GetBindingProtocol () {
            return MBindingProtocol;
        }

        /*
         * @param bindingProtocol the bindingProtocol to the set HTTP/HTTPS.
         * */
        public virtual void SetBindingProtocol (String bindingProtocol) {
            this.MBindingProtocol = bindingProtocol;
        }

        /*
         * @return Returns the underlyingSvc.
         * */
        public virtual String GetUnderlyingSvc () {
            return MUnderlyingSvc;
        }
        
        /// <summary>
        /// Orders services by id alone. The argument must be a WebServiceDef, or the cast throws.
        /// </summary>
        public override int CompareTo (Object o) {
            WebServiceDef service = (WebServiceDef) o;
            return GetId().CompareTo (service.GetId());
        }
        
        /// <summary>
        /// The agent is passed in rather than read from XML, even though PopulateDocument writes it
        /// as agentRef. Call this only after the base type can answer GetFullName, because the id
        /// fallback needs the full name.
        /// </summary>
        public virtual void Init (DocumentInstance di, XmlElement wsElem
            ,OmAgent agent) {
            base.Init (di, wsElem);
            
            MConfigNS      = DOM.GetAttr (wsElem, null, "agentConfigNS");
            MManagedEP     = DOM.GetAttr (wsElem, null, "managedEP");
            MBindingProtocol = DOM.GetAttr (wsElem, null, "bindingProtocol");
            MId            = DOM.GetAttr (wsElem, null, "id");
            MUnderlyingSvc = DOM.GetAttr (wsElem, null, "service");

            // Missing and empty ids are treated the same way. Either one falls back to the full
            // name, so GetIdNumber then returns -1.
            if (MId == null || MId.Length == 0) {
                MId = GetFullName ();
            }
            MAgent = agent;
            
            XmlElement operationsElm, opElm;
            
            // The first child element is taken as the container for the operations. Each of its
            // child elements becomes one operation.
            operationsElm = DOM.GetFirstChildElement (wsElem);
            for (opElm = DOM.GetFirstChildElement (operationsElm);
                 opElm != null;
                 opElm = DOM.GetNextElement (opElm)) {
                String name = DOM.GetAttr (opElm, null, "name");
                // The operation is created with its name and this service, and its own Init then
                // reads the rest of its element. AddOperation runs only after Init has finished.
                WebServiceOperationDef op = new WebServiceOperationDef (name, this);
                op.Init (di, opElm, this);
                AddOperation (op);
            }
        }
        
        public override XmlElement PopulateDocument (XmlDocument doc, XmlNode parent
            ,String prefix, String @namespace, Boolean skipVNodeCache) {
            XmlElement wsElem = base.PopulateDocument (doc, parent, prefix, @namespace, skipVNodeCache);
            if (MAgent != null) {
                XmlMappings.XmlElement.setAttribute (wsElem, "agentRef", MAgent.GetFullName ());
            }
            if (MConfigNS != null) {
                XmlMappings.XmlElement.setAttribute (wsElem, "agentConfigNS", MConfigNS);
            }
            // The id is left out when it equals the full name. Init derives the same value when
            // the attribute is absent, so nothing is lost.
            if (!MId.Equals (GetFullName ())) {
                XmlMappings.XmlElement.setAttribute (wsElem, "id", MId);
            }
            if (MManagedEP != null) {
                XmlMappings.XmlElement.setAttribute (wsElem, "managedEP", MManagedEP);
            }
            if (MUnderlyingSvc != null) {
                XmlMappings.XmlElement.setAttribute (wsElem, "service", MUnderlyingSvc);
            }
            if (MBindingProtocol != null) {
                XmlMappings.XmlElement.setAttribute (wsElem, "bindingProtocol", MBindingProtocol);
            }
			return wsElem;
		}

        /**
         * Returns a JArrayList of the operations defined for this web service.
         *
         * @returns a <code>List</code> of <code>WebServiceOperationDef</code>
         *      instances.
         */
        public virtual JArrayList GetWebServicesOperationDefList () {
            return new JArrayList (GetOperations());
        }
        public virtual JArrayList GetSortedOperations () {
            JArrayList ops = new JArrayList (GetOperations());
            // The sort uses the operations' own ordering, which this class does not define.
            JCollections.Sort (ops);
            return ops;
        }
        
        public virtual WebServiceOperationDef
        GetWebServiceOperationDef (String name) {
            return (WebServiceOperationDef) GetOperation (name);
        }
        
        public virtual void AddWebServiceOperationDef (WebServiceOperationDef wsopdf) {
            AddOperation (wsopdf);
        }
        
        /**
         * Ensures this context is valid; each problem found is added to errors.
         */
        public virtual void Validate (ExceptionManager model,IJCollection errors) {
            // Each check adds a message and moves on, so one call can report several problems at
            // once.
            String fullName = GetFullName ();
            if (fullName == null || fullName.Length == 0) {
                errors.Add ("Web service has a null or empty name");
            }
            String configNS = GetConfigNS ();
            if (configNS == null || configNS.Length == 0) {
                errors.Add ("Web service has a null or empty configuration namespace");
            }
            String underlyingSvc = GetUnderlyingSvc ();
            if (underlyingSvc == null || underlyingSvc.Length == 0) {
                errors.Add ("Web service has a null or empty underlying service name");
            }
            // A non-null agent must also be known to the model under its full name, or an error is
            // added.
            OmAgent agent = GetAgent ();
            if (agent == null) {
                errors.Add ("Web service " + fullName + " has a null agent reference");
            } else if (model.GetAgent(agent.GetFullName()) == null) {
                errors.Add ("Web service " + fullName + " references an agent that is " +
                            "unknown to the model");
            }
            IJCollection ops = GetOperations ();
            if (ops == null) {
                errors.Add ("Web service " + fullName + " has a null or empty list "
                            + "of operations");
            }
            // Each operation appends its own errors to the same collection.
            IJIterator iter = ops.Iterator ();
            while ( iter.HasNext() ) {
                WebServiceOperationDef wsOpDef = (WebServiceOperationDef) iter.Next ();
                wsOpDef.Validate (model,errors);
            }
        }
        
        /*
         * @see BrileRix.Metadata.Impl.OmObjectImpl.GetId()
         * */
        public override String GetId () {
            return MId;
        }
        
        public virtual int GetIdNumber () {
            // The id is split at the length of the full name. For example, full name "Orders" with
            // id "Orders3" gives Substring(6) = "3", so the method returns 3. An id equal to the
            // full name returns -1.
            if (MId.Equals (GetFullName ())) {
                return -1;
            } else {
                return JInteger.ParseInt (MId.Substring (GetFullName().Length));
            }
        }

        public virtual void SetId (String id) {
            MId = id;
        }

        public virtual OmAgent GetAgent () {
            return MAgent;
        }

        public virtual void SetAgent (OmAgent agent) {
            this.MAgent = agent;
        }

        public virtual String GetConfigNS () {
            return MConfigNS;
        }

        public virtual void SetConfigNS (String configNS) {
            this.MConfigNS = configNS;
        }
        
        
        /// <summary>
        /// Clears every field before a constructor assigns the values it was given.
        /// </summary>
        private void _AP_Init () {
            MAgent = null;
            MConfigNS = null;
            MId = null;
            MUnderlyingSvc = null;
            MManagedEP = null;
            MBindingProtocol = null;
        }
    }
}
