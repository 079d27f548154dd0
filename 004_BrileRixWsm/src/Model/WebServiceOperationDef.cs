/*
 * Holds one operation of a web service: its one-way flag, the VNode maps for the request and
 * response messages, an optional list of fault maps, and correlation groups. Init reads the oneWay
 * attribute and then looks for cached request-map and response-map elements. After that it reads
 * request and response sample messages, which replace the cached maps when present because they
 * are set later. PopulateDocument writes the operation element and, unless told to skip them, the
 * cached request and response maps. Faults and correlation groups are not written there. Validate
 * checks the name and that the owning service still exists in the model.
 */
using System;
using System.Text;
using System.Xml;

using BrileRix.Logging;
using BrileRix.Xmlaccess;
using BrileRix.Xmlaccess.Xml;
using BrileRix.Wsutility.Wsdl;
using BrileRix.Metadata;
using BrileRix.Metadata.Impl;
using BrileRix.XmlSchema.Vmap;
using BrileRix.Framework.Util;
using XmlMappings = BrileRix.System_Mappings.Xml_Mappings;
using BrileRix.Framework.Lang;

namespace BrileRix.Wsm.Model {
    using DOM = BrileRix.Xmlaccess.Xml.DOM;
    [Serializable]
    public class WebServiceOperationDef : OperationImpl , Validatable{
        //
        //
        //
        //          STATIC
        //
        //
        //
        private static Logger Lgr = Logger.GetLogger("com.brilerix.wsm.model.WebServiceOperationDef");

        //
        //
        //
        //          MEMBER
        //
        //
        //

        /**
         * @serial
         */
        private Boolean MIsOneWay;

        /**
         * @serial
         */
        private VNode RequestVNode;

        /**
         * @serial
         */
        private VNode ResponseVNode;

        /**
         * @serial
         */
        private JArrayList FaultVNodes;
        
        /**
         * @serial
         */
        private JArrayList CorrelationGroups;
        
        /// <summary>
        /// The base receives the owning service first, then the name, then null. _AP_Init then
        /// clears the flag, the maps and the fault list.
        /// </summary>
        public WebServiceOperationDef (String name, WebServiceImpl _ws)
            : base (_ws, name, null) {

            _AP_Init ();
        }

        /*
         * 
         * 
         *
         * Methods
         *
         *
         *
         */
        public virtual WebServiceDef GetWebServiceDef () {
            // The cast holds when the owner is a WebServiceDef, which is what WebServiceDef.Init
            // passes when it builds operations.
            return (WebServiceDef) GetWebService ();
        }

        public virtual Boolean IsOneWay () {
            return MIsOneWay;
        }

        public virtual void SetOneWay (Boolean oneWay) {
            this.MIsOneWay = oneWay;
        }

        public virtual VNode GetRequest () {
            return RequestVNode;
        }

        public virtual void SetRequest (VNode value) {
            this.RequestVNode = value;
        }

        public virtual VNode GetResponse () {
            return ResponseVNode;
        }


        public virtual void SetResponse (VNode value) {
            this.ResponseVNode = value;
        }

        /// <summary>
        /// Returns 0 when no fault has been added, because the list is only created on the first
        /// AddFault.
        /// </summary>
        public virtual int GetNumFaults () {
            int result = 0;
            if (FaultVNodes != null) {
                result = FaultVNodes.Size ();
            }
            return result;
        }

        /// <summary>
        /// Creates the list on first use, so an operation without faults keeps FaultVNodes null.
        /// </summary>
        public virtual void AddFault (VNode value) {
            if (FaultVNodes == null) {
                FaultVNodes = new JArrayList ();
            }
            FaultVNodes.Add (value);
        }

        /// <summary>
        /// Returns null instead of throwing when the index is out of range or there are no faults.
        /// For example, with two faults index 2 gives null, while index 1 gives the second fault.
        /// </summary>
        public virtual VNode GetFault (int index) {
            VNode result = null;
            if (FaultVNodes != null) {
                if (index >= 0 && index < FaultVNodes.Size ()) {
                    result = (VNode) FaultVNodes.Get (index);
                }
            }
            return result;
        }
        
