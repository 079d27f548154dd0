/*
 * Configured web service contract. It gives the service's QName and name, its operations listed or
 * found by name, and its Port, along with flags for core, management, managed and unmanaged
 * endpoints, sendability and initialization. The synthetic, embedded and external checks need the
 * AgentConfig. Initialize takes the configuration and a Digester for errors and returns a Boolean.
 * Direct or target endpoints are created from an OperationExtension, and a default
 * AuthenticationReference is available.
 */
using System;
using BrileRix.Framework.Util;
using BrileRix.Wsutility.Wsdl;
using BrileRix.Xmlaccess.Digester;
using BrileRix.Xmlaccess.Xml;
using BrileRix.Wsutility.Wsclient;

namespace BrileRix.AgentNS
{
	#region WEBSERVICE INTERFACE
    public interface WebService
    {
        Boolean HasManagedEndpoint();

        Boolean HasUnmanagedEndpoint();

        QName GetQName();

        String GetName();

        Boolean IsCore();

        IJCollection GetOperations();

        OperationExtension GetOperation (String name);

        Port GetPort();

        Boolean IsManagement();

        Boolean IsManaged();

        int GetManagementStyle();

        String GetManagementStyleText();

        Boolean IsManagementPassive();

        Boolean IsSendable();

        Boolean IsSynthetic (AgentConfig conf);

        Boolean IsEmbedded (AgentConfig conf);

        Boolean IsExternal (AgentConfig conf);

        Boolean IsManagementEnabled();

        Boolean IsInitialized();	// from wsdl

        Boolean Initialize (AgentConfig conf, Digester errorList);

        Boolean HasConfigErrors();

        BrileRix.Wsutility.Wsclient.WSEndpoint CreateDirectEndpoint (BrileRix.Wsutility.Wsdl.OperationExtension opExt);
        BrileRix.Wsutility.Wsclient.WSEndpoint CreateTargetEndpoint (BrileRix.Wsutility.Wsdl.OperationExtension opExt);

        AuthenticationReference GetDefaultAuthnReference();
    }
	#endregion
}
