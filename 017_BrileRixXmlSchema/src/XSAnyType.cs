using System;

namespace BrileRix.XmlSchema
{
	/// <summary>
	/// The xsd:anyType type definition.
	/// </summary>
	public interface XSAnyType : XSType
	{	}
}
