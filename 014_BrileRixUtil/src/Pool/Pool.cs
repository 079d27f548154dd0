using System;
using System.Threading;

using BrileRix;
using BrileRix.Framework;
using BrileRix.Framework.Lang;
using BrileRix.Framework.Text;
using BrileRix.Framework.Util;
using BrileRix.Logging;

namespace BrileRix.Util.Pool
{
    /// <summary> A pooling system.  Used by subclassing to create and manage
    /// pools of objects that are in some way unique.  The pools, by themselves,
    /// do not prescribe what the pooled items will look like; instead, a policy
    /// object is provided that controls the operation of the pool.
    /// </summary>
    public class Pool
    {
        // Private, internal members.
        private BrileRix.Framework.Util.JLinkedList M_items;
        /// <summary>
        /// M_outstanding counts items handed out and not yet returned or destroyed; it is only
        /// changed while M_items is locked.
        /// </summary>
        private int M_outstanding;
        /// <summary>
        /// Number of threads currently blocked in GetPoolable waiting for an item to be released.
        /// </summary>
        private int M_waiting;
        private PoolablePolicy M_policy;

        /// <summary> Create a new Pool with the given policy.</summary>
        public Pool(PoolablePolicy policy)
        {
            _AP_Init();
            M_policy = policy;
        }

        /// <summary> Get a pooled item, waiting as long as it takes for one to be avaialble
        /// 
        /// </summary>
        /// <returns> The pooled item.
        /// </returns>
        public virtual Poolable GetPoolable()
        {
            Poolable ret = null;

            // The pool list doubles as the monitor, so checking, creating and waiting all happen
            // under one lock and PutPoolable's notify reaches these waiters.
            lock (M_items)
            {
                // Loops after each wake-up because another waiter may have taken the released item
                // first.
                while (true)
                {
                    // First, look at the stack of available pooled items
                    if (!M_items.IsEmpty())
                    {
                        // Idle items are reused before the policy is asked to create anything new.
                        ret = (Poolable)M_items.RemoveFirst();
                        break;
                    }
                    else if (M_policy.CanCreate(this))
                    {
                        // No pooled items.  Create a new one?
                        ret = M_policy.Create(this);
                        break;
                    }
                    else
                    {
                        // Too many items for the pool; need to wait for one to be released.
                        M_waiting++;
                        try
                        {
                            // An interrupt is swallowed here, so the thread keeps waiting rather
                            // than giving up.
                            System_Mappings.Object.wait(M_items);
                        }
                        catch (ThreadInterruptedException e)
                        {
                        }
                        M_waiting--;
                    }
                }
                // Counted inside the lock so GetTotalSize and WaitForAllOutstanding see the item
                // as soon as it leaves the list.
                ++M_outstanding;
            }
            // MarkInUse runs outside the lock so a slow item does not block other callers.
            ret.MarkInUse();
            return ret;
        }

        /// <summary> Get a pooled item, waiting as long as it takes for one to be avaialble, or until
        /// the given amount of time has passed.
        /// 
        /// </summary>
        /// <returns>  The pooled item.
        /// </returns>
        public virtual Poolable GetPoolable(long millis)
        {
            Poolable ret = null;
            long startWaitTime = JSystem.CurrentTimeMillis();
            long endWaitTime = startWaitTime + millis;
            lock (M_items)
            {
                // Once the deadline has passed the loop exits and null is returned; with millis of
                // zero or less no attempt is made at all.
                while (startWaitTime < endWaitTime)
                {
                    // First, look at the stack of available pooled items
                    if (!M_items.IsEmpty())
                    {
                        ret = (Poolable)M_items.RemoveFirst();
                        break;
                    }
                    else if (M_policy.CanCreate(this))
                    {
                        // No pooled items.  Create a new one?
                        ret = M_policy.Create(this);
                        break;
                    }
                    else
                    {
                        // Too many items for the pool; need to wait for one to be released.
                        M_waiting++;
                        try
                        {
                            // Waits only for the time left, e.g. with 500 ms asked and 200 ms
                            // spent, the next wait is 300 ms.
                            System_Mappings.Object.wait(M_items, endWaitTime - startWaitTime);
                        }
                        catch (ThreadInterruptedException e)
                        {
                        }
                        M_waiting--;
                        // The clock is re-read after each wake-up so spurious or lost wake-ups
                        // still end at the deadline.
                        startWaitTime = JSystem.CurrentTimeMillis();
                    }
                }
                // this may well be the assignment of null to ret
                if (ret != null)
                    ++M_outstanding;
            }
            // A timed-out call returns null without touching the outstanding count.
            if (ret != null)
                ret.MarkInUse();
            return ret;
        }

