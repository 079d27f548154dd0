/*
 * Creates, but does not start, a thread that runs an IRunnable's Run method, optionally named;
 * callers must call Start themselves.
 */
using System.Threading;
using BrileRix.Framework;

namespace BrileRix.Framework.Lang
{
    public sealed class ThreadSupport
    {
        private ThreadSupport() { }

        public static Thread newRunnableThread(IRunnable runnable)
        {
            return newRunnableThread(runnable, null);
        }

        public static Thread newRunnableThread(IRunnable runnable, string name)
        {
            ThreadStart tst = new ThreadStart(runnable.Run);
            Thread target = new Thread(tst);
            // A null name leaves the thread's Name unset.
            if (name != null) target.Name = name;
            return target;
        }
    }
}
