/*
 * Authentication configuration contract: reads an AuthenticationReference from a configuration
 * element under an AgentConfig, and finds AuthenticationDefinition objects by QName.
 */
using System.Xml;
using BrileRix.Xmlaccess.Digester;
using BrileRix.Xmlaccess.Xml;
using BrileRix.Wsutility.WsClientFacade;

namespace BrileRix.AgentNS
{
	public interface AgentAuthnConfig
    {
        AuthenticationReference ReadAuthnReference (AgentConfig conf, XmlElement elem);

        AuthenticationDefinition GetAuthnDef (QName adName);
    }
}
