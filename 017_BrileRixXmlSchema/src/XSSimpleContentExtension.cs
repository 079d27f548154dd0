using System;

namespace BrileRix.XmlSchema
{
	/// <summary>
	/// Simple content that extends a simple type.
	/// </summary>
	public interface XSSimpleContentExtension : XSSimpleContent
	{	}
}
