/*
 * Wraps one DOM attribute of an element node and gives it schema type information. The constructor
 * stores the owning element, picks a schema by the element's namespace, then resolves the
 * attribute declaration once; that order matters because the lookup reads both the element and the
 * schema. The declaration's simple type then drives parsing in the base class, the type text in
 * ToString and the base type name, while the XPath expression and index come from the owning
 * element.
 */
using BrileRix.DOM;

using System;

using BrileRix.Framework.Util;

using System.Xml;
using BrileRix.Xmlaccess;
using BrileRix.Xmlaccess.Xml;


using BrileRix.Framework.Lang;

using BrileRix.System_Mappings;
namespace BrileRix.XmlSchema.Dom{
    public class XSAttributeNode: XSInstanceNode{

        private  XSSchema _schema;

        private  XSElementNode _element;

        private  XSAttributeDeclaration _decl;
        public XSAttributeNode(IJMap schemaMap, XSElementNode element, XmlAttribute attr): base(schemaMap,attr) {
            _element = element;
            _schema = (XSSchema) schemaMap.Get(NodeSupport.GetNamespaceURI(GetElement().GetElement()));
            if (_schema == null) {
                // With no schema registered for the element's namespace, a map holding exactly one
                // schema supplies that one; otherwise the factory default is used.
                if (schemaMap.Size() == 1) {
                    _schema = (XSSchema)schemaMap.Values().Iterator().Next();
                } else {
                    _schema = XSSchemaFactory.GetDefault();
                }
            }
            // Runs last because FindAttributeDeclaration and GetName read _schema and _element;
            // the result is cached in _decl and never recomputed.
            ResolveSchemaInfo();
        }

        public override  string GetXPathExpression(XPathExpressionOptions options) {
            var buffer = new System.Text.StringBuilder();
            StringBuilder.append(buffer, GetElement().GetXPathExpression(options));
            StringBuilder.append(buffer,"/@");
            StringBuilder.append(buffer,GetAttribute().Name);
            return buffer.ToString();
        }

        public virtual  XmlAttribute GetAttribute() {
            return (XmlAttribute) GetDomNode();
        }

        public virtual  XSElementNode GetElement() {
            return _element;
        }

        /// <summary>
        /// An unprefixed attribute borrows the element's prefix unless attributeFormDefault is
        /// "unqualified"; a prefix is resolved through the element's namespace map, and no prefix
        /// uses the map's default namespace.
        /// </summary>
        public override  QName GetName() {
            var prefix = NodeSupport.GetPrefix(GetAttribute());
            if (prefix == null || prefix.Length == 0) {
                if (!_schema.GetAttributeFormDefault().Equals("unqualified")) {
                    prefix = NodeSupport.GetPrefix(GetElement().GetElement());
                }
            }
            string ns = null;
            if (prefix != null && prefix.Length > 0) {
                ns = ((NamespaceResolver)GetElement().GetNamespaceMap()).GetNamespaceForPrefix(prefix);
            } else {
                ns = GetElement().GetNamespaceMap().GetDefaultNamespace();
            }
            // When nothing resolves, three well-known prefixes are recognised from the raw name,
            // so an unbound "xsi:type" still gets the schema instance namespace with local name
            // "type"; other names keep a null namespace.
            if (ns == null) {
                var attrName = GetAttribute().Name;
                if (attrName.StartsWith("xmlns:")) {
                    ns = "http://www.w3.org/2000/xmlns/";
                } else if (attrName.StartsWith("xsi:")) {
                    ns = "http://www.w3.org/2001/XMLSchema-instance";
                } else if (attrName.StartsWith("xsd:")) {
                    ns = "http://www.w3.org/2001/XMLSchema";
                }
            }
            return new QName(ns, GetAttribute().LocalName);
        }

        public virtual  XSAttributeDeclaration GetDeclaration() {
            return _decl;
        }

