/*
 * Models the correlation context of one web service operation. It wraps a WebServiceOperationDef,
 * takes identity, direction and message shapes from it, and keeps an ordered list of correlation
 * maps that tie the application's correlation sets to this context's XPath properties. The
 * constructor registers built-in request, response and fault properties, which later lookups by
 * name depend on. Init reads correlationSet and mapping elements into maps, PopulateDocument
 * writes maps back out, and Validate checks the maps, trigger conditions and operation reference
 * against the model. The first property of the first map serves as the key reported by
 * GetKeyProperty and its name helpers.
 */
using BrileRix.Framework.Lang;
using BrileRix.Framework.Util;
using BrileRix.Logging;
using BrileRix.Metadata;
using BrileRix.Metadata.Impl;
using BrileRix.XmlSchema.Vmap;
using BrileRix.Xmlaccess;
using System;
using System.Text;
using System.Xml;
namespace BrileRix.Wsm.Model
{
    /// <exclude/>
    public class WSOpContextDef : ContextDef, System.IComparable
    {
        /// <exclude/>
        protected internal WebServiceOperationDef Wsodf;

        /// <exclude/>
        protected internal JArrayList CorrelationMap;
        /// <exclude/>
        public WSOpContextDef(ApplicationDef _appDef, WebServiceOperationDef _wsodf) : base(_appDef)
        {
            // Wsodf must be set before AddBuiltinContextProps runs, because that method reads the
            // service id, operation name and one-way flag through it; running it first would
            // dereference a null definition.
            Wsodf = _wsodf;
            CorrelationMap = new JArrayList();
            AddBuiltinContextProps();
        }

        /// <exclude/>
        public virtual void ClearCorrelationMaps()
        {
            CorrelationMap.Clear();
        }

        /// <exclude/>
        public virtual void AddCorrelationMap(CorrelationMap cm)
        {
            CorrelationMap.Add(cm);
        }

        /// <exclude/>
        public virtual int GetNumCorrelations()
        {
            return CorrelationMap.Size();
        }

        /// <exclude/>
        public virtual CorrelationMap GetCorrelationMap(int index)
        {
            CorrelationMap cm;
            // Out-of-range indexes, including any index on an empty list, yield null instead of
            // throwing; GetKeyProperty relies on this to report that there is no key.
            if (index < 0 || index >= CorrelationMap.Size()) {
                cm = null;
            } else {
                cm = (CorrelationMap)CorrelationMap.Get(index);
            }
            return cm;
        }

        /// <exclude/>
        public override string GetWebServiceId()
        {
            // Service id and name come from the service that owns the operation, not from the
            // operation itself.
            return (Wsodf.GetWebServiceDef()).GetId();
        }

        /// <exclude/>
        public override string GetWebServiceName()
        {
            return (Wsodf.GetWebServiceDef()).GetFullName();
        }

        /// <exclude/>
        public virtual string GetUnderlyingSvcName()
        {
            return Wsodf.GetWebServiceDef().GetUnderlyingSvc();
        }

        /// <exclude/>
        public override string GetOperationName()
        {
            return (Wsodf).GetFullName();
        }

        /// <exclude/>
        public override bool IsOneWay()
        {
            return Wsodf.IsOneWay();
        }

        /// <exclude/>
        public virtual VNode GetOpRequestVNode()
        {
            return Wsodf.GetRequest();
        }

        /// <exclude/>
        public virtual VNode GetResponseVNode()
        {
            return Wsodf.GetResponse();
        }

        /// <exclude/>
        public virtual AgentDef GetManagingAgent()
        {
            return (AgentDef)(Wsodf.GetWebServiceDef()).GetAgent();
        }

        /// <exclude/>
        public virtual string GetWebServiceConfigNS()
        {
            return Wsodf.GetWebServiceDef().GetConfigNS();
        }

        /// <exclude/>
        public virtual WebServiceOperationDef GetWebServiceOperationDef()
        {
            return Wsodf;
        }

