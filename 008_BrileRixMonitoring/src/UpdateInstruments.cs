/*
 * An agent action that runs a list of instrument update actions while holding every lock those
 * instruments use. The constructor reads the child actions; PostConfiguration must then run to
 * give lockless instruments the group lock and gather the distinct locks. Notify acquires that
 * lock list, dispatches each action whose selector matches, and releases the locks. A reference
 * instance skips configuration and delegates its synopsis to the action it resolves to.
 */
using System;
using BrileRix.Instruments;
using BrileRix.AgentNS;
using BrileRix.Logging;
using BrileRix.Util.Text;
using BrileRix.Framework.Util;
using BrileRix.Util.Semaphore;

namespace BrileRix.Monitoring
{
    public class UpdateInstruments : AgentNS.Action
    {
        private static readonly string CLASS_NAME = "com.brilerix.agent.monitoring" + ".UpdateInstruments";
        private static readonly Logger M_logger = Logger.GetLogger(CLASS_NAME);
        private static readonly TextManager Errors = Package.Errors;

        private IJList M_updateInstList;
        /// <summary>
        /// Mutex named after this action, shared by every listed instrument that has no lock of its
        /// own.
        /// </summary>
        private Semaphore M_updateGroupLock;
        /// <summary>
        /// Distinct locks, by id, that Notify acquires together; filled by PostConfiguration.
        /// </summary>
        private IJList M_requiredLocks;

        public UpdateInstruments(AgentConfig conf, System.Xml.XmlElement root)
            : base(conf, root)
        {
            // Lists are created before the reference check so the fields are non-null for
            // reference instances too.
            _AP_Init();
            if (!IsAnyReference())
            {
                M_updateGroupLock = new MutexImp(GetName());
                Configure(conf, root);
            }
        }

        // Overrride
        public override String GetSynopsis()
        {
            if (IsAnyReference())
            {
                return Resolve().GetSynopsis();
            }
            return "updateInstruments ";
        }
        // Overrride
        public override AgentNS.Action.Result Notify(Context ctx)
        {
            bool gotMutex = false;
            AgentNS.Action.Result ret = AgentNS.Action.Result.CONTINUE_PHASE;
            try
            {
                // Locks are taken before any action runs and held across the whole loop; the
                // finally block releases them only if acquisition succeeded.
                gotMutex = MutexManager.Acquire_multiple(M_requiredLocks);
                int instCount = M_updateInstList.Size();
                for (int i = 0; i < instCount; i++)
                {
                    InstrumentAction instAction = (InstrumentAction)M_updateInstList.Get(i);
                    AgentNS.MessageSelector sel = instAction.GetSelector();
                    // Without a selector every action runs; a positive match dispatches, zero
                    // skips the action, and a negative match ends processing with a fault.
                    int match = 1;
                    if (sel != null)
                    {
                        match = sel.Matches(ctx, instAction);
                    }
                    if (match > 0)
                    {
                        ret = instAction.Dispatch(ctx);
                        // The first faulting action stops the loop; other dispatch results are not
                        // kept, since CONTINUE_PHASE is returned after the loop.
                        if (ret == AgentNS.Action.Result.PROCESSING_FAULT)
                        {
                            return ret;
                        }
                    }
                    else if (match < 0)
                    {
                        return AgentNS.Action.Result.PROCESSING_FAULT;
                    }
                }
            }
            catch (Exception e)
            {
                // Any exception, including a failed cast of a listed action, becomes a processing
                // fault recorded on the context.
                return ctx.SetProcessingFault(this, "Server.UnexpectedException",
                                e, Errors.GetText("unexpected-exception"), new Object[] { "updateInstruments" });
            }
            finally
            {
                if (gotMutex)
                {
                    MutexManager.Release_multiple(M_requiredLocks);
                }
            }
            return AgentNS.Action.Result.CONTINUE_PHASE;
        }

        private void Configure(AgentConfig conf, System.Xml.XmlElement root)
        {
            System.Xml.XmlNodeList nodesList;
            nodesList = root.GetElementsByTagName("updateInstrument", "http://namespace.brilerix.com/amf");
            for (int nCount = 0; nCount < nodesList.Count; nCount++)
            {
                System.Xml.XmlElement curNode = (System.Xml.XmlElement)nodesList.Item(nCount);
                // Child elements whose action cannot be read are skipped; Notify and
                // PostConfiguration later cast every entry to InstrumentAction.
                AgentNS.Action anAction = AgentNS.Action.ReadAction(conf, curNode);
                if (anAction != null)
                {
                    M_updateInstList.Add(anAction);
                }
            }
        }

        public virtual void PostConfiguration()
        {
            // link all indexed instruments to update group lock if no parent lock defined
            for (int i = 0; i < M_updateInstList.Size(); i++)
            {
                InstrumentAction instAction = (InstrumentAction)M_updateInstList.Get(i);
                // Resolved so that a reference action reaches the instrument it points to.
                instAction = (InstrumentAction)instAction.Resolve();
                Instrument protoInst = instAction.GetInstrument();
                IJList parentLocks = protoInst.GetLock();
                if (parentLocks == null || parentLocks.Size() == 0)
                {
                    // parent update group lock is used to contol all the instruments if parent lock is not specified
                    protoInst.SetLock(M_updateGroupLock);
                    parentLocks = protoInst.GetLock();
                }
                // Example: instrument A without locks receives the group lock G, while B and C
                // both hold lock L; the required list becomes [G, L].
                for (int j = 0; j < parentLocks.Size(); j++)
                {
                    Semaphore parentLock = (Semaphore)parentLocks.Get(j);
                    AddToResetLocks(parentLock);
                }
            }
        }

        /// <summary>
        /// Adds the lock unless one with the same id is already listed, so Acquire_multiple
        /// receives each lock once.
        /// </summary>
        private void AddToResetLocks(Semaphore curMutex)
        {
            bool exist = false;
            if (M_requiredLocks == null)
            {
                M_requiredLocks = new JArrayList();
            }
            for (int i = 0; i < M_requiredLocks.Size(); i++)
            {
                Semaphore curResetMutex = (Semaphore)M_requiredLocks.Get(i);
                if (curResetMutex.GetId() == curMutex.GetId())
                {
                    exist = true;
                    break;
                }
            }
            if (!exist)
            {
                M_requiredLocks.Add(curMutex);
            }
        }

        private void _AP_Init()
        {
            M_updateInstList = new JArrayList();
            M_updateGroupLock = null;
            M_requiredLocks = new JArrayList();
        }
    }
}
