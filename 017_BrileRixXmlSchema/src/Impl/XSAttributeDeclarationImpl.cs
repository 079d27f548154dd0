using System;
using System.Text;
using System.Xml;
using System.Xml.Schema;
using BrileRix.Xmlaccess.Xml;

namespace BrileRix.XmlSchema.Impl {
	public class XSAttributeDeclarationImpl : XSAnnotatedImpl, XSAttributeDeclaration {

		public XSAttributeDeclarationImpl(System.Xml.Schema.XmlSchema schema, XmlSchemaAttribute attr) : base(schema,attr) {
		}

		protected XmlSchemaAttribute Attribute {
			get { return (XmlSchemaAttribute)Annotated; }
		}		

		/// <summary>Returns the attribute type</summary>
		/// <remarks>
		/// returns the inline type declared with the anonymous simpleType element 
		/// or returns the built in simple type
		/// </remarks>
		/// <returns>attribute simple type</returns>
		public XSSimpleType GetAttributeType() {
			// References take their type from the global declaration, not from this local one.
			if (IsReference()) {
				XSAttributeDeclaration global = GetReference();
				return global != null ? global.GetAttributeType() : null;
			} else if (Attribute.SchemaType != null) {
				return new XSSimpleTypeImpl(Schema,Attribute.SchemaType);
			} else if (Attribute.SchemaTypeName != null) {
				// SchemaTypeName is a class, so this test is true even for an empty name whenever
				// no inline type exists.
				return new XSSimpleTypeImpl(Schema,Attribute.SchemaTypeName);
			}
			return null;
		}
		

		/// <summary>Returns default value of the attribute</summary>
		/// <returns>default value of the attribute if declared; null otherwise</returns>
		public String GetDefaultValue() {
			if (IsDefault()) {
				return Attribute.DefaultValue;
			}
			return null;
		}
		
		/// <summary>Returns fixed value of the attribute</summary>
		/// <returns>fixed value of the attribute if declared; null otherwise</returns>
		public String GetFixedValue() {
			if (IsFixed()) {
				return Attribute.FixedValue;
			}
			return null;
		}
    
		/// <summary>Returns the QName of the attribute</summary>
		/// <returns>QName of the attribute</returns>
		public QName GetName() {
			return ToQName(Attribute.QualifiedName);
		}

		/// <summary>Returns the usage</summary>
		/// <returns>usage</returns>
		public String GetUse() {
			// Any Use value without a case, such as None, is reported as "optional", which is the
			// XML Schema default.
			switch(Attribute.Use){
				case XmlSchemaUse.Optional:
					return "optional";
				case XmlSchemaUse.Required:
					return "required";
				case XmlSchemaUse.Prohibited:
					return "prohibited";
				default:
					break;
			}
			return "optional";
		}
		
		/// <summary>Check if the default value isdeclared</summary>
		/// <returns>true if the default value isdeclared, false otherwise</returns>
		public bool IsDefault() {
			// Null means the attribute was not declared; an empty string still counts as a
			// declared default.
			return (Attribute.DefaultValue != null);
		}
		
		/// <summary>Check if the fixed attribute is declared</summary>
		/// <returns>true if the fixed attribute is declared, false otherwise</returns>
		public bool IsFixed() {
			return (Attribute.FixedValue != null);
		}

		/// <summary>Check if the attribute is optional only</summary>
		/// <returns>true if the attribute is optional, false otherwise</returns>
		public bool IsOptional() {
			return (Attribute.Use == XmlSchemaUse.Optional || Attribute.Use == XmlSchemaUse.None);
		}

		/// <summary>Check if the attribute is prohibited only</summary>
		/// <returns>true if the attribute is prohibited, false otherwise</returns>
		public bool IsProhibited() {
			return (Attribute.Use == XmlSchemaUse.Prohibited);
		}
		
		/// <summary>Check if the attribute is a reference only</summary>
		/// <returns>true if the attribute is a reference, false otherwise</returns>
		public bool IsReference() {
			return !Attribute.RefName.IsEmpty;
		}

		/// <summary>Return the referenced global attribute declaration</summary>
		/// <returns>XSAttributeDeclaration, null if the schema holds no global attribute of that name</returns>
		public XSAttributeDeclaration GetReference() {
			XmlQualifiedName qname = Attribute.RefName;
			// The lookup keys the schema's global attributes by RefName, so the schema must have
			// been compiled for the table to be filled.
			XmlSchemaAttribute global = (XmlSchemaAttribute)Schema.Attributes[qname];
			return global != null ? new XSAttributeDeclarationImpl(Schema,global) : null;
		}

		public override String ToString(String indent) {
			StringBuilder sb = new StringBuilder();
			// The tag is spelled "ATTIBUTE" in the output text, and tools that parse this dump may
			// depend on that spelling.
			sb.Append(indent).Append("[ATTIBUTE:");
			if (GetId() != null)
				sb.Append(" Id=\"").Append(GetId()).Append('"');
			if (GetName() != null)
				sb.Append(" Name=\"").Append(GetName()).Append('"');
			if (IsFixed()) {
				sb.Append(" Fixed=\"").Append(GetFixedValue()).Append('"');
			}
			if (IsDefault()) {
				sb.Append(" Default=\"").Append(GetDefaultValue()).Append('"');
			}
			sb.Append(" Use=\"").Append(GetUse()).Append('"');
			if (IsReference()) {
				sb.Append("  Reference=\"").Append(ToQName(Attribute.RefName)).Append('"');
			}

			XSSimpleType type = GetAttributeType();
			// Reference lines show Reference= instead of Type=, and anonymous types (those with no
			// name) print no Type at all.
			if ((!IsReference()) && type != null && type.GetName() != null) {
				sb.Append(" Type=\"").Append(type.GetName()).Append('"');
			}
			sb.Append("]");
			return sb.ToString();
		}
	}
}