        /// <exclude/>
        protected internal override void Init(DocumentInstance di, XmlElement ctxElement, ApplicationDef appDef)
        {
            base.Init(di, ctxElement, appDef);
            // Each exm:correlationSet child of the context element names an application-level
            // correlation set; unnamed or unknown sets are logged and skipped without ending the
            // loop.
            XPathExpression correlationSetXpe = XPathExpressionFactory.Create("exm:correlationSet", ExceptionManager.SNsm);
            BrileRix.DOM.NodeIterator nl = di.Evaluate(correlationSetXpe, ctxElement).AsNodeSet();
            XmlElement correlationSet = (XmlElement) nl.NextNode();
            while (correlationSet != null) {
                string name = BrileRix.Xmlaccess.Xml.DOM.GetAttr(correlationSet, null, "name");
                if (name == null) {
                    SLogger.Warning("Correlation Set missing a name attribute");
                } else {
                    CorrelationSet cs = appDef.FindCorrelationSet(name);
                    // isNull is true here when the set was found, so the warning branch runs only
                    // when the lookup returned null.
                    bool isNull = (cs != null);
                    if (!isNull) {
                        SLogger.Warning("Correlation Set '" + name.ToString() + "' not found");
                    } else {
                        // For each property of the set, the mapping element whose name attribute
                        // matches gives the local context property that supplies its value; set
                        // properties with no mapping element are skipped without a log entry.
                        for (int j = 0, numCorrelations = cs.GetNumCorrelations(); j < numCorrelations; ++j) {
                            string correlationProp = cs.GetPropertyName(j);
                            XPathExpression mappingXpe = XPathExpressionFactory.Create("exm:mapping[@name='" + BrileRix.Framework.Support.ToString(correlationProp) + "']", ExceptionManager.SNsm);
                            XmlElement mapping = (XmlElement)di.Evaluate(mappingXpe, correlationSet).AsNodeSet().NextNode();
                            isNull = (mapping == null);
                            if (isNull) {
                                continue;
                            }
                            string propName = mapping.GetAttribute("propertyName");
                            // A name that FindProperty cannot resolve returns null and is logged
                            // as severe; the cast expects any resolved property to be an
                            // XPathContextPropertyDef.
                            XPathContextPropertyDef ctxProp = (XPathContextPropertyDef) FindProperty(propName);
                            isNull = (ctxProp == null);
                            if (!isNull) {
                                // AddKeyProperty builds a separate map for every resolved
                                // property, so a set with two mapped properties yields two maps of
                                // one property each, both against the same set.
                                AddKeyProperty(cs, ctxProp);
                            } else {
                                SLogger.Severe("Correlation mapping references unknown property: " + propName.ToString() + "correlation set: " + BrileRix.Framework.Support.ToString(cs.GetName()));
                            }
                        }
                    }
                }
                correlationSet = (XmlElement) nl.NextNode();
            }
        }
        /// <exclude/>
        public override XmlElement PopulateDocument(XmlDocument doc, XmlNode parent)
        {
            XmlElement e = base.PopulateDocument(doc, parent);
            // Each map is written as its own exm:correlationSet element, preceded by a newline
            // text node, with one exm:mapping child per correlation that pairs the set property
            // name with the context property's local name, the element shape that Init reads.
            for (int i = 0, numCorrelationMaps = CorrelationMap.Size(); i < numCorrelationMaps; ++i) {
                CorrelationMap cm = (CorrelationMap)CorrelationMap.Get(i);
                XmlElement cs = System_Mappings.Xml_Mappings.XmlDocument.createElementNS(doc, "urn:com.brilerix.exm", "correlationSet");
                System_Mappings.Xml_Mappings.XmlElement.setAttribute(cs, "name", cm.GetName());
                System_Mappings.Xml_Mappings.XmlNode.appendChild(e, doc.CreateTextNode("\n"));
                System_Mappings.Xml_Mappings.XmlNode.appendChild(e, cs);
                for (int j = 0, numCorrelations = cm.GetNumCorrelations(); j < numCorrelations; ++j) {
                    XmlElement m = System_Mappings.Xml_Mappings.XmlDocument.createElementNS(doc, "urn:com.brilerix.exm", "mapping");
                    System_Mappings.Xml_Mappings.XmlElement.setAttribute(m, "name", cm.GetPropertyName(j));
                    System_Mappings.Xml_Mappings.XmlElement.setAttribute(m, "propertyName", cm.GetContextPropertyDef(j).GetLocalName());
                    System_Mappings.Xml_Mappings.XmlNode.appendChild(cs, m);
                }
            }
            return e;
        }

