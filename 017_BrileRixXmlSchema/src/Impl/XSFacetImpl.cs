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
			// The facet name is derived from the CLR class name by stripping "XmlSchema" and
			// "Facet" and lowercasing the first letter; for example, XmlSchemaMaxLengthFacet gives
			// "maxLength".
			String tmp = Facet.GetType().Name;
			String tmp1 = tmp.Substring(("XmlSchema").Length);
			String tmp2 = tmp1.Substring(0,tmp1.Length-("Facet").Length);
			return Char.ToLower(tmp2[0])+tmp2.Substring(1);
		}

		public String GetValue() {
			return Facet.Value;
		}

		public override String ToString(String indent) {
			return indent +"[FACET: Name=\""+GetName()+"\" Value=\""+GetValue()+"\"]";
		}
	}
}
