/*
 * Checks MutexImp across threads. While locks are held, a non-blocking acquire from another thread
 * fails, and after release it succeeds. Releasing a lock that was never acquired throws
 * OwnershipException.
 */
using System.Threading;
using BrileRix.Framework.Util;
using BrileRix.Util.Semaphore;
using Xunit;

namespace BrileRix.Tests.Util
{
    public class MutexTests
    {
        /// <summary>
        /// Tries the lock on a new thread and joins it, so the result reflects a different owner; a
        /// successful try is released at once, which leaves the lock free.
        /// </summary>
        private static bool TryFromOtherThread(MutexImp mutex)
        {
            bool acquired = false;
            Thread other = new Thread(() =>
            {
                acquired = mutex.No_block_acquire();
                if (acquired)
                {
                    mutex.Release();
                }
            });
            other.Start();
            other.Join();
            return acquired;
        }

        [Fact]
        public void HeldLocksShutOutOtherThreadsUntilReleased()
        {
            MutexImp first = new MutexImp("first");
            MutexImp second = new MutexImp("second");
            // The locks are listed in the reverse of their creation order, and Acquire_multiple
            // still has to take both.
            IJList locks = new JArrayList();
            locks.Add(second);
            locks.Add(first);

            Assert.True(MutexManager.Acquire_multiple(locks));
            Assert.False(TryFromOtherThread(first));
            Assert.False(TryFromOtherThread(second));
            MutexManager.Release_multiple(locks);
            Assert.True(TryFromOtherThread(first));
            Assert.True(TryFromOtherThread(second));
        }

        [Fact]
        public void ReleaseByANonOwnerIsRefused()
        {
            Assert.Throws<MutexImp.OwnershipException>(() => new MutexImp("m").Release());
        }
    }
}
