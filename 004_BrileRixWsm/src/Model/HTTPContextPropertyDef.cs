/*
 * Ties a context property to an HTTPMessageDef, an XPath string and an optional NamespaceMap of
 * prefixes to URIs. PopulateDocument writes these as an http-message element that carries the
 * message id, followed by an xpath-expression child and one namespace child per mapping. The
 * message is fixed at construction, while the XPath and the map are set afterwards through their
 * setters.
 */
namespace BrileRix.Wsm.Model {
    using System;
    using System.Xml;
    using BrileRix.Framework.Util;
    using BrileRix.Metadata.Impl;
    using BrileRix.Xmlaccess;
    [Serializable]
    public class HTTPContextPropertyDef : ContextPropertyDef {
        
        /// <summary>
        /// Set only by the constructor. PopulateDocument reads its id, so it must be non-null by
        /// then.
        /// </summary>
        private HTTPMessageDef MsgDef;
        private String XPathString;
        private NamespaceMap Nsm;
        
        public HTTPContextPropertyDef(String name, HTTPMessageDef _msgDef): base(name) {
            MsgDef = _msgDef;
        }
        
        public virtual NamespaceMap GetNamespaceMap() {
            return Nsm;
        }
        
        public virtual void SetNamespaceMap(NamespaceMap _nsm) {
            Nsm = _nsm;
        }
        
        public virtual String GetXPath() {
            return XPathString;
        }
        
        public virtual void SetXPath(String value) {
            XPathString = value;
        }

        /// <summary>
        /// Returns the http-message element, not an element named after the property, and appends
        /// it to parent after a newline text node. Each child follows the same pattern of a newline
        /// and then the element. The expression attribute is written from XPathString as it stands,
        /// even if SetXPath was never called.
        /// </summary>
        public override XmlElement PopulateDocument(XmlDocument doc, XmlNode parent) {
            XmlElement msgElem = BrileRix.System_Mappings.Xml_Mappings.XmlDocument.createElementNS(doc, "urn:com.brilerix.exm", "http-message");
            BrileRix.System_Mappings.Xml_Mappings.XmlElement.setAttribute(msgElem, "ref", MsgDef.GetId());
            BrileRix.System_Mappings.Xml_Mappings.XmlNode.appendChild(parent, doc.CreateTextNode("\n"));
            BrileRix.System_Mappings.Xml_Mappings.XmlNode.appendChild(parent, msgElem);
            XmlElement xpathElem = BrileRix.System_Mappings.Xml_Mappings.XmlDocument.createElementNS(doc, "urn:com.brilerix.exm", "xpath-expression");
            BrileRix.System_Mappings.Xml_Mappings.XmlElement.setAttribute(xpathElem, "expression", XPathString);
            BrileRix.System_Mappings.Xml_Mappings.XmlNode.appendChild(msgElem, doc.CreateTextNode("\n"));
            BrileRix.System_Mappings.Xml_Mappings.XmlNode.appendChild(msgElem, xpathElem);

            // Without a map, no namespace children are written. For each entry the key becomes
            // prefix and the value becomes uri; both are cast to String, so the map must hold
            // strings.
            if (Nsm != null) {
                for (IJIterator it = Nsm.GetMappings(); it.HasNext(); ) {
                    IJMap_Entry entry = (IJMap_Entry) it.Next();
                    XmlElement nsmElem = BrileRix.System_Mappings.Xml_Mappings.XmlDocument.createElementNS(doc, "urn:com.brilerix.exm", "namespace");
                    BrileRix.System_Mappings.Xml_Mappings.XmlElement.setAttribute(nsmElem, "prefix", (String) entry.GetKey());
                    BrileRix.System_Mappings.Xml_Mappings.XmlElement.setAttribute(nsmElem, "uri", (String) entry.GetValue());
                    BrileRix.System_Mappings.Xml_Mappings.XmlNode.appendChild(msgElem, doc.CreateTextNode("\n"));
                    BrileRix.System_Mappings.Xml_Mappings.XmlNode.appendChild(msgElem, nsmElem);                                        
                }
            }
            return msgElem;
        }
    }
}
