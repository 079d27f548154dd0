using System;

using System.Xml;

using BrileRix.Framework.Util;
using BrileRix.AgentNS;
using BrileRix.Framework.Servlet;

namespace BrileRix.Security.PIP
{
    /*
     * interface UserInfoProvider
     * =======================
     * Is a base interface for all types of UserInfoProviders.
     */
    public interface UserInfoProvider
    {
        /// <summary>
        /// Name of the provider, shared by every user information provider.
        /// </summary>
        String GetName();
    }

    /*
     * interface UserIdentityProvider
     * ========================
     * Is an interface for UserIdentity Provider.
     * This interface makes possible to extend default User Identity Provider
     * by user defined Identity Provider.
     *
     * All methods should throw IllegalStateException if method is called on
     * not operational UserIdentityProvider.
     */
    public interface UserIdentityProvider : UserInfoProvider
    {
        /*
         * Returns true if identity provider is in operational state and available
         * to invoke the rest of its operations.
         */
        bool IsIdentityProviderEnabled();

        /*
         * Gathers and stores selected identity information into
         * ActionsContext context. The information will be provided as DOM
         * sub tree with root element of SUBJECT.
         *
         * If parameter parent is null then top root will be provided as parent.
         *
         */
        void AttachUserIdentity(Context ctx, XmlElement parent);
    }
}
