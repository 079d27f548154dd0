/*
 * Keeps a fixed-size pool of channel units on a stack, guarded by a lock on that stack.
 * DotNetConfigurator.StartDatastore fills the pool with AddWorkUnit until it reports full.
 * Consumers then take units with CheckOut, which blocks while the stack is empty, and hand them
 * back with CheckIn. Close sets a shared closing flag, closes every idle unit and wakes any
 * waiters. After that, check-outs fail, and units that are checked in are closed instead of
 * pooled.
 */
using System;
using BrileRix.DataStore.Access;
using BrileRix.DataStore.Store;
using BrileRix.Framework;
using BrileRix.Framework.Util;
using BrileRix.Logging;
using BrileRix.Util.Text;
using System.Data.OleDb;
using System.Threading;

namespace BrileRix.DataStore
{
    /// <summary> The implementation of the DBMS store channel.  Controls a pool of
    /// {@link DBMSChannelUnit } for the DBMS consumers.
    /// 
    /// </summary>
    public class ADOStoreChannel : StoreChannel
    {
        #region static fields

        private const String PACKAGE_NAME = "com.brilerix.datastore.dbms";
        private static readonly String CLASS_NAME = PACKAGE_NAME + ".ADOStoreChannel";
        private static Logger Logger = Logger.GetLogger(CLASS_NAME);
        /// <summary>
        /// Pool capacity: AddWorkUnit reports the pool full once the stack holds exactly this many
        /// units. Because it is public and static, every channel shares it.
        /// </summary>
        public static int POOL_SIZE = 5;

        #endregion
        #region instance fields

        /// <summary>
        /// Set by Close and read under the lock by CheckOut and CheckIn, which refuse or close
        /// units once shutdown begins; AddWorkUnit clears it again.
        /// </summary>
        private bool CloseInProgress = false;
        /// <summary>
        /// Idle units, taken last-in first-out. It is also the object that every lock, wait and
        /// notify in this class synchronizes on.
        /// </summary>
        private JStack WorkUnits = new JStack();

        #endregion
        #region instance methods

        /// <summary>  Add a work unit to the connection pool </summary>
        protected internal virtual bool AddWorkUnit(ChannelUnitBase wu)
        {
            // Pushes without taking the lock on WorkUnits, unlike CheckIn and Close.
            WorkUnits.Push(wu);
            CloseInProgress = false;
            // Returns false once the pool is full. With POOL_SIZE 5, the fifth push makes Size() 5
            // and the result false, which ends the filling loop in
            // DotNetConfigurator.StartDatastore.
            return (WorkUnits.Size() != POOL_SIZE);
        }


        /// <summary>  Check out a work unit</summary>
        public virtual StoreChannelUnit CheckOut(bool writeAccess)
        {
            if (Logger.IsLoggable(Level.FINEST))
                Logger.Log(Level.FINEST, "requesting a write work unit");
            lock (WorkUnits)
            {
                try
                {
                    // The condition is checked again after each wake-up because notifyAll wakes
                    // every waiter, and another thread may already have taken the last unit. Close
                    // also wakes waiters so they can leave this loop.
                    while (WorkUnits.Empty() && !CloseInProgress)
                    {
                        BrileRix.System_Mappings.Object.wait(WorkUnits);
                    }
                }
                catch (ThreadInterruptedException ex)
                {
                    // An interrupt while waiting is turned into a SystemException that carries the
                    // interrupt's message.
                    SystemException newEx = new SystemException("Storekeeper work unit check out has been interrupted: " + BrileRix.Framework.Support.ToString(ex.Message));
                    throw newEx;
                }
                // Reached when Close ran before the call or while this thread was waiting.
                if (CloseInProgress)
                {
                    throw new System.InvalidOperationException("Failed to get a work unit because the connection pool is closing.");
                }
                if (Logger.IsLoggable(Level.FINEST))
                    Logger.Log(Level.FINEST, "found a work unit to use - " + WorkUnits.Size() + " left");
                // The stack is known to be non-empty here, so Pop returns the most recently
                // checked-in unit.
                return (ChannelUnitBase) WorkUnits.Pop();
            }
        }


        /// <summary>  Release a work unit back into the connection pool for use by
        /// other consumers
        /// </summary>
        public virtual void CheckIn(StoreChannelUnit wu)
        {
            if (Logger.IsLoggable(Level.FINEST))
                Logger.Log(Level.FINEST, "releasing write work unit");
            lock (WorkUnits)
            {
                // During shutdown a returned unit is closed rather than pooled, so units that were
                // checked out when Close ran still get their connections closed.
                if (CloseInProgress)
                {
                    ((ChannelUnitBase) wu).Close();
                }
                else
                {
                    WorkUnits.Push(wu);
                }
                // Wakes every thread blocked in CheckOut, so one of them can take the returned
                // unit or, when closing, see the flag and throw.
                BrileRix.System_Mappings.Object.notifyAll(WorkUnits);
            }
            if (Logger.IsLoggable(Level.FINEST))
                Logger.Log(Level.FINEST, "released write work unit");
        }


        /// <summary>  Close out all work units</summary>
        public virtual void Close()
        {
            lock (WorkUnits)
            {
                // Set before draining, so a CheckIn blocked on the same lock closes any unit
                // returned afterwards instead of pushing it.
                CloseInProgress = true;
                while (!WorkUnits.Empty())
                {
                    ((ChannelUnitBase) WorkUnits.Pop()).Close();
                }
                BrileRix.System_Mappings.Object.notifyAll(WorkUnits);
            }
        }
        #endregion
    }
}
