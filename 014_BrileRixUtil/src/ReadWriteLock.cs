using System;
using System.Threading;

using BrileRix;
using BrileRix.Framework;
using BrileRix.Framework.Util;
using BrileRix.Logging;
using BrileRix.Util;
using BrileRix.Util.Text;

namespace BrileRix.Util
{
    /// <summary>
    /// 	This class manages reading and writing interleaving of resources.
    ///     The general idea is that there can be multiple readers at any given time,
    ///     but when a writer requests access to a resource it must wait until all
    ///     the readers have released the resource.
    /// 
    ///     Take the following scenerio:
    /// 
    ///     Thread A requests AcquireForRead.
    ///     Thread A requests AcquireForRead again (increments its read count)
    ///     Thread B requests AcquireForRead
    ///         (shares read access with A)
    ///     Thread C requests AcquireForWrite
    ///         (waits because A  and B have lock)
    ///     Thread D requests AcquireForRead
    ///         (B & A have lock, C wants write lock - D waits)
    ///     Thread A Releases Read twice
    ///         (All that's left is one Read lock)
    ///     Thread B Releases Read
    ///         (Now C gets to go before D)
    ///     Thread C Releases Write
    ///         (D is free again)
    /// </summary>
    public class ReadWriteLock
    {
        /// <summary>
        /// 	  System logger object.
        /// </summary>
        private BrileRix.Logging.Logger Lgr;
        private string Name;
        /// <summary>
        /// Threads that hold read access, each listed once however many times it has acquired it.
        /// </summary>
        private BrileRix.Framework.Util.JLinkedList HoldingReadAccess;
        /// <summary>
        /// Writers queued in arrival order; only the one at the head may take write access.
        /// </summary>
        private BrileRix.Framework.Util.JLinkedList WaitingForWriteAccess;
        private Thread HoldingWriteAccess;
        /// <summary>
        /// Per-thread read and write depths; an entry is removed once both depths reach zero.
        /// </summary>
        private BrileRix.Framework.Util.JHashMap ThreadHash;
        private int ReadWaitCount;
        private int WriteWaitCount;
        private int ReadAcquiredCount;
        private int WriteAcquiredCount;
        private int ReadReleasedCount;
        private int WriteReleasedCount;
        private int EscalationCount;

        public ReadWriteLock(string name)
        {
            _AP_Init();
            Name = name;
            HoldingReadAccess = new BrileRix.Framework.Util.JLinkedList();
            WaitingForWriteAccess = new BrileRix.Framework.Util.JLinkedList();
            ThreadHash = new BrileRix.Framework.Util.JHashMap();
        }

        public virtual int GetReadWaitCount()
        {
            return ReadWaitCount;
        }
        public virtual int GetEscalationCount()
        {
            return EscalationCount;
        }

        public virtual int GetWriteWaitCount()
        {
            return WriteWaitCount;
        }

        public virtual int GetReadAcquiredCount()
        {
            return ReadAcquiredCount;
        }

        public virtual int GetWriteAcquiredCount()
        {
            return WriteAcquiredCount;
        }

        public virtual int GetReadReleasedCount()
        {
            return ReadReleasedCount;
        }

        public virtual int GetWriteReleasedCount()
        {
            return WriteReleasedCount;
        }

        /// <summary>
        /// Creates an entry for a thread that holds nothing, and leaves it in the map.
        /// </summary>
        public virtual int GetReadLockDepth()
        {
            int depth = 0;
            RefCount rc;
            lock (this)
            {
                rc = GetRefCount(Thread.CurrentThread);
                depth = rc.ReadCount;
            }
            return depth;
        }

        public virtual int GetWriteLockDepth()
        {
            int depth = 0;
            RefCount rc;
            lock (this)
            {
                rc = GetRefCount(Thread.CurrentThread);
                depth = rc.WriteCount;
            }
            return depth;
        }

        /* This method requires the ReadWriteLock:this lock be already held by the calling context. */
        private RefCount GetRefCount(Thread t)
        {
            RefCount rc = (RefCount)ThreadHash.Get(t);
            if (rc == null)
            {
                rc = new RefCount(this, t);
                ThreadHash.Put(t, rc);
            }
            return rc;
        }

        public virtual void AcquireForRead()
        {
            RefCount rc;
            lock (this)
            {
                rc = GetRefCount(Thread.CurrentThread);
                // A thread that already reads re-enters without waiting, even if writers are
                // queued, to avoid deadlocking on itself.
                if (rc.ReadCount == 0 && rc.WriteCount == 0)
                {
                    // New readers also wait while any writer is queued, so a stream of readers
                    // cannot starve writers.
                    while (HoldingWriteAccess != null || WaitingForWriteAccess.Size() > 0)
                    {
                        try
                        {
                            ReadWaitCount++;
                            System_Mappings.Object.wait(this);
                        }
                        catch (ThreadInterruptedException tie)
                        {
                        }
                    }
                    HoldingReadAccess.AddLast(Thread.CurrentThread);
                }
                rc.ReadCount++;
                ReadAcquiredCount++;
            }
        }