        /// <exclude/>
        public override void Validate(ExceptionManager model, ApplicationDef _appDef, IJCollection errors)
        {
            base.Validate(model, _appDef, errors);
            IJIterator it;
            // With no maps, a missing key is an error unless the application is invisible or this
            // context is the application's only context.
            bool isNull = (this.CorrelationMap == null || this.CorrelationMap.Size() == 0);
            if (isNull) {
                isNull = (!_appDef.IsInvisible() && (_appDef.GetContexts().Size() != 1 || !_appDef.GetContexts().Contains(this)));
                if (isNull) {
                    errors.Add("Operation " + BrileRix.Framework.Support.ToString(GetWebServiceId()) + "." + BrileRix.Framework.Support.ToString(GetOperationName()) + " does not have a key specified.");
                }
            } else {
                it = (this.CorrelationMap).Iterator();
                while (it.HasNext()) {
                    CorrelationMap cm = (CorrelationMap) it.Next();
                    for (int j = 0; j < cm.GetNumCorrelations(); ++j) {
                        XPathContextPropertyDef pd = cm.GetContextPropertyDef(j);
                        // isNull is true when the property is still found, so an error is recorded
                        // only for key properties that are no longer defined in this context.
                        isNull = (FindProperty(pd.GetQualifiedName()) != null);
                        if (!isNull) {
                            errors.Add("Operation " + BrileRix.Framework.Support.ToString(GetWebServiceId()) + '.' + BrileRix.Framework.Support.ToString(GetOperationName()) + " references a property " + BrileRix.Framework.Support.ToString(pd.GetQualifiedName()) + " as a key, but this property no longer exists");
                        }
                    }
                }
            }

            // If any trigger condition has phase code 0, each map must contain at least one
            // property with phase code 0; the error text treats that code as the request message,
            // because a key taken only from the response cannot be evaluated when a request
            // triggers evaluation.
            IJList triggerConditions = GetTriggerConditions();
            bool requestContextPropFound = false;
            it = triggerConditions.Iterator();
            while (it.HasNext()) {
                IMsgProperty prop = (IMsgProperty) it.Next();
                if (prop.GetPhaseCode() == 0) {
                    requestContextPropFound = true;
                    break;
                }
            }
            it = (CorrelationMap).Iterator();
            while (it.HasNext()) {
                CorrelationMap cm = (CorrelationMap) it.Next();
                // Every map is validated on its own, whether or not a phase-0 trigger condition
                // was found.
                cm.Validate(model, errors);
                if (requestContextPropFound) {
                    bool requestDefFound = false;
                    for (int j = 0; j < cm.GetNumCorrelations(); ++j) {
                        IMsgProperty prop = cm.GetContextPropertyDef(j);
                        if (prop.GetPhaseCode() == 0) {
                            requestDefFound = true;
                            break;
                        }
                    }
                    isNull = requestDefFound;
                    if (!isNull) {
                        errors.Add("Operation  " + BrileRix.Framework.Support.ToString(GetWebServiceId()) + "." + BrileRix.Framework.Support.ToString(GetOperationName()) + ": Cannot trigger condition evaluation on a request message if the correlation key is defined on the response");
                    }
                }
            }
            // The operation must still exist in the model under its service id and full name; a
            // missing service and a missing operation produce the same error.
            isNull = (Wsodf == null);
            if (isNull) {
                errors.Add("Operation  " + BrileRix.Framework.Support.ToString(GetWebServiceId()) + "." + BrileRix.Framework.Support.ToString(GetOperationName()) + " has a null operation definition");
            } else {
                WebServiceDef s = model.GetWebService(Wsodf.GetWebService().GetId());
                isNull = (s != null && s.GetOperation(Wsodf.GetFullName()) != null);
                if (!isNull) {   
                    errors.Add("Correlation Group contains a reference to an operation " + BrileRix.Framework.Support.ToString(Wsodf.GetFullName()) + " that is no longer in the model");
                }
            }
        }
        /// <exclude/>
        public virtual void RemoveCorrelationMap(int index)
        {
            CorrelationMap.Remove(index);
        }

        /// <exclude/>
        public virtual void DesignateKeyProperty(string name, bool multipleKeys)
        {
            // Only XPathContextPropertyDef instances can serve as keys; any other type, or a null
            // lookup result, fails the type test and raises ArgumentException.
            IMsgProperty prop = FindProperty(name);
            bool isNull = !(prop is XPathContextPropertyDef);
            if (isNull) {
                throw new System.ArgumentException("context key must be a defined xpath expression property");
            }
            XPathContextPropertyDef xpcpd = (XPathContextPropertyDef)prop;
            DesignateKeyProperty(xpcpd, multipleKeys);
        }

