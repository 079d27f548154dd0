/*
 * Declares one method returning an object for a given Digester and XML node.
 */
using System.Xml;
namespace BrileRix.Xmlaccess.Digester
{
	public interface ObjectFactory 
	{
		object NewInstance(Digester dig, XmlNode node);
	}
}
