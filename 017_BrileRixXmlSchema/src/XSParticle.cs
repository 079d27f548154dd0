using System;

namespace BrileRix.XmlSchema
{
	/// <summary>
	/// An element declaration, model group or wildcard in a content model.
	/// </summary>
	public interface XSParticle : XSAnnotated
	{
		/// <summary>Returns maxOccurs, -1 when unbounded</summary>
		int GetMaxOccurs();

		int GetMinOccurs();

		bool IsUnbounded();
	}
}
