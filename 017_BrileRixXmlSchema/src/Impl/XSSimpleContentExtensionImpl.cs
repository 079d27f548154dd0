/*
 * Wraps a simpleContent extension: the constructor takes the extension out of the simpleContent,
 * GetBaseType wraps its BaseTypeName as an XSSimpleTypeImpl against Schema, and ToString prints
 * that base type's name. XSSimpleContentImpl.Construct picks this class when the content is an
 * extension.
 */
using System.Text;
using System.Xml;
using System.Xml.Schema;

using BrileRix.Logging;
using BrileRix.Xmlaccess.Xml;

namespace BrileRix.XmlSchema.Impl
{
	using XmlSchema = System.Xml.Schema.XmlSchema;

	public class XSSimpleContentExtensionImpl: XSSimpleContentImpl,
		XSSimpleContentExtension
	{
		private XmlSchemaSimpleContentExtension m_extension = null;

		public XSSimpleContentExtensionImpl(XmlSchema schema, XmlSchemaSimpleContent sc)
			: base(schema,sc)
		{
			// The cast throws when the content is not an extension, so Construct checks the
			// content type before choosing this class.
			m_extension = (XmlSchemaSimpleContentExtension)sc.Content;
		}

		public override XSSimpleType GetBaseType()
		{
			if (m_extension.BaseTypeName != null)
			{
				return new XSSimpleTypeImpl(Schema,m_extension.BaseTypeName);
			}
			return null;
		}

		public override string ToString(string indent)
		{
			StringBuilder buf = new StringBuilder();
			buf.Append(indent).Append("[EXTENSION:");
			buf.Append(" BaseType=\"").Append(GetBaseType().GetName()).Append("\"]");
			return buf.ToString();
		}
		
	}
}
