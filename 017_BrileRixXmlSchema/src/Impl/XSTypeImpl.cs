/*
 * Base for the type wrappers. It reads the name, final flags, derivation flags and base type from
 * the wrapped XmlSchemaType, and Construct turns an XmlSchemaType into the matching wrapper.
 * Construct chooses simple, complex or anyType by runtime class and content. GetBaseType goes
 * through Construct, so walking up a hierarchy yields the same wrapper kinds. Members that need an
 * XmlSchemaType return null when the wrapped object is null or of another kind.
 */
using System;
using System.Text;
using System.Xml.Schema;
using BrileRix.Xmlaccess.Xml;

namespace BrileRix.XmlSchema.Impl {
	public abstract class XSTypeImpl : XSAnnotatedImpl, XSType {
		protected XSTypeImpl(System.Xml.Schema.XmlSchema schema, XmlSchemaAnnotated type) : base(schema,type) {}
		
		/// <summary>Returns the QName of this type</summary>
		/// <returns>QName</returns>
		public virtual QName GetName() {
			// The as-cast gives null for a null wrapped object, so such a type has no name unless
			// a subclass overrides this.
			XmlSchemaType type = Annotated as XmlSchemaType;
			if (type != null) {
				return ToQName(type.QualifiedName);
			}
			return null;
		}
		
		public String GetFinal() {
			XmlSchemaType type = Annotated as XmlSchemaType;
			if (type != null) {
				XmlSchemaDerivationMethod _final = type.Final;
				// Empty maps to "", All to "#all" and None to null, so callers can tell an empty
				// value from an absent one.
				if (_final == XmlSchemaDerivationMethod.Empty)
					return "";

				if (_final == XmlSchemaDerivationMethod.All)
					return "#all";

				if (_final == XmlSchemaDerivationMethod.None)
					return null;

				StringBuilder sb = new StringBuilder();

				// Each set flag appends a leading space in a fixed order, and the result is
				// trimmed, so Restriction|List gives "restriction list".
				if((_final & XmlSchemaDerivationMethod.Restriction) == XmlSchemaDerivationMethod.Restriction)
					sb.Append(" restriction");

				if((_final & XmlSchemaDerivationMethod.List) == XmlSchemaDerivationMethod.List)
					sb.Append(" list");

				if((_final & XmlSchemaDerivationMethod.Union) == XmlSchemaDerivationMethod.Union)
					sb.Append(" union");

				return (sb.ToString().Trim());
			}

			return null;
		}
		
		public String GetDerivationMethod() {
			XmlSchemaType type = Annotated as XmlSchemaType;
			if (type != null) {
				XmlSchemaDerivationMethod derivedBy = type.DerivedBy;
				if (derivedBy == XmlSchemaDerivationMethod.Empty)
					return "";

				if (derivedBy == XmlSchemaDerivationMethod.All)
					return "#all";

				if (derivedBy == XmlSchemaDerivationMethod.None)
					return null;

				StringBuilder sb = new StringBuilder();

				// The same scheme as GetFinal, but it tests five flags, starting with substitution
				// and extension.
				if((derivedBy & XmlSchemaDerivationMethod.Substitution) == XmlSchemaDerivationMethod.Substitution)
					sb.Append(" substitution");

				if((derivedBy & XmlSchemaDerivationMethod.Extension) == XmlSchemaDerivationMethod.Extension)
					sb.Append(" extension");

				if((derivedBy & XmlSchemaDerivationMethod.Restriction) == XmlSchemaDerivationMethod.Restriction)
					sb.Append(" restriction");
				
				if((derivedBy & XmlSchemaDerivationMethod.List) == XmlSchemaDerivationMethod.List)
					sb.Append(" list");

				if((derivedBy & XmlSchemaDerivationMethod.Union) == XmlSchemaDerivationMethod.Union)
					sb.Append(" union");

				return (sb.ToString().Trim());
			}
			return null;
		}

		public virtual XSType GetBaseType() {
			XmlSchemaType type = Annotated as XmlSchemaType;
			if (type != null) {
				// BaseSchemaType is typed as object, and a base that is not an XmlSchemaType
				// yields null.
				Object baseType = type.BaseSchemaType;
				if (baseType is XmlSchemaType) {
					return Construct(Schema,(XmlSchemaType)baseType);
				}
			}
			return null;
		}

		public static XSType Construct(
				System.Xml.Schema.XmlSchema schema,
				XmlSchemaType type){
			if (type is XmlSchemaSimpleType) {
				return new XSSimpleTypeImpl(schema,(XmlSchemaSimpleType)type);
			} else if (type is XmlSchemaComplexType) {
				XmlSchemaComplexType ct = (XmlSchemaComplexType)type;
				// A mixed complex type with no attributes and no content particle is reported as
				// anyType rather than as a complex type.
				if (IsAnyType(ct)) {
					return new XSAnyTypeImpl(schema);
				} else 
					return new XSComplexTypeImpl(schema,(XmlSchemaComplexType)type);
			}
			// Reached for a null type or any other XmlSchemaType subclass.
			return null;
		}
		
		/// <summary>
		/// Returns true only for a mixed type with no attribute uses whose declared and content
		/// type particles are neither an element, a group, a group reference nor a wildcard. For
		/// example, a mixed type with a single attribute is still complex.
		/// </summary>
		private static bool IsAnyType(XmlSchemaComplexType ct) {
			if (ct.ContentType != XmlSchemaContentType.Mixed) 
				return false;
			if (ct.AttributeUses.Count > 0)
				return false;
			XmlSchemaParticle particle = ct.Particle;
			if (particle is XmlSchemaElement || particle is XmlSchemaGroupBase || 
				particle is XmlSchemaGroupRef || particle is XmlSchemaAny) {
				return false;
			}

			particle = ct.ContentTypeParticle;
			if (particle is XmlSchemaElement || particle is XmlSchemaGroupBase ||
				particle is XmlSchemaGroupRef || particle is XmlSchemaAny) {
				return false;
			}
			return true;
		}
	}
}
