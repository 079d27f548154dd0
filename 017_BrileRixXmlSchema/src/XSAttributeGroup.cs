using System;
using BrileRix.Framework.Util;

namespace BrileRix.XmlSchema
{
	/// <summary>
	/// An attribute group definition.
	/// </summary>
	public interface XSAttributeGroup : XSAnnotated, XSNamedObject
	{
		/// <summary>Returns the attribute declarations of the group</summary>
		IJCollection GetAttributes();

		/// <summary>Returns the anyAttribute wildcard, or null</summary>
		XSWildcard GetAnyAttribute();
	}
}
