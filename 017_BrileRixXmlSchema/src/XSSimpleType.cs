using System;

namespace BrileRix.XmlSchema
{
	/// <summary>
	/// A simple type definition.
	/// </summary>
	public interface XSSimpleType : XSType
	{
		/// <summary>True for a type of the XML Schema namespace that the schema does not define</summary>
		bool IsBuiltInType();

		/// <summary>Returns the built-in type this type derives from</summary>
		XSSimpleType GetBuiltInBaseType();

		/// <summary>Returns the restriction, list or union content, or null</summary>
		XSSimpleTypeContent GetContent();
	}
}
