using System;
using BrileRix.Framework.Util;

namespace BrileRix.XmlSchema
{
	/// <summary>
	/// A simple type restriction.
	/// </summary>
	public interface XSSimpleTypeContentRestriction : XSSimpleTypeContent
	{
		/// <summary>Returns the type restricted</summary>
		XSSimpleType GetBaseType();

		/// <summary>Returns the facets, those of the base types first when includeInherited</summary>
		IJCollection GetFacets(bool includeInherited);
	}
}
