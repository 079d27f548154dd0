/*
 * Abstract base for simpleContent wrappers that keeps the XmlSchemaSimpleContent as its annotated
 * object. Construct chooses the restriction or extension subclass from the runtime type of the
 * simpleContent's Content.
 */
using System.Xml;
using System.Xml.Schema;

using BrileRix.Framework.Util;
using BrileRix.Logging;
using BrileRix.Xmlaccess.Xml;

namespace BrileRix.XmlSchema.Impl
{
	using XmlSchema = System.Xml.Schema.XmlSchema;

	public abstract class XSSimpleContentImpl : XSAnnotatedImpl, XSSimpleContent
	{
		/// <summary>
		/// The as cast yields null if the annotated object is not simple content.
		/// </summary>
		protected XmlSchemaSimpleContent SimpleContent
		{
			get
			{
				return Annotated as XmlSchemaSimpleContent;
			}
		}

		protected XSSimpleContentImpl(XmlSchema schema, XmlSchemaSimpleContent sc)
			: base(schema,sc)
		{}

		public abstract XSSimpleType GetBaseType();
	
		/// <summary>
		/// Returns null for complex content, for a null model, and for simple content whose Content
		/// is neither a restriction nor an extension.
		/// </summary>
		public static XSSimpleContent Construct(XmlSchema schema, XmlSchemaContentModel content)
		{
			XmlSchemaSimpleContent sc = content as XmlSchemaSimpleContent;
			if (sc != null)
			{
			    XmlSchemaContent scc = sc.Content;
				if (scc is XmlSchemaSimpleContentRestriction)
				{
					return new XSSimpleContentRestrictionImpl(schema,sc);
				}
				else if (scc is XmlSchemaSimpleContentExtension)
				{
					return new XSSimpleContentExtensionImpl(schema,sc);
				}
			}
			return null;
		}	
	}
}
