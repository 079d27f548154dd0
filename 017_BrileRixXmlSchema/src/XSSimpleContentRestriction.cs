using System;
using BrileRix.Framework.Util;

namespace BrileRix.XmlSchema
{
	/// <summary>
	/// Simple content that restricts a simple type.
	/// </summary>
	public interface XSSimpleContentRestriction : XSSimpleContent
	{
		/// <summary>Returns the facets, those of the base types first when includeInherited</summary>
		IJCollection GetFacets(bool includeInherited);
	}
}
