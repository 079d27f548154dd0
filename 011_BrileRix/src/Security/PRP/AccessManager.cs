using System;

using BrileRix.Xmlaccess;
using BrileRix.Wsutility.WsClientFacade;

namespace BrileRix.Security.PRP
{
    /// <summary>
    /// Entry point to the policy repository: accessors per group, group management, login, and the
    /// store keeper service.
    /// </summary>
    public interface AccessManager
    {
        // Accessors
        PRPAccessor GetWriteAccessor();
        /// <summary>
        /// Overloads without a group act on the active group; the int overloads take a lease time
        /// for the cache.
        /// </summary>
        PRPAccessor GetWriteAccessor(String group);
        PRPAccessor GetWriteAccessor(int time);
        PRPAccessor GetWriteAccessor(String group, int time);
        PRPAccessor GetReadAccessor();
        PRPAccessor GetReadAccessor(String group);

        // Lease value which can be used to initialize cache
        // Leases are initilized using Start/StopStoreKeeper.
        // However, when working outside of the AP then accessors
        // are picking its values from the lease set using this method. 
        void SetLeaseValue(int time);

        // Group management methods

        // renames group from oldGroup to newGroup
        PRPStatus RenameGroup(String oldGroup, String newGroup);

        // merges group into 'merge' group. If override is set then
        // policies contained in group are overriding the
        // corresponding policies in 'merge'.
        PRPStatus MergeGroup(String group, String merge, bool @override);

        // removes the group
        PRPStatus RemoveGroup(String group);

        // makes 'group' ative, so it can be used evaluating requests
        PRPStatus SetActiveGroup(String group);

        // returns name of the active group
        String GetActiveGroup();

        // creates new group
        PRPStatus CreateGroup(String group);

        // checks if group is already defined
        PRPStatus CheckGroup(String group);

        // lists all defined groups
        PRPResult ListGroups();

        // AccessManager is instrumentation-aware so it can be
        // authenticated through its access methods
        // Authentication can be performed explicitly
        void Login();
        /// <summary>
        /// Logs in with explicit credentials instead of the defaults used by Login().
        /// </summary>
        void Login(Login login);
        void Logout();

        // Fireing up and shutting down of the store keeper service thread
        // Config variable is preparsed PRPConfigParser wrapped up into 
        // the object of XpathHelper type
        void StartStoreKeeper(Object config);
        /// <summary>
        /// Stops the service thread started by StartStoreKeeper; call it before shutdown.
        /// </summary>
        void StopStoreKeeper();

    }


}