        public virtual JArrayList GetCorrelationGroups()
        {
            return CorrelationGroups;
        }

        public virtual void SetCorrelationGroups(JArrayList correlationGroups)
        {
            this.CorrelationGroups = correlationGroups;
        }

        /// <summary>
        /// Logs each map that is present as XML under a heading, using the given indent plus one
        /// space.
        /// </summary>
        public override void Dump (String indent) {
            base.Dump (indent);

            StringBuilder sbuff;

            if (RequestVNode != null) {
                sbuff = new StringBuilder ();
                Lgr.Info (indent + " -Request-");
                RequestVNode.EmitXML (indent + " ", sbuff);
                Lgr.Info (sbuff.ToString ());
            }

            if (ResponseVNode != null) {
                sbuff = new StringBuilder ();
                Lgr.Info (indent + " -Response-");
                ResponseVNode.EmitXML (indent + " ", sbuff);
                Lgr.Info (sbuff.ToString ());
            }

            if (FaultVNodes != null) {
                VNode cur;
                int i = 0;
                int sz = FaultVNodes.Size ();
                while (i < sz) {
                    cur = (VNode) FaultVNodes.Get (i);
                    sbuff = new StringBuilder ();
                    // Headings count from 1, so index 0 is logged as "Fault 1".
                    Lgr.Info (indent + " -Fault " + (i+1) + "-");
                    cur.EmitXML (indent + " ", sbuff);
                    Lgr.Info (sbuff.ToString ());
                    i++;
                }
            }
        }

        public override XmlElement PopulateDocument (XmlDocument doc, XmlNode parent
            , String prefix, String @namespace, Boolean skipVNodeCache) {

            // The element name is built from the prefix. A prefix of "exm" gives "exm:operation"
            // in the given namespace.
            XmlElement elem = XmlMappings.XmlDocument.createElementNS
                (doc, @namespace, prefix + ":operation");
            String name = GetFullName ();
            if (name != null) {
                XmlMappings.XmlElement.setAttribute (elem, "name", name);
            }
            if (MIsOneWay) {
                XmlMappings.XmlElement.setAttribute (elem, "oneWay", "true");
            }

            // A newline text node goes into the parent just before the element, so each operation
            // starts on its own line in the output.
            XmlMappings.XmlNode.appendChild( parent,doc.CreateTextNode ("\n"));
            
            XmlMappings.XmlNode.appendChild (parent,elem);
            // When skipVNodeCache is true, only the bare operation element with its name and
            // oneWay attributes is written.
            if ( !skipVNodeCache ){
                if (RequestVNode != null) {
                    // The map sits inside a request-map wrapper. Init later reads the first
                    // element found under that wrapper back into a VNode.
                    XmlElement req = XmlMappings.XmlDocument.
                            createElementNS (doc, @namespace, prefix + ":request-map");
                        XmlMappings.XmlNode.appendChild (elem, req);
                        RequestVNode.PopulateDocument (doc, req);
                    }

                if (ResponseVNode != null) {
                    XmlElement resp = XmlMappings.XmlDocument.
                        createElementNS (doc, @namespace, prefix + ":response-map");
                    XmlMappings.XmlNode.appendChild (elem, resp);
                    ResponseVNode.PopulateDocument (doc, resp);
                }

            }
            return elem;
        }

        /**
         * Ensures this context is valid; each problem found is added to errors.
         */
        public virtual void Validate (ExceptionManager model,IJCollection errors) {
            // check name
            String name = this.GetFullName ();
            // An empty name does not stop validation. The service checks below still run.
            if (name == null || name.Length == 0) {
                errors.Add ("Operation definition has a null or empty name");
            }

            // check web service
            WebServiceDef service = (WebServiceDef)GetWebService ();
            if (service == null) {
                // Without a web service the model check below cannot run, so validation stops here.
                errors.Add ("Operation definition has a null or empty web service definition");
                return;
            }

            // check web service is still in model
            WebServiceDef modelService = (WebServiceDef)OmUtil.GetIdMetadata (service.GetId(),
                                                                               model.GetWebServices());
            // The service is looked up by its id among the model's web services. Null means the
            // model no longer holds that service.
            if (modelService == null) {
                errors.Add ("Operation definition references a web service ("
                            + service.GetId () + ") that is no longer in the model");
            }
        }

