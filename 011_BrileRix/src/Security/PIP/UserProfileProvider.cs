using System.Xml;

using BrileRix.Framework.Util;
using BrileRix.AgentNS;

namespace BrileRix.Security.PIP
{
    /*
     * interface UserProfileProvider
     * =========================
     * Is an interface for UserProfile Provider.
     * This interface makes possible to extend default User Profile Provider
     * by user defined Profile Provider.
     *
     * All methods should throw IllegalStateException if method is called on
     * not operational UserProfileProvider.
     */
    public interface UserProfileProvider : UserInfoProvider
    {
        /*
         * Returns true if profile provider is in operational state and available
         * to invoke the rest of its operations.
         */
        bool    IsProfileProviderEnabled();

        /*
         * Gathers and stores selected identity information into
         * ActionsContext context. The information will be provided as DOM
         * sub tree with root element of SUBJECT.
         *
         * If parameter parent is null then top root will be provided as parent.
         *
         */
        void    AttachUserProfile(Context ctx, XmlElement parent);
    }
}
