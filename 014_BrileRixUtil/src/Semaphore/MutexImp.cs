using System;
using System.Threading;

using BrileRix;
using BrileRix.Framework;
using BrileRix.Framework.Lang;
using BrileRix.Framework.Text;
using BrileRix.Util;
using BrileRix.Util.Semaphore;

namespace BrileRix.Util.Semaphore
{
    /// <summary> Implements a simple lock.  May be unlocked only by the thread that locked it.</summary>
    public class MutexImp : Semaphore
    {
        /// <summary> Thrown by release() if the current thread doesn't own the lock.</summary>
        ///   
        [Serializable]
        public class OwnershipException : System.SystemException
        {
            /// <summary>
            /// Fixed message naming Release as the misused call.
            /// </summary>
            public OwnershipException()
                : base("Thread calling release() doesn't own Mutex")
            {
            }
        }

        // The thread that owns the lock.
        private Thread M_owner;
        // The lock count.
        private int M_lockCount;
        // The ID of the mutex 
        private int M_id;
        // Name for messages / debug purpose
        private string M_name;

        /// <summary> Creates a new mutex.
        /// 
        /// </summary>
        /// <param name="name">    The name of the Mutex, used only
        /// for writing messages, or while debugging.
        /// </param>
        public MutexImp(String name)
        {
            _AP_Init();
            M_name = name;
        }

        public virtual int GetId()
        {
            return M_id;
        }

        public virtual bool Acquire()
        {
            lock (this)
            {
                // Re-entrant: the owning thread always succeeds at once and only increases the
                // count.
                while (No_block_acquire() == false)
                {
                    // Waits on this mutex until a Release notifies it, then tries again.
                    System_Mappings.Object.wait(this, long.MaxValue);
                }
                return true;
            }
        }

        public virtual bool No_block_acquire()
        {
            lock (this)
            {
                if (M_owner == null)
                {
                    M_owner = Thread.CurrentThread;
                    M_lockCount = 1;
                    return true;
                }
                else if (M_owner == Thread.CurrentThread)
                {
                    M_lockCount++;
                    return true;
                }
                return false;
            }
        }

        public virtual void Release()
        {
            lock (this)
            {
                if (M_owner != Thread.CurrentThread)
                {
                    throw new OwnershipException();
                }
                // Ownership is only given up when the count of nested acquires reaches zero.
                if (--M_lockCount <= 0)
                {
                    M_owner = null;
                    // A single waiter is woken because only one thread can take the freed mutex.
                    System_Mappings.Object.notify(this);
                }
            }
        }

        public override string ToString()
        {
            lock (this)
            {
                return JMessageFormat.Format("Mutex:{0}, ID:{1}, Owner:{2}, lockCount:{3}",
                                             new Object[] { M_name, new JInteger(M_id),
                                             M_owner, new JInteger(M_lockCount) } );
            }
        }

        private void _AP_Init()
        {
            M_owner = null;
            M_lockCount = 0;
            // Ids come from MutexManager, so they are unique and ordered for Acquire_multiple's
            // sort.
            M_id = MutexManager.CreateId();
        }
    }
}
