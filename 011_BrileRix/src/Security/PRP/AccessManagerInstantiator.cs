using System;
using BrileRix.Wsutility;
using BrileRix.Wsutility.WsClientFacade;

namespace BrileRix.Security.PRP
{
    // creates concrete instance of XACMLmanager using its default constructor

    public interface AccessManagerInstantiator
    {
        /// <summary>
        /// Creates a manager with default settings; the overload below names the service URL and
        /// login.
        /// </summary>
        AccessManager NewInstance();

        // create access manager and specifies URL of access manager
        AccessManager NewInstance(String url, Login login);
    }
}
