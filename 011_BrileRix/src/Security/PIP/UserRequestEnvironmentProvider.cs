using System;
using System.Xml;

using BrileRix.Framework.Util;
using BrileRix.Framework.Servlet;
using BrileRix.AgentNS;

namespace BrileRix.Security.PIP
{
    /*
     * interface UserRequestEnvironmentProvider
     * =====================================
     * Is an interface for User Request Environment Provider.
     * This interface makes possible to extend default User Request
     * Environment Provider by user defined Request Environment Provider.
     *
     * All methods should throw IllegalStateException if method is called on
     * not operational UserRequestEnvironmentProvider.
     */
    public interface UserRequestEnvironmentProvider : UserInfoProvider
    {
        /*
         * Returns true if request environment provider is in operational state
         * and available to invoke the rest of its operations; false otherwise.
         *
         * no access to UserIdentityManager throws IllegalArgumentException
         *
         * UserIdentityManager is not in operative mode, thorws IllegalStateException
         */
        bool IsRequestEnvironmentProviderEnabled();

        /*
         * Gathers and stores user environment information into
         * ActionsContext context. The information will be provided as DOM
         * sub tree with root element of SUBJECT.
         *
         * If parameter parent is null then top root will be provided as parent.
         *
         */
        void AttachUserRequestEnvironment(Context ctx, XmlElement parent);
    }
}
