using System;

namespace BrileRix.XmlSchema
{
	/// <summary>
	/// The restriction, list or union that defines a simple type.
	/// </summary>
	public interface XSSimpleTypeContent : XSAnnotated
	{	}
}
