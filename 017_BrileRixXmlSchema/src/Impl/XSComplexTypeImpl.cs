using System;
using System.Text;
using System.Xml.Schema;
using BrileRix.Framework.Util;
using BrileRix.Xmlaccess.Xml;

namespace BrileRix.XmlSchema.Impl {
	public class XSComplexTypeImpl : XSTypeImpl, XSComplexType {
		public XSComplexTypeImpl(System.Xml.Schema.XmlSchema schema, XmlSchemaComplexType type) 
		: base(schema, type) {
		}

		protected XmlSchemaComplexType ComplexType {
			get { return (XmlSchemaComplexType)Annotated; }
		}


		/// <summary>Returns the complex type any attribute</summary>
		/// <returns>complex type any attribute, null if no any attribute is declared</returns>
		public XSWildcard GetAnyAttribute() {
			if (ComplexType.AnyAttribute != null) {
				return new XSWildcardImpl(Schema,ComplexType.AnyAttribute);
			}
			return null;
		}
    
		/// <summary>Returns a collection of all the attributes and attribute groups of this complex type</summary>
		/// <returns>collection of all the attributes and attribute groups of this complex type</returns>
		public IJCollection GetAttributeDeclarations() {
			IJList list = new JLinkedList();
			// AttributeUses is filled only after compilation, and its values are flattened so that
			// groups contribute their member attributes.
			foreach (XmlSchemaObject obj in ComplexType.AttributeUses.Values) {
				if (obj is XmlSchemaAttribute) {
					list.Add(new XSAttributeDeclarationImpl(Schema,(XmlSchemaAttribute)obj));
				} else if (obj is XmlSchemaAttributeGroup){
					XSAttributeGroup ag = new XSAttributeGroupImpl(Schema,null,(XmlSchemaAttributeGroup)obj);
					list.AddAll(ag.GetAttributes());
				} else if (obj is XmlSchemaAttributeGroupRef) {
					XmlSchemaAttributeGroupRef agr = (XmlSchemaAttributeGroupRef)obj;
					// A group reference is resolved against the schema's global attribute groups
					// and named with the reference's QName.
					XmlSchemaAttributeGroup global_ag = (XmlSchemaAttributeGroup)Schema.AttributeGroups[agr.RefName];
					XSAttributeGroup ag = new XSAttributeGroupImpl(Schema,agr.RefName,global_ag);
					list.AddAll(ag.GetAttributes());
				}
			}
			return list;
		}
	
		/// <summary>Returns the attribute declaration for the given attribute name</summary>
		/// <param name="name">QName of the requested attribute</param>
		/// <returns>attribute declaration for the given attribute name, null if not found</returns>
		public XSAttributeDeclaration GetAttributeDeclaration(QName name) {
			// This is a linear scan over a freshly built list, so each call rebuilds every
			// wrapper.
			IJIterator it = GetAttributeDeclarations().Iterator();
			while (it.HasNext()) {
				XSAttributeDeclaration ad = (XSAttributeDeclaration)it.Next();
				if (name.Equals(ad.GetName())) {
					return ad;
				}
			}
			return null;
		}

		/// <summary>Returns content type</summary>
		/// <returns>5 for text only, 3 for empty, 2 for element only, 4 for mixed, 1 otherwise</returns>
		public int GetContentType() {
			// These integer codes are part of the public contract, and any ContentType without a
			// case falls back to 1.
			switch(ComplexType.ContentType) {
				case XmlSchemaContentType.TextOnly:
					return 5;
				case XmlSchemaContentType.Empty:
					return 3;
				case XmlSchemaContentType.ElementOnly:
					return 2;
				case XmlSchemaContentType.Mixed:
					return 4;
				default:
					break;
			}
			return 1;
		}

		public String GetContentTypeAsString() {
			switch(ComplexType.ContentType) {
				case XmlSchemaContentType.TextOnly:
					return "textOnly";
				case XmlSchemaContentType.Empty:
					return "empty";
				case XmlSchemaContentType.ElementOnly:
					return "elementOnly";
				case XmlSchemaContentType.Mixed:
					return "mixed";
				default:
					break;
			}
			// "any" is the string counterpart of code 1.
			return "any";
		}

		/// <summary>Returns true if the complex type is abstract</summary>
		/// <returns>true if the complex type is abstract, false otherwise</returns>
		public bool IsAbstract() {
			return ComplexType.IsAbstract;
		}
    
		/// <summary>Returns true if the complex type is a complex content type</summary>
		/// <returns>true if the complex type is a complex content type, false otherwise</returns>
		public bool IsComplexContent() {
			return !IsSimpleContent();
		}
    
		/// <summary>Returns true if the complex type is a simple content type</summary>
		/// <returns>true if the complex type is a simple content type, false otherwise</returns>
		public bool IsSimpleContent() {
			return (ComplexType.ContentModel is XmlSchemaSimpleContent);
		}
	
		/// <summary>Returns the simple content type</summary>
		/// <returns>simple content type, or null if the complex type sa a complex content type</returns>
		public XSSimpleContent GetSimpleContent() {
			// The content model is passed as is, so complex-content types rely on Construct to
			// deal with a non-simple model.
			return XSSimpleContentImpl.Construct(Schema,ComplexType.ContentModel);
		}

		/// <summary>Returns the content type particle</summary>
		/// <returns>content type particle, or null if the complex type is a simple content type</returns>
		public XSParticle GetParticle() {
			// The compiled particle is preferred, and the declared Particle is used only before
			// compilation or when the compiled one is absent.
			if (ComplexType.ContentTypeParticle != null) {
				return XSParticleImpl.Construct(Schema,ComplexType.ContentTypeParticle);
			}
			return XSParticleImpl.Construct(Schema,ComplexType.Particle);
		}	

		public override String ToString(String indent) {
			StringBuilder sb = new StringBuilder();
			sb.Append(indent).Append("[COMPLEXTYPE:");
			if (GetId() != null)
				sb.Append(" Id=\"").Append(GetId()).Append('"');
			if (GetName() != null)
				sb.Append(" Name=\"").Append(GetName()).Append('"');
			if (GetFinal() != null) 
				sb.Append(" Final=\"").Append(GetFinal()).Append('"');
			sb.Append(" ContentType=\"").Append(GetContentTypeAsString()).Append('"');
			if (IsSimpleContent()) 
				sb.Append(" ContentModel=\"simple\"");
			sb.Append(" Abstract=\"").Append(IsAbstract().ToString().ToLower()).Append('"');
			// The header always ends with a newline, while the attribute lines below omit the
			// trailing one after the last entry.
			sb.Append("]\n");
			if (ComplexType.AnyAttribute != null) {
				sb.Append(GetAnyAttribute().ToString(indent+"  ")).Append('\n');
			}

			XSParticle p = GetParticle();
			if (p != null) {
				sb.Append(p.ToString(indent+"  ")).Append('\n');
			}
			IJIterator it = Sort(GetAttributeDeclarations()).Iterator();
			while (it.HasNext()) {
				XSAttributeDeclaration attr = (XSAttributeDeclaration)it.Next();
				sb.Append(attr.ToString(indent+"  "));
				if (it.HasNext())
					sb.Append('\n');
			}
			return sb.ToString();
		}
	}
}