        public virtual void ReleaseRead()
        {
            RefCount rc;
            lock (this)
            {
                rc = GetRefCount(Thread.CurrentThread);
                if (rc.ReadCount < 1)
                    throw new System.InvalidOperationException("This thread doesn't currently own read access");
                rc.ReadCount--;
                if (rc.ReadCount == 0)
                {
                    HoldingReadAccess.Remove(Thread.CurrentThread);
                    if (rc.WriteCount == 0)
                    {
                        ThreadHash.Remove(Thread.CurrentThread);
                    }
                    System_Mappings.Object.notifyAll(this);
                }
                ReadReleasedCount++;
            }
        }

        public virtual void AcquireForWrite()
        {
            RefCount rc;
            lock (this)
            {
                rc = GetRefCount(Thread.CurrentThread);
                // Re-entry by the current writer only deepens the count.
                if (rc.WriteCount == 0)
                {
                    // Upgrading from read drops this thread from the readers first so it does not
                    // wait on itself; its read depth is kept.
                    if (rc.ReadCount > 0)
                    {
                        EscalationCount++;
                        HoldingReadAccess.Remove(Thread.CurrentThread);
                        if (HoldingReadAccess.Size() == 0)
                        {
                            System_Mappings.Object.notifyAll(this);
                        }
                    }
                    if (HoldingWriteAccess == null && HoldingReadAccess.Size() == 0 && WaitingForWriteAccess.Size() == 0)
                    {
                        HoldingWriteAccess = Thread.CurrentThread;
                    }
                    else
                    {
                        WaitingForWriteAccess.AddLast(Thread.CurrentThread);
                        // Waits until there is no writer, no reader and this thread is head of the
                        // queue, giving writers first-come order.
                        while (HoldingWriteAccess != null || HoldingReadAccess.Size() > 0 || (System.Object)(WaitingForWriteAccess.GetFirst()) != Thread.CurrentThread)
                        {
                            try
                            {
                                WriteWaitCount++;
                                System_Mappings.Object.wait(this);
                            }
                            catch (ThreadInterruptedException tie)
                            {
                            }
                        }
                        WaitingForWriteAccess.Remove(Thread.CurrentThread);
                        HoldingWriteAccess = Thread.CurrentThread;
                    }
                }
                rc.WriteCount++;
                WriteAcquiredCount++;
            }
        }

        public virtual void ReleaseWrite()
        {
            RefCount rc;
            lock (this)
            {
                rc = GetRefCount(Thread.CurrentThread);
                if (rc.WriteCount < 1)
                    throw new System.InvalidOperationException("This thread doesn't currently own write access");
                rc.WriteCount--;
                if (rc.WriteCount == 0)
                {
                    HoldingWriteAccess = null;
                    // A thread that still holds reads goes back on the readers list after giving
                    // up write access.
                    if (rc.ReadCount > 0)
                    {
                        HoldingReadAccess.AddLast(Thread.CurrentThread);
                    }
                    else
                    {
                        ThreadHash.Remove(Thread.CurrentThread);
                    }
                    System_Mappings.Object.notifyAll(this);
                }
                WriteReleasedCount++;
            }
        }

        // Only used by the BrileRix Container.
        public virtual void ReleaseReadForce()
        {
            RefCount rc;
            lock (this)
            {
                rc = (RefCount)ThreadHash.Get(Thread.CurrentThread);
                if (rc != null)
                {
                    // Collapses all nested reads into one release, counting the skipped ones as
                    // released.
                    if (rc.ReadCount > 0)
                    {
                        ReadReleasedCount += rc.ReadCount - 1;
                        rc.ReadCount = 1;
                        ReleaseRead();
                    }
                }
            }
        }

        // Only used by the BrileRix Container.
        public virtual void ReleaseWriteForce()
        {
            RefCount rc;
            lock (this)
            {
                rc = (RefCount)ThreadHash.Get(Thread.CurrentThread);
                if (rc != null)
                {
                    // Collapses all nested writes into one release, counting the skipped ones as
                    // released.
                    if (rc.WriteCount > 0)
                    {
                        WriteReleasedCount += rc.WriteCount - 1;
                        rc.WriteCount = 1;
                        ReleaseWrite();
                    }
                }
            }
        }

        public virtual string GetName()
        {
            return Name;
        }

        public override string ToString()
        {
            return "ReadWriteLock '" + BrileRix.Framework.Support.ToString(Name) + "'";
        }

        private void _AP_Init()
        {
            Lgr = BrileRix.Logging.Logger.GetLogger("com.brilerix.util.ReadWriteLock");
        }

        /// <summary>
        /// Tracks how many times a thread has acquired each type of lock.
        /// </summary>
        internal class RefCount
        {
            private ReadWriteLock _AP_this;
            /// <summary>
            /// 		The thread these counts belong to
            ///         </summary>
            internal Thread Key;
            /// <summary>
            /// 		Number of read access requests
            ///         </summary>
            internal int ReadCount;
            /// <summary>
            /// 		Number of write access requests
            ///         </summary>
            internal int WriteCount;
            internal RefCount(ReadWriteLock _AP_this, Thread t)
            {
                this._AP_this = _AP_this;
                this.Key = t;
            }
        }
    }
}
