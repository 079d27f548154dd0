using System;

namespace BrileRix.XmlSchema
{
	/// <summary>
	/// A list simple type.
	/// </summary>
	public interface XSSimpleTypeContentList : XSSimpleTypeContent
	{
		/// <summary>Returns the type of the list items</summary>
		XSSimpleType GetItemType();
	}
}
