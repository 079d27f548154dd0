using System;

using BrileRix.Framework.Util;
using BrileRix.AgentNS;

namespace BrileRix.Security.PIP
{
    /*
     * interface UserRoleProvider
     * =======================
     * Is an interface for UserRole Provider.
     * This interface makes possible to extend default User Role Provider
     * by user defined Role Provider.
     *
     * All methods should throw IllegalStateException if method is called on
     * not operational UserRoleProvider.
     */
    public interface UserRoleProvider : UserInfoProvider
    {
        /*
         * Returns true if role provider is in operational state and available to
         * invoke the rest of its operations.
         *
         * UserIdentityManager is not in operative mode, thorws IllegalStateException
         */
        bool IsRoleProviderEnabled();

        /// <summary>
        /// Checks role membership of the user in the context; may throw IllegalStateException when
        /// the provider is not operational.
        /// </summary>
        bool IsUserInRole(Context ctx, String role);
    }
}