        /// <summary> Put a pooled object back on the pool.</summary>
        public virtual void PutPoolable(Poolable item)
        {
            try
            {
                bool reusable;
                lock (M_items)
                {
                    // The policy decides under the lock whether the item goes back to the idle
                    // list or is dropped.
                    reusable = M_policy.CanReuse(this, item);
                    if (reusable)
                    {
                        M_outstanding--;
                        item.MarkIdle();
                        M_items.AddLast(item);
                        // Wakes all waiters; one will either take this item or find room to
                        // create a new one.
                        System_Mappings.Object.notifyAll(M_items);
                    }
                    else
                    {
                        M_outstanding--;
                        // Even a discarded item frees a slot, so a waiter is woken to let the
                        // policy create a replacement.
                        System_Mappings.Object.notifyAll(M_items);
                    }
                }
                if (!reusable)
                {
                    // Destroy runs outside the lock so a slow teardown does not stall other pool
                    // users.
                    item.Destroy();
                }
            }
            finally
            {
                item = null;
            }
        }

        /// <summary>
        /// Lets an item that destroys itself while in use give up its slot in the outstanding
        /// count.
        /// </summary>
        public virtual void Destroyed(Poolable item)
        {
            lock (M_items)
            {
                M_outstanding--;
                System_Mappings.Object.notifyAll(M_items);
            }
        }

        /// <summary>
        /// Read without the lock, so the value may already be stale when used.
        /// </summary>
        public virtual int GetNumOutstanding()
        {
            return M_outstanding;
        }

        public virtual int GetNumPooled()
        {
            return M_items.Size();
        }

        public virtual int GetTotalSize()
        {
            return M_outstanding + M_items.Size();
        }

        /// <summary>
        /// Destroys only idle items; items still checked out are left alone. Failures to destroy
        /// one item do not stop the rest.
        /// </summary>
        public virtual void Purge()
        {
            lock (M_items)
            {
                while (!M_items.IsEmpty())
                {
                    try
                    {
                        Poolable item = (Poolable)M_items.RemoveFirst();
                        item.Destroy();
                    }
                    catch (PoolException pe)
                    {
                    }
                }
            }
        }

        /// <summary> Blocks until all items that have been allocated from this pool have
        /// been returned.  This is useful for, e.g., waiting for all in-use
        /// connections to return back to the pool before shutting down.
        /// This method does not purge the pool, it just waits until no items are
        /// allocated.</summary>
        ///   
        public virtual void WaitForAllOutstanding()
        {
            lock (M_items)
            {
                // Relies on the notify from PutPoolable or Destroyed to re-check the count.
                while (M_outstanding > 0)
                {
                    try
                    {
                        System_Mappings.Object.wait(M_items);
                    }
                    catch (ThreadInterruptedException e)
                    {
                    }
                }
            }
        }

        /// <summary> Blocks until all items that have been allocated from this pool have
        /// been returned, and then purge the pool until there are no pooled items.
        /// <DT>Note</DT>
        /// This method interacts directly with the lock of the underlying
        /// collection of pooled items; it prevents any pool item from being
        /// given out or newly created while this method is executing.  This is
        /// important when pool policies have limits on the number of pooled items.
        ///   
        /// </summary>
        ///   
        public virtual void WaitForAllOutstandingAndPurge()
        {
            // Holding the list lock for the whole wait and purge keeps any item from being handed
            // out or created in between.
            lock (M_items)
            {
                while (M_outstanding > 0)
                {
                    try
                    {
                        System_Mappings.Object.wait(M_items);
                    }
                    catch (ThreadInterruptedException e)
                    {
                    }
                }
                while (!M_items.IsEmpty())
                {
                    try
                    {
                        Poolable item = (Poolable)M_items.RemoveFirst();
                        item.Destroy();
                    }
                    catch (PoolException pe)
                    {
                    }
                }
            }
        }

        /// <summary>
        /// The finalizer destroys idle items the pool still holds when it is collected.
        /// </summary>
        ~Pool()
        {
            Purge();
        }

        private void _AP_Init()
        {
            M_items = new BrileRix.Framework.Util.JLinkedList();
        }
    }
}
