using System;
using BrileRix;
using BrileRix.Framework;
using BrileRix.Framework.Util;
using BrileRix.Util.Semaphore;


namespace BrileRix.Util.Semaphore
{
    public class MutexManager
    {
        //  This lock must be acquired before creating a new ID.
        private static Object M_id_lock = new Object();
        /// <summary>
        /// Ids start at zero and rise by one per mutex created.
        /// </summary>
        private static int M_id_pool = 0;// next mutex identifier to allocate

        /// <summary> Create a new mutex identifier.
        /// 
        /// </summary>
        /// <returns>    the new identifier
        /// </returns>
        /// 
        public static int CreateId()
        {
            int id;
            lock (M_id_lock)
            {
                // The lock makes the read and increment one step, so two mutexes never share an
                // id.
                id = M_id_pool++;
            }
            return id;
        }

        /// <summary> Acquire multiple locks in the most efficient manner.  'locks' is
        /// a collection of Mutex objects.
        /// 
        /// </summary>
        /// <returns>    true if any locks were acquired.
        /// </returns>
        public static bool Acquire_multiple(IJList locks)
        {
            // The caller's list is sorted in place, so its order changes.
            int max = locks.Size();
            if (max == 0)
                return false; // Nothing to acquire
            if (max > 1)
            {
                // Sorting the locks has a number of effects.  In the case of locks
                // for resource managers, sorting ensures that other threads
                // receive them in the same order we acquire them and prevents
                // deadlock on multiple resource managers. Also, there is a
                // slight performance advantage because of reduced thread
                // switching, since using the lowest order lock first will
                // likely prevent us from blocking while we then try to
                // lock higher order locks.
                JCollections.Sort(locks, MutexManager.MutexComparator.Sorter);
            }
            for (int idx = 0; idx < max; ++idx)
            {
                Semaphore m = (Semaphore)locks.Get(idx);
                // Each Acquire blocks until that lock is free; locks taken earlier stay held
                // during the wait.
                m.Acquire();
            }
            return true;
        }

        /// <summary> Release multiple locks, in the reverse of the order in which
        /// they were acquired.
        /// 
        /// </summary>
        public static void Release_multiple(IJList locks)
        {
            int max = locks.Size(); // how many locks were taken.
            if (max > 1)
            {
                // We should take care to release these in high-to-low order to ensure
                // that we don't take and release out-of-order when creating new
                // jobs.
                JCollections.Sort(locks, MutexManager.MutexComparator.Sorter);
            }
            // Releases from the highest id down, the reverse of the ascending acquire order.
            for (int idx = max - 1; idx >= 0; --idx)
            {
                Semaphore m = (Semaphore)locks.Get(idx);
                m.Release();
            }
        }

        public class MutexComparator : System.Collections.IComparer
        {
            public static MutexManager.MutexComparator Sorter = new MutexManager.MutexComparator();

            public virtual int Compare(Object a, Object b)
            {
                // Subtracting ids orders them ascending; ids start at zero and increase, so the
                // difference stays in range for normal counts.
                return ((Semaphore)a).GetId() - ((Semaphore)b).GetId();
            }

            public  override bool Equals(Object obj)
            {
                return obj is MutexManager.MutexComparator;
            }
        }
    }
}