        /// <exclude/>
        public virtual void DesignateKeyProperty(XPathContextPropertyDef xpcpd, bool multipleKeys)
        {
            // When multipleKeys is true this method changes nothing. Otherwise it discards every
            // map on this context and every correlation set of the application, which affects all
            // contexts sharing that ApplicationDef. It then installs a single
            // DefaultCorrelationSet with one xsd:string property, mapped to the given property, so
            // that property becomes the only key.
            if (multipleKeys) {
                return;
            }
            ClearCorrelationMaps();
            GetAppDef().ClearCorrelationSets();
            CorrelationSet cs = new CorrelationSet();
            cs.SetName("DefaultCorrelationSet");
            cs.AddCorrelationProperty("DefaultProperty", "xsd:string");
            GetAppDef().AddCorrelationSet(cs);
            CorrelationMap cm = new CorrelationMap(this, cs);
            cm.AddCorrelationProperty(xpcpd);
            AddCorrelationMap(cm);
        }

        /// <exclude/>
        public virtual void AddKeyProperty(CorrelationSet cSet, XPathContextPropertyDef xpcpd)
        {
            // Each call appends a new map holding one property; it does not merge into an existing
            // map for the same set.
            CorrelationMap cm = new CorrelationMap(this, cSet);
            cm.AddCorrelationProperty(xpcpd);
            AddCorrelationMap(cm);
        }

        /// <exclude/>
        public virtual string GetKeyPropertyName()
        {
            // With no maps the key is null, and the name becomes an empty string rather than null.
            ContextPropertyDef cpd = GetKeyProperty();
            return ((cpd != null) ? cpd.GetFullName() : "");
        }

        /// <exclude/>
        public virtual string GetKeyPropertyDisplayName()
        {
            // Builds the phase, a colon and a space, then the caret-marked steps of the key's
            // XPath with prefixes stripped and joined by dots. For phase "request" and XPath
            // "/^ns:Order/^ns:Id", the first caret is at 1 and the next slash at 10, giving
            // "ns:Order" and then "Order". The next caret is at 11 with no slash after it, so the
            // rest, "ns:Id", becomes "Id", and the result is "request: Order.Id".
            XPathContextPropertyDef cpd = this.GetKeyProperty();
            string phase = cpd.GetPhase();
            StringBuilder buf = new StringBuilder();
            System_Mappings.StringBuilder.append(System_Mappings.StringBuilder.append(buf, phase), ": ");
            string xpath = cpd.GetXPath();
            // An XPath with no caret yields only the phase prefix.
            int pos = xpath.IndexOf('^');
            if (pos > -1)
            {
                bool isFirst = true;
                int next = xpath.IndexOf('/', pos);
                while (pos != -1)
                {
                    string token = null;
                    // A caret segment with no following slash runs to the end of the string.
                    if (next > -1)
                    {
                        token = StringSupport.Substring(xpath, pos + 1, next);
                    }
                    else
                    {
                        token = System_Mappings.String.substring(xpath, pos + 1);
                    }
                    if (token != null)
                    {
                        // Only the text after the first colon is kept, so a step without a prefix
                        // is used as is.
                        int colon = token.IndexOf(':');
                        if (colon > -1)
                        {
                            token = System_Mappings.String.substring(token, colon + 1);
                        }
                        if (isFirst)
                        {
                            isFirst = false;
                        }
                        else
                        {
                            System_Mappings.StringBuilder.append(buf, '.');
                        }
                        System_Mappings.StringBuilder.append(buf, token);
                    }
                    if (next > -1)
                    {
                        // Steps without a caret are skipped by searching for the next caret after
                        // the current slash; when none is found, pos becomes -1 and the loop ends.
                        pos = xpath.IndexOf('^', next);
                        if (pos > -1)
                        {
                            next = xpath.IndexOf('/', pos);
                        }
                    }
                    else
                    {
                        pos = -1;
                    }
                }
            }
            return buf.ToString();
        }

        /// <exclude/>
        public virtual XPathContextPropertyDef GetKeyProperty()
        {
            CorrelationMap cm = GetCorrelationMap(0);
            return ((cm == null) ? null : cm.GetContextPropertyDef(0));
        }
        /// <exclude/>
        public virtual int CompareTo(object o)
        {
            // Ordering is by the service id followed directly by the operation name. An object
            // that is not a WSOpContextDef makes the cast throw InvalidCastException, and null
            // makes the method throw NullReferenceException.
            WSOpContextDef contextDef = (WSOpContextDef)o;
            string myId = BrileRix.Framework.Support.ToString(GetWebServiceId()) + BrileRix.Framework.Support.ToString(GetOperationName());
            string oId = BrileRix.Framework.Support.ToString(contextDef.GetWebServiceId()) + BrileRix.Framework.Support.ToString(contextDef.GetOperationName());
            return myId.CompareTo(oId);
        }

