using System.Threading;
using BrileRix.Framework;
using BrileRix.Framework.Lang;
using BrileRix.Framework.Util;
using BrileRix.Logging;

namespace BrileRix.DataStore.DBMS
{
    /// <summary>Class that queues up a collection of
    /// DaoWorkUnit objects. Concrete extensions of this class
    /// will add behavior.</summary>
    ///
    /// <version>1.3</version>

    public class ADOWorkUnitPool:WorkUnitPool
    {
        private const string PACKAGE_NAME = "com.brilerix.datastore.dbms";
        private static readonly string CLASS_NAME = PACKAGE_NAME + ".ADOWorkUnitPool";
        private static Logger Logger = Logger.GetLogger(CLASS_NAME);

        // flag to reset whether close is in progress or not
        private bool CloseInProgress;

        /// <summary>
        /// Work units are kept as a stack, so the unit checked in most recently is the next one
        /// checked out.
        /// </summary>
        private JStack WorkUnits;

        public ADOWorkUnitPool()
        {
            WorkUnits = new JStack();
        }

        /// <summary>Method to be used by subclasses to add a workunit that has been
        ///  constructed by the subclass to the pool.
        /// 
        /// <p>Parameters:</p>
        /// 
        /// <dl><dt>wu</dt> 
        /// <dd>the concrete workunit object constructed by a derived factory
        /// 
        /// </dd><dt>
        /// </dt><dt>result</dt> 
        /// <dd>true if we've not reached capacity, false otherwise
        /// 
        /// </dd><dt>
        /// </dt></dl></summary>
        protected internal virtual bool AddWorkUnit(WorkUnit wu)
        {
            // Adding a unit clears the closing flag, so a pool refilled after Close serves callers
            // again.
            WorkUnits.Push(wu);
            CloseInProgress = false;
            // Returns false once the stack holds exactly POOL_SIZE units, e.g. the fifth push with
            // the default of 5; a subclass filling the pool stops on false. Pushing past that size
            // is not refused here.
            return !(WorkUnits.Size() == POOL_SIZE);
        }

        /// <summary> Get a workunit to do work with. Synchronizes on the class with the other
        /// methods to ensure both exclusive access and threadsafe behavior.
        /// 
        /// <p>Parameters:</p>
        /// 
        /// <dl>
        /// <dt>writeAccess</dt> 
        /// <dd>Boolean argument specifying if this is a read-write connection</dd>
        /// 
        /// <dt>result</dt> 
        /// <dd>Work unit (not really, the caller will need to cast it to DaoWorkUnit)
        /// while we have a Work unit in queue, otherwise we wait until someone pushes
        /// a work unit into the queue
        /// (put back into the pool) </dd></dl> </summary>
        public virtual WorkUnit CheckOut(bool writeAccess)
        {
            if (Logger.IsLoggable(Level.FINEST))
            {
                Logger.Log(Level.FINEST, "requesting a write work unit");
            }

            lock (WorkUnits)
            {
                try
                {
                    // The loop re-tests after every wake-up, because notifyAll wakes all waiters
                    // and another thread may take the unit first. Close also ends the wait, since
                    // it sets the flag.
                    while (WorkUnits.Empty() && !CloseInProgress)
                    {
                        System_Mappings.Object.wait(WorkUnits);
                    }
                }
                catch (ThreadInterruptedException ie)
                {
                    var myse = new System.SystemException("Storekeeper work unit check out has been interrupted: " + BrileRix.Framework.Support.ToString(ie.Message));
                    // Mimics the Java behavior that differentiates between checked (declared)
                    // and unchecked (System) Exceptions at compile time.
                    if (myse == (object)ie)
                    {
                        // A newly built exception never equals the caught one, so the interrupted
                        // wait always surfaces as the wrapping SystemException.
                        throw;
                    }
                    throw myse;
                }

                // Tested after the wait so a caller woken by Close gets an error rather than
                // popping from an empty stack.
                if (CloseInProgress)
                {
                    throw new System.InvalidOperationException("Failed to get a work unit because the connection pool is closing.");
                }

                if (Logger.IsLoggable(Level.FINEST))
                {
                    Logger.Log(Level.FINEST, "found a work unit to use - " + WorkUnits.Size() + " left");
                }

                // The stack is not empty here, because the loop only exits on a unit or on
                // closing, and closing threw above.
                return (WorkUnit)WorkUnits.Pop();
            }
        }

        /// <summary>Method to allow your work unit to check itself back into the
        /// pool. (One doesn't normally need to call this method; use
        /// CommitAndRelease() instead.)
        /// 
        /// <p>Parameters:</p>
        /// 
        /// <dl>
        /// <dt>wu</dt> 
        /// <dd> argument of the workunit object to be released and re-put back into the pool
        /// some other one can use it to do its work </dd></dl> </summary>
        public virtual void CheckIn(WorkUnit wu)
        {
            if (Logger.IsLoggable(Level.FINEST))
            {
                Logger.Log(Level.FINEST, "releasing write work unit");
            }

            // Lock the work unit to allow us to reset whether close is in
            // progress. when we have a Work unit in queue, otherwise
            // we wait until someone pushes a work unit into the queue (put back into
            // the pool)
            lock (WorkUnits)
            {
                // there maybe a workunit closing in progress for a workUnit
                // that has commit or rollback called on it.
                if (CloseInProgress)
                {
                    // A unit returned while the pool is closing is closed instead of pushed, since
                    // Close has already emptied the stack and will not see it again.
                    wu.Close();
                }
                else
                {
                    // we are not closing this work unit so we check it back
                    // in for next use
                    WorkUnits.Push(wu);
                }

                // let the waiting pool if any know that I am available
                System_Mappings.Object.notifyAll(WorkUnits);
            }

            if (Logger.IsLoggable(Level.FINEST))
            {
                Logger.Log(Level.FINEST, "released write work unit");
            }
        }

        /// <summary>Method to close the workunits in the pool </summary>
        public virtual void Close()
        {
            // CloseInProgress is set under the same lock that CheckOut waits on. Waiters are not
            // notified here, so they only see the flag after a later CheckIn wakes them.
            lock (WorkUnits)
            {
                CloseInProgress = true;

                while (!WorkUnits.Empty())
                {
                    ((WorkUnit)WorkUnits.Pop()).Close();
                }
            }
        }

        /// <summary>Pool size; may be set at app startup </summary>
        public static int POOL_SIZE = 5;
    }
}
