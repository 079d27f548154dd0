using System;
using System.Text;
using System.Xml;
using System.Xml.Schema;
using BrileRix.Framework.Util;
using BrileRix.Xmlaccess.Xml;

namespace BrileRix.XmlSchema.Impl
{
	/// <summary>
	/// Implementation of the XSAttributeGroup 
	/// </summary>
	public class XSAttributeGroupImpl : XSAnnotatedImpl, XSAttributeGroup {

		/// <summary>
		/// This stays null when no name is supplied, and GetName then derives the name from the
		/// group itself.
		/// </summary>
		private QName m_qname;

		/// <summary>Constructor</summary>
		/// <param name="schema">schema</param>
		/// <param name="qname">QName of the attribute group</param>
		/// <param name="group">attribute group</param>
		public XSAttributeGroupImpl(System.Xml.Schema.XmlSchema schema, XmlQualifiedName qname, XmlSchemaAttributeGroup group) 
		: base(schema, group) {
			// Complex types pass null for groups that are inlined in attribute uses, and a name is
			// passed for groups resolved from a ref.
			if (qname != null) {
				m_qname = ToQName(qname);
			}
		}

		public XmlSchemaAttributeGroup AttributeGroup {
			get { return (XmlSchemaAttributeGroup)Annotated; }
		}

		/// <summary>Returns the QName of the group</summary>
		/// <returns>QName</returns>
		public QName GetName() {
			if (m_qname != null) {
				return m_qname;
			}
			// The fallback name pairs the schema target namespace with the group's local Name.
			return new QName(Schema.TargetNamespace, AttributeGroup.Name);
		}

		/// <summary>Returns the collection of all the attributes declared for this attribute group</summary>
		/// <returns>collection of XSAttributeDeclarationImpl</returns>
		public IJCollection GetAttributes() {
			IJList list = new JLinkedList();
			
			// A nested group reference is resolved against the schema's global attribute groups,
			// as complex types do, and contributes its member attributes.
			foreach (XmlSchemaObject item in AttributeGroup.Attributes) {
				if (item is XmlSchemaAttributeGroupRef) {
					XmlQualifiedName refName = ((XmlSchemaAttributeGroupRef)item).RefName;
					list.AddAll(new XSAttributeGroupImpl(Schema,refName,(XmlSchemaAttributeGroup)Schema.AttributeGroups[refName]).GetAttributes());
				} else {
					list.Add(new XSAttributeDeclarationImpl(Schema,(XmlSchemaAttribute)item));
				}
			}
			return list;
		}
		
		/// <summary>Returns the attribute group wildcard</summary>
		/// <returns>attribute group wildcard, null if no wildcards are declared in this attribute group</returns>
		public XSWildcard GetAnyAttribute() {
			if (AttributeGroup.AnyAttribute != null) {
				return new XSWildcardImpl(Schema,AttributeGroup.AnyAttribute);
			}
			return null;
		}

		public override String ToString(String indent) {
			StringBuilder sb = new StringBuilder();
			sb.Append(indent).Append("[ATTRIBUTEGROUP:");
			if (GetId() != null)
				sb.Append(" Id=\"").Append(GetId()).Append('"');
			if (GetName() != null)
				sb.Append(" Name=\"").Append(GetName()).Append('"');
			sb.Append("]");
			if (AttributeGroup.Attributes.Count > 0) {
				// Attributes are sorted before printing so that the dump is stable regardless of
				// declaration order.
				IJIterator it = Sort(GetAttributes()).Iterator();
				while (it.HasNext()) {
					XSAttributeDeclaration attr = (XSAttributeDeclaration)it.Next();
					sb.Append("\n").Append(attr.ToString(indent+"  "));
				}
			}
			return sb.ToString();
		}
	}
}