        public virtual void Init (DocumentInstance di, XmlElement opElem
            , WebServiceDef ws) {


            String strOneWay = DOM.GetAttr (opElem, null, "oneWay");
            // Matching ignores case, so "TRUE" and "true" both set the flag. A missing attribute
            // or any other value leaves it false.
            MIsOneWay = (strOneWay != null) && (StringSupport.EqualsIgnoreCase (strOneWay, "true"));
            //
            //
            // Extract the request map
            XmlNodeList xNodes = opElem.GetElementsByTagName ("request-map",
                                                               "urn:com.brilerix.exm");

            // The search covers all descendants in the exm namespace, and only the first
            // request-map found is used.
            if (xNodes.Count > 0) {
                VNode request = new VNode ();

                // and the vmap
                XmlElement rsmap = (XmlElement) xNodes.Item (0);
                if (rsmap != null) {

                    // "*" returns every descendant element in document order, so Item(0) is the
                    // first element inside the map, which is its root.
                    xNodes = rsmap.GetElementsByTagName ("*");

                    if (xNodes.Count > 0) {
                        XmlElement elem = (XmlElement) xNodes.Item (0);

                        Lgr.Finer ("     Found cached request map");
                        // Only a map that has an element inside it is built and set. An empty
                        // request-map leaves the request unset.
                        request.BuildFromXML (null, elem);
                        SetRequest (request);
                    }
                }
            }

            //
            //
            // Extract the response map
            XmlNodeList response = opElem.GetElementsByTagName ("response-map",
                                                                "urn:com.brilerix.exm");

            // Same steps as for the request map, using the first response-map element found.
            if (response.Count > 0) {
                VNode resp = new VNode ();
                XmlElement resp_smap = (XmlElement) response.Item (0);
                if (resp_smap != null) {
                    xNodes = resp_smap.GetElementsByTagName ("*");

                    if (xNodes.Count > 0) {
                        XmlElement elem = (XmlElement) xNodes.Item (0);

                        Lgr.Finer ("     Found cached response map");
                        resp.BuildFromXML (null, elem);
                        SetResponse (resp);
                    }
                }
            }

            // Initialize the VNode trees from the sample messages if
            // they are present.
            xNodes = opElem.GetElementsByTagName ("request-sample-message",
                                                  "urn:com.brilerix.exm");

            // read in request map
            if (xNodes.Count > 0) {
                // Sample messages are built with BuildMap rather than BuildFromXML. Because this
                // runs after the cached-map step, a request sample replaces any cached request
                // map.
                XmlElement req = (XmlElement) xNodes.Item (0);

                VNode request = new VNode ();
                request.BuildMap (null, req);
                SetRequest (request);
            }

            // read in response map
            response = opElem.GetElementsByTagName ("response-sample-message",
                                                    "urn:com.brilerix.exm");
            // A response sample likewise replaces any cached response map read above.
            if (response.Count > 0) {
                XmlElement resp = (XmlElement) response.Item (0);

                VNode rspnse = new VNode ();
                rspnse.BuildMap (null, resp);
                SetResponse (rspnse);
            }
        }

        /// <summary>
        /// Builds a new message over the given document instance with the given size. Operation
        /// state is not used, and the second argument is always true.
        /// </summary>
        public override OmMessage CreateRequest (DocumentInstance di, long size) {
            return new OmMessageImpl (di, true, size);
        }

        /// <summary>
        /// CorrelationGroups is not touched here, so it keeps its default null until
        /// SetCorrelationGroups is called.
        /// </summary>
        private void _AP_Init () {
            MIsOneWay = false;
            RequestVNode = null;
            ResponseVNode = null;
            FaultVNodes = null;
        }
    }
}
