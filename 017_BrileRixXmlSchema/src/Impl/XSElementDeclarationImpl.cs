using System;
using System.Text;
using System.Xml.Schema;
using BrileRix.Xmlaccess.Xml;

namespace BrileRix.XmlSchema.Impl {
	public class XSElementDeclarationImpl : XSParticleImpl, XSElementDeclaration {

		public XSElementDeclarationImpl(System.Xml.Schema.XmlSchema schema, XmlSchemaElement element) : base(schema,element) {
			// Element is required because GetName, IsReference and the other members dereference
			// it without checks.
			if (element == null) {
				throw new NullReferenceException("element");
			}
		}

		protected XmlSchemaElement Element {
			get { return Particle as XmlSchemaElement; }
		}

		/// <summary>Returns the element declaration QName</summary>
		/// <returns>QName of this element declaration</returns>
		public QName GetName() {
			return ToQName(Element.QualifiedName);
		}
		
		/// <summary>Check if the element have the nillable property set to true</summary>
		/// <returns>true if the element have the nillable property set to true, false otherwise</returns>
		public bool IsNillable() {
			return Element.IsNillable;
		}
		
		/// <summary>Check if the element have the abstract property set to true</summary>
		/// <returns>true if the element have the abstract property set to true, false otherwise</returns>
		public bool IsAbstract() {
			return Element.IsAbstract;
		}
		
		/// <summary>Check if the element declaration is a reference</summary>
		/// <returns>true if the element declaration is a reference, false otherwise</returns>
		public bool IsReference() {
			return !Element.RefName.IsEmpty;
		}

		/// <summary>Returns the element declaration it refers</summary>
		/// <returns>XSElementDeclaration to which this element declaration refers</returns>
		public XSElementDeclaration GetReference() {
			if (IsReference()) {
				// Find the global element
				XmlSchemaElement result = (XmlSchemaElement)Schema.Elements[Element.RefName];
				return new XSElementDeclarationImpl(Schema,result);
			}
			return null;
		}


		/// <summary>Returns the element declaration element type</summary>
		/// <returns>element type</returns>
		public XSType GetElementType() {
			if (IsReference()) {
				return GetReference().GetElementType();
			} 

			Object type = Element.ElementType;
			if (type is XmlSchemaType) {
				return XSTypeImpl.Construct(Schema,(XmlSchemaType)type);

			} else if (type is XmlSchemaDatatype) {
				if (!Element.SchemaTypeName.IsEmpty) {
					return new XSSimpleTypeImpl(Schema,Element.SchemaTypeName);
				}  else {
					return new XSAnyTypeImpl(Schema);
				}
			}
			return null;
		}

		public QName GetSubstitutionGroup() {
			// An empty QualifiedName is passed through ToQName, and ToString prints the group only
			// when the result is not null.
			return ToQName(Element.SubstitutionGroup);
		}
    
		public override String ToString(String indent) {
			StringBuilder sb = new StringBuilder();
			sb.Append(indent).Append("[ELEMENT:");
			if (GetId() != null)
				sb.Append(" Id=\"").Append(GetId()).Append('"');
			if (GetName() != null) {
				sb.Append(" Name=\"").Append(GetName()).Append('"');
			}
			sb.Append(" Nillable=\"").Append(IsNillable().ToString().ToLower()).Append('"');
			sb.Append(" Abstract=\"").Append(IsAbstract().ToString().ToLower()).Append('"');
			if (IsReference()) {
				sb.Append(" Reference=\"").Append(GetReference().GetName()).Append('"');
			}

			XSType type = GetElementType();
			if ((!IsReference()) && type != null && type.GetName() != null) {
				sb.Append(" Type=\"").Append(type.GetName()).Append('"');
			}
			sb.Append(" MinOccurs=\"").Append(GetMinOccurs()).Append('"');
			sb.Append(" MaxOccurs=\"");
			if (IsUnbounded()) {
				sb.Append("unbounded");
			} else {
				sb.Append(GetMaxOccurs());
			}
			sb.Append('"');
			QName sg = GetSubstitutionGroup();
			if (sg != null)
				sb.Append(" Substitution Group=\"").Append(sg).Append('"');
			sb.Append("]");	
			
			// Anonymous inline types are printed nested beneath the element with extra
			// indentation.
			if ((!IsReference()) && type != null && type.GetName() == null) {
				sb.Append('\n').Append(type.ToString(indent+"  "));
			}
			return sb.ToString();
		}
	}
}
