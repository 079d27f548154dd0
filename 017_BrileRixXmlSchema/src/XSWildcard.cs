using System;

namespace BrileRix.XmlSchema
{
	/// <summary>
	/// An any or anyAttribute wildcard.
	/// </summary>
	public interface XSWildcard : XSParticle
	{	}
}
