using System;

namespace BrileRix.XmlSchema
{
	/// <summary>
	/// The simple content of a complex type.
	/// </summary>
	public interface XSSimpleContent : XSAnnotated
	{
		/// <summary>Returns the simple type the content extends or restricts</summary>
		XSSimpleType GetBaseType();
	}
}