        /// <summary>
        /// Base-class parsing runs only when this is true, so a missing declaration or type leaves
        /// the legal value null without flagging it illegal.
        /// </summary>
        public override  bool IsTypeAvailable() {
            return GetDeclaration() != null && GetDeclaration().GetAttributeType() != null;
        }

        public virtual  XSSimpleType GetSchemaType() {
            if (GetDeclaration() != null) {
                return GetDeclaration().GetAttributeType();
            }
            return null;
        }

        public override  bool IsSimpleContent() {
            return true;
        }

        public override  XSBaseTypeName GetBaseTypeName() {
            return XSElementNode.GetBaseTypeName(GetSchemaType());
        }

        /// <summary>
        /// Position is found by comparing qualified names with each attribute of the owning
        /// element; 0 is also returned when no name matches.
        /// </summary>
        public override  int GetIndex() {
            var attrs = GetElement().GetElement().Attributes;
            for (var i=0; i<attrs.Count; i++) {
                if (GetAttribute().Name.Equals(attrs.Item(i).Name)) {
                    return i;
                }
            }
            return 0;
        }

        public override  string GetRawValue() {
            return GetAttribute().Value;
        }

        private  void  ResolveSchemaInfo() {
            _decl = FindAttributeDeclaration();
        }

        /// <summary>
        /// A simple-typed element yields null; a complex type's own declaration wins over the
        /// schema's global declaration of the same name, which is also used when the element type
        /// is neither kind.
        /// </summary>
        private  XSAttributeDeclaration FindAttributeDeclaration() {
            if (_schema == null) {
                return null;
            }
            var st = GetElement().GetActualType();
            if (st is XSSimpleType) {
                return null;
            }
            if (st is XSComplexType) {
                var ct = (XSComplexType)st;
                var xad = ct.GetAttributeDeclaration(GetName());
                if (xad != null) {
                    return xad;
                }
            }
            return _schema.GetAttributeDeclaration(GetName());
        }

        public override  string ToString() {
            return ToString(false);
        }

        /// <summary>
        /// Builds name="(type)value": a named type prints its printable name, plus " -&gt; " and
        /// the base type name when not built in, and no type prints "Unknown". With useLegalValue
        /// the raw text follows as (Raw: "...") and then, in this priority, the illegal marker, the
        /// formatted legal value, a no-type marker or a null marker.
        /// </summary>
        public override  string ToString(bool useLegalValue) {
            var buffer = new System.Text.StringBuilder(128);
            StringBuilder.append(StringBuilder.append(buffer, GetAttribute().Name), "=\"(");
            var schemaType = GetSchemaType();
            if (schemaType != null) {
                if (schemaType.GetName() != null) {
                    StringBuilder.append(buffer, XSBaseTypeName.GetPrintableName(schemaType.GetName()));
                    if (!schemaType.IsBuiltInType()) {
                        StringBuilder.append(buffer," -> ");
                    }
                }
                if (!schemaType.IsBuiltInType()) {
                    StringBufferSupport.Append(buffer,GetBaseTypeName());
                }
            } else {
                StringBuilder.append(buffer,"Unknown");
            }
            StringBuilder.append(buffer,')');
            if (!useLegalValue) {
                StringBuilder.append(buffer,GetRawValue());
            } else {
                StringBuilder.append(StringBuilder.append(StringBuilder.append(buffer, "(Raw: \""), GetRawValue()), "\")");
                if (IsIllegalValue()) {
                    StringBuilder.append(StringBuilder.append(buffer,"*** Illegal ***"), GetRawValue());
                } else if (GetLegalValue() != null) {
                    StringBuilder.append(buffer, FormatValue(GetLegalValue()));
                } else if (!IsTypeAvailable()) {
                    StringBuilder.append(buffer,"*** No Type Info ***");
                } else {
                    StringBuilder.append(buffer,"*** Null ***");
                }
            }
            StringBuilder.append(buffer,'"');
            return buffer.ToString();
        }
    }
}
