using System;
using BrileRix.Framework.Util;

namespace BrileRix.XmlSchema
{
	/// <summary>
	/// A union simple type.
	/// </summary>
	public interface XSSimpleTypeContentUnion : XSSimpleTypeContent
	{
		/// <summary>Returns the member types of the union</summary>
		IJCollection GetMemberTypes();
	}
}
