/*
 * Authentication definition: gives a synopsis, authenticates an HTTPSession, and makes a Login.
 */
using System;
using BrileRix.Wsutility.WsClientFacade;

namespace BrileRix.AgentNS
{
    public interface AuthenticationDefinition
    {
        String GetSynopsis();

		void AuthenticateSession (HTTPSession session);

        Login MakeLogin();
    }
}
