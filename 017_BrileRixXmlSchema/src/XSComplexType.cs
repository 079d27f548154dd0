using System;
using BrileRix.Framework.Util;
using BrileRix.Xmlaccess.Xml;

namespace BrileRix.XmlSchema
{
	/// <summary>
	/// A complex type definition.
	/// </summary>
	public interface XSComplexType : XSType
	{
		/// <summary>Returns the anyAttribute wildcard, or null</summary>
		XSWildcard GetAnyAttribute();

		/// <summary>Returns the attribute declarations, attribute groups flattened</summary>
		IJCollection GetAttributeDeclarations();

		/// <summary>Returns the attribute declaration of that name, or null</summary>
		XSAttributeDeclaration GetAttributeDeclaration(QName name);

		/// <summary>Returns the content type: 5 text only, 3 empty, 2 element only, 4 mixed, 1 otherwise</summary>
		int GetContentType();

		/// <summary>Returns the content type as "textOnly", "empty", "elementOnly", "mixed" or "any"</summary>
		String GetContentTypeAsString();

		bool IsAbstract();

		bool IsComplexContent();

		bool IsSimpleContent();

		/// <summary>Returns the simple content, or null for complex content</summary>
		XSSimpleContent GetSimpleContent();

		/// <summary>Returns the content particle, or null</summary>
		XSParticle GetParticle();
	}
}
