using System;

namespace BrileRix.XmlSchema
{
	/// <summary>
	/// A constraining facet of a simple type restriction.
	/// </summary>
	public interface XSFacet : XSAnnotated
	{
		/// <summary>Returns the facet name, e.g. "maxLength"</summary>
		String GetName();

		String GetValue();
	}
}
