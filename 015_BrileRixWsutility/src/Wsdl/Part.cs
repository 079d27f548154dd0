using System;
using System.Xml;
using BrileRix.Framework;
using BrileRix.Xmlaccess.Utils;
using BrileRix.Xmlaccess.Xml;
using BrileRix.XmlSchema;

namespace BrileRix.Wsutility.Wsdl {

    /// <summary> Represents the WSDL part element (&lt;part/&gt;), a named item that is
    /// included in a WSDL message element.  Each part has a name and an optional
    /// type or element attribute (but not both).  These are QNames which refer
    /// to XML schema types or elements.
    /// </summary>
    public class Part : NamedWSDLElement {
        /// <summary> Namespace qualified element name</summary>
        private QName Element;

        /// <summary> Namespace qualified type name</summary>
        private QName Type;

        /// <summary> Back pointer to the message object which owns this part</summary>
        private Message OwningMessage;

        /// <summary> Constructs WSDL part object</summary>
        internal Part(WSDLReader reader, Message owningMessage, System.Xml.XmlElement partNode) : base(reader, partNode) {
            OwningMessage = owningMessage;
            System.String tmp = XMLUtil.GetTextAttr(partNode, "element");
            // An empty attribute is treated the same as a missing one.
            if (tmp != null && (tmp).Length > 0) {
                Element = reader.CreateQName(tmp, partNode);
            }
            tmp = XMLUtil.GetTextAttr(partNode, "type");
            if (tmp != null && (tmp).Length > 0) {
                Type = reader.CreateQName(tmp, partNode);
            }
        }

        /// <summary> Gets the element declaration for the XML element referred to by the part.
        ///
        /// </summary>
        /// <returns>  The element declaration from the schema or null if no
        /// correspondent element declaration is available.
        /// </returns>
        public virtual XSElementDeclaration GetElementDeclaration() {
            // Returns null when the part has no element or when no schema is loaded for its
            // namespace.
            if (Element != null) {
                XSSchema schema = Reader.GetSchema(Element.GetNamespace());
                if (schema != null) {
                    return schema.GetElementDeclaration(Element);
                }
            }
            return null;
        }

        /// <summary> Gets the schema type the message part maps to.
        ///
        /// </summary>
        /// <returns>  The type either referred to by the element or the type directly referred to
        /// by the parts type attribute.
        /// </returns>
        public virtual XSType GetSchemaType() {
            // The element's type is preferred; the type attribute is consulted only when there is
            // no element attribute.
            XSElementDeclaration elemDecl = GetElementDeclaration();
            if (elemDecl != null) {
                return elemDecl.GetElementType();
            }
            else if (Type != null) {
                XSSchema schema = Reader.GetSchema(Type.GetNamespace());
                if (schema != null) {
                    return schema.GetSchemaType(Type);
                }
            }
            return null;
        }

        /// <summary> Gets the namespace qualified name of the schema element referred by this
        /// message part.
        ///
        /// </summary>
        /// <returns>  The element name (can be null).
        /// </returns>
        public virtual QName GetElement() {
            return Element;
        }

        /// <summary> Gets the namepsace qualified name of the schema type referred by this
        /// message part.
        ///
        /// </summary>
        /// <returns>  The type name (can be null).
        /// </returns>
        public virtual QName getType() {
            return Type;
        }

        /// <summary> Gets the message object containing this part.
        ///
        /// </summary>
        /// <returns>  The message object (non null).
        /// </returns>
        public virtual Message GetMessage() {
            return OwningMessage;
        }

        /// <summary> Returns a String representation of the part object.
        ///
        /// </summary>
        /// <returns>  The string representation.
        /// </returns>
        public override System.String ToString() {
            return "Part(name = " + Support.ToString(GetName()) + Support.ToString((Element != null?", element = " + Support.ToString(Element):"")) + Support.ToString((Type != null?", type = " + Support.ToString(Type):"")) + ")";
        }

        /// <summary> Determines whether the definition of this message part is the same
        /// or compatible with the definition of a different message part object.
        /// 
        /// </summary>
        /// <param name="other">Another part object
        /// </param>
        /// <returns> boolean true if they have the same definiton, false otherwise.
        /// </returns>
        public virtual bool SameAs(Part other) {
            // Parts are compared on element when this part has one, otherwise on type; a mismatch
            // of kinds, or a part with neither, never counts as the same.
            if (Element != null) {
                if (other.Element != null) {
                    return Element.Equals(other.Element);
                }
            }
            else if (Type != null) {
                if (other.Type != null) {
                    return Type.Equals(other.Type);
                }
            }
            return false;
        }
    }
}
