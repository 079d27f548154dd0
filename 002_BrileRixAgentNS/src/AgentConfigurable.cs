/*
 * Contract for objects that configure themselves from an XML node under an AgentConfig.
 */
using System.Xml;

namespace BrileRix.AgentNS
{
	public interface AgentConfigurable
    {
        void Configure (AgentConfig conf, XmlNode node);
    }
}