        /// <exclude/>
        protected internal virtual void AddBuiltinContextProps()
        {
            // Every operation gets a request property plus four internal request properties.
            // Two-way operations also get a response property, a fault property, three internal
            // properties for each, and four fault XPath properties. That makes seventeen
            // properties for a two-way operation and five for a one-way operation.
            string wsid = GetWebServiceId();
            string opName = GetOperationName();
            RequestContextPropertyDef rcpd = new RequestContextPropertyDef(wsid, opName);
            AddProperty(rcpd);
            InternalContextPropertyDef icpd = new InternalContextPropertyDef(this, "exists", "request", 1);
            icpd.SetDescription("Operation request message has Arrived");
            AddProperty(icpd);
            icpd = new InternalContextPropertyDef(this, "sender", "request", 3);
            icpd.SetDescription("Operation request message sender");
            AddProperty(icpd);
            icpd = new InternalContextPropertyDef(this, "arrivalTime", "request", 2);
            icpd.SetDescription("Operation request message arrival time");
            AddProperty(icpd);
            icpd = new InternalContextPropertyDef(this, "count", "request", 0);
            icpd.SetDescription("Operation Count");
            AddProperty(icpd);
            // IsOneWay reads Wsodf, so the response and fault properties depend on the operation
            // definition set in the constructor.
            if (!IsOneWay()) {
                ResponseContextPropertyDef respcpd = new ResponseContextPropertyDef(wsid, opName);
                AddProperty(respcpd);
                icpd = new InternalContextPropertyDef(this, "exists", "response", 1);
                icpd.SetDescription("Operation response message has Arrived");
                AddProperty(icpd);
                icpd = new InternalContextPropertyDef(this, "arrivalTime", "response", 2);
                icpd.SetDescription("Operation response message arrival time");
                AddProperty(icpd);
                icpd = new InternalContextPropertyDef(this, "sender", "response", 3);
                icpd.SetDescription("Operation response message sender");
                AddProperty(icpd);
                FaultContextPropertyDef fcpd = new FaultContextPropertyDef(wsid, opName);
                AddProperty(fcpd);
                icpd = new InternalContextPropertyDef(this, "exists", "fault", 1);
                icpd.SetDescription("Fault message has Arrived");
                AddProperty(icpd);
                icpd = new InternalContextPropertyDef(this, "arrivalTime", "fault", 2);
                icpd.SetDescription("Operation request message arrival time");
                AddProperty(icpd);
                icpd = new InternalContextPropertyDef(this, "sender", "fault", 3);
                icpd.SetDescription("Operation fault message sender");
                AddProperty(icpd);
                // The env prefix is bound to the SOAP 1.1 envelope namespace, so the fault XPaths
                // select faultcode, faultstring, detail and faultactor inside a SOAP Fault body.
                NamespaceMap nsm = new NamespaceMap();
                nsm.Add("env", "http://schemas.xmlsoap.org/soap/envelope/");
                AddBuiltInXPathProp("code", "/env:Envelope/env:Body/env:Fault/faultcode", nsm);
                AddBuiltInXPathProp("string", "/env:Envelope/env:Body/env:Fault/faultstring", nsm);
                AddBuiltInXPathProp("detail", "/env:Envelope/env:Body/env:Fault/detail", nsm);
                AddBuiltInXPathProp("actor", "/env:Envelope/env:Body/env:Fault/faultactor", nsm);
            }
        }

        /// <exclude/>
        private void AddBuiltInXPathProp(string name, string xPath, NamespaceMap nsm)
        {
            // Each property is created in the fault phase and marked built-in, and all four share
            // the one NamespaceMap instance passed in by the caller.
            XPathContextPropertyDef xp2 = new XPathContextPropertyDef(name, this, xPath, "fault");
            xp2.SetNamespaceMap(nsm);
            xp2.SetBuiltIn(true);
            AddProperty(xp2);
        }

        private static Logger SLogger;
        static WSOpContextDef()
        {
            // The static constructor creates the logger once for the type, before any instance is
            // built or any static member is used.
            SLogger = Logger.GetLogger("com.brilerix.wsm.model.WSOpContextDef");
        }
    }
}
