/*
 * Declares a single Configure method taking a Digester and an XML node.
 */
using System.Xml;

namespace BrileRix.Xmlaccess.Digester
{
	public interface DigesterConfigurable 
	{
		void Configure(Digester dig, XmlNode node);
	}
}
