/*
 * Declares the store keeper's data operations on PRP elements and groups. Each operation takes a
 * WorkUnit, the PRPElement describing its subject and a PRPResponse, and returns a bool.
 * StartWorkUnit takes the same write-access flag as WorkUnitPool.CheckOut, and Initialize takes
 * the SKConfig that DBControllerConfig also uses.
 */
using BrileRix.DataStore;
using BrileRix.Framework.Util;
using BrileRix.Security.PRP.Transport;

namespace BrileRix.Security.PRP.Storekeeper
{
    public interface DataController
    {
        void Initialize(SKConfig config);

        bool HasEntry(WorkUnit wu, PRPElement elt, PRPResponse resp);

        bool Add(WorkUnit wu, PRPElement elt, PRPResponse resp);
        /// <summary>
        /// Removal is offered both by id and by entry, matching the two existence checks.
        /// </summary>
        bool RemoveById(WorkUnit wu, PRPElement elt, PRPResponse resp);
        bool RemoveByEntry(WorkUnit wu, PRPElement elt, PRPResponse resp);

        bool HasEntryById(WorkUnit wu, PRPElement elt, PRPResponse resp);

        /// <summary>
        /// Lookups come keyed by id, by entry, by match, by group, or for all elements.
        /// </summary>
        bool GetById(WorkUnit wu, PRPElement elt, PRPResponse resp);
        bool GetByEntry(WorkUnit wu, PRPElement elt, PRPResponse resp);
        bool GetByMatch(WorkUnit wu, PRPElement elt, PRPResponse resp);
        bool GetByGroup(WorkUnit wu, PRPElement elt, PRPResponse resp);
        bool GetAll(WorkUnit wu, PRPElement elt, PRPResponse resp);


        /// <summary>
        /// Updates are offered only by id.
        /// </summary>
        bool UpdateById(WorkUnit wu, PRPElement elt, PRPResponse resp);

        bool RenameGroup(WorkUnit wu, PRPElement elt, PRPResponse resp);
        bool ListGroups(WorkUnit wu, PRPElement elt, PRPResponse resp);
        bool CreateGroup(WorkUnit wu, PRPElement elt, PRPResponse resp);
        bool CheckGroup(WorkUnit wu, PRPElement elt, PRPResponse resp);
        bool RemoveGroup(WorkUnit wu, PRPElement elt, PRPResponse resp);

        /// <summary>
        /// The active group has its own getter and setter, apart from the other group operations.
        /// </summary>
        bool GetActiveGroup(WorkUnit wu, PRPElement elt, PRPResponse resp);
        bool SetActiveGroup(WorkUnit wu, PRPElement elt, PRPResponse resp);

        void Close();
        WorkUnit StartWorkUnit(bool writeAccess);
    }
}
