/*
 * Stands for the built-in anyType with no wrapped schema object, so its name is a fixed QName and
 * its printed form carries only that name.
 */
using System;
using System.Text;
using BrileRix.Xmlaccess.Xml;

namespace BrileRix.XmlSchema.Impl {
	public class XSAnyTypeImpl : XSTypeImpl, XSAnyType {
		/// <summary>
		/// Passing null as the annotated object makes GetId return null.
		/// </summary>
		public XSAnyTypeImpl(System.Xml.Schema.XmlSchema schema) : base(schema,null) {}
		
		/// <summary>Returns the QName of the anyType type</summary>
		/// <returns>QName</returns>
		public override QName GetName() {
			return new QName("http://www.w3.org/2001/XMLSchema","anyType");
		}

		public override String ToString(String indent) {
			StringBuilder sb = new StringBuilder();
			sb.Append(indent).Append("[ANYTYPE:");
			if (GetId() != null)
				sb.Append(" Id=\"").Append(GetId()).Append('"');
			if (GetName() != null)
				sb.Append(" Name=\"").Append(GetName()).Append('"');
			sb.Append("]");
			return sb.ToString();
		}
	}
}
