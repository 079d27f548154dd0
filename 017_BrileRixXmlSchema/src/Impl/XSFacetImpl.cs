/*
 * Wraps a schema facet and derives the facet's kind from its runtime class name, printing kind and
 * value together.
 */
using System;
using System.Xml.Schema;
using BrileRix.Xmlaccess.Xml;

namespace BrileRix.XmlSchema.Impl {
	public class XSFacetImpl : XSAnnotatedImpl, XSFacet {
		public XSFacetImpl(System.Xml.Schema.XmlSchema schema, XmlSchemaFacet facet) : base(schema,facet) {}

		public XmlSchemaFacet Facet {
			get { return (XmlSchemaFacet)Annotated; }
		}

		public String GetName() {
			String className = Facet.GetType().Name;
			// Example: XmlSchemaMaxLengthFacet drops "XmlSchema" to give "MaxLengthFacet", then
			// drops "Facet" to give "MaxLength", and lowering the first character yields
			// "maxLength".
			String afterPrefix = className.Substring(("XmlSchema").Length);
			String stem = afterPrefix.Substring(0,afterPrefix.Length-("Facet").Length);
			return Char.ToLower(stem[0])+stem.Substring(1);
		}

		public String GetValue() {
			return Facet.Value;
		}

		public override String ToString(String indent) {
			return indent +"[FACET: Name=\""+GetName()+"\" Value=\""+GetValue()+"\"]";
		}
	}
}
